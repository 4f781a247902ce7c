// What a start scene would hold around the start component: its scene-wired references. The
// generic part fills each empty one with a blank placeholder; a few start components get the
// objects their scene holds (named here, with why).
using System.Collections.Generic;
using System.Linq;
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
                EffectScenes.Crate(10);
                break;
            case "UICanvasManager": EffectScenes.EffectLibrary(component); break;
            case "EpicToonFX.BRAVOVIOMouseOrbit": case "MagicArsenal.MagicDragMouseOrbit": EffectScenes.Orbit(component); break;
            case "CartoonFX.CFXR_Demo_RandomText": ParticleTextScene.RandomText((CartoonFX.CFXR_Demo_RandomText)component); break;
            case "CartoonFX.CFXR_ParticleText_Runtime": ParticleTextScene.Wire(component.gameObject); break;
            case "Main": WireMain(component); break;
        }
        var canvas = GameObject.Find("Canvas") ?? new GameObject("Canvas", typeof(Canvas));
        Placeholders.FillSerialized(component, canvas.transform, 0);
    }

    // The player's pointer: the scene's event system (Main's scene holds one) sends its events to
    // the object under it, whose event trigger hands them to the screen.
    static UnityEngine.EventSystems.PointerInputModule Pointer => UnityEngine.EventSystems.EventSystem.current?.currentInputModule as UnityEngine.EventSystems.PointerInputModule;

    // A guide's hint frame, which its overlay lets the pointer through.
    static readonly System.Reflection.FieldInfo HintRect = typeof(SoulsGame.Ui_Guide).GetField("_hintRect", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);

    // The engine hands a press to the topmost raycast target under the pointer. The prefabs here lay
    // out no screen, so a target covers what lies under it only where it stretches over its whole
    // screen (anchors 0,0 to 1,1: a fade's input lock, a guide's overlay, the mining game's end frame,
    // the expiry notice's panel):
    // then it covers all that is drawn before it, the screens below it (canvases by sorting order,
    // then in the order they opened) and what comes earlier in its own screen. An open guide's overlay
    // lets through what lies inside its hint frame. A unit of the room lies under every screen.
    // Gives the topmost covering target's path, or null.
    internal static string Cover(GameObject target)
    {
        string cover = null;
        var drawn = Engine.Roots().Select(r => r.GetComponent<Canvas>()).Where(c => c != null && c.gameObject.activeInHierarchy)
            .OrderBy(c => c.sortingOrder).SelectMany(c => c.GetComponentsInChildren<Transform>()).ToList();
        int at = drawn.IndexOf(target.transform);
        bool world = target.GetComponentInParent<Canvas>() == null;
        foreach (var t in world ? drawn : at < 0 ? new List<Transform>() : drawn.Skip(at + 1))
        {
            var g = t.GetComponent<Graphic>();
            if (t.IsChildOf(target.transform) || g == null || !g.isActiveAndEnabled || !g.raycastTarget
                || !(t is RectTransform r) || r.anchorMin != Vector2.zero || r.anchorMax != Vector2.one
                || t.GetComponentsInParent<CanvasGroup>().Any(group => !group.blocksRaycasts)) continue;
            var guide = t.root.GetComponent<SoulsGame.Ui_Guide>();
            var hint = guide == null ? null : HintRect.GetValue(guide) as RectTransform;
            if (hint != null && RectTransformUtility.RectangleContainsScreenPoint(hint, world ? Camera.main.WorldToScreenPoint(target.transform.position) : target.transform.position, null)) continue;
            cover = t.root.name + "/" + t.name;
        }
        return cover;
    }

    // A press held on a shown object (by name or path) until the release.
    // null: covered (logged).
    internal static bool? Press(string name)
    {
        var over = GameObject.Find(name);
        if (over == null || Pointer == null) return false;
        if (Cover(over) is string cover) { System.Console.WriteLine($"[press] {name} is covered by {cover}"); return null; }
        Pointer.PointerDown(over, over.transform.position);
        return true;
    }

    internal static bool Release(string name)
    {
        var over = GameObject.Find(name);
        Pointer?.PointerUp(over, over != null ? over.transform.position : Vector3.zero);
        return over != null;
    }

    // An item slot of the backpack (named by its item key) dragged onto a shown object (by name,
    // e.g. _dragSellArea, the sell area the drag shows beside a shop) and dropped there.
    internal static bool? DropItem(string item, string target)
    {
        var slot = System.Array.Find(Object.FindObjectsOfType<SoulsGame.UiComp_ItemSlot>(), s => s.ItemData is System.ValueTuple<SoulsGame.Save_Card, string> d && d.Item2 == item);
        if (slot == null || Pointer == null)
        {
            System.Console.WriteLine("[drop] the backpack's items: " + string.Join(", ", System.Array.ConvertAll(Object.FindObjectsOfType<SoulsGame.UiComp_ItemSlot>(), s => s.ItemData is System.ValueTuple<SoulsGame.Save_Card, string> d ? d.Item2 : "-")));
            return false;
        }
        if (Cover(slot.gameObject) is string cover) { System.Console.WriteLine($"[drop] {item} is covered by {cover}"); return null; }
        Pointer.PointerDown(slot.gameObject, slot.transform.position);
        Pointer.PointerMove(slot.gameObject, slot.transform.position);
        var over = GameObject.Find(target);
        var at = over != null ? over.transform.position : slot.transform.position;
        Pointer.PointerMove(over, at);
        Pointer.PointerUp(over, at);
        return over != null;
    }

    // A hand card of the battle screen (named by its object or its shown title) dragged onto a room
    // point and dropped there.
    internal static bool? DragCard(string name, Vector3 worldPoint)
    {
        var card = System.Array.Find(Object.FindObjectsOfType<SoulsGame.Ui_Battle_Card>(), c => c.name == name || c.titleText.text == name);
        if (card == null || Pointer == null) return false;
        if (Cover(card.gameObject) is string cover) { System.Console.WriteLine($"[drag] {name} is covered by {cover}"); return null; }
        Vector2 to = Camera.main.WorldToScreenPoint(worldPoint);
        Pointer.PointerDown(card.gameObject, card.transform.position);
        Pointer.PointerMove(null, to);
        Pointer.PointerUp(null, to);
        return true;
    }

    // The unit under a room point (world X,Y), as the engine's 2D physics raycaster on the room's
    // camera finds it: the first collider there whose object takes the pointer (a unit over the
    // floor's cells). null: none, or a screen covers it (logged).
    internal static GameObject UnitAt(Vector3 worldPoint, string what)
    {
        var hits = new List<UnityEngine.EventSystems.RaycastResult>();
        UnityEngine.EventSystems.EventSystem.current?.RaycastAll(new UnityEngine.EventSystems.PointerEventData(null) { position = Camera.main.WorldToScreenPoint(worldPoint) }, hits);
        var unit = hits.Select(h => UnityEngine.EventSystems.ExecuteEvents.GetEventHandler<UnityEngine.EventSystems.IPointerEnterHandler>(h.gameObject)).FirstOrDefault(g => g != null);
        if (unit == null) System.Console.WriteLine($"[{what}] no unit at {worldPoint}");
        else if (Cover(unit) is string cover) System.Console.WriteLine($"[{what}] {unit.name} is covered by {cover}");
        else return unit;
        return null;
    }

    // The pointer moved onto the unit at a room point (enter), off the one it was over (exit).
    internal static void Point(Vector3 worldPoint)
    {
        var unit = UnitAt(worldPoint, "point");
        Pointer?.PointerHover(unit, Camera.main.WorldToScreenPoint(worldPoint));
        if (unit != null) System.Console.WriteLine($"[point] {unit.name} at {worldPoint}");
    }

    // The unit at a room point clicked, or dragged from there to another point and released.
    internal static void PressUnit(Vector3 worldPoint, Vector3? to)
    {
        var unit = UnitAt(worldPoint, to == null ? "click" : "drag");
        if (unit == null || Pointer == null) return;
        Vector2 at = Camera.main.WorldToScreenPoint(to ?? worldPoint);
        Pointer.PointerDown(unit, Camera.main.WorldToScreenPoint(worldPoint));
        if (to != null) Pointer.PointerMove(null, at);
        Pointer.PointerUp(to == null ? unit : null, at);
        System.Console.WriteLine(to == null ? $"[click] {unit.name} at {worldPoint}" : $"[drag] {unit.name} to {to}");
    }

    // The game's first scene sets Main's test assets: the event text that the title's test button
    // plays (one of the event texts) and the test data, which a release scene leaves empty. Its
    // camera carries the 2D light (LightDark) with the room lights the world asks for by name, and
    // the camera follow (Game_CamMgr) with its starting state; its event system takes the pointer,
    // and the camera's 2D physics raycaster hands it the room's units under it.
    static void WireMain(Component main)
    {
        new GameObject("EventSystem", typeof(UnityEngine.EventSystems.EventSystem), typeof(UnityEngine.EventSystems.StandaloneInputModule));
        var cam = Camera.main.gameObject;
        cam.SetActive(false);
        cam.AddComponent<UnityEngine.EventSystems.Physics2DRaycaster>();
        // The game's 2D camera: orthographic, its rooms in pixel units (80 a cell).
        cam.GetComponent<Camera>().orthographic = true;
        cam.GetComponent<Camera>().orthographicSize = 360;
        var light = cam.AddComponent(Types.Find("CommonCode.LightDark"));
        JsonFields.Apply(light, Newtonsoft.Json.Linq.JObject.Parse(@"{ ""_lightCfgs"": [
            { ""_id"": ""dungeon"", ""_darkness"": 96, ""_exCharSight"": 1, ""_amb"": [0.7, 0.7, 0.8, 1], ""_ambPower"": 1 },
            { ""_id"": ""snow"", ""_darkness"": 32, ""_exCharSight"": 0.5, ""_amb"": [0.9, 0.95, 1, 1], ""_ambPower"": 1 },
            { ""_id"": ""volcano"", ""_darkness"": 64, ""_exCharSight"": 0.8, ""_amb"": [1, 0.7, 0.5, 1], ""_ambPower"": 1 } ] }"), cam);
        Placeholders.FillSerialized(light, cam.transform, 0);
        var follow = cam.AddComponent(Types.Find("SoulsGame.Game_CamMgr"));
        JsonFields.Apply(follow, Newtonsoft.Json.Linq.JObject.Parse(@"{ ""_defCamState"": [ { ""_tag"": ""normal"", ""_chaseOffset"": [0, 0, -10], ""_chaseFactorTo"": 0.04 } ] }"), cam);
        Placeholders.FillSerialized(follow, cam.transform, 0);
        cam.SetActive(true);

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
