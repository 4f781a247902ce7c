/*
 * Casting a card bundles owner, card and direction into a context, then flies the card directly
 * or, when its skill supplies fly parameters, through those parameters.
 */
using UnityEngine;

namespace SoulsGame
{
	public partial class Game_CastObj_FlyDelay : Game_CastObj_Fly
	{
		public override void ProcessCardCast(
			Save_Card card,
			Vector3 direction)
		{
			CardFlyContext obj = new CardFlyContext();
			obj.Owner = this;
			obj.card = card;
			obj.Direction = direction;
			string[] array = obj.card._cardSkill.GetFlyParams();
			// Only a null array selects direct flight; an empty array still goes through
			// FlyWithParams.
			if (array == null)
			{
				base.FlyDirect(obj.card, obj.Direction);
			}
			else
			{
				FlyWithParams(obj.Direction, array, obj.LaunchCard);
			}
		}
	}
}
