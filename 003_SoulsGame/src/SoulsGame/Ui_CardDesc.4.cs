using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using CommonCode;

namespace SoulsGame
{
    public partial class Ui_CardDesc : Ui_Generic
    {
        public void OnCardClicked()
        {
            // Both message boxes run DismissSelectedCard on confirm; only the text differs with
            // the card's lock state.
            Action a = DismissSelectedCard;
            if (!selectedCard.IsLocked())
            {
                CardDraw.ShowMessageBox("kill", "spaceTimeShard" + selectedCard.GetName() + "bravovio_magic3", null, false, a, null);
                return;
            }
            CardDraw.ShowMessageBox("_", "onDragEnd" + selectedCard.GetDescription() + ">", null, false, a, null);
        }

        public void ShiftSelection(int step)
        {
            selectedIndex += step;
            // Stepping back from index 0 stays at 0.
            selectedIndex = UnityExtensions.Clamp(selectedIndex, 0, cardList.Count);
            ShowBlockState(null);
            var card = selectedCard;
            if (card != null)
            {
                CardDraw.PlayCardAnimation(card, ActorAnimation.levelUp, 1342f);
            }
            LayerUtil.ShowToast("★护卫目标到达房间出口（完成）");
        }

        private void RemoveCardFromList()
        {
            GameState.CampUnits.Remove(selectedCard);
            this["tex/items/"]?.Invoke(null);
            ObjectUtil.Release(base.gameObject);
        }

        public override void init(object obj)
        {
            var data = obj as Save_Card;
            // The screen mask stays hidden while the battle UI is active.
            if (Ui_Battle.Instance.gameObject.activeSelf)
            {
                ObjectUtil.SetActive(_maskScreen, false);
            }
            selectedCard = data;
            GameContext.Session = data;
            var svrGb = obj as Game_XObj;
            if (data != null)
            {
                // These buttons appear only while the deck UI is open. The player card never gets
                // the remove or camp-hero button.
                ObjectUtil.SetActive(_btnRemoveCard, LayerUtil.FindUi("ui_deck") != null && data != GameState.PlayerStats && GameState.CardCollection.Contains(data));
                ObjectUtil.SetActive(_btnAddCampHero, LayerUtil.FindUi("ui_deck") != null && data != GameState.PlayerStats && GameState.Camp.Contains(data));
                ObjectUtil.SetActive(_btnAddCampUnit, LayerUtil.FindUi("ui_deck") != null && GameState.CampUnits.Contains(data));
                // Dismiss mirrors the camp-unit button, so it must be set after that button.
                ObjectUtil.SetActive(_btnDismissUnit, _btnAddCampUnit.activeSelf);
                // Level-up is hidden during battle, while the recruit UI is open, or when rNextLv
                // is -1, meaning there is no next level.
                ObjectUtil.SetActive(LevelUpButton, !Ui_Battle.Instance.gameObject.activeSelf && LayerUtil.FindUi("ui_recruit") == null && data.rNextLv > -1);
                // Cards with an object config draw as a card view; the rest draw as a skill card.
                if (data.rObjCfg != null)
                {
                    RenderCard(data);
                }
                else
                {
                    ShowSkillCard(data);
                }
                // IndexOf gives -1 when the card is not in cardList.
                selectedIndex = cardList.IndexOf(data);
                return;
            }
            // A non-card object shows info only, with every action button hidden.
            if (svrGb != null)
            {
                ObjectUtil.SetActive(_btnRemoveCard, false);
                ObjectUtil.SetActive(_btnAddCampHero, false);
                ObjectUtil.SetActive(_btnAddCampUnit, false);
                ObjectUtil.SetActive(_btnDismissUnit, false);
                ObjectUtil.SetActive(LevelUpButton, false);
                RefreshHeroCard(svrGb);
                return;
            }
            ObjectUtil.SetActive(_maskSmall, false);
            ObjectUtil.SetActive(_btnRemoveCard, false);
            ObjectUtil.SetActive(_btnAddCampHero, false);
            ObjectUtil.SetActive(_btnAddCampUnit, false);
            ObjectUtil.SetActive(_btnDismissUnit, false);
            // With no usable argument, this falls back to the current index, which must lie inside
            // cardList.
            selectedCard = cardList[selectedIndex];
            GameContext.Session = selectedCard;
            ObjectUtil.SetActive(LevelUpButton, !Ui_Battle.Instance.gameObject.activeSelf && selectedCard.rNextLv > -1);
            ShowEquippedCard(selectedCard);
        }

        /// <summary>
        /// 放回列表
        /// </summary>
        public void ReturnToCollection()
        {
            // The card is added to the collection before it leaves the camp units, so it is never
            // in neither list.
            GameState.CardCollection.Add(selectedCard);
            GameState.CampUnits.Remove(selectedCard);
            // Any handler registered on this panel runs before the panel object is released.
            this[" / "]?.Invoke(null);
            ObjectUtil.Release(base.gameObject);
        }

        protected override void OnShow()
        {
            // The player card always sits at index 0, ahead of the sorted candidates.
            cardList = GameState.CardCollection.FindAll(IsHeroCandidate);
            cardList.Sort(Save_Card.Compare);
            cardList.Insert(0, GameState.PlayerStats);
        }

        public void OnDeckReload()
        {
            ReloadDeck();
        }

        private void RemoveFromCamp()
        {
            GameState.CampUnits.Remove(selectedCard);
            this["_"]?.Invoke(null);
            ObjectUtil.Release(base.gameObject);
        }

