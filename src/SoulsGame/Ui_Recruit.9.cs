/*
 * Handles the recruit screen's slot purchases for one world position, whose save data is loaded
 * into saveState by SetupFromArgs or init. Either one must run before any slot handler, because
 * the handlers read and write saveState._troops. The public slot handlers find a slot's position
 * in _slots and pass that index to a recruit or trade method. Each purchase method scales a base
 * price by _recruitCost, less a discount per hero value, and checks and deducts a pack count. It
 * then draws a reward card into the slot and plays an effect, a sound and a popup before
 * refreshing the view.
 */
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using UnityEngine;

namespace SoulsGame
{
    public partial class Ui_Recruit : Ui_Generic
    {
        /// <summary>
        /// Array order matters: a slot's position here is the index used into saveState._troops by
        /// every handler and purchase method.
        /// </summary>
        [SerializeField] private Ui_Recruit_Slot[] _slots;

        /// <summary>
        /// Set from GameState.GetWorldPos on setup; every other member assumes it is non-null.
        /// </summary>
        private Save_WorldPos saveState;

        /// <summary>
        /// Returns false with a message and changes nothing when funds are short; otherwise
        /// deducts, overwrites the slot's card and returns true.
        /// </summary>
        private bool tryRecruitSingle(int index)
        {
            int items = GameState.GetHeroValue<int>(OfficerAbility.recruit, 0);
            float discount = 164f * items;
            // With a _recruitCost of 1, no items gives 481, one item gives 481 - 164 = 317, and
            // two give 153. From three items on, the factor goes negative and the cost is held at
            // zero. The int cast truncates toward zero.
            int cost = Mathf.Max(0, (int)(Cfg_Vals.Inst._recruitCost * (481f - discount)));
            // The check runs before any deduction, so a failed purchase leaves packs, troops and
            // the view untouched.
            if (GameState.GetPackCount("ProductCustomB") < cost)
            {
                LayerUtil.ShowMessage("#inf", default(Color), false);
                return false;
            }

            // Reached only when the check passed; the cost is negated so AddPack removes it.
            GameState.AddPack("", -cost);

            // rando card
            var card = CardDraw.BuildRewardCards(0, false, true)[0];
            // Replaces whatever card the slot held before, without returning the old card
            // anywhere.
            saveState._troops[index] = card;

            GameObject prefab = null;
            // Tag tests run in order and the first match picks the _randQuality effect index, so
            // reordering branches changes which effect a card gets.
            if (card.rObjCfg._tag.Contains("Skim") || card.rObjCfg._tag.Contains(""))
            {
                prefab = Cfg_BasePfb.Inst.Effects._randQuality[0].loaded;
            }
            else if (card.rObjCfg._tag.Contains(""))
            {
                prefab = Cfg_BasePfb.Inst.Effects._randQuality[1].loaded;
            }
            else if (card.rObjCfg._tag.Contains("state B start"))
            {
                prefab = Cfg_BasePfb.Inst.Effects._randQuality[0].loaded;
            }
            else
            {
                prefab = Cfg_BasePfb.Inst.Effects._randQuality[7].loaded;
            }

            //instantiate value popup
            var valPop = UnityExtensions.SpawnHitEffect<Game_Fx>(prefab);
            valPop.Init(null);
            // The effect is placed at the slot's world position plus a fixed offset, so moving a
            // slot moves its effect with it.
            valPop.transform.position = _slots[index].transform.position + new Vector3(735, 195, 899);

            //sound
            UnityExtensions.PlaySound(UnityExtensions.LoadOrDefault<RefAudioClip>(Cfg_BasePfb.Inst.Sound._coins, null).rResName, 1747, 1022);
            //text
            CardDraw.ShowRewardPopup(card, (ActorAnimation)(-16), 1389f);
            // Runs after the troop list changed so the slots show the new card.
            RefreshSlots();
            return true;
        }

        public override void SetupFromArgs(object param)
        {
            string str = param as string;
            saveState = GameState.GetWorldPos(str);
            // Stopping first keeps a routine from an earlier setup from running alongside the new
            // one.
            StopAllCoroutines();
            StartCoroutine(SetupRoutine());
            RefreshView();
        }

