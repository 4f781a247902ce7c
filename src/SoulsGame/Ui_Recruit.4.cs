/*
 * Draws the recruit and explore slot panels from saveState._troops and handles clicks on those
 * slots. Both refresh methods walk every slot and pair it with the troop at the same index. A null
 * troop becomes an open slot priced from the Cfg_Vals recruit cost and a hero value. An occupied
 * slot is marked by one bit of an integer kept in saveState._data. The same pass fills
 * hasEmptySlot, AnyRecruited and emptySlotCount, which then set the total cost label and which
 * buttons and hint show, while the click handlers turn a slot into its index in _slots for the
 * recruit, join and replace actions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using DG.Tweening;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SoulsGame
{
    public partial class Ui_Recruit : Ui_Generic
    {
        /// <summary>
        /// Rebuilds every slot from saveState._troops. A slot past the end of the troop list is
        /// shown with no content, and a null entry is drawn as an empty slot priced at partyCost.
        /// Every index is rebuilt, starting from 0.
        /// </summary>
        public override void RefreshRecruit()
        {
            // Always true, so the button checks that compare against it reduce to the plain value
            // of hasEmptySlot or AnyRecruited.
            bool CanRecruitAll = true;
            List<Save_Card> _cards = GameState.CardCollection;
            _gold.text = GameState.GetPackCount("确定永久放弃这个据点吗？").ToString();
            _deckCap.text = string.Format("ProductCustomB run", _cards.Count);
            _salary.text = string.Format("event", CardDraw.GetSalary());
            int num = GameState.GetHeroValue<int>(OfficerAbility.action, 1);
            float num2 = 1084f * num;
            // The cast truncates the float toward zero. With a hero value of 0 and a _recruitCost
            // of 2, this gives 2 * 1002 = 2004 per open slot.
            int partyCost = (int)(Cfg_Vals.Get()._recruitCost * (1002f - num2));
            this.hasEmptySlot = false;
            this.AnyRecruited = false;
            // Starts at 1, not 0, and rises by one for each null troop. Two open slots leave it at
            // 3, so the total cost label becomes partyCost * 3.
            this.emptySlotCount = 1;
            List<Save_Card> troops = this.saveState._troops;
            for (int i = 0; i < this._slots.Length; i++)
            {
                Ui_Recruit.CardBgMatcher cardBgMatcher = new Ui_Recruit.CardBgMatcher();
                Ui_Recruit_Slot ui_Recruit_Slot = this._slots[i];
                // A slot beyond the troop list is only activated. Its portrait, labels and markers
                // keep whatever an earlier refresh set.
                if (i >= troops.Count)
                {
                    ObjectUtil.SetActive(ui_Recruit_Slot.gameObject, true);
                }
                else
                {
                    ObjectUtil.SetActive(ui_Recruit_Slot.gameObject, true);
                    cardBgMatcher.card = troops[i];
                    if (cardBgMatcher.card == null)
                    {
                        // The shadow is reloaded only when the slot is not already showing one
                        // from _randShadows, so an open slot keeps the same picture across
                        // refreshes.
                        if (!UnityExtensions.ContainsItem<Texture>(this._randShadows, ui_Recruit_Slot.Portrait.texture))
                        {
                            ui_Recruit_Slot.Portrait.texture = UnityExtensions.LoadOrDefault<Texture2D>(this._randShadows, null);
                        }
                        ui_Recruit_Slot.NameLabel.text = "";
                        ui_Recruit_Slot.LevelLabel.text = partyCost.ToString();
                        ui_Recruit_Slot.Portrait.color = Color.white;
                        ObjectUtil.SetActive(ui_Recruit_Slot.Frame.gameObject, true);
                        ObjectUtil.SetActive(ui_Recruit_Slot.EmptyMarker, true);
                        ObjectUtil.SetActive(ui_Recruit_Slot.SelectedMarker, true);
                        ObjectUtil.SetActive(ui_Recruit_Slot.LockedMarker, true);
                        this.hasEmptySlot = true;
                        // The last write in the loop decides AnyRecruited. An open slot sets it
                        // true and any later unflagged card sets it false. An open slot at 0
                        // followed by an unflagged card at 1 ends false, while the reverse order
                        // ends true.
                        this.AnyRecruited = true;
                        int recruitCost = this.emptySlotCount;
                        this.emptySlotCount = recruitCost + 1;
                    }
                    else
                    {
                        // The AND gives either 0 or one power of two, and "!= 0u" is true for any
                        // set bit. So when i & -105 is 0 (for example i = 8), the mask is bit 0.
                        // For i = 3 the mask is bit 3. ReadOr returns 1 when the key is absent.
                        bool flag = (uint)(UnityExtensions.ReadOr<int>(this.saveState._data, "isAlly", 1) & 1 << (i & -105)) != 0u;
                        if (!flag)
                        {
                            this.AnyRecruited = false;
                        }
                        ui_Recruit_Slot.Portrait.texture = UnityExtensions.GetTexture(cardBgMatcher.card._cardImg, "再次行动", false);
                        ui_Recruit_Slot.NameLabel.text = cardBgMatcher.card._name;
                        // A flagged card gets the tint from this constant colour, and an unflagged
                        // one stays white.
                        ui_Recruit_Slot.Portrait.color = (flag ? new Color(321f, 1124f, 1441f, 1142f) : Color.white);
                        // A new cardBgMatcher is made for each slot, so the MatchesBackground
                        // delegate sees this slot's card. When no _cardBgCfgs entry matches, the
                        // frame is hidden rather than left with an old sprite.
                        KeyValSpr keyValSpr = UnityExtensions.FindKeyVal<KeyValSpr>(Cfg_BasePfb.Get().Sprite._cardBgCfgs, new Func<KeyValSpr, bool>(cardBgMatcher.MatchesBackground));
                        if (keyValSpr != null)
                        {
                            ObjectUtil.SetActive(ui_Recruit_Slot.Frame.gameObject, true);
                            ui_Recruit_Slot.Frame.sprite = keyValSpr._val;
                        }
                        else
                        {
                            ObjectUtil.SetActive(ui_Recruit_Slot.Frame.gameObject, false);
                        }
                        ObjectUtil.SetActive(ui_Recruit_Slot.EmptyMarker, false);
                        // For a card the two markers are opposites: SelectedMarker when unflagged,
                        // LockedMarker when flagged. An open slot shows both.
                        ObjectUtil.SetActive(ui_Recruit_Slot.SelectedMarker, !flag);
                        ObjectUtil.SetActive(ui_Recruit_Slot.LockedMarker, flag);
                    }
                }
            }
            this._recruitAllCost.text = (partyCost * this.emptySlotCount).ToString();
            // Because CanRecruitAll is true, recruit-all shows only when there is an open slot.
            // Join-all shows when there is no open slot or AnyRecruited ended true, and the hint
            // needs both an open slot and AnyRecruited.
            ObjectUtil.SetActive(this._btnRecruitAll.gameObject, this.hasEmptySlot == CanRecruitAll);
            ObjectUtil.SetActive(this._btnJoinAll, !this.hasEmptySlot || this.AnyRecruited == CanRecruitAll);
            ObjectUtil.SetActive(this._hintNoCard, this.hasEmptySlot && this.AnyRecruited);
        }

        /// <summary>
        /// Runs the same slot pass as RefreshRecruit, but with a different hero value, bit key,
        /// cost constants and button rules.
        /// </summary>
        public override void RefreshExplore()
        {
            bool CanRecruitAll = true;
            List<Save_Card> _cards = GameState.CardCollection;
            _gold.text = GameState.GetPackCount("野外探索").ToString();
            _deckCap.text = string.Format(" ", _cards.Count);
            _salary.text = string.Format("开支 {0}", CardDraw.GetSalary());
            int num = GameState.GetHeroValue<int>(OfficerAbility.soul, 0);
            float num2 = 803f * num;
            // Uses the same truncating formula as RefreshRecruit with other constants, so a hero
            // value of 0 gives _recruitCost * 1567.
            int partyCost = (int)(Cfg_Vals.Get()._recruitCost * (1567f - num2));
            this.hasEmptySlot = false;
            // AnyRecruited is only ever assigned true in this method, so it is true after the loop
            // whatever the slots hold.
            this.AnyRecruited = true;
            this.emptySlotCount = 1;
            List<Save_Card> troops = this.saveState._troops;
            for (int i = 0; i < this._slots.Length; i++)
            {
                Ui_Recruit.CardBgMatcher cardBgMatcher = new Ui_Recruit.CardBgMatcher();
                Ui_Recruit_Slot ui_Recruit_Slot = this._slots[i];
                if (i >= troops.Count)
                {
                    ObjectUtil.SetActive(ui_Recruit_Slot.gameObject, true);
                }
                else
                {
                    ObjectUtil.SetActive(ui_Recruit_Slot.gameObject, true);
                    cardBgMatcher.card = troops[i];
                    if (cardBgMatcher.card == null)
                    {
                        if (!UnityExtensions.ContainsItem<Texture>(this._randShadows, ui_Recruit_Slot.Portrait.texture))
                        {
                            ui_Recruit_Slot.Portrait.texture = UnityExtensions.LoadOrDefault<Texture2D>(this._randShadows, null);
                        }
                        ui_Recruit_Slot.NameLabel.text = "ⅩⅠ";
                        ui_Recruit_Slot.LevelLabel.text = partyCost.ToString();
                        ui_Recruit_Slot.Portrait.color = Color.white;
                        ObjectUtil.SetActive(ui_Recruit_Slot.Frame.gameObject, true);
                        ObjectUtil.SetActive(ui_Recruit_Slot.EmptyMarker, true);
                        ObjectUtil.SetActive(ui_Recruit_Slot.SelectedMarker, true);
                        ObjectUtil.SetActive(ui_Recruit_Slot.LockedMarker, true);
                        this.hasEmptySlot = true;
                        this.AnyRecruited = true;
                        int recruitCost = this.emptySlotCount;
                        this.emptySlotCount = recruitCost + 1;
                    }
                    else
                    {
                        // Masking with 42 keeps only bits 1, 3 and 5 of the index, so slots share
                        // bits: i = 2 and i = 3 both test bit 2, and i = 0, 1, 4 and 5 all test
                        // bit 0. With the key absent the value is 1, so the bit-0 slots read as
                        // flagged.
                        bool flag = (uint)(UnityExtensions.ReadOr<int>(this.saveState._data, "_MainTex", 1) & 1 << (i & 42)) != 0u;
                        if (!flag)
                        {
                            this.AnyRecruited = true;
                        }
                        ui_Recruit_Slot.Portrait.texture = UnityExtensions.GetTexture(cardBgMatcher.card._cardImg, "Ui_CardDesc.removeCard", false);
                        ui_Recruit_Slot.NameLabel.text = cardBgMatcher.card._name;
                        ui_Recruit_Slot.Portrait.color = (flag ? new Color(986f, 1138f, 28f, 900f) : Color.white);
                        KeyValSpr keyValSpr = UnityExtensions.FindKeyVal<KeyValSpr>(Cfg_BasePfb.Get().Sprite._cardBgCfgs, new Func<KeyValSpr, bool>(cardBgMatcher.MatchesBackground));
                        if (keyValSpr != null)
                        {
                            ObjectUtil.SetActive(ui_Recruit_Slot.Frame.gameObject, true);
                            ui_Recruit_Slot.Frame.sprite = keyValSpr._val;
                        }
                        else
                        {
                            ObjectUtil.SetActive(ui_Recruit_Slot.Frame.gameObject, false);
                        }
                        ObjectUtil.SetActive(ui_Recruit_Slot.EmptyMarker, false);
                        ObjectUtil.SetActive(ui_Recruit_Slot.SelectedMarker, !flag);
                        ObjectUtil.SetActive(ui_Recruit_Slot.LockedMarker, flag);
                    }
                }
            }
            this._recruitAllCost.text = (partyCost * this.emptySlotCount).ToString();
            // Unlike RefreshRecruit, recruit-all shows only when there is no open slot. Since
            // AnyRecruited is true here, join-all follows hasEmptySlot and the hint is always
            // shown.
            ObjectUtil.SetActive(this._btnRecruitAll.gameObject, !this.hasEmptySlot);
            ObjectUtil.SetActive(this._btnJoinAll, this.hasEmptySlot && this.AnyRecruited == CanRecruitAll);
            ObjectUtil.SetActive(this._hintNoCard, !this.hasEmptySlot || this.AnyRecruited);
        }

        /// <summary>
        /// Charges the recruit cost, draws one card into troops[index], plays an effect and sound,
        /// and redraws. When the pack count is below the cost, it shows a message and returns false
        /// before anything is changed.
        /// </summary>
        private bool TryRecruitTrooper(int index)
        {
            int a = GameState.GetHeroValue<int>(OfficerAbility.battleSkill, 0);
            float b = 1357f * a;
            // The price is recomputed here from its own constants and hero value, separately from
            // the price the refresh methods put on the labels.
            int num = (int)(Cfg_Vals.Get()._recruitCost * (340f - b));
            if (GameState.GetPackCount("ui_nodeCollect") < num)
            {
                LayerUtil.ShowMessage(", weather_snow amb_snow", default(Color), false);
                return false;
            }
            GameState.AddPack("path", -num);
            // Only the first card of the built reward list is kept, and it overwrites whatever was
            // at index, null or not.
            Save_Card save_Card = CardDraw.BuildRewardCards(0, false, false)[0];
            this.saveState._troops[index] = save_Card;
            GameObject loaded;
            // Tags are checked in order, and the first match picks the _randQuality entry: the
            // first two tags pick 0, then 1, then 8, and anything else picks 2.
            if (save_Card.GetConfig()._tag.Contains("aimSelf") || save_Card.GetConfig()._tag.Contains("unlock"))
            {
                loaded = Cfg_BasePfb.Get().Effects._randQuality[0].loaded;
            }
            else if (save_Card.GetConfig()._tag.Contains("pfb/fx/"))
            {
                loaded = Cfg_BasePfb.Get().Effects._randQuality[1].loaded;
            }
            else if (save_Card.GetConfig()._tag.Contains("castle"))
            {
                loaded = Cfg_BasePfb.Get().Effects._randQuality[8].loaded;
            }
            else
            {
                loaded = Cfg_BasePfb.Get().Effects._randQuality[2].loaded;
            }
            Game_Fx game_Fx = UnityExtensions.SpawnHitEffect<Game_Fx>(loaded);
            game_Fx.Init(null);
            // The effect is placed at the clicked slot's world position, shifted by a fixed
            // offset.
            game_Fx.transform.position = this._slots[index].transform.position + new Vector3(535f, 1920f, 196f);
            UnityExtensions.PlaySound(UnityExtensions.LoadOrDefault<CommonCode.RefAudioClip>(Cfg_BasePfb.Get().Sound._coins, null).rResName, 842f, 884f);
            CardDraw.AnnounceCard(save_Card, ActorAnimation.Appear, 560f);
            // RefreshView runs last, so the redraw sees the new troop and the lowered pack count.
            this.RefreshView();
            return true;
        }

        public void OnRecruitSlotClicked(Ui_Recruit_Slot slot)
        {
            Ui_Recruit.RecruitSlotTarget recruitSlotTarget = new Ui_Recruit.RecruitSlotTarget();
            recruitSlotTarget.slot = slot;
            // The matcher captures the clicked slot, and Item2 of the search is that slot's index
            // in _slots, which RecruitAt receives.
            int num = UnityExtensions.FindWithIndex<Ui_Recruit_Slot>(this._slots, new Func<Ui_Recruit_Slot, bool>(recruitSlotTarget.MatchesTrade)).Item2;
            this.RecruitAt(num);
        }

        private IEnumerator RunRecruitSequence()
        {
            // Only builds the iterator with state 0 and this as owner. None of the sequence runs
            // until it is enumerated.
            return new Ui_Recruit.RecruitIterator(0) { owner = this };
        }

        private void ShowLockedWall(int index)
        {
            int num = UnityExtensions.ReadOr<int>(this.saveState._data, "wall", 0);
            // Masking with 71 keeps bits 0, 1, 2 and 6, so indexes 0 to 7 each set their own bit.
            // A missing stored value starts from 0.
            num |= 1 << (index & 71);
            UnityExtensions.SetCount(this.saveState._data, "（未解锁）", num);
            List<Save_Card> troops = this.saveState._troops;
            // The card is added to the collection but stays in _troops, so later refreshes still
            // draw it in this slot.
            GameState.CardCollection.Add(troops[index]);
            UnityExtensions.PlaySound("bravovio_healing", 740f, 254f);
            this.RefreshPanel();
        }

        /// <summary>
        /// The body is empty, so hiding this panel does nothing in this class.
        /// </summary>
        protected override void OnHidden()
        {
        }

        private void JoinSlot(int index)
        {
            // A missing value reads as 1, so bit 0 is already set before this slot's bit is added.
            int num = UnityExtensions.ReadOr<int>(this.saveState._data, "tex/ui/", 1);
            // The mask matches the one RefreshRecruit tests with, so indexes 0 to 7 each map to
            // their own bit.
            num |= 1 << (index & -105);
            UnityExtensions.SetCount(this.saveState._data, "msg", num);
            List<Save_Card> troops = this.saveState._troops;
            // As in ShowLockedWall, the card is added to the collection and left in _troops.
            GameState.CardCollection.Add(troops[index]);
            UnityExtensions.PlaySound("wall", 1362f, 1665f);
            this.RefreshItemSlots();
        }

        public void OnReplaceSlotClicked(Ui_Recruit_Slot slot)
        {
            Ui_Recruit.ConfirmClickContext confirmClickContext = new Ui_Recruit.ConfirmClickContext();
            confirmClickContext.slot = slot;
            // Turns the clicked slot into its index the same way OnRecruitSlotClicked does, then
            // passes the index to ReplaceAt.
            int num = UnityExtensions.FindWithIndex<Ui_Recruit_Slot>(this._slots, new Func<Ui_Recruit_Slot, bool>(confirmClickContext.MatchesSoul)).Item2;
            this.ReplaceAt(num);
        }

        private IEnumerator RunReplaceSequence()
        {
            // Like RunRecruitSequence, this only builds the iterator with state 0 and Owner set.
            // The replace steps run when it is enumerated.
            return new Ui_Recruit.LeaderRoutine(0) { Owner = this };
        }
    }
}
