// What the effect packs' demo scenes hold around their start component, as Scene.Wire's cases:
// blank placeholder prefabs (named objects with the components the demo reads), a wall or ground
// collider in front of the camera for clicks and rays to hit, and the pointer resting at the
// centre of the screen. Fields are set by name, as the scene file would set them.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;

static class EffectScenes
{
    static readonly System.Collections.Generic.List<GameObject> built = new System.Collections.Generic.List<GameObject>();

    static GameObject Prefab(string name, params string[] components)
    {
        var prefab = Prefabs.Build(new JObject { ["name"] = name, ["components"] = new JArray(components.Select(c => new JObject { ["$type"] = c })) }, name);
        built.Add(prefab);
        return prefab;
    }

    // A prefab of the scene by its name (a handler's GameObject argument, e.g. the pool's prefab).
    internal static GameObject PrefabNamed(string name) => built.Find(p => p.name == name);

    static GameObject[] Prefabs3(string name, params string[] components) =>
        Enumerable.Range(1, 3).Select(i => Prefab(name + " " + i, components)).ToArray();

    static void Set(object target, string field, object value) => target.GetType().GetField(field).SetValue(target, value);
    static object Get(object target, string field) => target.GetType().GetField(field).GetValue(target);

    // A wall facing the camera, so clicks at the screen centre hit something.
    static void Wall(float z)
    {
        var wall = new GameObject("Wall");
        wall.transform.position = new Vector3(0, 1, z);
        wall.AddComponent<BoxCollider>().size = new Vector3(40, 40, 1);
        Input.mousePosition = new Vector3(Screen.width / 2f, Screen.height / 2f, 0);
    }

    // The Magic demo's destructible target: a crate between the camera and the wall.
    internal static void Crate(float z)
    {
        var crate = new GameObject("Crate") { tag = "Destructible" };
        crate.transform.position = new Vector3(0, 1, z);
        crate.AddComponent<BoxCollider>().size = new Vector3(2, 2, 2);
    }

    static GameObject Canvas() => GameObject.Find("Canvas") ?? new GameObject("Canvas", typeof(Canvas));

