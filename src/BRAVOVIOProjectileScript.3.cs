/*
 * Declares two inspector-editable float settings for the projectile component.
 */
using UnityEngine;

public partial class BRAVOVIOProjectileScript : MonoBehaviour {
	public float DefaultRadius = 1f;
	/// <summary>
	/// The inspector slider keeps SurfaceOffset between 0 and 1.
	/// </summary>
	[Range(0.0f, 1f)]
	public float SurfaceOffset = 0.15f;
}
