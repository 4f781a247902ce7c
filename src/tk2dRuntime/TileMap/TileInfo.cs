namespace tk2dRuntime.TileMap
{
	/// <summary>
	/// TileInfo
	/// Lets you tag each tile and access the tag at runtime
	/// </summary>
	[System.Serializable]
	public class TileInfo
	{
		public int intVal = 0;
        public float floatVal = 0.0f;
		public string stringVal = "";
		
		public bool enablePrefabOffset = false;
	}
}