    static Text Label(string name, Transform parent)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        return go.AddComponent<Text>();
    }

    // The legacy demo: its effects are its children (looping systems), the ground a collider.
    internal static void LegacyDemo(Component demo)
    {
        foreach (var n in new[] { "CFX Fire", "CFX Smoke", "CFX Sparks" })
        {
            var fx = new GameObject(n);
            fx.transform.SetParent(demo.transform, false);
            var main = fx.AddComponent<ParticleSystem>().main;
            main.loop = true;
            fx.SetActive(false);
        }
        Wall(5);
        Set(demo, "GroundCollider", GameObject.Find("Wall").GetComponent<Collider>());
    }

    internal static void SpawnSystem(Component pool)
    {
        // Each effect plays 1 s (particles living 0.5 s), then its pooled copy turns itself off for reuse.
        var prefabs = Prefabs3("Pooled Effect", "ParticleSystem", "CFX_AutoDestructShuriken");
        foreach (var p in prefabs)
        {
            var main = p.GetComponent<ParticleSystem>().main;
            main.loop = false;
            main.duration = 1f;
            main.startLifetime = 0.5f;
        }
        Set(pool, "prefabs", prefabs);
        Set(pool, "preloadCounts", new[] { 2, 2, 2 });
        Set(pool, "UseRoundRobin", true);
        Set(pool, "AutoExpandPool", true);
    }

    // The turret scene: its spawn point (the muzzle, a child that turns with the turret's aim) and
    // projectile prefabs that carry the pack's ParticleCollisionInstance: each shoots one particle
    // along its forward that dies on the first collider it meets, where the hit effect is spawned.
    internal static void Turret(Component demo)
    {
        Wall(10);
        Set(demo, "MainCamera", Camera.main);
        Set(demo, "RayDistance", 100f);
        var muzzle = new GameObject("SpawnPoint");
        muzzle.transform.SetParent(demo.transform, false);
        muzzle.transform.localPosition = new Vector3(0, 0, 1);
        Set(demo, "SpawnPoint", muzzle);
        var projectiles = Prefabs3("Projectile", "ParticleSystem", "ParticleCollisionInstance");
        foreach (var p in projectiles)
        {
            var ps = p.GetComponent<ParticleSystem>();
            var main = ps.main;
            main.loop = false;
            main.startSpeed = 20f;
            main.startLifetime = 2f;
            var emission = ps.emission;
            emission.rateOverTime = 0f;
            emission.SetBursts(new[] { new ParticleSystem.Burst(0f, 1) });
            var collision = ps.collision;
            collision.enabled = true;
            collision.type = ParticleSystemCollisionType.World;
            collision.lifetimeLoss = 1f;
            collision.sendCollisionMessages = true;
            var hit = p.GetComponent("ParticleCollisionInstance");
            Set(hit, "Prefabs", new[] { Prefab(p.name + " Hit", "ParticleSystem") });
            Set(hit, "DetachSpawned", true);
        }
        Set(demo, "Prefabs", projectiles);
        var shot = demo.gameObject.AddComponent<Animation>();
        shot.clip = new AnimationClip { name = "Shot" };
        Set(demo, "ShotAnimation", shot);
    }

    internal static void MouseBeam(Component demo)
    {
        Wall(10);
        Set(demo, "SpellPrefabs", Prefabs3("Beam", "LineRenderer"));
        Set(demo, "startPrefabs", Prefabs3("Beam Start"));
        Set(demo, "endPrefabs", Prefabs3("Beam End"));
        var canvas = Canvas().transform;
        Set(demo, "nameLabel", Label("Beam Name", canvas));
        foreach (var (field, handler, max) in new[] { ("offsetSlider", "OnOffsetSliderUpdated", 3f), ("scrollSpeedSlider", "ReadWidthFromSlider", 10f) })
        {
            var slider = new GameObject(field).AddComponent<Slider>();
            slider.transform.SetParent(canvas, false);
            slider.maxValue = max;
            var m = demo.GetType().GetMethod(handler);
            slider.onValueChanged.AddListener(_ => m.Invoke(demo, null));
            Set(demo, field, slider);
        }
    }

    internal static void StaticBeam(Component beam)
    {
        Wall(10);
        Set(beam, "BeamPrefab", Prefab("Beam", "LineRenderer"));
        Set(beam, "StartEffectPrefab", Prefab("Beam Start"));
        Set(beam, "EndEffectPrefab", Prefab("Beam End"));
    }

    // A launcher scene: the launcher (its object named as the HUD looks it up), projectile
    // prefabs with their trail and hit effects, and the HUD with its title text.
    internal static void Launcher(Component launcher, string projectileScript, string trailField, string prefabsField, string hudScript, string hudField, string titleField)
    {
        Wall(20);
        var projectiles = Prefabs3("Projectile", "ParticleSystem", "Rigidbody", "SphereCollider", projectileScript);
        foreach (var p in projectiles)
        {
            var script = p.GetComponent(projectileScript);
            Set(script, trailField, Prefab(p.name + " Trail", "ParticleSystem"));
        }
        Set(launcher, prefabsField, projectiles);
        var canvas = Canvas().transform;
        var title = new GameObject("Projectile Title");
        title.transform.SetParent(canvas, false);
        Label("Text", title.transform);
        var hudObject = new GameObject("Hud");
        hudObject.SetActive(false);
        var hud = hudObject.AddComponent(Types.Find(hudScript));
        Set(hud, titleField, title);
        hudObject.SetActive(true);
        Set(launcher, hudField, hud);
    }

    // An orbit camera's scene: the target it circles at the origin. The camera's turn and distance
    // are printed as it comes to rest after a drag or a wheel turn.
    internal static void Orbit(Component orbit)
    {
        Set(orbit, "Target", new GameObject("Target").transform);
        const System.Reflection.BindingFlags own = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic;
        var turning = new[] { "yawVelocity", "pitchVelocity" }.Select(f => orbit.GetType().GetField(f, own)).ToArray();
        string shown = "";
        Engine.FrameEnded += () =>
        {
            if (!orbit || turning.Any(f => Mathf.Abs((float)f.GetValue(orbit)) > 0.01f)) return;
            var t = orbit.transform;
            var now = $"yaw {t.eulerAngles.y:F0}, pitch {t.eulerAngles.x:F0}, distance {t.position.magnitude:F1}";
            if (now != shown) Console.WriteLine($"[frame {Time.frameCount}] {orbit.name} at rest: {shown = now}");
        };
    }

    // The click-to-spawn scene: the effect library, the canvas manager with its labels, and the
    // previous/next buttons (their onClick calls PEButtonScript.OnButtonClicked).
    internal static void EffectLibrary(Component manager)
    {
        Wall(5);
        var library = new GameObject("ParticleEffectsLibrary");
        library.SetActive(false);
        var lib = library.AddComponent(Types.Find("ParticleEffectsLibrary"));
        Set(lib, "Prefabs", Prefabs3("Effect"));
        Set(lib, "SpawnOffsets", new[] { Vector3.zero, Vector3.up, Vector3.zero });
        Set(lib, "Lifetimes", new[] { 0f, 2f, 2f });
        library.SetActive(true);
        var canvas = Canvas().transform;
        Set(manager, "EffectNameText", Label("Effect Name", canvas));
        Set(manager, "ToolTipText", Label("Tool Tip", canvas));
        var directions = Types.Find("CycleDirection");
        foreach (var name in new[] { "Previous", "Next" })
        {
            var go = new GameObject(name);
            go.transform.SetParent(canvas, false);
            var button = go.AddComponent<Button>();
            var pe = go.AddComponent(Types.Find("PEButtonScript"));
            Set(pe, "direction", Enum.Parse(directions, name));
            var click = pe.GetType().GetMethod("OnButtonClicked");
            button.onClick.AddListener(() => click.Invoke(pe, null));
        }
    }
}

