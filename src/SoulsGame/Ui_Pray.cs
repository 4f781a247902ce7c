/*
 * Declares a UI class with no members, so it inherits all behavior from Ui_Generic.
 */
namespace SoulsGame
{
	public class Ui_Pray : Ui_Generic
	{
	}
}
