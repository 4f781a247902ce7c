// Stand-in for DOTween's (DG.Tweening) uGUI module: the 3D anchored-position tween of a
// RectTransform, called by the story screen. Its target is the RectTransform, as for DOAnchorPos.
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTweenModuleUIAnchor3D
    {
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOAnchorPos3D(this RectTransform target, Vector3 endValue, float duration, bool snapping = false)
            => DOTween.To(() => target.anchoredPosition3D, v => target.anchoredPosition3D = snapping ? new Vector3(Mathf.Round(v.x), Mathf.Round(v.y), Mathf.Round(v.z)) : v, endValue, duration).Target(target);
    }
}
