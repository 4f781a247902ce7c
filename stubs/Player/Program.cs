// The stand-in for the Unity player. It does the host's part and no more: an empty scene with a
// Main Camera, the named start component on a new GameObject (its scene-wired fields filled as a
// scene would fill them), then frames of the player loop. Inputs and handler calls can be
// scheduled by frame; what the UI's texts show is printed whenever it changes, and the screens
// (top-level canvases) with their buttons when they open, change or close.
//
//   dotnet run --project stubs/Player -- <StartComponent> [--frames N] [--key FRAME:KeyCode]
//       [--press FRAME:KeyCode] [--release FRAME:KeyCode] [--call FRAME:Type.Method[:arg]]
//       [--click FRAME:ButtonObjectName[@N|@TEXT]] [--type FRAME:InputFieldObjectName:text]
//       [--drag FRAME:CardObjectName:X,Y] [--drag FRAME:X0,Y0:X,Y] [--point FRAME:X,Y] [--click FRAME:X,Y]
//       [--drop FRAME:ItemKey:ObjectName] [--mouse FRAME:DX,DY] [--wheel FRAME:D] [--objects]
//
// --press and --release hold a key (or mouse button) down over frames, or the pointer on a named
// object; --key taps it; --type enters a text into an input field; --drag drags a hand card of the
// battle screen onto a point of the room (world X,Y) and drops it there, or, with a room point X0,Y0
// in place of the card, the unit there (found as the camera's 2D physics raycaster finds it) and lets
// go at X,Y; --point moves the pointer onto the unit at a room point (off the one it was on), --click
// with a room point clicks the unit there; --drop drags a backpack
// item onto a named object; --mouse moves the mouse in that frame (the Mouse X and Mouse Y axes) and
// --wheel turns its wheel (Mouse ScrollWheel). The pointer's events go through the scene's event system. With
// --objects, the scene's top-level objects are printed when they appear or go (spawned
// effects, projectiles); the labels of an immediate-mode GUI are printed when they change.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;

