/*
 * Performs a dash strike: the caster moves almost instantly along the aim direction until scenery
 * or abyss blocks it, and every enemy-team or item collider along that path is hit or collected.
 * coCast works out the path and the hit list before moving, then resolves hits one at a time with
 * short pauses, sends enemy hits through hitCb, and calls onEnd last.
 */
namespace SoulsGame {
    using System;
    using System.Collections;
    using DG.Tweening;
    using UnityEngine;

    public class Game_CardSkill_FlashKill : Game_CardSkill {

        public override IEnumerator coCast(Save_Card card, Vector3 aimPos, Action onEnd) {
            UnityExtensions.ReadOr<string>(card._cardSkill.rCastTypeData, 1, "");
            Game_XObj player = GameFlow.Context;
            Vector3 aimDirection = aimPos - player.transform.position;
            Game_CamMgr.Ins.NowLookAtObj = player.transform;
            Json_CardSkill cardSkill = card._cardSkill;
            // Hit radius comes from the card's data at its current level; when that data has no
            // value, it falls back to the caster's collider radius.
            float hitRadius = UnityExtensions.GetModValue<SkillParam>(cardSkill.GetCmdAndData(card._lv).Item1, SkillParam.hitRadius, player.ColliderRadius);
            Vector3 moveDirection;

            float handDelay = 0.025f;
            moveDirection = aimDirection;
            player.Anchor = aimDirection;
            // An aim point on the caster gives a zero vector, so the code uses up instead to give
            // the casts a usable direction.
            if (moveDirection.sqrMagnitude == 0) {
                moveDirection = Vector3.up;
            } else {
                moveDirection.Normalize();
            }
            Action<Game_XObj, Vector3, Vector3> hitCallback = (hitOne, hitPos, hitDir) => hitCb(hitOne, card, cardSkill, hitPos, hitDir);
            Vector3 startPos = player.transform.position;
            int blockMask = LayerUtil.ToLayerMask(LayerKind.scene) | LayerUtil.ToLayerMask(LayerKind.abyss);
            RaycastHit2D blockHit = Physics2D.CircleCast(startPos, player.ColliderRadius, moveDirection, 8192, blockMask);
            // With no blocker within 8192 units, the dash ends at that full range.
            Vector3 endPos = blockHit.collider != null ? (Vector3)blockHit.centroid : startPos + moveDirection * 8192;
            // The half-unit backoff stops the caster short of the blocker rather than inside it.
            endPos -= moveDirection * 0.5f;
            Vector3 path = endPos - startPos;
            path.z = 0;
            float distance = path.magnitude;

            // Targets are gathered from the start position before the move, so they are whatever
            // lay on the path at cast time.
            RaycastHit2D[] raycastHitAll = Physics2D.CircleCastAll(startPos, hitRadius, moveDirection, distance, LayerUtil.ToLayerMask(LayerKind.team_1) | LayerUtil.ToLayerMask(LayerKind.item));
            GameFlow.Context.transform.DOMove(CardDraw.ToPosition(endPos), handDelay, false).SetEase(Ease.Linear);
            yield return new WaitForSeconds(handDelay);

            foreach (var hitOne in raycastHitAll) {
                GameObject hitObj = hitOne.collider.gameObject;
                if (hitObj == player.gameObject) {
                    continue;
                }
                if (hitObj.layer == LayerUtil.ToLayerIndex(LayerKind.item)) {
                    CombatUtil.CollectDrop(hitObj);
                    continue;
                }

                hitCallback(hitObj.GetComponent<Game_XObj>(), hitOne.point, moveDirection);

                // Only enemy hits pause; collected items resolve with no wait.
                yield return new WaitForSeconds(0.05f);
            }

            onEnd?.Invoke();
        }

        /// <summary>
        /// 生成炫光
        /// </summary>
        void hitCb(Game_XObj hitOne, Save_Card card, Json_CardSkill cardSkill, Vector3 hitPos, Vector3 hitDir) {
            CombatUtil.hit(hitOne, card, hitPos, hitDir);
            Game_Fx fx = CardDraw.SpawnFx(cardSkill.rFxHit, hitPos);
            fx?.setDir(hitDir);
            fx?.Init(cardSkill.rFxHit);
        }
    }

}
