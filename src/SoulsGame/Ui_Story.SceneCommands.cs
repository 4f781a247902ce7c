/*
 * These coroutines carry out story-scene commands, each reading its arguments from cmdData by
 * position with a default when a slot is absent. They share CardEntries, a dictionary keyed by a
 * string id whose value pairs a card RectTransform (Item1) with its data object (Item2).
 * ScreenRoutine adds entries, ClearCardsRoutine removes them, and CommandRoutine and HideCoroutine
 * look them up. Each routine ends by setting CanProceed; only the typing path of HideCoroutine
 * sets it true, every other path sets it false. Waits use WaitForSeconds matched to the DOTween
 * durations.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
namespace SoulsGame {
    public partial class Ui_Story : Ui_Generic {
        /// <summary>
        /// With "all", every card fades out over 0.3 s and is destroyed; otherwise only the
        /// matching card fades, and an unknown id does nothing but still waits 0.3 s.
        /// </summary>
        IEnumerator ClearCardsRoutine(string[] cmdData) {
            var showIdOrName = UnityExtensions.ReadOr<string>(cmdData, 0, "");
            if (showIdOrName == "all") {
                foreach (var charData in CardEntries) {
                    var entry = charData.Value;
                    // Each iteration captures its own entry, so each completion callback destroys
                    // its own card.
                    UnityExtensions.GetRawImage(entry.Item1, "cardImg").DOFade(0f, 0.3f).OnComplete(()=>ObjectUtil.SafeDestroy(entry.Item1.gameObject));
                }
                // The dictionary is emptied at once, while the cards are still fading, so later
                // commands no longer see them.
                CardEntries.Clear();
            } else {
                // For a single card, the entry is removed only in the fade's completion callback,
                // so it stays looked up during the 0.3 s fade.
                if (CardEntries.TryGetValue(showIdOrName, out var charData)) {
                    UnityExtensions.GetRawImage(charData.Item1, "cardImg").DOFade(0f, 0.3f).OnComplete(()=>{
                        CardEntries.Remove(showIdOrName);
                        ObjectUtil.SafeDestroy(charData.Item1.gameObject);
                    });
                }
            }
            yield return new WaitForSeconds(0.3f);
            CanProceed = false;
        }
        
        IEnumerator ScreenRoutine(string[] cmdData) {
            // The first argument may be "card/slot": id[0] picks the image and data, and the key
            // is the part after the slash if there is one. For example, "hero/left" loads hero
            // under key "left", and "hero" uses "hero" as the key.
            var id = UnityExtensions.SplitTrimmed(UnityExtensions.ReadOr<string>(cmdData, 0, ""), '/');
            var xMove = UnityExtensions.ReadOr<float>(cmdData, 1, 0f);
            var flipX = UnityExtensions.ReadOr<string>(cmdData, 2, "") == "flip";
            var duration = UnityExtensions.ReadOr<float>(cmdData, 3, 0.382f);
            var key = id.Length < 2 ? id[0] : id[1];
            CardEntries.TryGetValue(key, out var charData);
            var isCreate = false;
            // A missing key leaves charData at its default with a null Item1, which makes this
            // branch create a new card from the prototype.
            if (charData.Item1 == null) {
                charData.Item1 = UnityEngine.Object.Instantiate(_charProto, _charProto.parent);
                ObjectUtil.SetActive(charData.Item1.gameObject, true);
                Texture2D img = null;
                // The texture is searched in order: a non-skill card in the player's collection
                // with that object id, then the object config, then a raw texture named id[0]
                // under tex/cards/ and then tex/objs/. In the raw-texture case Item2 stays unset.
                var saveCard = GameState.CardCollection.Find(c => !c.rIsSkillCard && c.rObjCfg._id == id[0]);
                if (saveCard != null) {
                    img = UnityExtensions.GetTexture(saveCard._cardImg, "tex/cards/", false);
                    charData.Item2 = saveCard;
                }
                if (img == null) {
                    var xObj = ObjectConfig.Inst.GetObjCfg(id[0]);
                    if (xObj != null) {
                        img = UnityExtensions.GetTexture(xObj._cardImg, "tex/cards/", false);
                        charData.Item2 = xObj;
                    }
                }
                if (img == null) {
                    img = UnityExtensions.GetTexture(id[0], "tex/cards/", false);
                    if (img == null) {
                        img = UnityExtensions.GetTexture(id[0], "tex/objs/", false);
                    }
                }
                UnityExtensions.GetRawImage(charData.Item1, "cardImg").texture = img;
                // A new card starts off-screen on the side of its target: with xMove -400 it
                // starts at x -1920, and with xMove 500 at x 1920. y is always 416.
                if (xMove <= 1) {
                    charData.Item1.anchoredPosition3D = new Vector3(-1920, 416);
                } else {
                    charData.Item1.anchoredPosition3D = new Vector3(1920, 416);
                }
                // charData is a mutable value tuple and a local copy, so the changes only take
                // effect once written back into the dictionary.
                CardEntries[key] = charData;
                isCreate = true;
            }
            // "flip" forces a negative x scale; without it the current scale is left as is, so a
            // flipped card stays flipped.
            if (flipX) {
                var newScale = charData.Item1.localScale;
                newScale.x = -UnityExtensions.Abs(newScale.x);
                charData.Item1.localScale = newScale;
            }
            charData.Item1.DOAnchorPos3D(new Vector3(xMove, 416), duration).SetEase(Ease.OutExpo);
            // Only a newly created card blocks for the move duration; moving an existing card
            // returns without waiting.
            if (isCreate) {
                yield return new WaitForSeconds(duration);
            }
            CanProceed = false;
        }
        
        IEnumerator CommandRoutine(string[] cmdData) {
            var id = UnityExtensions.ReadOr<string>(cmdData, 0, "");
            // An unknown id ends the command at once with no animation.
            if (!CardEntries.TryGetValue(id, out var charData)) {
                CanProceed = false;
                yield break;
            }
            var startPos = charData.Item1.anchoredPosition;
            var showType = UnityExtensions.ReadOr<string>(cmdData, 1, "jump");
            switch (showType) {
                case "jump":
                // Any unrecognised type behaves like "jump".
                default: {
                    float yMove = UnityExtensions.ReadOr<float>(cmdData, 2, 40f), move = UnityExtensions.ReadOr<float>(cmdData, 3, 0.2f);
                    charData.Item1.DOAnchorPosY(startPos.y + yMove, move).SetEase(Cfg_BasePfb.Inst._curve._para);
                    break;
                }
                case "punch": {
                    float xMove = UnityExtensions.ReadOr<float>(cmdData, 2, 160f), move = UnityExtensions.ReadOr<float>(cmdData, 3, 0.2f);
                    charData.Item1.DOAnchorPosX(startPos.x + xMove, move).SetEase(Cfg_BasePfb.Inst._curve._para);
                    break;
                }
                case "shake": {
                    float yMove = UnityExtensions.ReadOr<float>(cmdData, 2, 8f), move = UnityExtensions.ReadOr<float>(cmdData, 3, 0.3f);
                    charData.Item1.DOShakeAnchorPos(move, yMove);
                    break;
                }
            }
            // The wait is a fixed 0.3 s whatever duration was passed, and the card is then set
            // back to its starting position so repeated commands don't drift.
            yield return new WaitForSeconds(0.3f);
            charData.Item1.anchoredPosition = startPos;
            CanProceed = false;
        }
        
        /// <summary>
        /// Shows a dialogue line: argument 0 is "speaker/name", argument 1 the message, and
        /// argument 2 a '/'-separated list from which one voice is picked at random.
        /// </summary>
        IEnumerator HideCoroutine(string[] cmdData) {
            var cardImgSp = UnityExtensions.SplitTrimmed(UnityExtensions.ReadOr<string>(cmdData, 0, ""), '/');
            var msg = UnityExtensions.ReadOr<string>(cmdData, 1, "");
            var speakerStr = UnityExtensions.SplitTrimmed(UnityExtensions.ReadOr<string>(cmdData, 2, ""), '/');
            msg = msg.Replace("<player>", GameState.PlayerStats.rName);
            msg = msg.Replace("<nameF>", ConstantStrings.GetRandomLastName(true));
            // If the speaker has no entry, charData has a null Item1, so no card is enlarged and
            // all cards go back to normal size.
            CardEntries.TryGetValue(cardImgSp[0], out var charData);
            foreach (var obj in CardEntries) {
                if (obj.Value.Item1 != charData.Item1) {
                    // The sign of the x scale is kept so flipped cards stay flipped; the speaker
                    // grows to 1.1 and the others return to 1.
                    var scaleTo = obj.Value.Item1.localScale.x > 0 ? Vector3.one : new Vector3(-1, 1, 1);
                    obj.Value.Item1.DOScale(scaleTo, 0.1f);
                } else {
                    var scaleTo = obj.Value.Item1.localScale.x > 0 ? new Vector3(1.1f, 1.1f, 1.1f) : new Vector3(-1.1f, 1.1f, 1.1f);
                    obj.Value.Item1.DOScale(scaleTo, 0.1f);
                }
            }
            ObjectUtil.SetActive(_talkMsg.rectTransform.parent.gameObject, true);
            _talkMsg.text = "";
            if (cardImgSp[0] == "?") {
                ObjectUtil.SetActive(_talkCharName.rectTransform.parent.gameObject, false);
            } else {
                ObjectUtil.SetActive(_talkCharName.rectTransform.parent.gameObject, true);
                // An explicit name after the slash wins; the data-based names below are used only
                // when none is given.
                if (cardImgSp.Length > 1) {
                    _talkCharName.text = UnityExtensions.Localize(cardImgSp[1]);
                }
                var saveCard = charData.Item2 as Save_Card;
                // "player" always takes the player's stats, whatever is stored under that key.
                if (cardImgSp[0] == "player") {
                    saveCard = GameState.PlayerStats;
                }
                if (saveCard != null) {
                    if (cardImgSp.Length < 2) {
                        _talkCharName.text = saveCard.rName;
                    }
                    CardDraw.PlayVoice(saveCard, UnityExtensions.RandomElement<string>(speakerStr, (string) null), 1f);
                } else {
                    Json_XObj xObj = charData.Item2 as Json_XObj;
                    if (xObj != null) {
                        if (cardImgSp.Length < 2) {
                            _talkCharName.text = (charData.Item2 as Json_XObj).rName;
                        }
                        CardDraw.PlayVoice(xObj, UnityExtensions.RandomElement<string>(speakerStr, (string) null), 1f);
                    } else {
                        if (cardImgSp.Length < 2) {
                            _talkCharName.text = UnityExtensions.Localize(cardImgSp[0]);
                        }
                    }
                }
            }
            // <char> is replaced only here, after the speaker name shown in the name box has been
            // settled.
            msg = msg.Replace("<char>", _talkCharName.text);
            if (IsSkipping == false) {
                // The typing time is message length times the per-character speed, and at least 1
                // s: 40 characters at 0.05 s gives 2 s, while 10 characters give 0.5 s, raised to
                // 1 s.
                var duration = UnityExtensions.Max(msg.Length * _talkSpeedPerChar, 1f);
                CardDraw.TypeText(_talkMsg, msg, duration);
                yield return null;
                CanProceed = true;
                yield break;
            }
            // While skipping, any running typewriter is finished and the full text is shown at
            // once.
            CardDraw.FinishTypewriter(_talkMsg);
            _talkMsg.text = msg;
            yield return null;
            CanProceed = false;
        }

        /// <summary>
        /// Crossfades the background: the fade layer takes the new texture and fades from alpha 0
        /// to the target colour, then the base layer takes the texture and colour and the fade
        /// layer is cleared and hidden.
        /// </summary>
        IEnumerator BackgroundRoutine(string[] cmdData) {
            var path = UnityExtensions.ReadOr<string>(cmdData, 0, "");
            // The default colour is opaque white.
            var color = UnityExtensions.ToColor(UnityExtensions.ReadOr<string>(cmdData, 1, "#ffffffff"));
            var duration = UnityExtensions.ReadOr<float>(cmdData, 2, 0.3f);
            var tex = UnityExtensions.GetTexture(path, "tex/ui/", false);
            _bgFade.texture = tex;
            _bgFade.color = new Color(color.r, color.g, color.b, 0);
            ObjectUtil.SetActive(_bgFade.gameObject, true);
            _bgFade.DOColor(color, duration);
            yield return new WaitForSeconds(duration);
            _bg.texture = tex;
            _bg.color = color;
            ObjectUtil.SetActive(_bg.gameObject, true);
            _bgFade.texture = null;
            ObjectUtil.SetActive(_bgFade.gameObject, false);
            CanProceed = false;
        }
    }
}
