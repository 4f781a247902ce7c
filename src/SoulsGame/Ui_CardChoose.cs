/*
 * Shows a screen that offers reward cards, one slot per card, and adds the clicked card to the
 * player's collection. Each init call clones the hidden slot prototype into the frame and fills it
 * from a Save_Card, up to ten slots. OnSetupBase pops the frame in from half scale, and its
 * ChoiceContext then pops the title in. Hovering a slot places a description panel beside it,
 * using CardDescContext to fill in the skill's values. Clicks and closing are ignored while the
 * frame's tween is running.
 */
using CommonCode;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace SoulsGame
{
    public partial class Ui_CardChoose : Ui_Generic
    {
        /// <summary>
        /// Template slot: OnSetupBase hides it, and CreateSlot clones it into _frame and activates
        /// each clone.
        /// </summary>
        [SerializeField] 
        private Ui_Reward_CardSlot _cardSlotProto;
        
        [SerializeField]
        private Text _title;
            
        [SerializeField]
        private RectTransform _frame;
        
        /// <summary>
        /// Description panel, shown on slot enter and hidden on slot exit.
        /// </summary>
        [SerializeField] 
        private RectTransform _frameDesc;
        
        [SerializeField] 
        private Text _desc;

        /// <summary>
        /// Added to the hovered slot's world position to place the description panel.
        /// </summary>
        [SerializeField]
        private Vector3 _descShowOffset;

        /// <summary>
        /// Number of slots created so far; init adds nothing once it reaches 10.
        /// </summary>
        private int slotCount;

        public void ui_onSlotClick(Ui_Reward_CardSlot slot)
        {
            // While the frame is still popping in, the click is dropped, so no card can be taken
            // before the screen is fully shown.
            if (DOTween.IsTweening(_frame))
            {
                return;
            }

            var savedCard = slot.Data as Save_Card;
            // The card is added and the game saved before the screen closes, so the choice
            // persists.
            GameState.CardCollection.Add(savedCard);
            GameState.SaveGame();

            // The hero value defaults to -1 when unset, so then any skill-card count, even 0,
            // shows the message.
            if (CardDraw.CountSkillCards() > GameState.GetHeroValue<int>(OfficerAbility.battleSkill, -1))
            {
                LayerUtil.ShowMessage("magic_projectiles", default(Color), true);
            }
            // ui_destroy repeats the tween check, which this method has already passed, so the
            // screen closes here.
            ui_destroy();
        }

        public void setTitle(string s)
        {
            _title.text = s;
        }

        public void ui_onSlotExit(Ui_Reward_CardSlot slot)
        {
            ObjectUtil.SetActive(_frameDesc.gameObject, false);
        }

        public void ui_onSlotEnter(Ui_Reward_CardSlot slot)
        {
            var context = new CardDescContext();
            context.card = slot.Data as Save_Card;
            ObjectUtil.SetActive(_frameDesc.gameObject, true);
            _frameDesc.transform.position = slot.transform.position + _descShowOffset;
            // FormatArgs turns the skill's raw values into format arguments for the card's level.
            var desc = context.card._cardSkill.ResolveDescription(context.card._lv, context.FormatArgs);
            if (!GameFlow.IsInBattle)
            {
                context.card.Json_Placeholder();
            }

            // Cards with uses left get a line with that count appended after a blank line.
            if (context.card.rUsageLeft > 0)
            {
                desc = string.Format("{0}\n\n每场战斗使用次数：{1}", desc, context.card.rUsageLeft);
            }

            _desc.text = UnityExtensions.ToRichText(desc, 28);
        }


        public override void init(object param)
        {
            // A call past the tenth slot is ignored.
            if (slotCount >= 10)
                return;

            var slot = CreateSlot();
            Save_Card card = param as Save_Card;

            // Skill cards and other cards load their image by the same name from different texture
            // folders.
            Texture2D tex = card.rIsSkillCard ? UnityExtensions.GetTexture(card._cardImg, "tex/skills/", false)
                : UnityExtensions.GetTexture(card._cardImg, "tex/cards/", false);
            slot.CardImage.texture = tex;

            // If no background entry matches the card's key, the slot keeps the prototype's
            // background as it is.
            var kvSpr = UnityExtensions.FindFirst<KeyValSpr>(Cfg_BasePfb.Inst.Sprite._cardBgCfgs, a => a._key == card._cardBg);
            if (kvSpr != null)
            {
                ObjectUtil.SetActive(slot.CardBackground.gameObject, true);
                slot.CardBackground.sprite = kvSpr._val;
            }

            slot.CardName.text = card.rName;
            slot.CostText.text = card.rManaCost().ToString();
            slot.Data = card;
        }

        private Ui_Reward_CardSlot CreateSlot()
        {
            ++slotCount;
            Ui_Reward_CardSlot outSlot = GameObject.Instantiate(_cardSlotProto, _frame);
            ObjectUtil.SetActive(outSlot.gameObject, true);
            return outSlot;
        }

        public override void ui_destroy()
        {
            if (DOTween.IsTweening(_frame))
            {
                return;
            }
            // DOKill(true) completes the title's pop-in before the screen is torn down.
            _title.transform.parent.DOKill(true);
            base.ui_destroy();
        }

        protected override void OnSetupBase()
        {
            ChoiceContext context = new ChoiceContext();
            context.Owner = this;
            UnityExtensions.PlaySound("paper", -1f, 1f);
            ObjectUtil.SetActive(_cardSlotProto.gameObject, false);
            ObjectUtil.SetActive(_frameDesc.gameObject, false);
            // The layout scale is saved first so the frame can tween from 0.5 back to it.
            Vector3 beforeScale = _frame.localScale;
            var titleObj = _title.transform.parent;
            context.oriTitleScale = titleObj.localScale;
            ObjectUtil.SetActive(titleObj.gameObject, false);
            _frame.localScale = new Vector3(0.5f, 0.5f, 0.5f);
            _frame.DOScale(beforeScale, 0.382f).SetEase(Ease.OutBack).OnComplete(context.OnFrameShown);
        }

        /// <summary>State of one description request: the card, and the formatter that turns its
        /// skill's raw values into arguments.</summary>
        internal class CardDescContext
        {
            public Save_Card card;

            public object[] FormatArgs(string[] raw_vals, string[][] cmd)
            {
                object[] args = new object[raw_vals.Length];
                for (int i = 0; i < raw_vals.Length; i++)
                {
                    // A value not starting with '$' is passed through as text; a '$' value is a
                    // sum of '+'-separated terms.
                    if (raw_vals[i][0] != '$')
                        args[i] = raw_vals[i];
                    else
                    {
                        string[] terms = raw_vals[i].Substring(1).Split('+');
                        float sum = 0;
                        foreach (string expr in terms)
                        {
                            switch (expr[0])
                            {
                                case '@':
                                    int head;
                                    // In "@h_t", h picks the command and t picks a space-separated
                                    // word of its first string. For example, "@0_2" with cmd[0][0]
                                    // "deal 5 12" reads "12" and adds 12. A part that doesn't
                                    // parse becomes 0.
                                    int.TryParse(UnityExtensions.SubstringBefore(expr.Substring(1), '_'), out head);
                                    int tail;
                                    int.TryParse(UnityExtensions.SubstringAfter(expr.Substring(1), '_'), out tail);
                                    float value;
                                    // "1" is passed as the fallback word. Text that doesn't parse
                                    // adds 0, because TryParse sets value to 0 on failure.
                                    float.TryParse(UnityExtensions.ReadOr<string>(cmd[head][0].Split(' '), tail, "1"), out value);
                                    sum += value;
                                    continue;
                                case '&':
                                    // '&' terms add the stat bonus named by the rest of the term.
                                    sum += CardDraw.GetStatBonus(card, expr.Substring(1));
                                    continue;
                                default:
                                    // Any other term is parsed as a SkillParam name, and that stat
                                    // is computed for the card with factor 1.
                                    sum += CardDraw.CalcStat(card, UnityExtensions.ParseEnum<SkillParam>(expr, ""), 1f);
                                    continue;
                            }
                        }
                        args[i] = sum;
                    }
                }
                return args;
            }
        }

        /// <summary>State of one opening: the screen and its title's layout scale.</summary>
        private class ChoiceContext
        {
            public Ui_CardChoose Owner;
            public Vector3 oriTitleScale;

            /// <summary>Once the frame has popped in, the title pops in to its layout scale.</summary>
            public void OnFrameShown()
            {
                var titleObj = Owner._title.transform.parent;
                ObjectUtil.SetActive(titleObj.gameObject, true);
                // The title starts from zero scale and grows to the scale saved in OnSetupBase.
                titleObj.localScale = Vector3.zero;
                titleObj.DOScale(oriTitleScale, 0.2f).SetEase(Ease.OutBack);
            }
        }
    }
}
