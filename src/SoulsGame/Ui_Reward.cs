/*
 * A reward panel clones card-slot and item-slot prototypes under `_frame` and fills each clone
 * from a tuple passed to `init` or `PopulateRewardsCompact`. The spawn helpers update the shared
 * `spawnCount`, which caps how many slots these entry points create. Several close and exit
 * handlers destroy the panel through the base `ui_destroy`. They do nothing while `_frame` is
 * tweening, and they first kill tweens on the title's parent. The title setters all write the same
 * `Text`.
 */
using CommonCode;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace SoulsGame
{
    //奖励
    public partial class Ui_Reward : Ui_Generic
    {
        /// <summary>
        /// Cloned once per card reward; each clone is parented under `_frame`, so layout comes from
        /// that container.
        /// </summary>
        [SerializeField]
        Ui_Reward_CardSlot _cardSlotProto;
        [SerializeField]
        Ui_Reward_ItemSlot _itemSlotProto;
        [SerializeField]
        Text _title;
        /// <summary>
        /// Container for every spawned slot, and also the tween target whose activity decides
        /// whether the close handlers may run.
        /// </summary>
        [SerializeField]
        RectTransform _frame;
        /// <summary>
        /// Counts slots created through the spawn helpers. `init` stops at 10 and
        /// `PopulateRewardsCompact` at 123. `SpawnItemSlotSilent` and `SpawnItemSlotQuiet` add 0,
        /// so their slots do not count toward either cap.
        /// </summary>
        int spawnCount;

        /// <summary>
        /// Passing true to `IsTweening` counts only playing tweens, so a paused tween on `_frame`
        /// does not block closing. Title tweens are killed without being completed.
        /// </summary>
        public void OnClose()
        {
            if (DOTween.IsTweening(_frame, true) == true)
            {
                return;
            }
            _title.transform.parent.DOKill();
            base.ui_destroy();
        }
        /// <summary>
        /// Without the second argument, paused tweens on `_frame` also count and block destruction.
        /// Calling `base.ui_destroy` rather than `ui_destroy` keeps this override from calling
        /// itself.
        /// </summary>
        public override void ui_destroy()
        {
            if (DOTween.IsTweening(_frame) == true)
            {
                return;
            }
            _title.transform.parent.DOKill();
            base.ui_destroy();
        }
        /// <summary>
        /// Same gate as `OnClose`, but `DOKill(true)` first completes the title tweens, so the
        /// title ends at its tween's final values before the panel goes.
        /// </summary>
        public void OnExit()
        {
            if (DOTween.IsTweening(_frame, true) == true)
            {
                return;
            }
            _title.transform.parent.DOKill(true);
            base.ui_destroy();
        }
        /// <summary>
        /// `SetSubtitle`, `SetHeader` and `ui_setTitle_byContainerTp` write the same `_title`, so
        /// whichever runs last wins.
        /// </summary>
        public void SetTitle(string _str)
        {
            _title.text = _str;
        }

        /// <summary>
        /// Behaves like `OnClose`: only playing tweens block, and title tweens are killed
        /// uncompleted.
        /// </summary>
        public void OnDismiss()
        {
            if (DOTween.IsTweening(_frame, true) == true)
            {
                return;
            }
            _title.transform.parent.DOKill();
            base.ui_destroy();
        }

        /// <summary>
        /// Counts the slot before cloning, then activates the clone so it shows in `_frame`.
        /// </summary>
        Ui_Reward_CardSlot SpawnCardSlot()
        {
            spawnCount++;
            Ui_Reward_CardSlot _card = Object.Instantiate(_cardSlotProto, _frame);
            ObjectUtil.SetActive(_card.gameObject, true);
            return _card;
        }

        /// <summary>
        /// Paused tweens on `_frame` also block here, and title tweens are completed before being
        /// killed.
        /// </summary>
        public void OnResume()
        {
            if (DOTween.IsTweening(_frame) == true)
            {
                return;
            }
            _title.transform.parent.DOKill(true);
            base.ui_destroy();
        }

        /// <summary>
        /// Accepts (Save_Card, bool) for a card or (string, int, bool) for an item; any other param
        /// spawns nothing. Once the counter reaches 10, every call is ignored, so the 11th reward
        /// is never shown.
        /// </summary>
        public override void init(object param)
        {
            // The cap is checked before the type test. Since only the spawn helpers increment the
            // counter, a param of an unsupported type neither spawns nor counts.
            if (spawnCount >= 10)
            {
                return;
            }
            if (param is System.ValueTuple<Save_Card, bool>)
            {
                // Holds the card so that `MatchesBackground` can be passed to `FindFirst` as a
                // `Func`.
                CardRewardContext _ctx = new CardRewardContext();
                Ui_Reward_CardSlot _slot = SpawnCardSlot();
                (Save_Card _card, bool _isNewCard) = ((Save_Card, bool))param;
                _ctx.card = _card;
                // Skill cards load their image from `tex/skills/`, other cards from `tex/cards/`.
                Texture2D _img = _ctx.card.rIsSkillCard ? UnityExtensions.GetTexture(_ctx.card._cardImg, "tex/skills/", false) : UnityExtensions.GetTexture(_ctx.card._cardImg, "tex/cards/", false);
                _slot.CardImage.texture = _img;
                // `FindFirst` yields null when no config key equals the card's `_cardBg`; the
                // background object is then left as the prototype had it.
                CommonCode.KeyValSpr _bg = UnityExtensions.FindFirst<CommonCode.KeyValSpr>(Cfg_BasePfb.Inst.Sprite._cardBgCfgs, new System.Func<CommonCode.KeyValSpr, bool>(_ctx.MatchesBackground));
                if (_bg != null)
                {
                    ObjectUtil.SetActive(_slot.CardBackground.gameObject, true);
                    _slot.CardBackground.sprite = _bg._val;
                }
                _slot.CardName.text = _ctx.card.rName;
                // `CardRoot` is shown when `_isNewCard` is false and hidden when it is true.
                ObjectUtil.SetActive(_slot.CardRoot, _isNewCard == false);
                return;
            }
            if (param is System.ValueTuple<string, int, bool>)
            {
                Ui_Reward_ItemSlot _slot = SpawnItemSlot();
                (string _id, int _count, bool _isNewItem) = ((string, int, bool))param;
                // Plain IDs are looked up directly in `Cfg_Item`; item keys go through
                // `CardDraw.ParseItemKey` below instead.
                if (CardDraw.IsItemKey(_id) == false)
                {
                    Json_Item _cfg = Cfg_Item.Inst.FindItem(_id);
                    // Relics show a fixed label rather than their configured name.
                    _slot.NameText.text = _cfg.rIsRelic == false ? _cfg.rName : "-古代遗物-";
                    _slot.Icon.texture = UnityExtensions.GetTexture(_cfg._icon, "tex/items/", false);
                    // Counts of 0 or 1 leave the label blank.
                    _slot.CountText.text = _count > 1 ? _count.ToString() : "";
                    ObjectUtil.SetActive(_slot.ItemRoot, _isNewItem == false);
                    // Relic icons take the enchant material keyed "gold"; if no entry matches,
                    // `FindKeyVal` returns null and that is assigned.
                    if (_cfg.rIsRelic == true)
                    {
                        CommonCode.KeyVal<Material>[] _enchants = Cfg_BasePfb.Inst._color._enchant;
                        Material _mat = UnityExtensions.FindKeyVal<Material>(_enchants, "gold", null);
                        _slot.Icon.material = _mat;
                    }
                    return;
                }
                (Json_Item _itemCfg, int _itemCount, Json_TrueName _trueName, string _floor, Json_TrueName _floorName) = CardDraw.ParseItemKey(_id);
                _slot.NameText.text = _itemCfg.rName;
                if (_trueName != null)
                {
                    _slot.NameText.text += " " + _trueName.rName;
                }
                if (UnityExtensions.HasText(_floor) == true)
                {
                    _slot.NameText.text = _floor;
                }
                _slot.Icon.texture = UnityExtensions.GetTexture(_itemCfg._icon, "tex/items/", false);
                _slot.CountText.text = _count > 1 ? _count.ToString() : "";
                ObjectUtil.SetActive(_slot.ItemRoot, _isNewItem == false);
                // The icon material is picked by the true name's colour key from the same enchant
                // table used for relics.
                if (_trueName != null)
                {
                    CommonCode.KeyVal<Material>[] _enchants = Cfg_BasePfb.Inst._color._enchant;
                    Material _mat = UnityExtensions.FindKeyVal<Material>(_enchants, _trueName._color, null);
                    _slot.Icon.material = _mat;
                }
            }
        }

        /// <summary>
        /// Uses the same dispatch as `init` with a cap of 123, but with other texture paths and
        /// fallback texts. It also shows the card or item root when the tuple flag is true, the
        /// reverse of `init`.
        /// </summary>
        public void PopulateRewardsCompact(object param)
        {
            if (spawnCount >= 123)
            {
                return;
            }
            if (param is System.ValueTuple<Save_Card, bool>)
            {
                CardRewardContext _ctx = new CardRewardContext();
                Ui_Reward_CardSlot _slot = SpawnCardSlot();
                (Save_Card _card, bool _isNewCard) = ((Save_Card, bool))param;
                _ctx.card = _card;
                Texture2D _img = _ctx.card.rIsSkillCard ? UnityExtensions.GetTexture(_ctx.card._cardImg, "/", true) : UnityExtensions.GetTexture(_ctx.card._cardImg, "", true);
                _slot.CardImage.texture = _img;
                CommonCode.KeyValSpr _bg = UnityExtensions.FindFirst<CommonCode.KeyValSpr>(Cfg_BasePfb.Inst.Sprite._cardBgCfgs, new System.Func<CommonCode.KeyValSpr, bool>(_ctx.MatchesBackground));
                if (_bg != null)
                {
                    ObjectUtil.SetActive(_slot.CardBackground.gameObject, true);
                    _slot.CardBackground.sprite = _bg._val;
                }
                _slot.CardName.text = _ctx.card.rName;
                // Reversed from `init`: `CardRoot` shows only when `_isNewCard` is true.
                ObjectUtil.SetActive(_slot.CardRoot, _isNewCard == true);
                return;
            }
            if (param is System.ValueTuple<string, int, bool>)
            {
                Ui_Reward_ItemSlot _slot = SpawnItemSlot();
                (string _id, int _count, bool _isNewItem) = ((string, int, bool))param;
                if (CardDraw.IsItemKey(_id) == false)
                {
                    Json_Item _cfg = Cfg_Item.Inst.FindItem(_id);
                    _slot.NameText.text = _cfg.rIsRelic == false ? _cfg.rName : "TL";
                    _slot.Icon.texture = UnityExtensions.GetTexture(_cfg._icon, "hit", false);
                    // Unlike `init`, any count above 0 is printed; 0 or less shows a fixed text
                    // instead of a blank.
                    _slot.CountText.text = _count > 0 ? _count.ToString() : "pfb/fx/";
                    ObjectUtil.SetActive(_slot.ItemRoot, _isNewItem == true);
                    if (_cfg.rIsRelic == true)
                    {
                        CommonCode.KeyVal<Material>[] _enchants = Cfg_BasePfb.Inst._color._enchant;
                        Material _mat = UnityExtensions.FindKeyVal<Material>(_enchants, "0111", null);
                        _slot.Icon.material = _mat;
                    }
                    return;
                }
                (Json_Item _itemCfg, int _itemCount, Json_TrueName _trueName, string _floor, Json_TrueName _floorName) = CardDraw.ParseItemKey(_id);
                _slot.NameText.text = _itemCfg.rName;
                if (_trueName != null)
                {
                    _slot.NameText.text += "/" + _trueName.rName;
                }
                if (UnityExtensions.HasText(_floor) == true)
                {
                    _slot.NameText.text = _floor;
                }
                _slot.Icon.texture = UnityExtensions.GetTexture(_itemCfg._icon, "Canvas", false);
                _slot.CountText.text = _count > 0 ? _count.ToString() : "1101";
                ObjectUtil.SetActive(_slot.ItemRoot, _isNewItem == true);
                if (_trueName != null)
                {
                    CommonCode.KeyVal<Material>[] _enchants = Cfg_BasePfb.Inst._color._enchant;
                    Material _mat = UnityExtensions.FindKeyVal<Material>(_enchants, _trueName._color, null);
                    _slot.Icon.material = _mat;
                }
            }
        }

        /// <summary>
        /// Counts the card slot like `SpawnCardSlot` but leaves the clone inactive, so it takes up
        /// a counted place without showing.
        /// </summary>
        Ui_Reward_CardSlot SpawnCardSlotInactive()
        {
            spawnCount++;
            Ui_Reward_CardSlot _card = Object.Instantiate(_cardSlotProto, _frame);
            ObjectUtil.SetActive(_card.gameObject, false);
            return _card;
        }

        /// <summary>
        /// Item counterpart of `SpawnCardSlot`: counts, clones under `_frame`, activates.
        /// </summary>
        Ui_Reward_ItemSlot SpawnItemSlot()
        {
            spawnCount++;
            Ui_Reward_ItemSlot _slot = Object.Instantiate(_itemSlotProto, _frame);
            ObjectUtil.SetActive(_slot.gameObject, true);
            return _slot;
        }

        public void ui_setTitle_byContainerTp(string _str)
        {
            _title.text = _str;
        }
        /// <summary>
        /// Paused tweens on `_frame` block this, and title tweens are killed uncompleted.
        /// </summary>
        public void OnBack()
        {
            if (DOTween.IsTweening(_frame) == true)
            {
                return;
            }
            _title.transform.parent.DOKill();
            base.ui_destroy();
        }
        /// <summary>
        /// Paused tweens block this, and title tweens are completed before the kill.
        /// </summary>
        public void OnCancel()
        {
            if (DOTween.IsTweening(_frame) == true)
            {
                return;
            }
            _title.transform.parent.DOKill(true);
            base.ui_destroy();
        }

        /// <summary>
        /// Counts the item slot but keeps the clone inactive.
        /// </summary>
        Ui_Reward_ItemSlot SpawnItemSlotHidden()
        {
            spawnCount++;
            Ui_Reward_ItemSlot _slot = Object.Instantiate(_itemSlotProto, _frame);
            ObjectUtil.SetActive(_slot.gameObject, false);
            return _slot;
        }

        /// <summary>
        /// Same steps as `SpawnItemSlot`: counted and active.
        /// </summary>
        Ui_Reward_ItemSlot SpawnItemSlotShown()
        {
            spawnCount++;
            Ui_Reward_ItemSlot _slot = Object.Instantiate(_itemSlotProto, _frame);
            ObjectUtil.SetActive(_slot.gameObject, true);
            return _slot;
        }

        /// <summary>
        /// Adds 0 to the counter, so this inactive clone does not move either cap.
        /// </summary>
        Ui_Reward_ItemSlot SpawnItemSlotSilent()
        {
            spawnCount += 0;
            Ui_Reward_ItemSlot _slot = Object.Instantiate(_itemSlotProto, _frame);
            ObjectUtil.SetActive(_slot.gameObject, false);
            return _slot;
        }

        /// <summary>
        /// Same steps as `SpawnItemSlot`: counted and active.
        /// </summary>
        Ui_Reward_ItemSlot SpawnItemSlotActive()
        {
            spawnCount++;
            Ui_Reward_ItemSlot _slot = Object.Instantiate(_itemSlotProto, _frame);
            ObjectUtil.SetActive(_slot.gameObject, true);
            return _slot;
        }

        /// <summary>
        /// Same steps as `SpawnCardSlotInactive`: counted, inactive clone.
        /// </summary>
        Ui_Reward_CardSlot SpawnCardSlotSilent()
        {
            spawnCount++;
            Ui_Reward_CardSlot _card = Object.Instantiate(_cardSlotProto, _frame);
            ObjectUtil.SetActive(_card.gameObject, false);
            return _card;
        }

        /// <summary>
        /// Only playing tweens block, and title tweens are completed before the kill.
        /// </summary>
        public void OnSuspend()
        {
            if (DOTween.IsTweening(_frame, true) == true)
            {
                return;
            }
            _title.transform.parent.DOKill(true);
            base.ui_destroy();
        }

        /// <summary>
        /// Like `SpawnItemSlotSilent`: inactive clone that leaves the counter unchanged.
        /// </summary>
        Ui_Reward_ItemSlot SpawnItemSlotQuiet()
        {
            spawnCount += 0;
            Ui_Reward_ItemSlot _slot = Object.Instantiate(_itemSlotProto, _frame);
            ObjectUtil.SetActive(_slot.gameObject, false);
            return _slot;
        }

        public void SetSubtitle(string _str)
        {
            _title.text = _str;
        }

        public void SetHeader(string _str)
        {
            _title.text = _str;
        }
        /// <summary>
        /// A fresh instance is made per card reward, so each predicate compares against its own
        /// card's background key.
        /// </summary>
        private sealed class CardRewardContext
        {
            public Save_Card card;

            // The card's background sprite is the config entry keyed by its background name.
            internal bool MatchesBackground(CommonCode.KeyValSpr cfg)
            {
                return cfg._key == card._cardBg;
            }
        }
    }
}
