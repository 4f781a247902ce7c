/*
 * Spawns a group of child cast objects around the caster, laid out by the string array in the
 * skill instance's extra data. init keeps the caster and starts SpawnGroup. SpawnGroup reads a
 * layout mode from entry 1 and a spawn interval from entry 2, then turns each remaining entry into
 * one child. Each child is given the same skill instance, this object's skip list and its OnCast
 * and OnBlock handlers, so the children's hits report through the group. The "_dir" modes pass the
 * child a direction; the others pass its spawn position.
 */
using System.Collections;
using UnityEngine;

namespace SoulsGame
{
	//组合体
	public class Game_CastObj_Grp : Game_CastObj
	{
		//-----------------------------------------------------------------------

		public override void Init(Save_Card cardData_, Vector3 dir_)
		{


		}

		//-----------------------------------------------------------------------

		public override void init(Game_XSkill_Inst skillInst_, Vector3 dir_)
		{
			// Kept in the field so that OnDestroy can give it back.
			caster = skillInst_.rCaster.Release(true);
			GameFlow.PoolRecycler.Register(gameObject);
			var exDataLine = skillInst_.rExData;
			// With no extra data there is nothing to spawn, so the reference is given back and the
			// object is destroyed at once.
			if (exDataLine == null)
			{
				caster?.Release(false);
				ObjectUtil.SafeDestroy(gameObject);
				return;
			}
			// The coroutine runs on SharedRunner, so it does not stop when this object is
			// disabled.
			SharedRunner.StartRoutine(SpawnGroup(skillInst_,dir_,exDataLine));

		}

		//-----------------------------------------------------------------------

		void OnDestroy()
		{
			// Gives back the caster reference taken in init (its effect's time ends the group).
			caster?.Release(false);
		}

		//-----------------------------------------------------------------------

		IEnumerator SpawnGroup(Game_XSkill_Inst skillInst_, Vector3 dir_, string[] exDataLine_)
		{
			// Spawning starts at the end of the frame in which init ran, so the caster's position
			// is read at that point.
			yield return new WaitForEndOfFrame();
			// Entry 1 picks the layout; an unknown mode spawns nothing.
			switch (exDataLine_[1])
			{
				case "rotList":
				case "rotList_dir":
					{
						var interval = UnityExtensions.ReadOr<float>(exDataLine_, 2, 0.2f);
						var dis = UnityExtensions.ReadOr<float>(exDataLine_, 3, 80f);
						// Entry 3 is the distance and every entry from 4 on is an angle. For
						// example, ["?","rotList","0.1","50","0","90"] gives num 2: one child at
						// 50 units along dir_ and one at 50 units along dir_ rotated by 90.
						var num = exDataLine_.Length - 4;
						var param = CardDraw.ParseFxConfig(UnityExtensions.GetModValue<SkillParam2>(skillInst_.rData, SkillParam2.summon , ""));
						var center = skillInst_.rCaster.transform.position;
						for (int idx = 0; idx < num; idx++)
						{
							var rot = UnityExtensions.ReadOr<float>(exDataLine_, idx + 4, 0f);
							var pos = center + UnityExtensions.RotateAroundZ(dir_, rot) * dis;
							UnityExtensions.PlaySound(UnityExtensions.RandomElement<string>(skillInst_.rSndData.Item2, null), -1f, 1f);
							var obj = CardDraw.SpawnFx(param, pos);
							obj?.Init(param);
							var distObj = obj.GetComponent<Game_CastObj>();
							// rotList_dir aims every child along dir_; rotList passes the child
							// its own spawn position.
							distObj.init(skillInst_, exDataLine_[1] == "rotList_dir" ? dir_ : pos);
							distObj.addSkipObj(skipObj);
							distObj.OnCast = OnCast;
							distObj.OnBlock = OnBlock;
							// An interval of 0.001 or less spawns all children in the same frame.
							if (interval > 0.001f) yield return new WaitForSeconds(interval);
						}
					}
					break;
				case "fixedList":
				case "fixedList_dir":
					{
						var interval = UnityExtensions.ReadOr<float>(exDataLine_, 2, 0.2f);
						var num = exDataLine_.Length - 3;
						var param = CardDraw.ParseFxConfig(UnityExtensions.GetModValue<SkillParam2>(skillInst_.rData, SkillParam2.summon , ""));
						var center = skillInst_.rCaster.transform.position;
						for (int idx = 0; idx < num; idx++)
						{
							// Each entry is "x/y/z", with missing parts read as 0. For example,
							// "10/5/45" places the child at center + (10,5). In fixedList_dir mode
							// it aims the child along Vector3.right rotated by 45.
							var title = UnityExtensions.ReadOr<string>(exDataLine_, idx + 3, "0/0").Split('/');
							var x = UnityExtensions.ReadOr<float>(title, 0, 0f);
							var y = UnityExtensions.ReadOr<float>(title, 1, 0f);
							var z = UnityExtensions.ReadOr<float>(title, 2, 0f);
							var pos = center + new Vector3(x, y);
							UnityExtensions.PlaySound(UnityExtensions.RandomElement<string>(skillInst_.rSndData.Item2, null), -1f, 1f);
							var obj = CardDraw.SpawnFx(param, pos);
							obj?.Init(param);
							var distObj = obj.GetComponent<Game_CastObj>();
							distObj.init(skillInst_, exDataLine_[1] == "fixedList_dir" ? UnityExtensions.RotateAroundZ(Vector3.right, z) : pos);
							distObj.addSkipObj(skipObj);
							distObj.OnCast = OnCast;
							distObj.OnBlock = OnBlock;
							if (interval > 0.001f) yield return new WaitForSeconds(interval);
						}
					}
					break;
				case "disList":
				case "disList_dir":
					{
						var interval = UnityExtensions.ReadOr<float>(exDataLine_, 2, 0.2f);
						// Each entry from 3 on is a distance along dir_. For example, "20","40"
						// places two children in a line.
						var num = exDataLine_.Length - 3;
						var param = CardDraw.ParseFxConfig(UnityExtensions.GetModValue<SkillParam2>(skillInst_.rData, SkillParam2.summon , ""));
						var center = skillInst_.rCaster.transform.position;
						for (int idx = 0; idx < num; idx++)
						{
							var dis = UnityExtensions.ReadOr<float>(exDataLine_, idx + 3, 0f);
							var pos = center + dir_ * dis;
							UnityExtensions.PlaySound(UnityExtensions.RandomElement<string>(skillInst_.rSndData.Item2, null), -1f, 1f);
							var obj = CardDraw.SpawnFx(param, pos);
							obj?.Init(param);
							var distObj = obj.GetComponent<Game_CastObj>();
							distObj.init(skillInst_, exDataLine_[1] == "disList_dir" ? dir_ : pos);
							distObj.addSkipObj(skipObj);
							distObj.OnCast = OnCast;
							distObj.OnBlock = OnBlock;
							if (interval > 0.001f) yield return new WaitForSeconds(interval);
						}
					}
					break;
				default: break;
			}
			// The coroutine ends once all children have spawned.
			yield return null;
		}
		//-----------------------------------------------------------------------

	}
}
