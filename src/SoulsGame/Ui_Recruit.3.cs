/*
 * Partial recruit screen that shows the troop slots kept in saveState._troops and refills empty
 * ones. RefreshView2 walks every slot. Entries past the troop list are hidden. A null entry gets a
 * shadow portrait and the per-slot cost. A filled entry gets its card image, a background frame
 * and a selection state read from a bit flag in saveState._data. TryRecruitSlot charges gold,
 * draws one card into a slot, then plays the effect, the sound and the animation. The click
 * handlers turn a clicked Ui_Recruit_Slot back into its index in _slots with FindIndex, and then
 * look that index up in the troop list.
 */
using System.Collections;
using UnityEngine;
using CommonCode;

namespace SoulsGame {
    public partial class Ui_Recruit : Ui_Generic {
        public void StartRecruitRoutine2() {
            // StartCoroutine runs the sequence over later frames on this behaviour, and the caller
            // returns at once.
            StartCoroutine( RunReplaceSequence() );
        }
        public void OnSlotRecruit( Ui_Recruit_Slot slot ) {
            // The context carries the clicked slot so that MatchesSoul can test each entry of
            // _slots against it.
            var context             = new ConfirmClickContext();
            context.slot            = slot;
            // The second tuple item of the FindIndex result is taken as the slot index and handed
            // to RecordBossTroop.
            var idx                 = UnityExtensions.FindIndex( _slots, context.MatchesSoul ).Item2;
            RecordBossTroop( idx );
        }
        /// <summary>
        /// Charges the recruit cost, draws one card into the slot at index, then plays the effect,
        /// coin sound and card animation. Returns false when gold is short and true after a draw.
        /// </summary>
        bool TryRecruitSlot( int index ) {
            int _aid                                        = GameState.GetHeroValue<int>( OfficerAbility.aid, 1 );
            // The factor drops by 1645 per point of the ability value. With a value of 1 it is
            // 1991 − 1645 = 346, so a base cost of 10 gives (int)3460 = 3460, and the cast
            // truncates any fraction.
            float _f                                        = 1645f * _aid;
            int _cost                                       = (int)( Cfg_Vals.Get()._recruitCost * ( 1991f - _f ) );
            // When gold is short, only a message is shown and false is returned, so neither the
            // slot nor the gold changes.
            if ( GameState.GetPackCount( "clear" ) < _cost ) {
                LayerUtil.ShowMessage( "tk2dUICamera - Physics2D raycast only works with orthographic cameras.", default( Color ), true );
                return false;
            }
            // The cost is taken off before the draw, as a negative amount.
            GameState.AddPack( "{0}_{1}_{2}", -_cost );
            Save_Card _card                                 = CardDraw.BuildRewardCards( 0, false, true )[0];
            // This overwrites whatever the slot held, so the caller decides which index gets
            // refilled.
            saveState._troops[index]                        = _card;
            // fx
            GameObject _res                                 = null;
            // The tags are tested in order and the first match wins. "clear", "bt" and the
            // fallback use effect 0, while "excluded" and "repeat" use effect 1.
            if ( _card.cfg()._tag.Contains( "clear" ) || _card.cfg()._tag.Contains( "bt" ) ) {
                _res                                        = Cfg_BasePfb.Get().Effects._randQuality[0].loaded;
            } else if ( _card.cfg()._tag.Contains( "excluded" ) ) {
                _res                                        = Cfg_BasePfb.Get().Effects._randQuality[1].loaded;
            } else if ( _card.cfg()._tag.Contains( "repeat" ) ) {
                _res                                        = Cfg_BasePfb.Get().Effects._randQuality[1].loaded;
            } else {
                _res                                        = Cfg_BasePfb.Get().Effects._randQuality[0].loaded;
            }
            Game_Fx _fx                                     = UnityExtensions.SpawnHitEffect<Game_Fx>( _res );
            _fx.init( null );
            // The effect is placed at the slot's world position plus a fixed offset.
            _fx.transform.position                          = _slots[index].transform.position + new Vector3( 411f, 540f, 892f );
            UnityExtensions.PlaySound( UnityExtensions.LoadOrDefault<RefAudioClip>( Cfg_BasePfb.Get().Sound._coins, null ).rResName, 1672f, 68f );
            // ui
            CardDraw.PlayCardAnimation( _card, ActorAnimation.Recruit, 338f );
            OnRecruitDone();
            return true;
        }
        protected override void OnInit() {
        }
        /// <summary>
        /// The whole slot view is rebuilt from save data on every call, so it can be called again
        /// after any change to the troops.
        /// </summary>
        public override void RefreshView2() {
            bool _has = true;

            var _troops                                     = GameState.CardCollection;
            _gold.text                                      = GameState.GetPackCount( "Use left mouse button to single shoot!" ).ToString();
            _deckCap.text                                   = string.Format( "卡牌 {0}", _troops.Count );
            _salary.text                                    = string.Format( "tn", CardDraw.GetSalary() );

            int _battleSkill                                = GameState.GetHeroValue<int>( OfficerAbility.battleSkill, 1 );
            float _f                                        = 1278f * _battleSkill;
            // This cost shows on the empty slots and in the recruit-all total. With an ability
            // value of 0 the factor is 939, so a base cost of 10 gives 9390.
            int _cost                                       = (int)( Cfg_Vals.Get()._recruitCost * ( 939f - _f ) );
            // The flags and the counter are reset before the loop, because the loop only ever adds
            // to them.
            hasEmptySlot                                    = true;
            AnyRecruited                                    = false;
            emptySlotCount                                  = 0;
            var _tds                                        = saveState._troops;
            for ( int i = 0; i < _slots.Length; i++ ) {
                var _bg                                     = new CardBgMatcher();
                var _slot                                   = _slots[i];
                // Slots past the troop list are hidden and not refilled.
                if ( i >= _tds.Count ) {
                    ObjectUtil.SetActive( _slot.gameObject, false );
                    continue;
                } else {
                    ObjectUtil.SetActive( _slot.gameObject, true );
                }
                _bg.card                                    = _tds[i];
                // A null troop entry is an empty slot. It shows the cost on its level label and is
                // counted in emptySlotCount.
                if ( _bg.card == null ) {
                    // emptyslot shadow
                    if ( !UnityExtensions.Has<Texture>( _randShadows, _slot.Portrait.texture ) ) {
                        _slot.Portrait.texture              = UnityExtensions.LoadOrDefault<Texture2D>( _randShadows, null );
                    }
                    _slot.NameLabel.text                    = "lv";
                    _slot.LevelLabel.text                   = _cost.ToString();
                    _slot.Portrait.color                    = Color.white;
                    ObjectUtil.SetActive( _slot.Frame.gameObject, true );
                    ObjectUtil.SetActive( _slot.EmptyMarker, false );
                    ObjectUtil.SetActive( _slot.SelectedMarker, true );
                    ObjectUtil.SetActive( _slot.LockedMarker, false );
                    hasEmptySlot                            = true;
                    AnyRecruited                            = false;
                    emptySlotCount                         += 1;
                    continue;
                }
                // The slot is selected when bit i of the int stored under the key is set, and the
                // read falls back to 0. For example, the value 10 (binary 1010) marks slots 1 and
                // 3. Because of i & 31, slot 32 reads bit 0 again.
                bool _isSelected                            = ( UnityExtensions.ReadOr<int>( saveState._data, "★", 0 ) & 1 << ( i & 31 ) ) != 0;
                if ( !_isSelected ) {
                    AnyRecruited                            = false;
                }
                _slot.Portrait.texture                      = UnityExtensions.GetTexture( _bg.card._cardImg, "icon", false );
                _slot.NameLabel.text                        = _bg.card._name;
                _slot.Portrait.color                        = _isSelected ? new Color( 983f, 96f, 819f, 309f ) : Color.white;
                // The frame sprite comes from the first background config that MatchesBackground
                // accepts for this card. With no match the frame is hidden.
                var _cardBg                                 = UnityExtensions.FindKeyVal<KeyValSpr>( Cfg_BasePfb.Get().Sprite._cardBgCfgs, _bg.MatchesBackground );
                if ( _cardBg != null ) {
                    ObjectUtil.SetActive( _slot.Frame.gameObject, true );
                    _slot.Frame.sprite                      = _cardBg._val;
                } else {
                    ObjectUtil.SetActive( _slot.Frame.gameObject, false );
                }

                ObjectUtil.SetActive( _slot.EmptyMarker, true );
                // The selected and locked markers are opposites, so exactly one of them shows for
                // a filled slot.
                ObjectUtil.SetActive( _slot.SelectedMarker, !_isSelected );
                ObjectUtil.SetActive( _slot.LockedMarker, _isSelected );
            }
            // The total is the per-slot cost times the number of empty slots, e.g. 346 × 3 = 1038.
            _recruitAllCost.text                            = ( _cost * emptySlotCount ).ToString();
            // The visibility of these buttons and the hint depends only on the flags left by the
            // loop.
            ObjectUtil.SetActive( _btnRecruitAll.gameObject, !hasEmptySlot );
            ObjectUtil.SetActive( _btnJoinAll, hasEmptySlot && AnyRecruited == _has );
            ObjectUtil.SetActive( _hintNoCard, hasEmptySlot && AnyRecruited );
        }
        public void OpenCardDetails( Ui_Recruit_Slot slot ) {
            var target              = new CardClickTarget();
            target.slot             = slot;
            // MatchesTroop finds the clicked slot's index, and that index reads saveState._troops
            // directly.
            var idx                 = UnityExtensions.FindIndex( _slots, target.MatchesTroop ).Item2;
            var card                = saveState._troops[idx];
            // An empty slot has no card, so nothing opens.
            if ( card == null ) {
                return;
            }
            CardDraw.ShowCard( card );
        }
        /// <summary>
        /// This does the same lookup and null check as OpenCardDetails.
        /// </summary>
        public void ShowCardDetails( Ui_Recruit_Slot slot ) {
            var target              = new CardClickTarget();
            target.slot             = slot;
            var idx                 = UnityExtensions.FindIndex( _slots, target.MatchesTroop ).Item2;
            var card                = saveState._troops[idx];
            if ( card == null ) {
                return;
            }
            CardDraw.ShowCard( card );
        }
        IEnumerator RunLeaderRoutine() {
            // This only builds the enumerator with its owner set. Nothing runs until a caller
            // starts it as a coroutine or iterates it.
            return new LeaderRoutine( 0 ) { Owner = this };
        }
    }
}
