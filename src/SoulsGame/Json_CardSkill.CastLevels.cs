/*
 * Caches comma-split cast types and derives the top level from data.
 */
namespace SoulsGame
{
	public partial class Json_CardSkill
	{
		public string[] rCastTypeData
		{
			get
			{
				if (_castTypeData == null)
				{
					_castTypeData = UnityExtensions.SplitTrimmed(castType, ',');
				}
				return _castTypeData;
			}
		}

		/// <summary>
		/// Last index of data; empty data gives -1.
		/// </summary>
		public int rMaxLv => data.Length - 1;
	}
}
