using UnityEngine;

public partial class tk2dUIMask : MonoBehaviour {
	
	#region Private properties
	
	/// <summary>
	/// The mesh filter on this object, looked up once and cached.
	/// </summary>
	private MeshFilter CachedMeshFilter
	{
		get
		{
			// Unity's overloaded == treats destroyed components as null, so a missing or removed
			// filter is looked up again.
			if (cachedMeshFilter == null)
				cachedMeshFilter = GetComponent<MeshFilter>();
			return cachedMeshFilter;
		}
	}
	
	/// <summary>
	/// The box collider on this object, looked up once and cached.
	/// </summary>
	private BoxCollider CachedBoxCollider
	{
		get
		{
			// A missing or destroyed collider is looked up again on each access.
			if (boxCollider == null)
				boxCollider = GetComponent<BoxCollider>();
			return boxCollider;
		}
	}
	
	#endregion
}
