using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu("2D Toolkit/Sprite/tk2dSpriteAttachPoint")]
/// <summary>
/// Sprite Attach Point 
/// </summary>
[ExecuteInEditMode]
public partial class tk2dSpriteAttachPoint : MonoBehaviour
{
	/// <summary>
	/// Private and unserialized, so Unity leaves it null after a scene load.
	/// </summary>
	tk2dBaseSprite attachedSprite; // renderercache
	
	/// <summary>
	/// Set this flag to true to enable activation and deactivation of attach points when they appear and dissapear.
	/// </summary>
	public bool DeactivateUnused = false;
	
	/// <summary>
	/// A list of all spawned attached points
	/// </summary>
	public List<Transform> AttachTransforms = new List<Transform>();
	
	/// <summary>
	/// Static, so every attach point component shares this one 32-entry array.
	/// </summary>
	private static bool[] activeFlags = new bool[32];
	/// <summary>
	/// Keyed by Transform, so each marker holds at most one cached name.
	/// </summary>
	private Dictionary<Transform, string> nameCache = new Dictionary<Transform, string>();
}
