/*
 * Shows the battle's floating combat texts and UI popups, and picks a movement direction around
 * obstacles. Damage and message texts share textCache, keyed by the instance id of the followed
 * transform, so repeated calls for one unit reuse and update one Text instead of stacking new
 * ones. Each cache entry is removed when its fade completes. Floating messages go into per-slot
 * queues, drained once per frame by one coroutine tracked in pendingRoutine. Each text created
 * here is animated with DOTween and destroyed when its fade ends.
 */
using System;
using CommonCode;
using DG.Tweening;
using SoulsGame;
using UnityEngine;
using UnityEngine.UI;

public static partial class CardDraw {

    /// <summary>
    /// Returns a flat direction for self to move toward target. If a circle cast of the given
    /// radius straight at target meets no scene or abyss blocker (layers dropped by the ignore
    /// flags), the straight direction is returned. Otherwise candidate directions fan out at
    /// growing angles on both sides, and each path is traced with bounces. A path that reaches
    /// target wins at once. Failing that, the first candidate whose path struck a unit of either
    /// team is returned, else the one ending nearest target with a clear line to it.
    /// </summary>
    public static Vector3 FindMoveDirection(
        this Game_XObj self,
        Game_XObj target,
        float moveDistance,
        float radius,
        bool ignoreScene,
        bool ignoreAbyss,
        int rayCount = 120
    ) {
        int mask = !ignoreScene ? LayerUtil.ToLayerMask(LayerKind.scene) : 0;
        if (!ignoreAbyss) {
            mask |= LayerUtil.ToLayerMask(LayerKind.abyss);
        }
        // blockMask holds terrain only, while mask also gets the opposing team layer so traced
        // paths can strike units.
        int blockMask = mask;
        if (self.gameObject.layer == (int)LayerKind.Team) {
            mask |= LayerUtil.ToLayerMask(LayerKind.team_1);
        } else {
            mask |= LayerUtil.ToLayerMask(LayerKind.Team);
        }

        Vector3 origin = self.transform.position;
        Vector3 toTarget = target.transform.position - origin;
        toTarget.z = 0f;
        Vector3 dir = toTarget.normalized;
        Vector3 best = Vector3.zero;
        Vector3 firstUnitHit = Vector3.zero;
        bool hitUnit = false;
        RaycastHit2D hit = Physics2D.CircleCast(origin, radius, dir, toTarget.magnitude, blockMask);
        if (!hit) {
            return dir;
        }

        // With the default 120 rays, step is 3 degrees and the loop runs i = 1..58, so candidates
        // cover 3 to 174 degrees on each side. With rayCount 5 or less the loop runs no iteration
        // and Vector3.zero is returned.
        float step = 360f / UnityExtensions.Max(rayCount, 8);
        rayCount = (rayCount >> 1) - 1;
        // A random sign decides which side is tried first at each angle, so ties between the two
        // sides don't always break the same way.
        step = UnityEngine.Random.Range(0, 2) == 1 ? step : -step;
        float bestScore = float.MaxValue;
        for (int i = 1; i < rayCount; i++) {
            bool mirrored = false;
            // Runs twice per angle: first at +step*i, then mirrored at -step*i.
            while (true) {
                origin = self.transform.position;
                Vector3 candidate = !mirrored
                    ? UnityExtensions.RotateAroundZ(dir, step * i)
                    : UnityExtensions.RotateAroundZ(dir, -step * i);
                Vector3 castDir = candidate;
                float travelled = 0f;
                Vector3 end = origin;
                // Each bounce counts at least 5% of moveDistance, so a path ends after at most 20
                // bounces even when hits are very close together.
                float minStep = moveDistance * 0.05f;
                while (travelled < moveDistance) {
                    // Units on the Team layer trace with a circle, others with a square of side
                    // 2*radius.
                    if (self.gameObject.layer == LayerUtil.ToLayerIndex(LayerKind.Team)) {
                        hit = Physics2D.CircleCast(origin, radius, castDir, moveDistance - travelled, mask);
                    } else {
                        float size = radius * 2f;
                        hit = Physics2D.BoxCast(origin, new Vector2(size, size), 0f, castDir,
                            moveDistance - travelled, mask);
                    }
                    if (hit) {
                        if (hit.collider.gameObject == target.gameObject) {
                            return candidate;
                        }
                        // Only the first unit hit over the whole search is kept, so the earliest
                        // candidate tried, nearest the straight direction, wins.
                        if (!hitUnit) {
                            int layer = hit.collider.gameObject.layer;
                            if (layer == (int)LayerKind.team_1 || layer == (int)LayerKind.Team) {
                                hitUnit = true;
                                firstUnitHit = candidate;
                            }
                        }
                        // The new start is pulled back 0.1 along the incoming direction from the
                        // hit centroid so the next cast doesn't begin inside the collider.
                        Vector3 bouncePoint = (Vector3)hit.centroid - castDir * 0.1f;
                        castDir = Vector3.Reflect(castDir, hit.normal);
                        Vector3 segment = bouncePoint - origin;
                        segment.z = 0f;
                        travelled += UnityExtensions.Max(segment.magnitude, minStep);
                        origin = bouncePoint;
                    } else {
                        // end is set only when the remaining distance casts clear. A path used up
                        // by bounces keeps end at self's position.
                        end = origin + castDir * (moveDistance - travelled);
                        break;
                    }
                }

                // Score is the squared distance from path end to target. A terrain block between
                // the last cast origin and target adds 1.6e7, so a blocked end right at target
                // scores the same as a clear end 4000 away.
                float score = (target.transform.position - end).sqrMagnitude;
                hit = Physics2D.Linecast(origin, target.transform.position, blockMask);
                if (hit) {
                    score += 1.6e+07f;
                }
                if (score < bestScore) {
                    best = candidate;
                    bestScore = score;
                }
                if (mirrored) {
                    break;
                }
                mirrored = true;
            }
        }

        if (!hitUnit) {
            return best;
        }
        return firstUnitHit;
    }

