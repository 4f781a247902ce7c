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
	
	
	#endregion
}