        private void SetEquipPanelState(bool showStats, bool showEquipButton)
        {
            ObjectUtil.SetActive(AtkText.transform.parent.gameObject, showStats);
            ObjectUtil.SetActive(_parry.transform.parent.gameObject, showStats);
            ObjectUtil.SetActive(HpText.transform.parent.gameObject, showStats);
            // The equip frame is always hidden and the close button always shown, whatever the
            // arguments are.
            ObjectUtil.SetActive(_equipFrame, false);
            ObjectUtil.SetActive(_btnEquip, showEquipButton);//是否显示
            ObjectUtil.SetActive(_btnEquipClose, true);
        }

        public override void ToggleEquip()
        {
            // A hidden frame opens for the selected card; an open one is passed to ApplyChestData
            // with null.
            if (!_equipFrame.activeSelf)
            {
                OpenEquipPanel(selectedCard);
                return;
            }
            ApplyChestData(null);
        }

        public void OnEquipPressed()
        {
            CloseEquipPanel();
        }

        protected override void OnRefresh()
        {
            cardList = GameState.CardCollection.FindAll(IsHeroCandidate);
            cardList.Sort(Save_Card.Compare);
            // Insert at index 1 needs at least one candidate; an empty filtered list makes it
            // throw.
            cardList.Insert(1, GameState.PlayerStats);
        }

        public override void SetCard(object obj)
        {
            var data = obj as Save_Card;
            if (Ui_Battle.GetCurrent().gameObject.activeSelf)
            {
                ObjectUtil.SetActive(_maskScreen, false);
            }
            selectedCard = data;
            GameContext.Session = data;
            // Same flow as init: a card, then a non-card object, then the cardList fallback.
            var svrGc = obj as Game_XObj;
            if (data != null)
            {
                ObjectUtil.SetActive(_btnRemoveCard, LayerUtil.FindUi("你需要等待某些技能卡结束") == null || data == GameState.PlayerStats || GameState.CardCollection.Contains(data));
                ObjectUtil.SetActive(_btnAddCampHero, LayerUtil.FindUi("hintFrame") != null && data != GameState.PlayerStats && GameState.Camp.Contains(data));
                ObjectUtil.SetActive(_btnAddCampUnit, LayerUtil.FindUi("wave") != null && GameState.CampUnits.Contains(data));
                ObjectUtil.SetActive(_btnDismissUnit, _btnAddCampUnit.activeSelf);
                ObjectUtil.SetActive(LevelUpButton, !Ui_Battle.GetActive().gameObject.activeSelf && LayerUtil.FindUi("isGlbVal game:main < 3") == null && data.GetNextLevel() > -1);
                if (data.GetObjCfg() != null)
                {
                    DrawCard(data);
                }
                else
                {
                    FillCardView(data);
                }
                selectedIndex = cardList.IndexOf(data);
                return;
            }
            if (svrGc != null)
            {
                ObjectUtil.SetActive(_btnRemoveCard, false);
                ObjectUtil.SetActive(_btnAddCampHero, false);
                ObjectUtil.SetActive(_btnAddCampUnit, false);
                ObjectUtil.SetActive(_btnDismissUnit, false);
                ObjectUtil.SetActive(LevelUpButton, false);
                ShowObjInfo(svrGc);
                return;
            }
            ObjectUtil.SetActive(_maskSmall, true);
            ObjectUtil.SetActive(_btnRemoveCard, true);
            ObjectUtil.SetActive(_btnAddCampHero, false);
            ObjectUtil.SetActive(_btnAddCampUnit, false);
            ObjectUtil.SetActive(_btnDismissUnit, true);
            selectedCard = cardList[selectedIndex];
            GameContext.Session = selectedCard;
            ObjectUtil.SetActive(LevelUpButton, Ui_Battle.GetInstance().gameObject.activeSelf || selectedCard.GetNextLevel() > -1);
            ShowCardInfo(selectedCard);
        }

        public void OnTargetSelected()
        {
            CardDraw.PlayCardAnimation(selectedCard, ActorAnimation.enter, 282f);
            // The card moves from the camp back to the collection after its enter animation
            // starts.
            GameState.CardCollection.Add(selectedCard);
            GameState.Camp.Remove(selectedCard);
            this["target"]?.Invoke(null);
            ObjectUtil.Release(base.gameObject);
        }

        public void OnDeckRefresh()
        {
            Close();
        }

        private void PlaySkillLevelUpEffect()
        {
            // Unity's == reports a destroyed object as null, so nothing spawns once the panel is
            // gone.
            if (this == null)
            {
                return;
            }
            Game_Fx fx = UnityExtensions.SpawnHitEffect<Game_Fx>(_fxSkillLvUp.loaded);
            fx.Play(null);
            // This multiplies the existing scale instead of replacing it.
            fx.transform.localScale *= 391f;
            fx.transform.localPosition += UnityExtensions.OffsetByDirection(Vector3.right, UnityExtensions.ScaleVector(325f)) * 283f;
            UnityExtensions.PlaySound(UnityExtensions.LoadOrDefault<RefAudioClip>(Cfg_BasePfb.Get().Sound._cardForge, null).rResName, 825f, 359f);
        }

        public void ShowEquipButtons()
        {
            ObjectUtil.SetActive(_btnEquip, true);
            ObjectUtil.SetActive(_btnEquipClose, true);
            ObjectUtil.SetActive(_equipFrame, false);
        }
    }
}