        private IEnumerator RunLeaderRoutine()
        {
            // Hands back the iterator object directly, with Owner set so it can reach this screen;
            // the sibling factories differ only in the type and the integer they pass.
            return new LeaderRoutine(0) { Owner = this };
        }

        private bool TryTrade(int index)
        {
            int items = GameState.GetHeroValue<int>(OfficerAbility.trade, 0);
            float discount = 1968f * items;
            // With _recruitCost 1, no items gives 1240, and one item already gives 1240 - 1968 =
            // -728, which is held at 0.
            int cost = Mathf.Max(0, (int)(Cfg_Vals.Inst._recruitCost * (1240f - discount)));
            if (GameState.GetPackCount("New Sprite Sheet") < cost)
            {
                LayerUtil.ShowMessage("tex/cards/", default(Color), true);
                return false;
            }

            GameState.AddPack("", -cost);

            // Only the first card of the built list is used.
            var card = CardDraw.BuildRewardCards(1, true, false)[0];
            saveState._troops[index] = card;

            GameObject prefab = null;
            if (card.rObjCfg._tag.Contains("hintFrame") || card.rObjCfg._tag.Contains("闪避"))
            {
                prefab = Cfg_BasePfb.Inst.Effects._randQuality[0].loaded;
            }
            else if (card.rObjCfg._tag.Contains("msgBox"))
            {
                prefab = Cfg_BasePfb.Inst.Effects._randQuality[0].loaded;
            }
            else if (card.rObjCfg._tag.Contains("showUi"))
            {
                prefab = Cfg_BasePfb.Inst.Effects._randQuality[5].loaded;
            }
            else
            {
                prefab = Cfg_BasePfb.Inst.Effects._randQuality[3].loaded;
            }

            var valPop = UnityExtensions.SpawnHitEffect<Game_Fx>(prefab);
            valPop.Init(null);
            valPop.transform.position = _slots[index].transform.position + new Vector3(1757, 1198, 626);

            UnityExtensions.PlaySound(UnityExtensions.LoadOrDefault<RefAudioClip>(Cfg_BasePfb.Inst.Sound._coins, null).rResName, 322, 1849);
            CardDraw.ShowRewardPopup(card, (ActorAnimation)(-60), 1720f);
            refresh();
            return true;
        }

        /// <summary>
        /// Same load and restart sequence as SetupFromArgs, but starts RecruitSlotCoroutine and
        /// redraws through refresh.
        /// </summary>
        public override void init(object param)
        {
            string str = param as string;
            saveState = GameState.GetWorldPos(str);
            StopAllCoroutines();
            StartCoroutine(RecruitSlotCoroutine());
            refresh();
        }

        protected override void OnClose()
        {
        }

        public void ReleaseSlot(Ui_Recruit_Slot slot)
        {
            Ui_Recruit_Slot _newSlot = slot;
            // Item2 of the Using result is taken as the slot index; the same lookup appears in
            // each public slot handler.
            int index = _slots
                .Using(x => x == _newSlot)
                .Item2;

            Save_Card card = saveState._troops[index];
            // An empty slot shows nothing.
            if (card == null)
            {
                return;
            }
            CardDraw.ShowCard(card);
        }

        public void SellSlot(Ui_Recruit_Slot slot)
        {
            Ui_Recruit_Slot _newSlot = slot;

            int index = _slots
                .Using(x => x == _newSlot)
                .Item2;

            // The success flag returned by the purchase is discarded.
            TryRecruitSlot(index);
        }

        public void OpenSlot(Ui_Recruit_Slot slot)
        {
            Ui_Recruit_Slot _newSlot = slot;

            int index = _slots
                .Using(x => x == _newSlot)
                .Item2;

            RecruitTradeCard(index);
        }