static class Program
{
    static int Main(string[] args)
    {
        if (args.Length == 0)
        {
            Console.Error.WriteLine("usage: Player <StartComponent> [--frames N] [--key FRAME:KeyCode] [--press FRAME:KeyCode] [--release FRAME:KeyCode] [--call FRAME:Type.Method[:arg]] [--click FRAME:ObjectName] [--type FRAME:ObjectName:text] [--drag FRAME:CardName:X,Y] [--drag FRAME:X0,Y0:X,Y] [--point FRAME:X,Y] [--click FRAME:X,Y] [--drop FRAME:ItemKey:ObjectName] [--mouse FRAME:DX,DY] [--wheel FRAME:D] [--objects]");
            return 2;
        }
        string start = args[0];
        int frames = 600;
        bool objects = false;
        var actions = new List<(int frame, string what, string value)>();
        for (int i = 1; i < args.Length; i++)
        {
            string a = args[i], v = i + 1 < args.Length ? args[i + 1] : "";
            switch (a)
            {
                case "--frames": frames = int.Parse(v); i++; break;
                case "--objects": objects = true; break;
                case "--key": case "--press": case "--release": case "--call": case "--click": case "--type": case "--drag": case "--drop": case "--mouse": case "--wheel": case "--point":
                    int colon = v.IndexOf(':');
                    actions.Add((int.Parse(v.Substring(0, colon)), a, v.Substring(colon + 1))); i++; break;
                default: Console.Error.WriteLine("unknown option " + a); return 2;
            }
        }

        Application.DataRoot = Environment.GetEnvironmentVariable("STANDIN_DATA_PATH") ?? Path.Combine(Directory.GetCurrentDirectory(), ".player-data");
        PlayerPrefs.FilePath = Path.Combine(Application.DataRoot, "playerprefs.json");

        var type = Types.Find(start);
        if (type == null || !typeof(MonoBehaviour).IsAssignableFrom(type))
        {
            Console.Error.WriteLine($"no component named {start}");
            return 2;
        }

        // Unity's new scene: a Main Camera.
        var cam = new GameObject("Main Camera");
        cam.tag = "MainCamera";
        cam.transform.position = new Vector3(0, 1, -10);
        cam.AddComponent<Camera>();
        cam.AddComponent<AudioListener>();

        // The start component, on an inactive object until the scene has wired it.
        var host = new GameObject(type.Name);
        host.SetActive(false);
        var component = host.AddComponent(type);
        Scene.Wire(component);
        var screens = Screens();
        host.SetActive(true);

        var shown = new Dictionary<Text, string>();
        var roots = new Dictionary<GameObject, string>();
        string gui = "";
        var heard = new Dictionary<AudioSource, string>();
        for (int f = 1; f <= frames && !Application.HasQuit; f++)
        {
            foreach (var (frame, what, value) in actions.Where(x => x.frame == f)) Act(what, value);
            Engine.Frame();
            foreach (var text in UnityEngine.Object.FindObjectsOfType<Text>())
            {
                if (shown.TryGetValue(text, out var old) ? old == text.text : text.text.Length == 0) continue;
                shown[text] = text.text;
                Console.WriteLine($"[frame {f}] {text.name}: {text.text}");
            }
            // Music: a source's clip as it starts or stops, and its volume as it fades.
            foreach (var src in UnityEngine.Object.FindObjectsOfType<AudioSource>())
            {
                string now = src.isPlaying ? src.clip.name + (src.volume <= 0.001f ? " silent" : src.volume >= 0.999f ? "" : " fading") : "stopped";
                if (heard.TryGetValue(src, out var was) ? was == now : now == "stopped") continue;
                heard[src] = now;
                Console.WriteLine($"[frame {f}] {src.name}: {now}");
            }
            var nowScreens = Screens();
            foreach (var (go, buttons) in nowScreens.Where(x => !screens.TryGetValue(x.Key, out var was) || was != x.Value))
                Console.WriteLine($"[frame {f}] screen {go.name}" + (buttons.Length > 0 ? $", buttons: {buttons}" : ""));
            foreach (var gone in screens.Keys.Where(g => !nowScreens.ContainsKey(g)))
                Console.WriteLine($"[frame {f}] screen {gone.name} closed");
            screens = nowScreens;
            if (string.Join(" | ", GUI.Labels) is var labels && labels != gui && labels.Length > 0)
                Console.WriteLine($"[frame {f}] GUI: {gui = labels}");
            if (objects)
            {
                var now = Engine.Roots().ToDictionary(g => g, g => g.name);
                foreach (var go in now.Keys.Where(g => !roots.ContainsKey(g))) Console.WriteLine($"[frame {f}] + {go.name} at {go.transform.position}");
                foreach (var gone in roots.Where(r => !now.ContainsKey(r.Key))) Console.WriteLine($"[frame {f}] - {gone.Value}");
                roots = now;
            }
        }
        PlayerPrefs.Save();
        Console.WriteLine($"{Time.frameCount} frames, {Time.time:F2} s of game time, {Engine.ErrorCount} errors logged");
        return 0;
    }

    // The screens shown: the top-level canvases that are active, with their active buttons.
    static Dictionary<GameObject, string> Screens() => UnityEngine.Object.FindObjectsOfType<Canvas>()
        .Where(c => c.transform.parent == null)
        .ToDictionary(c => c.gameObject, c => string.Join(", ", c.GetComponentsInChildren<Button>().Select(b => b.name)));

    // A --call argument as a parameter's type: a GameObject one takes a shown object by its name or path, else one
    // of the scene's prefabs (null: none); another type one that the text converts to, else it throws.
    static object Arg(string arg, Type type) => type == typeof(GameObject)
        ? GameObject.Find(arg) ?? EffectScenes.PrefabNamed(arg)
        : Convert.ChangeType(arg, type, System.Globalization.CultureInfo.InvariantCulture);

    static bool IsBadArg(Exception e) => e is InvalidCastException || e is FormatException || e is OverflowException;

    // Whether a --call argument converts to a parameter's type.
    static bool Converts(string arg, Type type)
    {
        try { return Arg(arg, type) != null; }
        catch (Exception e) when (IsBadArg(e)) { return false; }
    }

