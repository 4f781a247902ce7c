/*
 * Runs the tavern recruit panel for one world position. Slot button handlers turn a clicked slot
 * widget into its index in _slots and pass that index to the recruit routines. Setup and
 * LoadTavernState bind saveState and restart the refresh coroutine, so one of them must run before
 * any handler reads saveState. The refresh method redraws each slot from saveState._troops and
 * from the saved "tavernSlotFlag" mask, where bit i marks slot i as joined. JoinTroop sets that
 * bit, copies the card into GameState.CardCollection and redraws.
 */
using System.Collections;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;

namespace SoulsGame
{
    public partial class Ui_Recruit : Ui_Generic
    {
        #region 招募1
        public void ui_btnRecruit(Ui_Recruit_Slot slot)
        {
            // Item2 of the FindWithIndex result is the slot's position in _slots, which is the
            // same index used in saveState._troops and in the flag bits.
            int slotId = _slots.FindWithIndex(s => s == slot).Item2;
            TryRecruitCard(slotId);
        }

        private void JoinTroop(int slotId)
        {
            int tavernSlotFlag = saveState._data.ReadOr("tavernSlotFlag", 0);
            // Slot 2 gives 1 << 2 = 4, so a mask of 0b0001 becomes 0b0101; bits for other slots
            // are kept.
            tavernSlotFlag |= 1 << slotId;
            saveState._data.SetEntry("tavernSlotFlag", tavernSlotFlag);
            List<Save_Card> troops = saveState._troops;

            // Nothing here checks for null, so the caller must pass the index of a filled slot.
            GameState.CardCollection.Add(troops[slotId]);
            UnityExtensions.PlaySound("paper", -1f, 1f);
            refresh(); 
        }
        #endregion

        #region 招募2
        public void RecruitFromSlot(Ui_Recruit_Slot slot)
        {
            int slotId = _slots.FindWithIndex(s => s == slot).Item2;
            TryRecruitCard(slotId);
        }

        public void HireFromSlot(Ui_Recruit_Slot slot)
        {
            int slotId = _slots.FindWithIndex(s => s == slot).Item2;
            AddRecruitedCard(slotId);
        }

        public void ConfirmFromSlot(Ui_Recruit_Slot slot)
        {
            int slotId = _slots.FindWithIndex(s => s == slot).Item2;
            RecruitAt(slotId);
        }

        public void StoreFromSlot(Ui_Recruit_Slot slot)
        {
            int slotId = _slots.FindWithIndex(s => s == slot).Item2;
            AddRecruitedCard(slotId);
        }

        public void ui_clickCard(Ui_Recruit_Slot slot)
        {
            int slotId = _slots.FindWithIndex(s => s == slot).Item2;
            Save_Card card = saveState._troops[slotId];
            // A null entry is an empty tavern slot, so it has no card to describe.
            if (card == null)
            {
                return;
            }

            CardDraw.ShowCardDescription(card);
        }

        public void StartRecruitRoutine()
        {
            StartCoroutine(CreateRecruitRoutine());
        }

        public void StartReplace()
        {
            StartCoroutine(CreateLeaderRoutine());
        }
        #endregion

        #region 刷新酒馆
        private Queue<string> pendingMessages = new Queue<string>(5);

        protected override void OnSetupBase()
        {
        }

        protected void OnClosed()
        {
        }

        protected void OnHidden()
        {
        }

        protected void OnRefreshed()
        {
        }

        public void OnPanelReset()
        {
        }

        public void LoadTavernState(object args)
        {
            string worldPosKey = args as string;
            saveState = GameState.GetWorldPos(worldPosKey);
            // Stopping first leaves a single refresh routine for the new binding; this also stops
            // any recruit or leader routine running on this component.
            StopAllCoroutines();
            StartCoroutine(CreateRefreshRoutine());
            // Unlike Setup, this path calls RefreshItemSlots instead of refresh.
            RefreshItemSlots();
        }

        public void Setup(object args)
        {
            string worldPosKey = args as string;
            saveState = GameState.GetWorldPos(worldPosKey);
            StopAllCoroutines();
            StartCoroutine(CreateRefreshRoutine());
            refresh();
        }