    /// <summary>
    /// Spawns the active UI set's message box and hands every argument to its init.
    /// </summary>
    public static Ui_Generic ShowMessageBox(this string title,
        string message,
        string key = null, bool isNaviDesign = true,
        Action actAfterConfirm = null, Action actAfterCancel = null) {
        var msgBox = UnityExtensions.Spawn(Cfg_BasePfb.Inst.ActiveUi._msgBox.loaded)
            .GetComponent<Ui_MsgBox>();
        msgBox.init(title, message,
            key, isNaviDesign, actAfterConfirm, actAfterCancel);
        return msgBox;
    }

    public static Ui_Generic ShowMaterialBox(
        this KeyValI[] mats
        , float ttl
        , Action actAfterDone
    ) {
        // The materials, time and callback go to init as one tuple.
        var msgBox = UnityExtensions.Spawn(Cfg_BasePfb.Inst.ActiveUi._matBox.loaded)
            .GetComponent<Ui_Generic>();
        msgBox.init((mats, ttl, actAfterDone));
        return msgBox;
    }

    /// <summary>
    /// Shows a damage number above chaseTrans that follows it while fading. Hits on the same
    /// transform during the fade add into one running total on one Text, and a hit of opposite sign
    /// restarts the total at zero. Example: hits of 10 then 15 show -10, then -25. A following -5
    /// resets the total and shows +5.
    /// </summary>
    public static void ShowChasingText(this Transform chaseTrans, int damage,
        bool isAlwaysShowPlus,
        Color fontColor,
        bool forceCrit = false,
        float duration = 4f) {
        ChaseTextState clone = new ChaseTextState();
        clone.chaseTrans = chaseTrans;
        clone.id = clone.chaseTrans.GetInstanceID();
        // An absent entry leaves cached at its defaults: null text, zero total, no crit.
        textCache.TryGetValue(clone.id, out (Text msgComp, int num, bool isCrit, int worldMsgState) cached);
        clone.msgComp = cached.msgComp;
        var curDam = cached.num;
        var isCrit = cached.isCrit;
        if (clone.msgComp == null) {
            var gObj = UnityEngine.Object.Instantiate(Cfg_BasePfb.Inst._battle._objMsg.loaded, Game_XObj.ObjsRoot);
            clone.msgComp = gObj.GetComponent<Text>();
        }

        // Crit is sticky: once any hit in the running total is a crit, the text keeps crit style
        // until the entry is removed.
        isCrit |= forceCrit;
        clone.randOffset = new Vector3(
            UnityExtensions.ScaleVector(20f),
            UnityExtensions.ScaleVector(0f, 30f) + 40f);
        clone.msgComp.transform.position = clone.chaseTrans.position + clone.randOffset;
        if (damage > 0 && curDam < 0 || damage < 0 && curDam > 0) {
            curDam = 0;
        }

        curDam += damage;
        if (curDam != 0) {
            if (!isCrit) {
                // Non-crit totals are shown negated with an explicit sign, so damage reads as
                // minus and healing as plus. Crit totals show the raw value after a star.
                clone.msgComp.text = (-curDam).ToString("+#0;-#0");
            } else {
                clone.msgComp.text = string.Format("★{0}", curDam);
            }
        } else {
            if (isAlwaysShowPlus) {
                clone.msgComp.text = (-curDam).ToString("+; ;-; ");
            } else {
                clone.msgComp.text = "";
            }
        }

        clone.msgComp.color = fontColor;
        
        // Killing earlier tweens first lets a reused text restart its pop from the crit or normal
        // scale.
        clone.msgComp.transform.DOKill();
        clone.msgComp.transform.localScale = isCrit
            ? new Vector3(1.5f, 1.5f, 1.5f)
            : Vector3.one;
        clone.msgComp.transform.DOScale(3f, 0.2f)
            .SetEase(Cfg_BasePfb.Inst._curve._para);

        fontColor.a = 0f;
        // Killing the old fade without completing it stops its OnComplete from removing the cache
        // entry and destroying the Text being reused. The new state object then owns following and
        // cleanup.
        clone.msgComp.DOKill();
        clone.msgComp.DOColor(fontColor, duration)
            .SetEase(Ease.InExpo)
            .OnUpdate(clone.OnFadeUpdate)
            .OnComplete(clone.OnFadeComplete);

        // The entry also stores the current logic tick as its last field.
        textCache[clone.id] = (clone.msgComp, curDam, isCrit,
            GameFlow.PoolRecycler.LogicTick);
    }