    // A room point, world X,Y; null when the value is none.
    static Vector3? Point(string value)
    {
        var xy = value.Split(',');
        return xy.Length == 2 && float.TryParse(xy[0], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var x)
            && float.TryParse(xy[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var y) ? new Vector3(x, y, 0) : null;
    }

    static void Act(string what, string value)
    {
        switch (what)
        {
            case "--key":
                Input.TapKey((KeyCode)Enum.Parse(typeof(KeyCode), value, true));
                Console.WriteLine($"[input] {value}");
                break;
            // A value that names no key names a shown object: the pointer is pressed on it.
            case "--press" when !Enum.TryParse<KeyCode>(value, true, out _):
                if (Scene.Press(value) is bool pressed) Console.WriteLine(pressed ? $"[press] {value}" : $"[press] no shown object {value}");
                break;
            case "--release" when !Enum.TryParse<KeyCode>(value, true, out _):
                Console.WriteLine(Scene.Release(value) ? $"[release] {value}" : $"[release] not over {value}");
                break;
            case "--press":
                Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), value, true));
                Console.WriteLine($"[input] {value} down");
                break;
            case "--release":
                Input.ReleaseKey((KeyCode)Enum.Parse(typeof(KeyCode), value, true));
                Console.WriteLine($"[input] {value} up");
                break;
            case "--click" when Point(value) is Vector3 unit:
                Scene.PressUnit(unit, null);
                break;
            case "--point":
                if (Point(value) is Vector3 over) Scene.Point(over); else Console.WriteLine($"[point] needs X,Y, got {value}");
                break;
            case "--click":
                // NAME@N: the Nth (from 0) shown button of that name, e.g. one of a map's nodes;
                // NAME@TEXT: the shown button of that name that shows the text (a map node), else the one
                // beside a text that reads TEXT (a shop slot's buy button).
                var at = value.LastIndexOf('@');
                var named = at < 0 ? null : UnityEngine.Object.FindObjectsOfType<Button>().Where(b => b.name == value.Substring(0, at)).Select(b => b.gameObject);
                bool Shows(Transform t) => t.GetComponentsInChildren<Text>().Any(x => x.text == value.Substring(at + 1));
                var go = at < 0 ? GameObject.Find(value) : int.TryParse(value.Substring(at + 1), out var nth) ? named.ElementAtOrDefault(nth)
                    : named.FirstOrDefault(b => Shows(b.transform)) ?? named.FirstOrDefault(b => Shows(b.transform.parent));
                var button = go != null ? go.GetComponent<Button>() : null;
                // A pointer reaches a button through its graphics: one whose graphics all ignore rays takes no click.
                var graphics = button != null ? button.GetComponentsInChildren<Graphic>() : null;
                if (button == null) Console.WriteLine($"[click] no button {value}");
                else if (graphics.Length > 0 && !graphics.Any(g => g.raycastTarget)) Console.WriteLine($"[click] {value} takes no pointer");
                else if (Scene.Cover(go) is string cover) Console.WriteLine($"[click] {value} is covered by {cover}");
                else button.Press();
                break;
            case "--type":
                var typed = value.Split(new[] { ':' }, 2);
                var fieldObject = GameObject.Find(typed[0]);
                var field = fieldObject != null ? fieldObject.GetComponent<InputField>() : null;
                if (field == null) Console.WriteLine($"[type] no input field {typed[0]}");
                else { field.text = typed.Length > 1 ? typed[1] : ""; Console.WriteLine($"[type] {typed[0]}: {field.text}"); }
                break;
            case "--drop":
                var dropped = value.Split(':');
                var drop = dropped.Length == 2 ? Scene.DropItem(dropped[0], dropped[1]) : false;
                if (drop != null) Console.WriteLine(drop.Value ? $"[drop] {dropped[0]} on {dropped[1]}" : $"[drop] no backpack item or shown object {value}");
                break;
            case "--drag":
                var dragged = value.Split(':');
                if (!(dragged.Length > 1 && Point(dragged[1]) is Vector3 to)) { Console.WriteLine($"[drag] needs NAME:X,Y, got {value}"); break; }
                if (Point(dragged[0]) is Vector3 from) Scene.PressUnit(from, to);
                else if (Scene.DragCard(dragged[0], to) is bool moved) Console.WriteLine(moved ? $"[drag] {dragged[0]} to {to}" : $"[drag] no hand card {dragged[0]}");
                break;
            case "--mouse":
                // The mouse's motion in this frame: its axes and the pointer moved by as many pixels;
                // the next frame it rests.
                var d = value.Split(',').Select(x => float.Parse(x, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
                Input.SetAxis("Mouse X", d[0]);
                Input.SetAxis("Mouse Y", d[1]);
                Input.mousePosition += new Vector3(d[0], d[1], 0);
                Engine.FrameEnded += Rest;
                static void Rest() { Input.SetAxis("Mouse X", 0); Input.SetAxis("Mouse Y", 0); Engine.FrameEnded -= Rest; }
                Console.WriteLine($"[input] mouse moved {value}");
                break;
            case "--wheel":
                // The wheel's turn in this frame (the engine's input clears it at the frame's end).
                Input.SetAxis("Mouse ScrollWheel", float.Parse(value, System.Globalization.CultureInfo.InvariantCulture));
                Input.mouseScrollDelta = new Vector2(0, Input.GetAxis("Mouse ScrollWheel"));
                Console.WriteLine($"[input] wheel {value}");
                break;
            case "--call":
                var parts = value.Split(new[] { ':' }, 2);
                int dot = parts[0].LastIndexOf('.');
                var t = Types.Find(parts[0].Substring(0, dot));
                var target = t == null ? null : UnityEngine.Object.FindObjectOfType(t);
                var handlers = t?.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Where(x => x.Name == parts[0].Substring(dot + 1)).ToArray();
                if (handlers == null || handlers.Length == 0) { Console.WriteLine($"[call] no handler {parts[0]}"); break; }
                // An overloaded name calls the one overload that the argument (none or one) fits: it converts to the
                // first parameter, and the parameters past it have defaults.
                var fitting = handlers.Length == 1 ? handlers : handlers.Where(x => x.GetParameters() is var xs && xs.Skip(parts.Length - 1).All(p => p.HasDefaultValue)
                    && (parts.Length == 1 || xs.Length > 0 && Converts(parts[1], xs[0].ParameterType))).ToArray();
                if (fitting.Length != 1) { Console.WriteLine($"[call] {parts[0]}: {fitting.Length} of its {handlers.Length} overloads fit, none is called"); break; }
                var m = fitting[0];
                if (!m.IsStatic && target == null) { Console.WriteLine($"[call] no live {t.Name} for {parts[0]}"); break; }
                var ps = m.GetParameters();
                string arg = parts.Length > 1 ? parts[1] : "";
                object[] callArgs = ps.Length == 0 ? null : new object[ps.Length];
                // The argument goes to the first parameter (with none given, one with a default keeps it); the others
                // keep their defaults.
                try { if (ps.Length > 0) callArgs[0] = parts.Length == 1 && ps[0].HasDefaultValue ? ps[0].DefaultValue : Arg(arg, ps[0].ParameterType); }
                catch (Exception e) when (IsBadArg(e)) { Console.WriteLine($"[call] {parts[0]}: '{arg}' is no {ps[0].ParameterType.Name}"); break; }
                if (ps.Length > 0 && ps[0].ParameterType == typeof(GameObject) && callArgs[0] == null) { Console.WriteLine($"[call] {parts[0]}: no shown object or prefab {arg}"); break; }
                for (int i = 1; i < ps.Length; i++) callArgs[i] = ps[i].HasDefaultValue ? ps[i].DefaultValue : null;
                Console.WriteLine($"[call] {parts[0]}");
                try
                {
                    // An object handed back is named with its id, which tells copies of one name apart.
                    if (m.Invoke(m.IsStatic ? null : target, callArgs) is UnityEngine.Object o && o != null) Console.WriteLine($"[call] {parts[0]} returned {o.name} (id {o.GetInstanceID()})");
                }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
                break;
        }
    }
}
