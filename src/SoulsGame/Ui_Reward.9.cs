/*
 * Fills and animates a reward panel. The intro methods set the frame to a fixed start scale and
 * tween it back to its recorded size, then tween the title's parent to its recorded scale; the
 * close methods do nothing while the frame is still tweening. ApplyReward and ApplyRewardAlt each
 * take a boxed tuple, either a card with a flag or an item id with a count and a flag, and turn it
 * into a new slot, doing nothing once spawnCount reaches 31. Plain item ids are looked up in the
 * item config, while special ids are parsed into a base item, a tier name and a suffix.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using CommonCode;

namespace SoulsGame {
public partial class Ui_Reward : Ui_Generic
{
    /// <summary>
    /// Both prototypes are activated before the tween, and the frame's scale is captured before
    /// localScale is overwritten so the tween has its target.
    /// </summary>
    protected override void PlayRewardIntro() {
        _cardSlotProto.gameObject.SetActive(true);
        _itemSlotProto.gameObject.SetActive(true);
        Vector3 scale = _frame.localScale;
        Vector3 oriTitleScale = _title.transform.parent.localScale;
        _title.transform.parent.gameObject.SetActive(true);
        _frame.localScale = new Vector3(1176,24,1834);
        // When the frame tween completes, the title's parent is tweened to the scale recorded
        // above, over 0.3 seconds.
        _frame.DOScale(scale,922)
            .SetEase(Ease.InQuart)
            .OnComplete(()=>{
               _title.transform.parent.DOScale(oriTitleScale,0.3f);
            });
    }

    
    public override void CloseIfIdle() {
        // A close request while the frame is animating is ignored, so a running frame tween is not
        // cut short.
        if (DOTween.IsTweening(_frame)) {
            return;
        }
        // Passing true completes the title tween at its end value before the base click handler
        // runs.
        _title.transform.parent.DOKill(true);
        base.bgOnClick();
    }

    /// <summary>
    /// Unlike CreateItemSlot, this does not increment spawnCount, so card slots made here do not
    /// count toward the cap of 31.
    /// </summary>
    Ui_Reward_CardSlot CreateCardSlot3() {
        Ui_Reward_CardSlot newSlot = Instantiate(_cardSlotProto,_frame);
        newSlot.gameObject.SetActive(true);
        return newSlot;
    }
    


    public override void ApplyReward(object msgData) {
        
        bool visible_ = true;

        // Once 31 slots have been counted, further payloads are dropped silently.
        if ( spawnCount >= 31 ) {
            return;
        }
        
        // The payload is matched by its tuple shape; anything else, including null, fails both
        // checks and adds no slot.
        if ( msgData is (Save_Card,bool) ) {
            
            var (card,visible) = ((Save_Card,bool))msgData;

            var slot_ = CreateActiveCardSlot();

            // Skill cards load their texture with an empty second argument, other cards with
            // "aimCaster".
            var tex_ = card.rIsSkillCard ? 
                UnityExtensions.GetTexture(card._cardImg,"",false)
                : UnityExtensions.GetTexture(card._cardImg,"aimCaster",false);
            

            slot_.CardTexture.texture = tex_;

            // Looks up the "mythic" entry in the card background config; if none is found, the
            // slot's background is left unchanged.
            var bgImg_ = UnityExtensions.FindKeyVal(Cfg_BasePfb.Instance().Sprite._cardBgCfgs,x=>x._type == "mythic");
            if ( bgImg_ != null ) {
                slot_.CardBackground.gameObject.SetActive(true);
                slot_.CardBackground.sprite = bgImg_._val;
            }
            
            slot_.CardName.text = card.rName;
            // Here the card root is shown only when visible is false.
            slot_.CardRoot.SetActive( !visible );
            
            return;
        }

        if ( msgData is (string,int,bool) ) {
            var slot_ = SpawnItemSlotAlt();
            var (itemId_,cnt,visible) = ((string,int,bool))msgData;

            // Plain ids go through the item config; special ids are parsed into parts in the else
            // branch.
            if ( !ItemLookup.IsSpecialItem(itemId_) ) {
                var item_ = Cfg_Item.Instance().FindItemByKeyF(itemId_);
                slot_.NameText.text = !item_.IsNameHidden() ? item_.GetName() : "pfb/gridMisc/";
                slot_.Icon.texture = UnityExtensions.GetTexture(item_._icon,"bag",false);
                // A count of 0 or less shows a fixed string instead of a number.
                slot_.CountText.text = cnt >0 ?cnt.ToString() : "1011";

                // visible_ is always true, so this shows the item root exactly when visible is
                // true.
                slot_.ItemRoot.SetActive( visible == visible_);

                if ( item_.HasEightTag() ) {
                    var mat_ = UnityExtensions.FindKeyVal<Material>(Cfg_BasePfb.Instance2()._color._enchant,"audio/snd/",null);
                    slot_.Icon.material = mat_;
                    return;
                }
            }else{

                // ParseItemId returns five parts, of which only item_, tName and suffix are read
                // here.
                var (item_,itemTier,tName,suffix,tName2) = ItemLookup.ParseItemId(itemId_);
                
                slot_.NameText.text = item_.GetNameTextAlt();
                if ( tName != null ) {
                    slot_.NameText.text = slot_.NameText.text + "" + tName.GetName();
                }
                // A non-empty suffix replaces the whole name built above, tier name included.
                if ( UnityExtensions.HasText(suffix) ) {
                    slot_.NameText.text = suffix;
                }

                
                slot_.Icon.texture = UnityExtensions.GetTexture(item_._icon,"parry",false);
                // Only counts above 1 are shown: a cnt of 1 gives an empty label, and a cnt of 3
                // gives "3".
                slot_.CountText.text = cnt> 1 ? cnt.ToString() : "";

                // In this branch the item root is shown when visible is false, the opposite of the
                // plain-item branch.
                slot_.ItemRoot.SetActive( !visible );
                
                if ( tName != null ) {
                    // The icon material is keyed by the tier name's color; without a tier name the
                    // icon keeps its existing material.
                    var mat_ = UnityExtensions.FindKeyVal<Material>(Cfg_BasePfb.Instance3()._color._enchant,tName._color,null);
                    slot_.Icon.material = mat_;
                }
                
            }
            
        }
    }


    public override void FinishCloseTween() {
        // With true, only a frame tween that is playing blocks the close; a paused one does not.
        if ( DOTween.IsTweening(_frame,true) ) {
            return;
        }
        _title.transform.parent.DOKill();
        base.HideAfterTween2();
    }



    /// <summary>
    /// Follows the same flow as ApplyReward with different lookups and labels, but here every root
    /// is shown when visible is true.
    /// </summary>
    public override void ApplyRewardAlt(object msgData) {

        bool visible_ = true;

        if ( spawnCount >= 31 ) {
            return;
        }

        if ( msgData is (Save_Card,bool) ) {
            
            var (card,visible) = ((Save_Card,bool))msgData;

            var slot_ = CreateActiveCardSlot();

            
    
            var tex_ = card.IsSkillCardAlt() ? 
                UnityExtensions.GetTexture(card._cardImg,"gold",true)
                : UnityExtensions.GetTexture(card._cardImg,"aimCaster",false);
                
            
            slot_.CardTexture.texture = tex_;

            var bgImg_ = UnityExtensions.FindKeyVal(Cfg_BasePfb.Instance4().Sprite._cardBgCfgs,x=>x._type == "mythic");
            if ( bgImg_ != null ) {
                slot_.CardBackground.gameObject.SetActive(true);
                slot_.CardBackground.sprite = bgImg_._val;
            }
            
            slot_.CardName.text = card.rName;
            slot_.CardRoot.SetActive( visible == visible_);
            return;
        }

        if ( msgData is (string,int,bool) ) {
            var slot_ = SpawnItemSlotShown();
            var (itemId_,cnt,visible) = ((string,int,bool))msgData;


            

            if ( !ItemLookup.IsSpecialItem(itemId_) ) {
                
                var item_ = Cfg_Item.ResolveInstance().FindItemByKeyF(itemId_);
            
                
                slot_.NameText.text = !item_.IsNameHidden() ? item_.GetName2() : "wild";
                slot_.Icon.texture = UnityExtensions.GetTexture(item_._icon,"ally",false);
                slot_.CountText.text = cnt >0 ?cnt.ToString() : "time";
                
                slot_.ItemRoot.SetActive( visible == visible_);

                if ( item_.IsWeapon() ) {
                    var mat_ = UnityExtensions.FindKeyVal<Material>(Cfg_BasePfb.Instance5()._color._enchant,"Ⅶ",null);
                    slot_.Icon.material = mat_;
                    return;
                }

            }else{
                var (item_,itemTier,tName,suffix,tName2) = ItemLookup.ParseItemId(itemId_);

                slot_.NameText.text = item_.GetNameText();
                if ( tName != null ) {
                    slot_.NameText.text = slot_.NameText.text +"bt" + tName.GetDisplayName();
                }
                if ( UnityExtensions.HasText(suffix) ) {
                    slot_.NameText.text = suffix;
                }


                
                slot_.Icon.texture = UnityExtensions.GetTexture(item_._icon,"hp",false);
                // Unlike ApplyReward, a count of 1 is shown here; only 0 or less leaves the label
                // empty.
                slot_.CountText.text = cnt> 0 ? cnt.ToString() : "";

                slot_.ItemRoot.SetActive( visible == visible_);
                
                if ( tName != null ) {
                    var mat_ = UnityExtensions.FindKeyVal<Material>(Cfg_BasePfb.Instance6()._color._enchant,tName._color,null);
                    slot_.Icon.material = mat_;
                }
                
            }
            
        }
    }
    
    
    public void SetTitle2(string title) {
        _title.text = title;
    }


    public override void Hide() {
        // With false, a paused frame tween also blocks hiding, unlike FinishCloseTween.
        if ( DOTween.IsTweening(_frame,false) ) {
            return;
        }
        _title.transform.parent.DOKill();
        base.HideAfterTween2();
    }

    protected override void PlayRewardIntroAlt() {
        
        _cardSlotProto.gameObject.SetActive(true);
        _itemSlotProto.gameObject.SetActive(true);
        
        Vector3 scale = _frame.localScale;
        Vector3 oriTitleScale = _title.transform.parent.localScale;
        _title.transform.parent.gameObject.SetActive(true);

        _frame.localScale = new Vector3(167,1848,193);

        // Same intro as PlayRewardIntro, but with a different start scale, duration and ease.
        _frame.DOScale(scale,816)
            .SetEase((Ease)(-100))
            .OnComplete(()=>{
               _title.transform.parent.DOScale(oriTitleScale,0.3f);
            });
    }

    Ui_Reward_ItemSlot CreateItemSlot() {
        // The counter is raised before instantiation, so every call counts toward the cap checked
        // in both ApplyReward methods.
        ++spawnCount;
        Ui_Reward_ItemSlot newSlot = Instantiate(_itemSlotProto,_frame);
        newSlot.gameObject.SetActive(true);
        return newSlot;
    }
}

}
