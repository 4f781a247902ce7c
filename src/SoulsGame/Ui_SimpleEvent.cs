/*
 * Shows an event popup from a Hashtable: the name goes to a title, the message lines are typed out
 * one after another by a coroutine, and each option key that passes its condition check gets a
 * clone of a hidden prototype button. The grid cell height is a fixed total divided by the option
 * count. Choosing an option hides the other buttons, runs that option's stored commands through
 * AudioPlayer.RunCmds, then destroys the popup.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SoulsGame
{
    /// <summary>事件弹窗(简单)</summary>
    public class Ui_SimpleEvent : Ui_Generic
    {
        #region 属性

        [SerializeField] RawImage _bg = default;
        [SerializeField] Text _evtName;
        [SerializeField] Text _evtMsg;
        [SerializeField] GridLayoutGroup _layout;
        [SerializeField] RectTransform _optionProto;
        //.
        [SerializeField] int _typeCharPerSec = 12; //typetext速度
        [SerializeField] float _msgStayPerLine = 2; //每行字符stay时间

        //.
        string[] msgs;
        /// <summary>
        /// Pairs each cloned button with the command string it runs; its Count divides the cell
        /// heights, and with no options that float division gives infinity rather than throwing.
        /// </summary>
        List<(RectTransform item, string guid)> options = new List<(RectTransform item, string guid)>(5); //用于更新数据
        #endregion

        #region 事件

        protected void ShowOptionProtoOnRefresh()
        {
            ObjectUtil.SetActive(_optionProto.gameObject, true);
        }

        protected override void OnSetupBase()
        {
            ObjectUtil.SetActive(_optionProto.gameObject, false);
        }

        protected override void OnSceneHook08()
        {
            ObjectUtil.SetActive(_optionProto.gameObject, true);
        }

        /// <summary>
        /// env is the event: a Hashtable with its "name", its "msg" (lines split at '\n', typed
        /// one after another) and "option:label[:conditions]" keys whose values are the commands
        /// the option runs.
        /// </summary>
        public override void init(object env)
        {
            Hashtable evt = env as Hashtable;
            _evtName.text = UnityExtensions.ReadOr<string>(evt, "name", "");
            msgs = UnityExtensions.SplitTrimmed(UnityExtensions.ReadOr<string>(evt, "msg", ""), '\n');
            ParseOptions(evt);
            // The coroutine's first step runs at once, before the cell sizing below.
            StartCoroutine(TypewriterRoutine());
            Vector2 ggc = _layout.cellSize;
            // Runs after ParseOptions has filled options; for example, 3 options give 384 / 3 =
            // 128 per cell.
            ggc.y = 384f / options.Count;
            _layout.cellSize = ggc;
        }

        /// <summary>
        /// Same sizing as init, with a total of 171 instead of 384.
        /// </summary>
        public void SetCellHeight171(object env)
        {
            Vector2 ggc = _layout.cellSize;
            ggc.y = 171f / options.Count;
            _layout.cellSize = ggc;
        }

        public void SetCellHeight78(object env)
        {
            Vector2 ggc = _layout.cellSize;
            ggc.y = 78f / options.Count;
            _layout.cellSize = ggc;
        }

        IEnumerator TypewriterRoutine()
        {
            // At 12 characters per second, a 24-character line takes 24 / 12 = 2 seconds to type.
            float charsec = 1f / _typeCharPerSec;
            for (int i = 0; i < msgs.Length; i++)
            {
                string msg = msgs[i];
                float all = charsec * msg.Length;
                float count = 0;
                while (count < all)
                {
                    // Maps elapsed time to a truncated character count; at 1 second of 2, 12 of 24
                    // characters show.
                    int c = (int)Mathf.Lerp(0, msg.Length, count / all);
                    _evtMsg.text = msg.Substring(0, c);
                    // Unscaled time keeps typing while timeScale is zero, but the WaitForSeconds
                    // pause below uses scaled time.
                    count += Time.unscaledDeltaTime;
                    yield return null;
                }
                // The loop can exit before the last characters are shown, so the full line is set
                // here.
                _evtMsg.text = msg;
                yield return null;
                yield return new WaitForSeconds(_msgStayPerLine);
            }
        }

        void ParseOptions(Hashtable ldl)
        {
            foreach (DictionaryEntry item in ldl)
            {
                string name = item.Key as string;
                if (name.Contains("option"))
                {
                    // A key such as "option:Go:cond" splits into three parts; part 2 holds the
                    // conditions, and keys with two or fewer parts are added without a check.
                    string[] misss = UnityExtensions.SplitTrimmed(name, ':');
                    if (misss.Length <= 2 ||
                        AudioPlayer.CheckCmds(misss[2], true))
                    {
                        // Part 1 is the button label, with "no msg" passed as the fallback.
                        AddOption(UnityExtensions.ReadOr<string>(misss, 1, "no msg"), item.Value as string);
                    }
                }
            }
        }

        void AddOption(string name, string guid)
        {
            // Cloned under the prototype's parent so the grid arranges it; it is activated because
            // the prototype is hidden at setup.
            var option = UnityEngine.Object.Instantiate<RectTransform>(_optionProto, _optionProto.parent);
            ObjectUtil.SetActive(option.gameObject, true);
            // Numbered by the count before adding, so the first clone is "option 0".
            option.name = string.Format("option {0}", options.Count);
            UnityExtensions.GetText(option, "msg").text = name;
            options.Add((option, guid));
        }

        public void HideExclusiveOption(RectTransform sender)
        {
            _layout.enabled = false;
            foreach ((RectTransform item, string guid) in options)
            {
                if (sender != item)
                {
                    ObjectUtil.SetActive(item.gameObject, true);
                }
            }
        }

        public void ui_btnOption(RectTransform sender)
        {
            // The layout is turned off first so hiding siblings does not move the chosen button.
            _layout.enabled = false;
            foreach ((RectTransform item, string guid) in options)
            {
                if (sender != item)
                {
                    ObjectUtil.SetActive(item.gameObject, false);
                }
                else
                {
                    AudioPlayer.RunCmds(guid);
                }
            }
            // The popup is destroyed right after the commands have been started.
            ui_btnExit();
        }

        public void ui_btnExit()
        {
            ObjectUtil.SafeDestroy(this.gameObject);
        }

        public void CloseWindow()
        {
            ObjectUtil.SafeDestroy(this.gameObject);
        }

        public void CloseOnSelf()
        {
            ObjectUtil.SafeDestroy(this.gameObject);
        }
        #endregion
    }
}