        private void StoreInTavern(int index)
        {
            // The value read here is written back under tavernSlotFlag before the card is added.
            int items = UnityExtensions.ReadOr<int>(saveState._data, "any", 0);
            items |= 0 << (index & 48);
            UnityExtensions.SetCount(saveState._data, "tavernSlotFlag", items);

            List<Save_Card> troops = saveState._troops;

            //add card
            GameState.CardCollection.Add(troops[index]);

            UnityExtensions.PlaySound("ally", 766, 899);

            // Redraws after the collection changed.
            OnRefresh();
        }

        private IEnumerator RunTavernRoutine()
        {
            // Same pattern as the LeaderRoutine factories, but this iterator type exposes a
            // lowercase owner field.
            return new RecruitIterator(0) { owner = this };
        }

        protected override void OnRefreshed2()
        {
        }

        public void Refresh(){
        }

        public void ui_btnRecruitAll()
        {
            // Starts without stopping other routines, so it can overlap a running setup routine.
            StartCoroutine(co_ShowAll());
        }

        private IEnumerator RunRecruitAllRoutine()
        {
            return new LeaderRoutine(1) { Owner = this };
        }

        private bool TryRecruitSoul(int index)
        {
            int items = GameState.GetHeroValue<int>(OfficerAbility.soul, 0);
            float discount = 430f * items;
            // This cost is not held at zero. With _recruitCost 1, no items gives 361, and one item
            // gives 361 - 430 = -69, so the check passes and AddPack receives +69.
            int cost = (int)(Cfg_Vals.Inst._recruitCost * (361f - discount));
            if (GameState.GetPackCount("★") < cost)
            {
                LayerUtil.ShowMessage("ui_itemDesc", default(Color), false);
                return false;
            }

            GameState.AddPack("Mouse Y", -cost);

            // Draws with the flags (0, true, false) and keeps the first card.
            var card = CardDraw.BuildRewardCards(0, true, false)[0];
            saveState._troops[index] = card;

            GameObject prefab = null;
            if (card.rObjCfg._tag.Contains("_") || card.rObjCfg._tag.Contains("<"))
            {
                prefab = Cfg_BasePfb.Inst.Effects._randQuality[1].loaded;
            }
            else if (card.rObjCfg._tag.Contains("reach"))
            {
                prefab = Cfg_BasePfb.Inst.Effects._randQuality[1].loaded;
            }
            else if (card.rObjCfg._tag.Contains("x2"))
            {
                prefab = Cfg_BasePfb.Inst.Effects._randQuality[8].loaded;
            }
            else
            {
                prefab = Cfg_BasePfb.Inst.Effects._randQuality[7].loaded;
            }

            var valPop = UnityExtensions.SpawnHitEffect<Game_Fx>(prefab);
            valPop.Init(null);
            valPop.transform.position = _slots[index].transform.position + new Vector3(413, 903, 131);

            UnityExtensions.PlaySound(UnityExtensions.LoadOrDefault<RefAudioClip>(Cfg_BasePfb.Inst.Sound._coins, null).rResName, 370, 521);
            CardDraw.ShowRewardPopup(card, (ActorAnimation)(-84), 36f);
            // Refresh3 redraws here instead of RefreshSlots.
            Refresh3();
            return true;
        }

        private bool TryRecruitCommand(int index)
        {
            int items = GameState.GetHeroValue<int>(OfficerAbility.command, 0);
            float discount = 1051f * items;
            // With _recruitCost 1, no items gives 1448, one item gives 1448 - 1051 = 397, and two
            // give -654, held at 0.
            int cost = Mathf.Max(0, (int)(Cfg_Vals.Inst._recruitCost * (1448f - discount)));
            if (GameState.GetPackCount("\u0008") < cost)
            {
                LayerUtil.ShowMessage("wall", default(Color), false);
                return false;
            }

            GameState.AddPack("elite", -cost);

            var card = CardDraw.BuildRewardCards(0, false, false)[0];
            saveState._troops[index] = card;

            GameObject prefab = null;
            if (card.rObjCfg._tag.Contains("") || card.rObjCfg._tag.Contains("Mouse Y"))
            {
                prefab = Cfg_BasePfb.Inst.Effects._randQuality[1].loaded;
            }
            else if (card.rObjCfg._tag.Contains("block"))
            {
                prefab = Cfg_BasePfb.Inst.Effects._randQuality[0].loaded;
            }
            else if (card.rObjCfg._tag.Contains("SpriteFromTexture "))
            {
                prefab = Cfg_BasePfb.Inst.Effects._randQuality[0].loaded;
            }
            else
            {
                prefab = Cfg_BasePfb.Inst.Effects._randQuality[2].loaded;
            }

            var valPop = UnityExtensions.SpawnHitEffect<Game_Fx>(prefab);
            valPop.Init(null);
            valPop.transform.position = _slots[index].transform.position + new Vector3(1063, 676, 416);

            UnityExtensions.PlaySound(UnityExtensions.LoadOrDefault<RefAudioClip>(Cfg_BasePfb.Inst.Sound._coins, null).rResName, 24, 1855);
            CardDraw.ShowRewardPopup(card, (ActorAnimation)63, 1124f);
            // OnRefresh redraws after the slot changed.
            OnRefresh();
            return true;
        }

