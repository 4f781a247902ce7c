// Stand-in for UnityEngine.UI.ILayoutElement: the preferred size a layout reads from an element.
namespace UnityEngine.UI
{
    public interface ILayoutElement
    {
        float preferredWidth { get; }
        float preferredHeight { get; }
    }
}
