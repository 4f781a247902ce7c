using UnityEngine;
using UnityEngine.EventSystems;

namespace SoulsGame
{
    public partial class Ui_Battle : Ui_Generic
    {
        /// <summary>
        /// 获取锁头栏（可能是新创建）
        /// </summary>
        private RectTransform GetOrCreateZocRect(int index)
        {
            // New rects are appended at the end, so an index past Count only lands at that index
            // when callers ask for indices in order without gaps.
            if (index >= AimLineNodes.Count)
            {
                RectTransform rt = Instantiate(_zocProto, _zocProto.parent);
                ObjectUtil.SetActive(rt.gameObject, true);
                AimLineNodes.Add(rt);
                // AimLineData is kept the same length as AimLineNodes, one entry per rect.
                AimLineData.Add((Vector3.zero, Vector2.zero));
                return rt;
            }

            RectTransform rt2 = AimLineNodes[index];
            // A reused rect comes back hidden, while a newly created one comes back active.
            ObjectUtil.SetActive(rt2.gameObject, false);
            return rt2;
        }

        /// <summary>
        /// 松开拖拽中的卡牌
        /// </summary>
        /// <param name="data"></param>
        public void ui_onCardDragEnd(BaseEventData data)
        {
            // Weak points are hidden first, so they are cleared even on the early returns below.
            foreach (Game_XObj fx in Game_XObj.OtherTeamObjs)
                fx.showWeakPoint(false);

            //用户没有选择卡牌
            if (DraggedCard == null)
                return;

            //释放到卡牌区了
            if (HoveredCard != null)
            {
                DraggedCard = null;
                hideHint();
                return;
            }

            Vector3 worldPos = Camera.main.ScreenToWorldPoint((data as PointerEventData).position);
            if (Main.IsMobileBuild) //手机时，让光标超过手指，这样才能看得到
                worldPos.y += HoverYOffset;

            if (!DraggedCard.rCardObj.rIsSkillCard) //怪物卡->放置目标位置
            {
                float bodySize = DraggedCard.rCardObj.rObjCfg._colSize;
                // A drop outside the game rect shows no message and just clears the drag below.
                if (CardDraw.IsInGameRect(worldPos))
                {
                    // CheckPlaceable reports as a string, and only the exact text "true" allows
                    // placing.
                    if (CardDraw.CheckPlaceable(worldPos, bodySize) == "true") // 是否可用
                    {
                        PendingCard = DraggedCard.rCardObj;
                        useCard(DraggedCard.rCardCfg, worldPos, 0.382f, () =>
                        {
                            // The callback reads the PendingCard field when it runs, not the value
                            // set above.
                            GameContext.PlaceObjCard(PendingCard, worldPos);
                            PendingCard = null;
                        });
                    }
                    else
                        LayerUtil.ShowMessage("必须放置于空地", default(Color), true);
                }
            }
            else //技能卡->选择技能目标
            {
                if (!GameContext.CheckOptionIdle())
                {
                    LayerUtil.ShowMessage("你需要等待某些技能卡结束", default(Color), true);
                    DraggedCard = null;
                    hideHint();
                    return;
                }

                Json_CardSkill skillCfg = DraggedCard.rCardObj._cardSkill;
                int lv = DraggedCard.rCardObj._lv;

                // Falls back to 360 when the level's range info sets no range.
                float range = UnityExtensions.GetModValue<SkillParam>(skillCfg.getRangeInfo(lv).Item1, SkillParam.range, 360f);
                // An empty result means usable, and any other code names the reason.
                string canUseCard = DraggedCard.rCardObj.canUseCard(worldPos);
                // 范围检查
                if (CardDraw.IsWithinRange(worldPos, range))
                {
                    if (UnityExtensions.IsEmpty(canUseCard)) // 是否可用
                    {
                        PendingCard = DraggedCard.rCardObj;
                        useCard(DraggedCard.rCardCfg, worldPos, 0.382f, () =>
                        {
                            GameContext.CastSkillCard(PendingCard, worldPos);
                            PendingCard = null;
                        });
                    }
                    else
                    {
                        switch (canUseCard)
                        {
                            case "noObj":
                                LayerUtil.ShowMessage("请选择合适的目标", default(Color), true);
                                break;
                            case "notBlankPos":
                                LayerUtil.ShowMessage("请选择一个空地", default(Color), true);
                                break;
                            case "blocked":
                                LayerUtil.ShowMessage("目标通路被障碍所阻挡", default(Color), true);
                                break;
                            case "cmdFalse":
                                LayerUtil.ShowMessage("目标条件不匹配", default(Color), true);
                                break;
                            // Unknown codes show no warning.
                            default:
                                break;
                        }
                    }
                }
            }

            DraggedCard = null;
            hideHint();
        }
    }
}