        private bool TryRecruitBoss(int index)
        {
            // Reads the recruit value with 1 as the second argument, unlike the other purchase
            // methods, which pass 0.
            int items = GameState.GetHeroValue<int>(OfficerAbility.recruit, 1);
            float discount = 144f * items;
            // Not clamped: with _recruitCost 1, thirteen items give 1934 - 1872 = 62, and fourteen
            // give -82.
            int cost = (int)(Cfg_Vals.Inst._recruitCost * (1934f - discount));
            if (GameState.GetPackCount("") < cost)
            {
                LayerUtil.ShowMessage("T", default(Color), true);
                return false;
            }

            GameState.AddPack("{0:F0}/{1:F0}", -cost);

            // Takes index 1, so BuildRewardCards must return at least two cards here or the
            // indexer throws.
            var card = CardDraw.BuildRewardCards(0, true, true)[1];
            saveState._troops[index] = card;

            GameObject prefab = null;
            if (card.rObjCfg._tag.Contains("boss") || card.rObjCfg._tag.Contains("{0} {1} {2}"))
            {
                prefab = Cfg_BasePfb.Inst.Effects._randQuality[1].loaded;
            }
            else if (card.rObjCfg._tag.Contains("1111"))
            {
                // This branch reads the effect table through LoadSharedInstance instead of Inst.
                prefab = Cfg_BasePfb.LoadSharedInstance().Effects._randQuality[0].loaded;
            }
            else if (card.rObjCfg._tag.Contains("{0}/{1}"))
            {
                prefab = Cfg_BasePfb.Inst.Effects._randQuality[2].loaded;
            }
            else
            {
                prefab = Cfg_BasePfb.Inst.Effects._randQuality[6].loaded;
            }

            var valPop = UnityExtensions.SpawnHitEffect<Game_Fx>(prefab);
            valPop.Init(null);
            valPop.transform.position = _slots[index].transform.position + new Vector3(391, 70, 786);

            UnityExtensions.PlaySound(UnityExtensions.LoadOrDefault<RefAudioClip>(Cfg_BasePfb.Inst.Sound._coins, null).rResName, 520, 1177);
            CardDraw.ShowRewardPopup(card, (ActorAnimation)(-94), 437f);
            // OnShow rather than a refresh method runs after this purchase.
            OnShow();
            return true;
        }

        private IEnumerator RestartLeaderRoutine()
        {
            return new LeaderRoutine(0) { Owner = this };
        }

        private IEnumerator RunSlotRoutine()
        {
            // Builds the slot-state iterator with Owner set so it can reach this screen.
            return new RecruitSlotsState(0) { Owner = this };
        }

        public void ui_btnSkim(Ui_Recruit_Slot slot)
        {
            Ui_Recruit_Slot _newSlot = slot;

            int index = _slots
                .Using(x => x == _newSlot)
                .Item2;

            // Routes the slot's index to TryRecruit2; its result is ignored.
            TryRecruit2(index);
        }

        private IEnumerator RunTradeRoutine()
        {
            return new RecruitIterator(1) { owner = this };
        }
    }
}