    /// <summary>
    /// Shows a fixed message over chaseTrans in the same cache slot as its damage text. It replaces
    /// any damage number there and resets the stored total to zero and non-crit. The text stays
    /// where it was placed and doesn't follow the transform.
    /// </summary>
    public static void ShowMessageText(this Transform chaseTrans, string message, Color fontColor,
        float duration = 4f) {
        ExpiringMessage clone = new ExpiringMessage();
        clone.MessageId = chaseTrans.GetInstanceID();
        textCache.TryGetValue(clone.MessageId, out (Text msgComp, int num, bool isCrit, int worldMsgState) cached);
        clone.msgComp = cached.msgComp;
        var curDam = cached.num;
        if (clone.msgComp == null) {
            var gObj = UnityEngine.Object.Instantiate(Cfg_BasePfb.Inst._battle._objMsg.loaded, Game_XObj.ObjsRoot);
            clone.msgComp = gObj.GetComponent<Text>();
        }

        curDam = 0;
        clone.msgComp.transform.position
            = chaseTrans.position +
              new Vector3(UnityExtensions.ScaleVector(0f),
                  UnityExtensions.ScaleVector(0f, 30f) + 40f);
        clone.msgComp.text = message;
        clone.msgComp.color = fontColor;
        clone.msgComp.transform.DOKill();
        clone.msgComp.transform.localScale = Vector3.one;
        clone.msgComp.transform.DOScale(3f, 0.2f)
            .SetEase(Cfg_BasePfb.Inst._curve._para);
        fontColor.a = 0f;
        clone.msgComp.DOKill();
        clone.msgComp.DOColor(fontColor, duration)
            .SetEase(Ease.InExpo)
            .OnComplete(clone.RemoveAndDestroy);
        textCache[clone.MessageId] = (clone.msgComp, curDam, false, GameFlow.PoolRecycler.LogicTick);
    }

    public static void ShowFloatingMessage(
        this object owner,
        string message,
        Color fontColor,
        float duration = 4f,
        int slot = 0
    ) {
        // Each slot has its own queue, created on first use.
        var queue = UnityExtensions.ReadOr<TimedEffectQueue>(FloatingMessages, slot, null);
        if (queue == null) {
            queue = new TimedEffectQueue();
            FloatingMessages[slot] = queue;
        }
        queue.Enqueue(owner, message, fontColor, duration);
        // Only one draining coroutine runs. It clears pendingRoutine once every queue is empty, so
        // a later call starts it again.
        if (pendingRoutine == null) {
            SharedRunner.StartRoutine(pendingRoutine = CreateInitRoutine());
        }
    }

    /// <summary>
    /// Creates a new, uncached text on each call. It rises 240 units over duration while fading,
    /// then is destroyed.
    /// </summary>
    public static void ShowRisingText(
        this Vector3 pos,
        string message,
        Color fontColor,
        float duration = 4f
    ) {
        var clone = new MessageCleanup();
        var gObj = UnityEngine.Object.Instantiate(Cfg_BasePfb.Inst._battle._objMsg.loaded, Game_XObj.ObjsRoot);
        clone.msgComp = gObj.GetComponent<Text>();
        clone.msgComp.transform.position
            = pos + new Vector3(UnityExtensions.ScaleVector(20f), 40f);
        clone.msgComp.text = message;
        clone.msgComp.color = fontColor;
        clone.msgComp.transform.DOMoveY(clone.msgComp.transform.position.y + 240f, duration)
            .SetEase(Ease.Linear);
        fontColor.a = 0f;
        clone.msgComp.DOKill();
        clone.msgComp.DOColor(fontColor, duration)
            .SetEase(Ease.InExpo)
            .OnComplete(clone.DestroyObject);
    }

