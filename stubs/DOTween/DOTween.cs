// Stand-in for DOTween (DG.Tweening), the tween library: tweens run in the stand-in player loop.
// (Members are added as the game's callers need them.)
namespace DG.Tweening
{
    public enum Ease { Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic, InQuart, OutQuart, InOutQuart, InQuint, OutQuint, InOutQuint, InExpo, OutExpo, InOutExpo, InCirc, OutCirc, InOutCirc, InElastic, OutElastic, InOutElastic, InBack, OutBack, InOutBack, InBounce, OutBounce, InOutBounce, Flash, InFlash, OutFlash, InOutFlash, INTERNAL_Zero, INTERNAL_Custom }
}
namespace DG.Tweening.Core { public delegate T DOGetter<out T>(); public delegate void DOSetter<in T>(T pNewValue); }
namespace DG.Tweening.Plugins.Options { public struct NoOptions { } }
namespace DG.Tweening.Plugins.Core.PathCore { public enum ConnectionType { Linear, CatmullRom } }
namespace DG.Tweening.Plugins.Core { public interface ITweenPlugin { } }
namespace DG.Tweening.Plugins { public static class PluginsManagerStandIn { } }
namespace DG { public static class DGStandIn { } }
