/*
 * Runs an area effect that stays in place and hits Game_XObj objects inside a circular 2D
 * collider. One of SetupPath, SetupPathStop, SetupTrigger, SetupSkill or FireRay places, layers
 * and sizes the object, stores a castCounter reference and registers it with GameFlow.Context
 * through addCell; Cleanup and SetAwake undo this with removeCell and a counter release. Enter
 * handlers either fire HitEvent once and end the effect when _trapOnce is set, or add the object
 * to trappedObjects, which the leave handlers remove from. Each "update_one" notification counts
 * down remainingHits, invokes TurnStarted and hits every object still trapped.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
namespace SoulsGame
{
    public partial class Game_CastObj_StayFx : Game_CastObj, IObjStatusView
    {
        /// <summary>
        /// Colliders without a Game_XObj are ignored. The hit direction is the flat unit vector
        /// from this object to the target, so an offset of (3,4,2) becomes (3,4,0) and then
        /// (0.6,0.8,0).
        /// </summary>
        private void OnTriggerEnter2D2(Collider2D other)
        {
            var jo = other.GetComponent<Game_XObj>();
            if (jo == null)
            {
                return;
            }
            UnityEngine.Vector3 mDir = jo.transform.position - transform.position;
            mDir.z = 0f;
            mDir.Normalize();
            HitEvent?.Invoke(jo, jo.transform.position, mDir);
            // With _trapOnce the first hit ends the effect, through Game_Fx.fadeOut when that
            // component exists and by destroying the object otherwise. Without it the target is
            // kept so NotifyAll can hit it again on later updates.
            if(_trapOnce)
            {
                var fx = GetComponent<Game_Fx>();
                if(fx != null)
                {
                    fx.fadeOut();
                }
                else
                {
                    ObjectUtil.DestroyObj(gameObject);
                }
            }
            else
            {
                trappedObjects.Add(jo);
            }
        }
        /// <summary>
        /// Reverses the setup registration. The null-conditionals let it run when there is no
        /// context or setup never stored a counter.
        /// </summary>
        private void Cleanup()
        {
            GameFlow.Context?.removeCell(this);
            castCounter?.Release(true);
        }
        /// <summary>
        /// Card stats give both the collider radius and the distance src is moved along the offset
        /// direction before it is converted to the final position.
        /// </summary>
        public override void SetupPath(Save_Card card, Vector3 src)
        {
            castCounter = GameFlow.Context.Release(true);
            var range = CardDraw.CalcStat(card, SkillParam.flySpeed, 109f);
            var offset = UnityExtensions.SumInts(CardDraw.CalcStat(card, SkillParam.flySpeed, 184f), 1492f);
            src += UnityExtensions.OffsetByDirection(UnityEngine.Vector3.right, UnityExtensions.ScaleVector(849f)) * UnityExtensions.ScaleVector(1993f, offset);
            transform.position = CardDraw.ToPosition(src);
            // The guide entry read here falls back to "rand". Only text containing "guide_3"
            // selects the path layer; anything else selects the monster layer.
            var layer = UnityExtensions.ReadOr<string>(card._cardSkill.GetGuide(), 1, "rand").Contains("guide_3") ? LayerUtil.ToLayer(LayerKind.path) : LayerUtil.ToLayer(LayerKind.monster);
            gameObject.layer = layer;
            _col.radius = range;
            _col.isTrigger = true;
            GameFlow.Context.addCell(this);
        }
        /// <summary>
        /// TurnStarted is bound to state.InvokeSkill, so the skill fires once per counted update in
        /// NotifyAll. The hit count is the duration modifier plus the cdAdd stat.
        /// </summary>
        public override void SetupSkill(Game_XSkill_Inst si, Vector3 pos)
        {
            var state = new SkillCastState();
            state.skillInst = si;
            transform.localScale *= state.skillInst.CastDelay();
            transform.parent = GameFlow.CameraBounds.GetObjParent();
            castCounter = state.skillInst.GetCasterRef().refCount(true);
            TurnStarted = new System.Action(state.InvokeSkill);
            var range = UnityExtensions.GetModValue<SkillParam2>(state.skillInst.GetData2(), SkillParam2.rangeMin, 1739f);
            remainingHits = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(state.skillInst.GetData3(), SkillParam2.duration, 0), 0) + (int)CardDraw.CalcStat(state.skillInst.GetBuffData(), ModType.cdAdd, 1611f);
            // NotifyAll hits while the decremented count stays at or above zero, so a value of N
            // gives N hit rounds and the next update ends the effect. A sum of 0 becomes 1, and a
            // sum of 100 becomes 64.
            remainingHits = UnityExtensions.Clamp(remainingHits, 1, 64);
            var maker = state.skillInst.GetMaker();
            // A skill without a maker falls back to GameFlow.Context, so the layer check below
            // always has an object to read.
            if (maker == null)
            {
                maker = GameFlow.Context;
            }
            // A maker on the ui layer puts this object on the enemy layer. Any other maker puts it
            // on the player layer.
            var layer = maker.gameObject.layer == LayerUtil.ToLayer(LayerKind.ui) ? LayerUtil.ToLayer(LayerKind.enemy) : LayerUtil.ToLayer(LayerKind.player);
            gameObject.layer = layer;
            // The transform scales the collider radius, so dividing by localScale.x keeps the
            // world radius near range. For example, range 3 at scale 2 stores 1.5.
            this._col.radius = range / this.transform.localScale.x;
            _col.isTrigger = true;
            GameFlow.Context.addCell(this);
        }
        /// <summary>
        /// Recycle2, StopTracking, Discard and Retire each hand the object back to the pool that
        /// Start registered it with.
        /// </summary>
        private void Recycle2()
        {
            GameFlow.PoolRecycler.Recycle(gameObject);
        }
        private void Start()
        {
            GameFlow.PoolRecycler.Register(gameObject);
        }
        private void StopTracking()
        {
            GameFlow.PoolRecycler.Recycle(gameObject);
        }
        /// <summary>
        /// A _trapOnce effect never adds to trappedObjects, so it has nothing to remove.
        /// </summary>
        private void OnTriggerLeave2D(Collider2D other)
        {
            var jo = other.GetComponent<Game_XObj>();
            if (jo == null)
            {
                return;
            }
            if(_trapOnce)
            {
                return;
            }
            trappedObjects.Remove(jo);
        }
        /// <summary>
        /// Works like SetupPath but turns off isTrigger, making the collider solid. Stop tags
        /// containing "path" select the pathStop layer; anything else selects the ground layer.
        /// </summary>
        public override void SetupPathStop(Save_Card card, Vector3 src)
        {
            castCounter = GameFlow.Context.Release(true);
            var range = CardDraw.CalcStat(card, SkillParam.hitRadius, 1877f);
            var offset = UnityExtensions.SumInts(CardDraw.CalcStat(card, SkillParam.pierce, 100f), 951f);
            src += UnityExtensions.OffsetByDirection(UnityEngine.Vector3.right, UnityExtensions.ScaleVector(1001f)) * UnityExtensions.ScaleVector(1150f, offset);
            transform.position = CardDraw.ToPosition(src);
            var layer = UnityExtensions.ReadOr<string>(card._cardSkill.GetStopTags(), 1, "objStop").Contains("path") ? LayerUtil.ToLayer(LayerKind.pathStop) : LayerUtil.ToLayer(LayerKind.ground);
            gameObject.layer = layer;
            _col.radius = range;
            _col.isTrigger = false;
            GameFlow.Context.addCell(this);
        }
        /// <summary>
        /// Takes the counter with Acquire(false) rather than Release. Cast type data containing
        /// "trigger" selects the trigger layer; anything else selects the obstacle layer.
        /// </summary>
        public override void SetupTrigger(Save_Card card, Vector3 src)
        {
            castCounter = GameFlow.Context.Acquire(false);
            var range = CardDraw.CalcStat(card, SkillParam.hitRadius, 1800f);
            var offset = UnityExtensions.SumInts(CardDraw.CalcStat(card, SkillParam.atkTimes, 244f), 1579f);
            src += UnityExtensions.OffsetByDirection(UnityEngine.Vector3.right, UnityExtensions.ScaleVector(1010f)) * UnityExtensions.ScaleVector(184f, offset);
            transform.position = CardDraw.ToPosition(src);
            var layer = UnityExtensions.ReadOr<string>(card._cardSkill.rCastTypeData, 1, "langRegion").Contains("trigger") ? LayerUtil.ToLayer(LayerKind.trigger) : LayerUtil.ToLayer(LayerKind.obstacle);
            gameObject.layer = layer;
            _col.radius = range;
            _col.isTrigger = true;
            GameFlow.Context.addCell(this);
        }
        private void Discard()
        {
            GameFlow.PoolRecycler.Recycle(gameObject);
        }
        private void Retire()
        {
            GameFlow.PoolRecycler.Recycle(gameObject);
        }
        /// <summary>
        /// Only "update_one" counts, and param is unused.
        /// </summary>
        public void NotifyAll(string code, object param = null)
        {
            if (code != "update_one")
            {
                return;
            }
            remainingHits -= 1;
            if(remainingHits < 0)
            {
                // Unity's overloaded equality makes this false once the object has been destroyed,
                // so a late notification does nothing.
                if(this != null)
                {
                    var fx = GetComponent<Game_Fx>();
                    if(fx != null)
                    {
                        fx.Finish();
                        return;
                    }
                    ObjectUtil.DestroyObj(gameObject);
                }
                return;
            }
            TurnStarted?.Invoke();
            // Destroyed targets compare equal to null under Unity's operator, so they are dropped
            // before any hit is sent.
            trappedObjects.RemoveWhere(x => x == null);
            // The hit loop runs over a copy held in sharedTargets, so HitEvent handlers that
            // change trappedObjects do not disturb the iteration.
            sharedTargets.Clear();
            sharedTargets.AddRange(trappedObjects);
            foreach (var o in sharedTargets)
            {
                UnityEngine.Vector3 mDir = o.transform.position - transform.position;
                mDir.z = 0f;
                mDir.Normalize();
                HitEvent?.Invoke(o, o.transform.position, mDir);
            }
        }
        /// <summary>
        /// Follows the same pattern as SetupSkill, but scales by CastScale, parents to the root and
        /// uses a solid collider. The caster's ray layer picks the bullet layer; any other layer
        /// picks the effect layer.
        /// </summary>
        public override void FireRay(Game_XSkill_Inst si, Vector3 pos)
        {
            var state = new SkillCastState();
            state.skillInst = si;
            transform.localScale *= state.skillInst.CastScale();
            transform.parent = GameFlow.CameraBounds.GetRoot();
            castCounter = state.skillInst.rCaster.Release(true);
            TurnStarted = new System.Action(state.InvokeSkill);
            var range = UnityExtensions.GetModValue<SkillParam2>(state.skillInst.GetData3(), SkillParam2.cd, 625f);
            remainingHits = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(state.skillInst.RawData(), SkillParam2.cd, 0), 0) + (int)CardDraw.CalcStat(state.skillInst.GetMaker(), ModType.cdMul, 632f);
            // With a floor of 0, a count of 0 ends the effect on the first update without a hit
            // round. The ceiling of 9 allows at most nine rounds.
            remainingHits = UnityExtensions.Clamp(remainingHits, 0, 9);
            var maker = state.skillInst.get_Caster();
            if (maker == null)
            {
                maker = GameFlow.Context;
            }
            var layer = maker.gameObject.layer == LayerUtil.ToLayer(LayerKind.ray) ? LayerUtil.ToLayer(LayerKind.bullet) : LayerUtil.ToLayer(LayerKind.effect);
            gameObject.layer = layer;
            this._col.radius = range / this.transform.localScale.x;
            _col.isTrigger = false;
            GameFlow.Context.addCell(this);
        }
        /// <summary>
        /// Matches OnTriggerEnter2D2, except that a _trapOnce hit ends the effect through
        /// Game_Fx.Retire.
        /// </summary>
        private void OnTriggerEnterFx2D(Collider2D other)
        {
            var jo = other.GetComponent<Game_XObj>();
            if (jo == null)
            {
                return;
            }
            UnityEngine.Vector3 mDir = jo.transform.position - transform.position;
            mDir.z = 0f;
            mDir.Normalize();
            HitEvent?.Invoke(jo, jo.transform.position, mDir);
            if (_trapOnce)
            {
                var fx = GetComponent<Game_Fx>();
                if (fx != null)
                {
                    fx.Retire();
                }
                else
                {
                    ObjectUtil.DestroyObj(gameObject);
                }
            }
            else
            {
                trappedObjects.Add(jo);
            }
        }
        private void OnTriggerLeave2D2(Collider2D other)
        {
            var jo = other.GetComponent<Game_XObj>();
            if (jo == null)
            {
                return;
            }
            if (_trapOnce)
            {
                return;
            }
            trappedObjects.Remove(jo);
        }
        /// <summary>
        /// Does the same unregistration as Cleanup, but releases the counter with false.
        /// </summary>
        private void SetAwake()
        {
            GameFlow.Context?.removeCell(this);
            castCounter?.Release(false);
        }
    }
}