    public static void PlayHitFeedback(this GameObject selfGobj) {
        // Killing tweens and zeroing rotation before the shake keeps repeated hits from leaving
        // the object tilted.
        selfGobj.transform.DOKill();
        selfGobj.transform.localEulerAngles = Vector3.zero;
        // Shakes around z only, at 30 degrees of strength for 0.35 s.
        selfGobj.transform.DOShakeRotation(0.35f, new Vector3(0f, 0f, 30f), 30, 90f, true);
        UnityExtensions.PlaySound(
            UnityExtensions.RandomElement<RefAudioClip>(Cfg_BasePfb.Inst.Sound._armor, null).rResName,
            -1f, 1f);
    }

    public static Ui_Generic ShowCardDescription(this Save_Card itemData) {
        return ShowUi(Cfg_BasePfb.Inst.ActiveUi._cardDesc.loaded, itemData, true);
    }

    public static void ShowCardDescription(this Game_XObj xx) {
        ShowUi(Cfg_BasePfb.Inst.ActiveUi._cardDesc.loaded, xx, true);
    }

    /// <summary>
    /// Destroys the card and item description UIs that SharedRunner has cached.
    /// </summary>
    public static void RefreshDescriptions() {
        SharedRunner.DestroyCached(Cfg_BasePfb.Inst.ActiveUi._cardDesc.loaded);
        SharedRunner.DestroyCached(Cfg_BasePfb.Inst.ActiveUi._itemDesc.loaded);
    }

    public static Ui_Generic ShowItemDescription(this object item) {
        return ShowUi(Cfg_BasePfb.Inst.ActiveUi._itemDesc.loaded, item, true);
    }

    /// <summary>
    /// Releases the floating messages of every slot, one per slot at a time as each queue allows,
    /// until all queues are empty.
    /// </summary>
    static System.Collections.IEnumerator CreateInitRoutine() {
        while (true) {
            bool pending = false;
            foreach (var queue in FloatingMessages.Values) {
                if (queue.IsEmpty()) continue;
                pending = true;
                // Every non-empty queue is given the current time once per frame.
                queue.DispatchNext(Time.time);
            }
            if (!pending) break;
            // Waits one frame between dispatch rounds.
            yield return null;
        }
        pendingRoutine = null;
    }

    public static void jjiijijjiijjjjjjjjiijjijiiiiiiijjijjjiijjjjijjj(Vector3 pos, string message, Color fontColor, float duration = 4f) {
        ShowRisingText(pos, message, fontColor, duration);
    }

    /// <summary>
    /// A text of ShowRisingText, destroyed when its fade ends.
    /// </summary>
    sealed class MessageCleanup {
        public Text msgComp;

        public void DestroyObject() {
            ObjectUtil.SafeDestroy(msgComp.gameObject);
        }
    }

    /// <summary>
    /// A damage text of ShowChasingText: it follows its transform while it fades, then goes.
    /// </summary>
    sealed class ChaseTextState {
        public Transform chaseTrans;
        public int id;
        public Text msgComp;
        /// <summary>
        /// Chosen once at show time and reapplied on every fade update, so the text keeps the same
        /// offset from its moving transform.
        /// </summary>
        public Vector3 randOffset;

        public void OnFadeUpdate() {
            // A destroyed transform leaves the text where it was.
            if (chaseTrans != null) {
                msgComp.transform.position = chaseTrans.position + randOffset;
            }
        }

        public void OnFadeComplete() {
            // Removing the entry makes the next hit on this transform start a new text and a new
            // total.
            textCache.Remove(id);
            ObjectUtil.SafeDestroy(msgComp.gameObject);
        }
    }

    /// <summary>
    /// A message of ShowMessageText: removed with its text when the fade ends.
    /// </summary>
    sealed class ExpiringMessage {
        public int MessageId;
        public Text msgComp;

        public void RemoveAndDestroy() {
            // Frees the cache slot so a later damage or message text for this transform gets a
            // fresh Text.
            textCache.Remove(MessageId);
            ObjectUtil.SafeDestroy(msgComp.gameObject);
        }
    }
}
