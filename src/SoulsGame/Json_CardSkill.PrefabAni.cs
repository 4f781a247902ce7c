/*
 * Loads a skill prefab named by the first cast-type entry, and lazily splits the ani text into
 * cached tokens.
 */
namespace SoulsGame
{
	public partial class Json_CardSkill
	{
		public Game_CardSkill rSkillPfb
		{
			get
			{
				if (UnityExtensions.IsEmpty<string>(rCastTypeData))
				{
					return null;
				}
				return UnityExtensions.LoadResource<Game_CardSkill>(rCastTypeData[0], "pfb/skills/", false);
			}
		}

		public string[] rAniData
		{
			get
			{
				// Splits only once; without ani text this returns null and checks again on every
				// call.
				if (_rtAniData == null && UnityExtensions.HasText(ani))
				{
					_rtAniData = UnityExtensions.SplitTrimmed(ani, ' ');
				}
				return _rtAniData;
			}
		}
	}
}
