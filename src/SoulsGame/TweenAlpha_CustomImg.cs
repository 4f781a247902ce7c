/*
 * Fades a sibling Game_Fx_FrameImg by setting its Alpha to a lerp between _from and _to, driven by
 * the base tween's CurveValue.
 */
using UnityEngine;

namespace SoulsGame {

[RequireComponent(typeof(Game_Fx_FrameImg))]
public class TweenAlpha_CustomImg : CommonCode.Tween {
    Game_Fx_FrameImg frameImg;

    protected override void SetupTween () {
        frameImg = GetComponent<Game_Fx_FrameImg>();
    }

    [SerializeField] float _from = 1f;
    [SerializeField] float _to = 1f;

    protected override void ApplyTween () {
        float alpha = UnityExtensions.Lerp(_from, _to, CurveValue);
        frameImg.Alpha = alpha;
    }

    private void Start () {
        // Sets the alpha once at Start, from the current CurveValue.
        ApplyTween();
    }
}
}