static class ParticleTextScene
{
    // The particle text as its prefab holds it: a root system that plays its children, the model
    // letter as child 0 (one particle a play; its own renderer off, the runtime turns on the copies'),
    // and the font asset of Resources/. The letters shown are printed as they change.
    internal static CartoonFX.CFXR_ParticleText_Runtime Wire(GameObject go)
    {
        var model = new GameObject("Letter Model");
        model.transform.SetParent(go.transform, false);
        foreach (var ps in new[] { go.GetComponent<ParticleSystem>() ?? go.AddComponent<ParticleSystem>(), model.AddComponent<ParticleSystem>() })
        {
            var main = ps.main;
            main.loop = false;
            main.startLifetime = 1f;
            var emission = ps.emission;
            emission.rateOverTime = 0f;
        }
        model.GetComponent<ParticleSystem>().emission.SetBursts(new[] { new ParticleSystem.Burst(0f, 1) });
        model.AddComponent<ParticleSystemRenderer>().enabled = false;
        var text = go.GetComponent<CartoonFX.CFXR_ParticleText_Runtime>() ?? go.AddComponent<CartoonFX.CFXR_ParticleText_Runtime>();
        text.FontAsset = Resources.Load<CartoonFX.CFXR_ParticleTextFontAsset>("ParticleTextFont");
        string shown = "\"\", 0 hidden";
        Engine.FrameEnded += () =>
        {
            if (!text) return;
            var letters = Enumerable.Range(1, text.transform.childCount - 1).Select(i => text.transform.GetChild(i).gameObject).ToArray();
            var now = $"\"{string.Concat(letters.Where(l => l.activeSelf).Select(l => l.name))}\", {letters.Count(l => !l.activeSelf)} hidden";
            if (now != shown) Console.WriteLine($"[frame {Time.frameCount}] {go.name}: {shown = now}");
        };
        return text;
    }

    // The random-text demo's scene: the particle text that it fills and plays.
    internal static void RandomText(CartoonFX.CFXR_Demo_RandomText demo)
    {
        var go = new GameObject("Particle Text");
        go.SetActive(false);
        demo.TextRenderer = Wire(go);
        demo.TextEffect = go.GetComponent<ParticleSystem>();
        go.SetActive(true);
    }
}
