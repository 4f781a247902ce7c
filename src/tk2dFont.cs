/*
 * Unity component holding a font's source assets, material, generated font data and sizing
 * settings; Upgrade moves the hidden legacy sizing fields into sizeDef when the stored version is
 * older.
 */
using UnityEngine;

[AddComponentMenu("2D Toolkit/Backend/tk2dFont")]
public class tk2dFont : MonoBehaviour
{
    public TextAsset fontGUI;
    public Material material;
    public Texture textureGUI;
    public Texture2D texture;
    public bool coreDirty = false;
    public bool dirty = false;
    [HideInInspector]
    public bool worldSpace = false;
    [SerializeField, HideInInspector]
    private bool useTk2dCamera = false;
    public bool autoPopulateInPlayMode = false;
    [HideInInspector]
    public bool guiSpaceAuto;
    public int overrideGuiSpaceRes;
    public tk2dFontData data;
    public tk2dSpriteCollectionSize sizeDef = tk2dSpriteCollectionSize.Default();
    public int layerCount = 1;
    /// <summary>
    /// Stored data version, compared with currentVersion by Upgrade.
    /// </summary>
    public int inst;

    public static int currentVersion = 1;

    public void Upgrade() {
        if (inst >= currentVersion) {
            return;
        }
        UnityEngine.Debug.Log("Font '" + base.name + "' - Upgraded from version " + inst.ToString());
        // Version 0 kept sizing in the hidden fields below, so they are passed to sizeDef.
        if (inst == 0) {
            sizeDef.CopyFromLegacy(useTk2dCamera, targetOrthoSize, targetHeight);
        }
        // Later calls return early, so migration and logging happen once.
        inst = currentVersion;
    }

    [HideInInspector, SerializeField]
    private int targetHeight = 640;
    [SerializeField, HideInInspector]
    private float targetOrthoSize = 1f;
}
