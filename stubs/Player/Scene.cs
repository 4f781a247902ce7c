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
        }
        var canvas = GameObject.Find("Canvas") ?? new GameObject("Canvas", typeof(Canvas));
        Placeholders.FillSerialized(component, canvas.transform, 0);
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
