/*
 * Adds two methods that each return the localized form of _name.
 */
namespace SoulsGame
{
	public partial class Json_Item : IIndexed
	{
		public string Name2()
		{
			return UnityExtensions.Localize( _name );
		}
		public string DisplayName3()
		{
			return UnityExtensions.Localize( _name );
		}
	}
}
