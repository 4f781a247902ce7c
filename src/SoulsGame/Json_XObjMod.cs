/*
 * Serializable modifier record: order, target and base ModType, value, and rate flag.
 */
namespace SoulsGame
{
	[System.Serializable]
	public struct Json_XObjMod
	{
		public int _modOrder;
		public ModType _modType;
		public ModType _baseType;
		public float _opVal;
		public bool _isRateVal;
	}
}