        public override void refresh()
        {
            List<Save_Card> deck = GameState.CardCollection;
            _gold.text = GameState.GetPackCount("gold").ToString();
            _deckCap.text = string.Format("卡牌 {0}", deck.Count);
            _salary.text = string.Format("开支 {0}", CardDraw.GetSalary());

            int recruitBuff = GameState.GetHeroValue(OfficerAbility.recruit, 0);
            float discount = 0.05f * recruitBuff;
            // The recruit skill takes 5% off per point, and the cast drops the fraction: a base of
            // 90 with 1 point gives 90 × 0.95 = 85.5, which becomes 85. At 20 points the cost is
            // 0.
            int cost = (int) (Cfg_Vals.Inst._recruitCost * (1f - discount));

            // These flags start true, and each visible slot can clear them. hasEmptySlot stays
            // true only if no visible slot is empty. AnyRecruited stays true only if every visible
            // slot is filled and joined.
            hasEmptySlot = true;
            AnyRecruited = true;
            emptySlotCount = 0;

            List<Save_Card> troops = saveState._troops;
            for (int i = 0; i < _slots.Length; i++)
            {
                Ui_Recruit_Slot slot = _slots[i];
                // Slots past the end of the troop list are hidden and do not touch the flags or
                // the count.
                if (i >= troops.Count)
                {
                    ObjectUtil.SetActive(slot.gameObject, false);
                    continue;
                }

                ObjectUtil.SetActive(slot.gameObject, true);
                Save_Card card = troops[i];
                if (card == null)
                {
                    // A shadow portrait already taken from the pool is kept, so an empty slot does
                    // not change its image on every refresh.
                    if (!UnityExtensions.ContainsItem<Texture>(_randShadows, slot.Portrait.texture))
                    {
                        slot.Portrait.texture = UnityExtensions.RandomElement<Texture2D>(_randShadows, null);
                    }

                    slot.NameLabel.text = "";
                    // On an empty slot, the level label shows the recruit price.
                    slot.LevelLabel.text = cost.ToString();
                    slot.Portrait.color = Color.white;
                    ObjectUtil.SetActive(slot.Frame.gameObject, false);
                    ObjectUtil.SetActive(slot.EmptyMarker, true);
                    ObjectUtil.SetActive(slot.SelectedMarker, false);
                    ObjectUtil.SetActive(slot.LockedMarker, false);
                    hasEmptySlot = false;
                    AnyRecruited = false;
                    emptySlotCount++;
                }
                else
                {
                    // Shift binds tighter than &, so this tests bit i of the flag mask, the same
                    // bit JoinTroop sets.
                    bool recruited = (saveState._data.ReadOr("tavernSlotFlag", 0) & 1 << i) != 0;
                    if (!recruited)
                    {
                        AnyRecruited = false;
                    }

                    slot.Portrait.texture = UnityExtensions.GetTexture(card._cardImg, "tex/cards/", false);
                    slot.NameLabel.text = card._name;
                    // Joined cards are shown at half grey.
                    slot.Portrait.color = recruited ? new Color(0.5f, 0.5f, 0.5f, 1f) : Color.white;

                    // The frame sprite is found by matching the card's _cardBg key; with no match,
                    // the frame is hidden.
                    CommonCode.KeyValSpr cardBg = UnityExtensions.FindFirst(Cfg_BasePfb.Inst.Sprite._cardBgCfgs, kv => kv._key == card._cardBg);
                    if (cardBg != null)
                    {
                        ObjectUtil.SetActive(slot.Frame.gameObject, true);
                        slot.Frame.sprite = cardBg._val;
                    }
                    else
                    {
                        ObjectUtil.SetActive(slot.Frame.gameObject, false);
                    }

                    ObjectUtil.SetActive(slot.EmptyMarker, false);
                    ObjectUtil.SetActive(slot.SelectedMarker, !recruited);
                    ObjectUtil.SetActive(slot.LockedMarker, recruited);
                }
            }

            // The recruit-all price is the per-slot cost times the number of empty slots, for
            // example 85 × 3 = 255.
            _recruitAllCost.text = (cost * emptySlotCount).ToString();
            // Recruit-all appears when there is any empty slot. Join-all appears when every slot
            // is filled and at least one is not joined. The hint appears when every slot is filled
            // and all are joined.
            ObjectUtil.SetActive(_btnRecruitAll.gameObject, !hasEmptySlot);
            ObjectUtil.SetActive(_btnJoinAll, hasEmptySlot && !AnyRecruited);
            ObjectUtil.SetActive(_hintNoCard, hasEmptySlot && AnyRecruited);
        }
        #endregion
    }
}
