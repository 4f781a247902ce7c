/*
 * Shows the player's gold, deck capacity, salary and hero ability values, and lists cards in five
 * groups, each under its own frame. FillHeroCards is the single entry for setup, refreshes,
 * closing a layout and card removal: it hides every pooled card, on setup slides the content in
 * and toggles the relic button, then restarts a coroutine that refills texts and cards. Card
 * objects are pooled in _heroCards and handed out in order through _nCardUsedCount, while
 * _heroTable maps each card object to its Save_Card so click handlers can find it. Ability
 * upgrades charge staged costs, raise the level and refill the screen.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using System;
using Sirenix.OdinInspector;
using DG.Tweening;
using UnityEngine.EventSystems;
using CommonCode;

namespace SoulsGame {
    public partial class Ui_Deck : Ui_Generic {
        [SerializeField] GameObject _playerCard;
        [SerializeField] Text _gold;
        [SerializeField] Text _deckCap;
        [SerializeField] Text _salary;

        [SerializeField] Text[] _heroData;
        [SerializeField] ScrollRect _rootRect;

        [SerializeField] Text _titleHero;
        [SerializeField] Text _heroCount;
        [SerializeField] RectTransform _frameHero;
        
        [SerializeField] Text _titleSkill;
        [SerializeField] Text _skillCount;
        [SerializeField] RectTransform _frameSkill;
        
        [SerializeField] Text _titleUnit;
        [SerializeField] Text _unitCount;
        [SerializeField] RectTransform _frameUnit;

        [SerializeField] Text _titleHeroCamp;
        [SerializeField] Text _campHeroCount;
        [SerializeField] RectTransform _frameHeroCamp;
        
        [SerializeField] Text _titleUnitCamp;
        [SerializeField] Text _campUnitCount;
        [SerializeField] RectTransform _frameUnitCamp;

        [SerializeField] GameObject _btnRelic;
        /// <summary>
        /// Number of pooled card objects handed out since the last dump, which is also the index of
        /// the next one to reuse.
        /// </summary>
        int _nCardUsedCount;
        /// <summary>
        /// Kept so a new fill can stop a running one; the coroutine clears it when it finishes.
        /// </summary>
        IEnumerator _fillCardCoroutine;
        /// <summary>
        /// Pool of card objects; it only grows, and unused entries stay hidden.
        /// </summary>
        List<RectTransform> _heroCards = new List<RectTransform>(128);
        /// <summary>
        /// Maps card GameObjects to the Save_Card last drawn into them; entries are overwritten on
        /// reuse and are not removed when a card is hidden.
        /// </summary>
        Hashtable _heroTable = new Hashtable(128);
        public Ui_Deck() { }

        /// <summary>
        /// bInit is true only from OnSetupBase, which adds the slide-in and the relic button check.
        /// </summary>
        void FillHeroCards(bool bInit = false) {
            // Hiding first keeps stale cards from showing while the fill is spread over frames.
            dumpHeroCards();
            if (bInit) {
                // The content starts 2160 units down and tweens to zero over 0.9 seconds.
                _rootRect.content.anchoredPosition = new Vector2(0f, -2160f);
                _rootRect.content.DOAnchorPos(Vector2.zero, 0.9f);

                List<string> aRelics = GameState.PackKeys();
                // Keeps only relic keys: item keys are dropped, and so are keys whose item config
                // is not a relic; keys with no item config stay.
                aRelics.RemoveAll(val => {
                    if (CardDraw.IsItemKey(val)) return true;
                    Json_Item item = Cfg_Item.Inst.FindItem(val);
                    return item != null && !item.rIsRelic;
                });
                if (aRelics.Count > 0) {
                    ObjectUtil.SetActive(_btnRelic, true);
                    UnityExtensions.DelaySeconds(1f, () => { CardDraw.TryShowGuide("guide_relicBtn"); });
                } else {
                    ObjectUtil.SetActive(_btnRelic, false);
                }
            }
            // Stopping the earlier run keeps two coroutines from claiming cards from the same
            // pool.
            if (_fillCardCoroutine != null) StopCoroutine(_fillCardCoroutine);
            StartCoroutine(_fillCardCoroutine = _DelayFillCards(bInit));
        }

        /// <summary>
        /// Fills the texts and the five card lists (deck heroes, skills, units, camp heroes, camp
        /// units), a few cards a frame so a large deck doesn't stall the opening slide.
        /// </summary>
        IEnumerator _DelayFillCards(bool bInit) {
            _gold.text = GameState.GetPackCount("gold").ToString();
            _deckCap.text = string.Format("{0}/{1}", CardDraw.GetTotalCardValue(), GameState.GetHeroValue<int>(OfficerAbility.leadership, -1));
            _salary.text = CardDraw.GetSalary().ToString();
            for (int i = 0; i < _heroData.Length; i++) {
                // Text slot i shows ability (OfficerAbility)i, so the _heroData array must follow
                // the enum order.
                _heroData[i].text = GameState.GetHeroValue<int>((OfficerAbility)i, -1).ToString();
            }
            List<Save_Card> deck = GameState.CardCollection;
            // The first three groups split CardCollection into tagged non-skill cards, skill cards
            // and untagged non-skill cards; the last two are the camp lists themselves.
            List<Save_Card>[] groups = {
                deck.FindAll(c => !c.rIsSkillCard && c.rObjCfg.rTagMatchHero),
                deck.FindAll(c => c.rIsSkillCard),
                deck.FindAll(c => !c.rIsSkillCard && !c.rObjCfg.rTagMatchHero),
                GameState.Camp,
                GameState.CampUnits,
            };
            // The player card leads the hero list.
            groups[0].Remove(GameState.PlayerStats);
            // FindAll built a new list, so this only reorders the shown list; removing first keeps
            // the player card from appearing twice.
            groups[0].Insert(0, GameState.PlayerStats);
            Text[] counts = { _heroCount, _skillCount, _unitCount, _campHeroCount, _campUnitCount };
            RectTransform[] frames = { _frameHero, _frameSkill, _frameUnit, _frameHeroCamp, _frameUnitCamp };
            for (int g = 0; g < groups.Length; g++) {
                counts[g].text = groups[g].Count.ToString();
                for (int i = 0; i < groups[g].Count; i++) {
                    RectTransform rt = nextHeroCard();
                    // Passing false keeps the prefab's local layout values instead of its world
                    // position.
                    rt.SetParent(frames[g], false);
                    // A reused card may already sit in this frame, so it is moved last to follow
                    // the group order.
                    rt.SetAsLastSibling();
                    fillHeroCard(rt.gameObject, groups[g][i]);
                    // The counter restarts for each group; a group of 20 yields after its 8th and
                    // 16th cards and finishes on the third frame.
                    if (i % 8 == 7) yield return null;
                }
            }
            _fillCardCoroutine = null;
        }

        void dumpHeroCards() {
            foreach (RectTransform rt in _heroCards) ObjectUtil.SetActive(rt.gameObject, false);
            _nCardUsedCount = 0;
        }

        RectTransform nextHeroCard() {
            // Reuse path: hands out the next hidden pooled card before making a new one.
            if (_nCardUsedCount < _heroCards.Count) return _heroCards[_nCardUsedCount++];
            GameObject go = Instantiate(_playerCard);
            // The new object is named after its pool index.
            go.name = _nCardUsedCount.ToString();
            _heroCards.Add(go.transform as RectTransform);
            _nCardUsedCount++;
            return go.transform as RectTransform;
        }

        void fillHeroCard(GameObject go, Save_Card card) {
            ObjectUtil.SetActive(go, true);
            // Finds the background sprite by key; with no match the background image is hidden.
            KeyValSpr bg = UnityExtensions.FindFirst(Cfg_BasePfb.Inst.Sprite._cardBgCfgs, val => val._key == card._cardBg);
            if (bg != null) {
                Image img = UnityExtensions.GetImage(UnityExtensions.GetImage(go, "bgFrame"), "cardBg");
                ObjectUtil.SetActive(img.gameObject, true);
                img.sprite = bg._val;
            } else {
                ObjectUtil.SetActive(UnityExtensions.GetImage(UnityExtensions.GetImage(go, "bgFrame"), "cardBg").gameObject, false);
            }
            if (!card.rIsSkillCard) {
                Texture2D tex = UnityExtensions.GetTexture(card._cardImg, "tex/cards/", false);
                UnityExtensions.GetRawImage(go, "cardImg").texture = tex;
                // Fill is the complement of the card's rate, so a rate of 0.25 gives 0.75; skill
                // cards get 0 and load from the skills folder.
                UnityExtensions.GetImage(go, "hp").fillAmount = 1f - card._hpRate;
            } else {
                Texture2D tex = UnityExtensions.GetTexture(card._cardImg, "tex/skills/", false);
                UnityExtensions.GetRawImage(go, "cardImg").texture = tex;
                UnityExtensions.GetImage(go, "hp").fillAmount = 0f;
            }
            UnityExtensions.GetText(go, "name").text = card.rName;
            UnityExtensions.GetText(go, "lv").text = CardDraw.ToRomanNumeral(card._lv);
            _heroTable[go] = card;
        }

        protected override void OnSetupBase() {
            FillHeroCards(true);
        }
        public void OnCloseLayout() {
            FillHeroCards(false);
        }
        public override void RefreshAll() {
            FillHeroCards(false);
        }
        public override void refresh() {
            FillHeroCards(false);
        }

        public void ui_btnCard(GameObject go) {
            // A missing or never-filled object gives null and the click is ignored.
            Save_Card card = _heroTable[go] as Save_Card;
            if (card == null) return;
            CardDraw.PlayVoice(card, ActorAnimation.select, 1f);
            Ui_Generic cardDesc = CardDraw.ShowCardDescription(card);
            // Refills the deck when the description screen raises its removeCard event.
            cardDesc["Ui_CardDesc.removeCard"] += OnCardRemoved;
        }
        void OnCardRemoved(object obj) {
            FillHeroCards(false);
        }
        public void ui_btnRelic() {
            CardDraw.ShowUi(Cfg_BasePfb.Inst.ActiveUi._relic.loaded, null, true);
        }

        /// <summary>
        /// Raises one ability by a level after the player confirms the material cost of the current
        /// stage.
        /// </summary>
        public void ui_btnHeroDataLvUp(int heroDataIndex) {
            CardDraw.ShowFloatTip("", Vector3.zero, false);
            OfficerAbility heroDataType = (OfficerAbility)heroDataIndex;
            // Max level defaults to 10 when the config has no entry for this index.
            int nMaxLv = UnityExtensions.ReadOr<int>(Cfg_Vals.Inst._heroDataMax, heroDataIndex, 10);
            string[] aStageCosts;
            Cfg_Vals.Inst._heroDataCost.TryGetValue(string.Format("heroData{0}", heroDataIndex), out aStageCosts);
            // The stage cost table is split evenly over the levels: with max 10 and 5 stages there
            // are 2 levels per stage, so level 5 reads stage 2.
            int nLvPerStage = nMaxLv / aStageCosts.Length;
            int curLv = GameState.GetHeroValue<int>(heroDataType, -1);
            int nStage = curLv / nLvPerStage;
            // A stage cost is comma-separated "key count" pairs, and a missing count means 1.
            string[] aParts = UnityExtensions.SplitTrimmed(UnityExtensions.ReadOr<string>(aStageCosts, nStage, ""), ',');
            KeyValI[] costList = new KeyValI[aParts.Length];
            for (int s = 0; s < aParts.Length; s++) {
                string[] aWords = UnityExtensions.SplitTrimmed(aParts[s], ' ');
                KeyValI cost = new KeyValI();
                cost._key = UnityExtensions.ReadOr<string>(aWords, 0, "");
                cost._val = UnityExtensions.ReadOr<int>(aWords, 1, 1);
                costList[s] = cost;
            }
            // Keys that name an object config are paid by removing that many matching non-skill
            // cards; any other key is taken from the pack.
            CardDraw.ShowMaterialBox(costList, 1f, () => {
                for (int m = 0; m < costList.Length; m++) {
                    KeyValI mat = costList[m];
                    if (ObjectConfig.Inst.GetObjCfg(mat._key) != null) {
                        for (int n = 0; n < mat._val; n++) {
                            Save_Card card = GameState.CardCollection.Find(val => !val.rIsSkillCard && val.rObjCfg._id == mat._key);
                            GameState.CardCollection.Remove(card);
                        }
                    } else {
                        GameState.AddPack(mat._key, -mat._val);
                    }
                }
                // curLv is captured from before the box opened, so the new level is one above the
                // level the cost was read for.
                curLv += 1;
                GameState.SetHeroValue(heroDataType, curLv);
                FillHeroCards(false);
                UnityExtensions.PlaySound("cardLvUp", -1f, 1f);
            });
        }

        public void ui_onHeroDataEnter(Text slot) {
            // The slot's position in _heroData picks the localized tip key.
            int nIdx = UnityExtensions.FindWithIndex(_heroData, val => val == slot).Item2;
            string tip = UnityExtensions.Localize(string.Format("heroData{0}_tip", nIdx));
            Vector4 pos = slot.rectTransform.position;
            if (Main.IsMobileBuild) {
                pos.x -= 64f;
            }
            // On mobile the tip shifts 64 units left, and w carries 128 instead of 62 along with
            // the position.
            pos.w = Main.IsMobileBuild ? 128f : 62f;
            CardDraw.ShowFloatTip(tip, pos, true);
        }
        public void ui_onHeroDataExit() {
            CardDraw.ShowFloatTip("", Vector3.zero, false);
        }

        /// <summary>
        /// These forward drags from the cards to the scroll rect so the list still scrolls when a
        /// drag starts on a card.
        /// </summary>
        public void ui_passDragStart(BaseEventData eventData) {
            _rootRect.OnBeginDrag(eventData as PointerEventData);
        }
        public void ui_passDrag(BaseEventData eventData) {
            _rootRect.OnDrag(eventData as PointerEventData);
        }
        public void ui_passDragEnd(BaseEventData eventData) {
            _rootRect.OnEndDrag(eventData as PointerEventData);
        }
    }
}
