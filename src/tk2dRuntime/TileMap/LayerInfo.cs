namespace tk2dRuntime.TileMap
{
	/// <summary>
	/// Layer Info
	/// Controls how a layer is rendered (and how it doesn't!)
	/// </summary>
	[System.Serializable]
	public class LayerInfo
	{
		public string name;
		public int hash = 0;
        public bool useColor = true;
        public bool generateCollider = true;
		public int unityLayer = 0;
		public int sortingOrder;
		/// <summary>
		/// Honoured only outside edit mode; the editor still builds meshes for this layer.
		/// </summary>
		public bool skipMeshGeneration = false;
		public UnityEngine.PhysicMaterial physicMaterial;
		public UnityEngine.PhysicsMaterial2D physicsMaterial2D;
		public float z = 0.1f;
		public string sortingLayerName = "";
	}
}
