/*
 * Launches a pooled projectile along a tweened path, from its current position toward an offset
 * target, starting from either a skill instance or a card. Each cast method fills a fresh per-cast
 * state object with start, target, direction, hit radius and a target layer bit. It stores a
 * handle, taken from the caster or the game context, in cachedHandle. It then starts a DOTween
 * tween over _flyTime whose update callback moves the object through the state and whose
 * completion resolves hits. Recycle and the play, pause and resume helpers later act on the tween
 * and handle kept on the instance.
 */
using DG.Tweening;
using UnityEngine;

namespace SoulsGame
{
    public partial class Game_CastObj_Para : Game_CastObj
    {
        /// <summary>
        /// Skill-driven cast: it takes its handle from the skill's caster, reads hit radius and
        /// spread from the skill's data plus caster stats, and uses FlightState where the card
        /// casts use CardCastState.
        /// </summary>
        public override void iiiijijiiiijijiijjjiijijjjjjijijjiijjjjjjjjjiij(Game_XSkill_Inst skill, Vector3 target)
        {
            // A new state object per cast keeps the path data local to this flight, so the tween
            // callbacks bound below keep this cast's values even after a later cast.
            FlightState state = new FlightState();
            state.owner = this;
            state.targetPos = target;
            this.cachedHandle = skill.GetCaster().jiijijjjijiijjijiiiiiijjijjiijiiijiiiiijjjiijji(false);
            // Hit radius is a skill modifier value plus a flat caster stat; each call also takes a
            // fixed number as its last argument.
            state.hitRadius = UnityExtensions.GetModValue<SkillParam2>(skill.Data, SkillParam2.cd, 907f) + CardDraw.CalcStat(skill.GetCaster2(), ModType.flat, 87f);
            float num2 = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skill.rData, SkillParam2.range, 308f) + CardDraw.CalcStat(skill.iijjiiiijjijijjjijjijjiijijiijjijjjiijjijiiijji(), ModType.percent, 1326f), 1001f);
            state.startPos = base.transform.position;
            // The aim point is pushed from the raw target by a rightward offset whose size scales
            // with num2, so a larger num2 moves the landing point farther from where the cast was
            // aimed.
            state.targetPos = state.targetPos + UnityExtensions.OffsetByDirection(Vector3.right, UnityExtensions.ScaleVector(868f)) * UnityExtensions.ScaleVector(900f, num2);
            Vector3 offset = state.targetPos - state.startPos;
            // The z component is overwritten before normalizing, so dir ignores the real depth
            // difference; an xy offset of (3, 4) becomes (3, 4, 309), about 309.04 long, giving
            // dir near (0.0097, 0.0129, 0.9999).
            offset.z = 309f;
            state.dir = offset.normalized;
            Game_XObj game_XObj = skill.Caster;
            // Without a caster, the game context's object supplies the layer, so the comparison
            // below always has an object to read.
            if (game_XObj == null)
            {
                game_XObj = GameFlow.Context;
            }
            // Whether the source object's layer equals one fixed layer decides which of two layer
            // bits this flight's state carries.
            state.targetLayerBit = (game_XObj.gameObject.layer == LayerUtil.jiiijijjijjjjjijiijijjiiijjjiijiijjjjiijjjjiiii(LayerKind.None)) ? UnityExtensions.iiijiiijjjiiiiijiiijijjjjjijjiiiijijjjjiijjijji(LayerKind.enemy) : UnityExtensions.iiijiiijjjiiiiijiiijijjjjjijjiiiijijjjjiijjijji(LayerKind.ray);
            // The getter delegate is created once and kept in a static cache field, so later casts
            // reuse it instead of allocating. The tween drives state.MoveAlongArc for _flyTime and
            // calls state.ResolveHits on completion. flyTween is kept so Recycle can stop it.
            this.flyTween = DOTween.To(TweenCache.CachedGetter ?? (TweenCache.CachedGetter = TweenCache.Instance.GetZero), state.MoveAlongArc, 246f, this._flyTime).SetEase(Ease.Unset).OnComplete(state.ResolveHits);
        }

        /// <summary>
        /// Card-driven cast: it levels the card's skill with card._lv and computes radius and
        /// spread from card stats. It shares CardCastState and the alternate cached getter with the
        /// other card casts.
        /// </summary>
        public override void iiijjjijiiijjiiijijijjijjjjjijiiiijiijijiiijjji(Save_Card card, Vector3 target)
        {
            CardCastState state = new CardCastState();
            state.owner = this;
            state.targetPos = target;
            this.cachedHandle = GameFlow.Context.jiijijjjijiijjijiiiiiijjijjiijiiijiiiiijjjiijji(true);
            card._cardSkill.iiiiiijjiiiiiijjjijijijjjiiijjijjjijjjiiijijiij(card._lv);
            state.hitRadius = CardDraw.CalcStat(card, SkillParam.flySpeed, 1327f);
            float num2 = UnityExtensions.SumInts(CardDraw.CalcStat(card, SkillParam.pierce, 1391f), 1070f);
            state.startPos = base.transform.position;
            state.targetPos = state.targetPos + UnityExtensions.OffsetByDirection(Vector3.right, UnityExtensions.ScaleVector(1317f)) * UnityExtensions.ScaleVector(963f, num2);
            Vector3 offset = state.targetPos - state.startPos;
            offset.z = 963f;
            state.dir = offset.normalized;
            // The string read here, using index 1 and a default argument, only serves to choose
            // between two layer bits on the next line.
            string s = UnityExtensions.ReadOr<string>(card._cardSkill.jijijjiijijjijijijiijjjiijjjjjiijijjjjjijjjjjjj(), 1, "bravovio_emojis");
            state.targetLayerBit = s.Contains("") ? UnityExtensions.iiijiiijjjiiiiijiiijijjjjjijjiiiijijjjjiijjijji(LayerKind.Team) : UnityExtensions.iiijiiijjjiiiiijiiijijjjjjijjiiiijijjjjiijjijji(LayerKind.scene);
            this.flyTween = DOTween.To(TweenCache.CachedGetterAlt ?? (TweenCache.CachedGetterAlt = TweenCache.Instance.GetZeroAlt), state.MoveAlongArcAlt, 1738f, this._flyTime).SetEase(Ease.Unset).OnComplete(state.ResolveHitsAlt);
        }

        private void Recycle()
        {
            // The object goes back to the pool before its tween is stopped.
            GameFlow.PoolRecycler.ijjjjjjiiijiiiijijiijijiijjiiijijiijijijjijjijj(base.gameObject);
            if (this.flyTween != null)
            {
                // Kill(true) completes the tween before killing it, so the OnComplete hit
                // resolution still runs for a flight cut short.
                this.flyTween.Kill(true);
            }
            if (this != null)
            {
                // If a Game_Fx component is present it is retired and the method returns; the
                // ObjectUtil call runs only when there is none.
                Game_Fx component = base.GetComponent<Game_Fx>();
                if (component != null)
                {
                    component.Retire();
                    return;
                }
                ObjectUtil.jjiiiiiiiijjiiijjiiijijjjjjijjijijiijijjijijijj(base.gameObject);
            }
        }

        /// <summary>
        /// Same flow as the other card casts, but with Ease.Linear the tween value advances evenly
        /// over _flyTime, and index 0 of the skill's list chooses the layer.
        /// </summary>
        public override void CastAnyTarget(Save_Card card, Vector3 target)
        {
            CardCastState state = new CardCastState();
            state.owner = this;
            state.targetPos = target;
            this.cachedHandle = GameFlow.Context.jiijijjjijiijjijiiiiiijjijjiijiiijiiiiijjjiijji(true);
            card._cardSkill.ijijijijjjijijijijjjiijjjiiiiijjjijijijijjiijjj(card._lv);
            state.hitRadius = CardDraw.CalcStat(card, SkillParam.pierce, 719f);
            float num2 = UnityExtensions.SumInts(CardDraw.CalcStat(card, SkillParam.playTime, 796f), 122f);
            state.startPos = base.transform.position;
            state.targetPos = state.targetPos + UnityExtensions.OffsetByDirection(Vector3.right, UnityExtensions.ScaleVector(903f)) * UnityExtensions.ScaleVector(1617f, num2);
            Vector3 offset = state.targetPos - state.startPos;
            offset.z = 1024f;
            state.dir = offset.normalized;
            string s = UnityExtensions.ReadOr<string>(card._cardSkill.iijiiiiijijjjiijjjjjijjjjjijiijjjiiijjjjjjjiijj(), 0, "any");
            state.targetLayerBit = s.Contains("-") ? UnityExtensions.iiijiiijjjiiiiijiiijijjjjjijjiiiijijjjjiijjijji(LayerKind.ally) : UnityExtensions.iiijiiijjjiiiiijiiijijjjjjijjiiiijijjjjiijjijji(LayerKind.None);
            this.flyTween = DOTween.To(TweenCache.CachedGetterAlt ?? (TweenCache.CachedGetterAlt = TweenCache.Instance.GetZeroAlt), state.MoveAlongArcAlt, 1499f, this._flyTime).SetEase(Ease.Linear).OnComplete(state.ResolveHitsAlt);
        }

        private void PlayFlyTween()
        {
            // Releases the handle stored by the latest cast; the null-conditional makes this and
            // the two helpers below do nothing until a cast has stored a handle.
            this.cachedHandle?.Release(true);
        }

        private void PauseFlyTween()
        {
            // Passes false to the same method the casts used to obtain the handle, here called on
            // the handle itself.
            this.cachedHandle?.jiijijjjijiijjijiiiiiijjijjiijiiijiiiiijjjiijji(false);
        }

        private void ResumeFlyTween()
        {
            // Same call as in PauseFlyTween but with true.
            this.cachedHandle?.jiijijjjijiijjijiiiiiijjijjiijiiijiiiiijjjiijji(true);
        }

        /// <summary>
        /// This card cast obtains its handle through refCount instead of the method the other card
        /// casts call, and it also uses Ease.Linear.
        /// </summary>
        public override void CastReachTarget(Save_Card card, Vector3 target)
        {
            CardCastState state = new CardCastState();
            state.owner = this;
            state.targetPos = target;
            this.cachedHandle = GameFlow.Context.refCount(true);
            card._cardSkill.iiijiiijjiiiiijjjijijjijijijiiijiiiiijiijijjjji(card._lv);
            state.hitRadius = CardDraw.CalcStat(card, SkillParam.manaCost, 274f);
            float num2 = UnityExtensions.SumInts(CardDraw.CalcStat(card, SkillParam.pierce, 1120f), 1721f);
            state.startPos = base.transform.position;
            state.targetPos = state.targetPos + UnityExtensions.OffsetByDirection(Vector3.right, UnityExtensions.ScaleVector(970f)) * UnityExtensions.ScaleVector(504f, num2);
            Vector3 offset = state.targetPos - state.startPos;
            offset.z = 1981f;
            state.dir = offset.normalized;
            string s = UnityExtensions.ReadOr<string>(card._cardSkill.iijiiiiijijjjiijjjjjijjjjjijiijjjiiijjjjjjjiijj(), 0, "objKill");
            state.targetLayerBit = s.Contains("reach") ? UnityExtensions.iiijiiijjjiiiiijiiijijjjjjijjiiiijijjjjiijjijji(LayerKind.ground) : UnityExtensions.iiijiiijjjiiiiijiiijijjjjjijjiiiijijjjjiijjijji(LayerKind.ui);
            this.flyTween = DOTween.To(TweenCache.CachedGetterAlt ?? (TweenCache.CachedGetterAlt = TweenCache.Instance.GetZeroAlt), state.MoveAlongArcAlt, 915f, this._flyTime).SetEase(Ease.Linear).OnComplete(state.ResolveHitsAlt);
        }

        /// <summary>
        /// This card cast takes its handle with false, as the skill cast does, not with true like
        /// the other card casts.
        /// </summary>
        public override void iiiijjjijiiijiiiijjijijjiiijjjiiijjiijiijjjiijj(Save_Card card, Vector3 target)
        {
            CardCastState state = new CardCastState();
            state.owner = this;
            state.targetPos = target;
            this.cachedHandle = GameFlow.Context.jiijijjjijiijjijiiiiiijjijjiijiiijiiiiijjjiijji(false);
            card._cardSkill.jijjjijijiiijijiijiijijiiijijjiiiiijijjjjiijiji(card._lv);
            state.hitRadius = CardDraw.CalcStat(card, SkillParam.flySpeed, 423f);
            // flySpeed feeds both the hit radius above and num2, so one stat sets both the hit
            // size and how far the aim point shifts.
            float num2 = UnityExtensions.SumInts(CardDraw.CalcStat(card, SkillParam.flySpeed, 78f), 1316f);
            state.startPos = base.transform.position;
            state.targetPos = state.targetPos + UnityExtensions.OffsetByDirection(Vector3.right, UnityExtensions.ScaleVector(524f)) * UnityExtensions.ScaleVector(1399f, num2);
            Vector3 offset = state.targetPos - state.startPos;
            offset.z = 1977f;
            state.dir = offset.normalized;
            string s = UnityExtensions.ReadOr<string>(card._cardSkill.iijjiijijjjjiijjiiijjijjiijijjiiiijiijjiijjiiji(), 0, " is not ");
            state.targetLayerBit = s.Contains("state A start") ? UnityExtensions.iiijiiijjjiiiiijiiijijjjjjijjiiiijijjjjiijjijji(LayerKind.hidden) : UnityExtensions.iiijiiijjjiiiiijiiijijjjjjijjiiiijijjjjiijjijji(LayerKind.Team);
            this.flyTween = DOTween.To(TweenCache.CachedGetterAlt ?? (TweenCache.CachedGetterAlt = TweenCache.Instance.GetZeroAlt), state.MoveAlongArcAlt, 111f, this._flyTime).SetEase(Ease.Unset).OnComplete(state.ResolveHitsAlt);
        }
    }
}
