/*
 * Bootstraps the app when its scene loads: Awake runs one initialization pass and then destroys
 * its own GameObject. Initialization checks for a forced-mobile flag file, copies the
 * inspector-assigned test assets into static fields, fixes frame rate and language, creates the
 * shared UI panels, then loads game state and opens the title screen. The static platform queries
 * read the flag set here, so before Awake runs they reflect only the runtime platform.
 */
using System.IO;
using SoulsGame;
using CommonCode;
using UnityEngine;

public class Main : MonoBehaviour
{
    /// <summary>
    /// Set only in InitApp, when a file named forceMobileUi exists on a non-mobile platform;
    /// nothing clears it.
    /// </summary>
    private static bool forceMobileUi;
    public static TextAsset CurrentTestEvt;
    public static TestData CurrentTestData;
    [SerializeField] 
    private TextAsset _testEvt;
    [SerializeField] 
    private TestData _testData;

    public static bool IsMobileBuild =>
        forceMobileUi || Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer;

    public static bool IsTestPlatform()
    {
        return forceMobileUi || Application.platform == RuntimePlatform.WindowsEditor;
    }

    public static bool IsReleaseBuild()
    {
        // Returns false only on a Windows standalone player without the flag; the flag makes it
        // true there.
        return !(forceMobileUi || Application.platform == RuntimePlatform.WindowsPlayer);
    }

    public static bool AllowDevCommands()
    {
        return true;
    }

    public static bool CanUseCheats()
    {
        return true;
    }

    public static bool IsConsoleBuild()
    {
        return true;
    }

    private void Awake()
    {
        Debug.Log("app start");
        InitApp();
        // Destroying the GameObject makes this a one-shot component; the static fields it filled
        // remain set.
        Destroy(gameObject);
    }

    private void InitApp()
    {
        // The file check uses a relative path, so it resolves against the process working
        // directory.
        if (Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer && File.Exists("forceMobileUi"))
        {
            forceMobileUi = true;
        }
        AssignTestAssets();
        SetupLanguage();
        CreateUiPanels();
        StartGame();
    }

    private void AssignTestAssets()
    {
        CurrentTestEvt = _testEvt;
        CurrentTestData = _testData;
    }

    private void SetupLanguage()
    {
        Application.targetFrameRate = 60;
        // The language is fixed to ChineseSimplified rather than read from the system, and
        // StartGame builds the event path from it, e.g. "evt/ChineseSimplified".
        LangPack.rwLang = SystemLanguage.ChineseSimplified.ToString();
        ConstantStrings.Language = LangPack.rwLang;
        if (Cfg_Vals.Inst != null)
        {
            UnityExtensions.Log("cfg vals init",
                default,
                "");
        }
    }

    private void CreateUiPanels()
    {
        SharedRunner.GetOrCreate(Cfg_BasePfb.Inst.ActiveUi._loading.loaded);
        SharedRunner.GetOrCreate(Cfg_BasePfb.Inst.ActiveUi._tip.loaded);
        SharedRunner.GetOrCreate(Cfg_BasePfb.Inst.ActiveUi._tipHero.loaded);
        SharedRunner.GetOrCreate(Cfg_BasePfb.Inst.ActiveUi._tipBattle.loaded);
        SharedRunner.GetOrCreate(Cfg_BasePfb.Inst.ActiveUi._battle.loaded);
        SharedRunner.GetOrCreate(Cfg_BasePfb.Inst.ActiveUi._navi.loaded);
    }

    private void StartGame()
    {
        // Game state is loaded before the title panel is created and the event files are read.
        GameState.LoadGame();
        SharedRunner.GetOrCreate(Cfg_BasePfb.Inst.ActiveUi._title.loaded);
        ConfigEntry.LoadEventDirectory("evt/" + LangPack.rwLang);
        // The notice box is shown from the callback, once the 1-second fade to black has run.
        Ui_Loading.colorOut(Color.black, 1f, () => {
            CardDraw.ShowMessageBox("", "当前版本为试玩\n\n如果喜欢这个游戏，欢迎联系作者吐槽\n\n官方群：100000001  100000002", "确定", false, () => { }, null);
        }, true);
        GameState.InitTimestamp(Application.version);
        CardDraw.CheckExpiry();
    }
}
