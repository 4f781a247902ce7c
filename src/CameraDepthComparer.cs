/// <summary>
/// Orders UI cameras front to back (highest depth first), the order in which tk2dUIManager
/// raycasts through them.
/// </summary>
public sealed class CameraDepthComparer
{
	public static readonly CameraDepthComparer Default = new CameraDepthComparer();

	public int CompareDepth(tk2dUICamera a, tk2dUICamera b)
	{
		return b.CameraComponent.depth.CompareTo(a.CameraComponent.depth);
	}
}
