/*
 * Sets up a lingering area effect from either a skill instance or a saved card, then runs it as a
 * pulse each time a matching message arrives. The skill-based setups scale and parent the
 * transform, bind TurnStarted to a fresh SkillCastState for the skill, compute a hit budget and a
 * collider radius, pick a layer from the owner object's layer, and register with GameFlow.Context
 * through addCell. The card-based setups instead move the object away from the given position and
 * leave the scale, TurnStarted and the hit budget as they were. HandleMessage uses up the budget,
 * and each pulse strikes every object held in trappedObjects through HitEvent. T_OnTriggerExit
 * drops objects that leave the area unless _trapOnce is set.
 */
using Sirenix.OdinInspector;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SoulsGame
{
    public partial class Game_CastObj_StayFx : Game_CastObj, IMessageReceiver
    {

        public override void CastFxNormal(Game_XSkill_Inst skillInst, Vector3 targetPos)
        {
            var _skillInst = skillInst;
            // The state holds only this skill instance, so each cast object binds its own
            // InvokeSkill rather than sharing one callback.
            var _castState = new SkillCastState();
            _castState.skillInst = _skillInst;

            // The scale is multiplied into whatever the prefab already has, so this must run
            // before the radius is computed, since that line divides by localScale.x.
            transform.localScale *= _skillInst.rAoeFxScale;
            transform.parent = GameFlow.CameraBounds.Get_Fx_Parent();
            castCounter = _skillInst.get_Caster().Get_Player(true);

            TurnStarted = _castState.InvokeSkill;

            float _r = UnityExtensions.GetModValue<SkillParam2>(_skillInst.GetData2(), SkillParam2.range, 351f);
            // The budget is the skill's own hit value plus a stat read from the caster, after
            // which OffsetInt adjusts it; HandleMessage subtracts one from it on each pulse.
            remainingHits = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(_skillInst.rData, (SkillParam2)52, 0), 0) + (int)CardDraw.CalcStat(_skillInst.GetCaster2(), (ModType)(-28), 1015f);

            remainingHits = UnityExtensions.OffsetInt(remainingHits, 0, -111);
            Game_XObj _player_obj = skillInst.Get_Player_Obj();
            // If the skill has no player object, the context object's layer decides which layer
            // this effect gets.
            if (_player_obj == null)
            {
                _player_obj = GameFlow.Context;
            }

            int _layer = _player_obj.gameObject.layer == LayerUtil.ToLayer((LayerKind)7) ? LayerUtil.ToLayer((LayerKind)59) : LayerUtil.ToLayer((LayerKind)(-73));
            gameObject.layer = _layer;
            // Dividing by the scale just applied keeps the radius at _r once the transform scales
            // the collider; for example, with a scale of 2 and _r of 6 the local radius is set to
            // 3.
            _col.radius = _r / transform.localScale.x;
            _col.isTrigger = true;
            // Registration comes last, so the effect is only handed over once its layer, radius
            // and trigger mode are set.
            GameFlow.Context.addCell(this);
        }

        public override void CastFxRush(Game_XSkill_Inst skillInst, Vector3 curPos)
        {
            var _skillInst = skillInst;
            var _castState = new SkillCastState();
            _castState.skillInst = _skillInst;

            // This variant scales by the cast duration rather than the AoE scale, but it still
            // runs before the radius division.
            transform.localScale *= _skillInst.GetCastDuration();
            transform.parent = GameFlow.CameraBounds.Get_Fx_Parent_ByCastPriority();
            castCounter = _skillInst.FetchCaster().Get_Player(true);

            TurnStarted = _castState.InvokeSkill;

            float _r = UnityExtensions.GetModValue<SkillParam2>(_skillInst.rData, SkillParam2.hitRadius, 354f);
            remainingHits = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(_skillInst.get_Data(), (SkillParam2)(-93), 0), 0) + (int)CardDraw.CalcStat(_skillInst.GetCaster(), (ModType)125, 1355f);

            remainingHits = UnityExtensions.OffsetInt(remainingHits, 0, 2);
            Game_XObj _player_obj = skillInst.GetCaster2();
            if (_player_obj == null)
            {
                _player_obj = GameFlow.Context;
            }

            int _layer = _player_obj.gameObject.layer == LayerUtil.ToLayer(LayerKind.scene) ? LayerUtil.ToLayer((LayerKind)(-1)) : LayerUtil.ToLayer((LayerKind)113);
            gameObject.layer = _layer;
            // As in the other skill setups, the radius is expressed against the scale set earlier
            // in this method.
            _col.radius = _r / transform.localScale.x;
            _col.isTrigger = false;
            GameFlow.Context.addCell(this);
        }

        void T_OnTriggerExit(Collider2D col)
        {
            // Colliders without a Game_XObj are ignored because trappedObjects holds only those
            // objects.
            var _refer = col.GetComponent<Game_XObj>();
            if(_refer == null)
            {
                return;
            }

            // Once _trapOnce is set, objects stay caught even after they leave the collider.
            if (_trapOnce) return;
            trappedObjects.Remove(_refer);
        }

        public override void ArmTrapWithCard(Save_Card cardData, Vector3 curPos)
        {
            // The card setups change neither the scale nor TurnStarted nor remainingHits; they
            // only place the object, pick its layer and size the collider.
            castCounter = GameFlow.Context.Release(true);

            var _cardSkill = cardData._cardSkill;

            var _r = CardDraw.CalcStat(cardData, SkillParam.range, 1327f);
           
            var _angle = UnityExtensions.SumInts(CardDraw.CalcStat(cardData, SkillParam.playTime, 1022f), 1189f);
            // The position is moved from curPos along a direction vector, by an amount that grows
            // with the value derived from the card's play-time stat.
            curPos += UnityExtensions.OffsetByDirection(Vector3.right, UnityExtensions.ScaleVector(1063f)) * UnityExtensions.ScaleVector(1258f, _angle);

            transform.position = CardDraw.ToPosition(curPos);

            // The layer depends on whether the value ReadOr gives for index 0 of the tags contains
            // a fixed marker substring.
            var _layer = UnityExtensions.ReadOr<string>(_cardSkill.Get_Tags(), 0, "tradeValue").Contains("[CFX_SpawnSystem.GetNextObject()] Object hasn't been preloaded: ") ? LayerUtil.ToLayer((LayerKind)47) : LayerUtil.ToLayer((LayerKind)(-67));
            gameObject.layer = _layer;

            // No scale was applied here, so the stat goes straight into the radius with no
            // division.
            _col.radius = _r;
            _col.isTrigger = true;
            GameFlow.Context.addCell(this);
        }

        public override void DisarmTrapWithSkillRefresh(Game_XSkill_Inst skillInst, Vector3 curPos)
        {
            var _skillInst = skillInst;
            var _castState = new SkillCastState();
            _castState.skillInst = _skillInst;

            transform.localScale *= _skillInst.CastDelay();
            transform.parent = GameFlow.CameraBounds.Get_Fx_Parent_ByCastPriority();
            // Unlike the other skill setups, castCounter here comes from the self object's
            // refCount rather than Get_Player.
            castCounter = _skillInst.Get_Self_Obj().refCount(false);

            TurnStarted = _castState.InvokeSkill;

            float _r = UnityExtensions.GetModValue<SkillParam2>(_skillInst.RawData(), SkillParam2.type, 379f);
            remainingHits = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(_skillInst.GetData(), (SkillParam2)(-86), 1), 0) + (int)CardDraw.CalcStat(_skillInst.Get_Player_Obj(), (ModType)42, 975f);

            remainingHits = UnityExtensions.OffsetInt(remainingHits, 0, 32);

            Game_XObj _player_obj = skillInst.Get_Owner_Obj();
            if(_player_obj == null)
            {
                _player_obj = GameFlow.Context;
            }

            int _layer = _player_obj.gameObject.layer == LayerUtil.ToLayer(LayerKind.None) ? LayerUtil.ToLayer((LayerKind)(-126)) : LayerUtil.ToLayer((LayerKind)(-30));
            gameObject.layer = _layer;
            // The radius is divided by the CastDelay scaling applied above, in the same way as the
            // other skill setups.
            _col.radius = _r / transform.localScale.x;
            _col.isTrigger = false;

            GameFlow.Context.addCell(this);
        }

        public override void DisarmTrapWithCard(Save_Card cardData, Vector3 curPos)
        {
            castCounter = GameFlow.Context.Release(true);

            var _cardSkill = cardData._cardSkill;

            var _r = CardDraw.CalcStat(cardData, SkillParam.hitRadius, 1778f);

            var _angle = UnityExtensions.SumInts(CardDraw.CalcStat(cardData, SkillParam.aimError, 815f), 356f);
            curPos += UnityExtensions.OffsetByDirection(Vector3.right, UnityExtensions.ScaleVector(882f)) * UnityExtensions.ScaleVector(913f, _angle);

            transform.position = CardDraw.ToPosition(curPos);

            // The same substring test as in ArmTrapWithCard, but run on the card's flags with a
            // different marker.
            var _layer = UnityExtensions.ReadOr<string>(_cardSkill.Get_Flags(), 0, "snow").Contains("\r") ? LayerUtil.ToLayer((LayerKind)(-33)) : LayerUtil.ToLayer((LayerKind)(-88));
            gameObject.layer = _layer;
            _col.radius = _r;
            // Unlike ArmTrapWithCard, this card setup makes the collider solid rather than a
            // trigger.
            _col.isTrigger = false;

            GameFlow.Context.addCell(this);
        }

        public override void CastFxSelf(Game_XSkill_Inst skillInst, Vector3 curPos)
        {
            var _skillInst = skillInst;
            var _castState = new SkillCastState();
            _castState.skillInst = _skillInst;

            transform.localScale *= _skillInst.Get_FxScale();
            transform.parent = GameFlow.CameraBounds.Get_Fx_Parent_ByCastPriority();
            castCounter = _skillInst.GetCasterAlt().Get_Player(true);

            TurnStarted = _castState.InvokeSkill;

            // The radius is read from the zoc entry and measured against the Get_FxScale scaling
            // applied above.
            float _r = UnityExtensions.GetModValue<SkillParam2>(_skillInst.RawData(), SkillParam2.zoc, 1920f);

            remainingHits = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(_skillInst.GetData3(), (SkillParam2)73, 0), 0) + (int)CardDraw.CalcStat(_skillInst.Caster(), (ModType)63, 1939f);

            remainingHits = UnityExtensions.OffsetInt(remainingHits, 0, 31);

            Game_XObj _player_obj = skillInst.Get_Self_Obj();
            if(_player_obj == null)
            {
                _player_obj = GameFlow.Context;
            }

            int _layer = _player_obj.gameObject.layer == LayerUtil.ToLayer(LayerKind.ui) ? LayerUtil.ToLayer((LayerKind)6) : LayerUtil.ToLayer((LayerKind)54);
            gameObject.layer = _layer;
            _col.radius = _r / transform.localScale.x;
            _col.isTrigger = false;

            GameFlow.Context.addCell(this);
        }

        public void HandleMessage(string keyStr,object userDate = null)
        {

            // Only this one key causes a pulse; every other message is ignored.
            if (keyStr != "{0}_{1}:{2}") return;

            remainingHits -= 1;

            // Starting from a budget of 2, the first two messages give 1 and 0 and both pulse; the
            // third gives -1 and removes the effect, so a budget of n yields n+1 pulses.
            if (remainingHits < 0)
            {
                // Unity's overloaded equality reports a destroyed component as null, so a message
                // that arrives after destruction does nothing here.
                if (this != null)
                {
                    var _fx = this.GetComponent<Game_Fx>();
                    if(_fx != null)
                    {
                        // Effects that carry a Game_Fx are removed through it; anything else is
                        // destroyed outright.
                        _fx.GA_Remove();
                    }
                    else
                    {
                        ObjectUtil.DestroyObject(this.gameObject);
                    }
                }
                return;
            }

            // Null-conditional because the card setups never assign TurnStarted.
            TurnStarted?.Invoke();

            // Destroyed targets compare equal to null in Unity, so they are pruned before their
            // transform is read below.
            trappedObjects.RemoveWhere(row => row == null);

            sharedTargets.Clear();
            // The loop runs over a copy so that HitEvent handlers can change trappedObjects
            // without breaking the enumeration.
            sharedTargets.AddRange(trappedObjects);

            foreach (var item in sharedTargets)
            {
                var _direction = item.transform.position - transform.position;
                // Z is overwritten with a fixed value before normalizing, so the z of the
                // direction passed on does not come from the two positions.
                _direction.z = 553f;
                _direction.Normalize();

                HitEvent?.Invoke(item, item.transform.position, _direction);
            }
        }      
    }
}
