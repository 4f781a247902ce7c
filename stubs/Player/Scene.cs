// What a start scene would hold around the start component: its scene-wired references. The
// generic part fills each empty one with a blank placeholder; a few start components get the
// objects their scene holds (named here, with why).
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;

static class Scene
{
    internal static void Wire(Component component)
    {
        switch (component.GetType().FullName)
        {
            case "CartoonFX.CFXR_Demo":
                WireEffectDemo(component);
                break;
            // The effect packs' demos (EffectScenes.cs).
            case "CFX_Demo_New": EffectScenes.LegacyDemo(component); break;
            case "CFX_SpawnSystem": EffectScenes.SpawnSystem(component); break;
            case "DemoShooting": EffectScenes.Turret(component); break;
            case "MagicArsenal.MagicBeamScript": EffectScenes.MouseBeam(component); break;
            case "MagicArsenal.MagicBeamStatic": EffectScenes.StaticBeam(component); break;
            case "EpicToonFX.BRAVOVIOFireProjectile":
                EffectScenes.Launcher(component, "BRAVOVIOProjectileScript", "TrailEffect", "projectiles", "EpicToonFX.BRAVOVIOButtonScript", "selectedProjectileButton", "MenuTitle");
                break;
            case "MagicArsenal.MagicFireProjectile":
                EffectScenes.Launcher(component, "MagicProjectileScript", "trailEffect", "projectilePrefabs", "MagicArsenal.MagicButtonScript", "hudButtons", "HudRoot");
                break;
            case "UICanvasManager": EffectScenes.EffectLibrary(component); break;
            case "Main": WireMain(component); break;
        }
        var canvas = GameObject.Find("Canvas") ?? new GameObject("Canvas", typeof(Canvas));
        Placeholders.FillSerialized(component, canvas.transform, 0);
    }

    // The game's first scene sets Main's test assets: the event text that the title's test button
    // plays (one of the event texts) and the test data, which a release scene leaves empty.
    static void WireMain(Component main)
    {
        const System.Reflection.BindingFlags flags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public;
        main.GetType().GetField("_testEvt", flags).SetValue(main, Resources.Load<TextAsset>("evt/ChineseSimplified/town_welcome#onEnterTown"));
        var data = main.GetType().GetField("_testData", flags);
        var testData = System.Activator.CreateInstance(data.FieldType);
        foreach (var f in data.FieldType.GetFields()) f.SetValue(testData, new string[0]);
        data.SetValue(main, testData);
    }

    // The demo scene holds its effects as the demo object's children, the labels and toggle icons
    // on a canvas, and the camera as the orbit pivot.
    static void WireEffectDemo(Component demo)
    {
        for (int i = 1; i <= 5; i++)
        {
            var fx = new GameObject("CFXR Effect " + i);
            fx.transform.SetParent(demo.transform, false);
            fx.AddComponent<ParticleSystem>();
            fx.SetActive(false);
        }
        var orbit = demo.GetType().GetField("OrbitPivot");
        orbit.SetValue(demo, Camera.main.transform);
    }
}
