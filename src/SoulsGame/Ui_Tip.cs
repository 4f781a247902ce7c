/*
 * Shows short text tips one at a time in a frame that slides in, waits and slides back out.
 * showTip either starts a tip at once or queues it in _tips, and Update starts the next queued tip
 * whenever _run is null. The coroutine uses unscaled time, so tips keep animating while
 * Time.timeScale is zero.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SoulsGame
{

    public class Ui_Tip : Ui_Generic
    {
        [SerializeField] private Text _msg;
        [SerializeField] private RectTransform _frame;
        [SerializeField] private Vector3 _posStart, _posShow;
        [SerializeField] private AnimationCurve _posCurve;
        [SerializeField] private float _stayTime = 3f, _tweenTime = 0.2f;

        /// <summary>
        /// Null means no tip is on screen; showTip and Update both use this to decide whether a new
        /// tip may start.
        /// </summary>
        private IEnumerator _run;
        private LinkedList<tipInfo> _tips = new LinkedList<tipInfo>();

        public static Ui_Tip Instance => MonoSingleton<Ui_Tip>.Instance;

        public void showTip(string tipText, Color fadeColor, bool isUrgent)
        {
            if (_run == null)
            {
                startShow(tipText, fadeColor);
                return;
            }

            // An urgent tip stops the tip now showing and goes to the front of the queue, so
            // Update starts it on the next frame; the interrupted tip is not put back in the
            // queue.
            if (isUrgent)
            {
                StopCoroutine(_run);
                _run = null;
                _tips.AddFirst(new tipInfo(tipText, fadeColor));
            }
            else
            {
                _tips.AddLast(new tipInfo(tipText, fadeColor));
            }
        }

        /// <summary>
        /// Only the queue is emptied; a tip already showing plays to the end.
        /// </summary>
        public void clearTip()
        {
            _tips.Clear();
        }

        void Awake()
        {
            MonoSingleton<Ui_Tip>.Instance = this;
            _frame.anchoredPosition3D = _posStart;
        }

        void Update()
        {
            if (_run == null && _tips.Count > 0)
            {
                tipInfo t = _tips.First.Value;
                _tips.RemoveFirst();
                startShow(t.tip, t.color);
            }
        }

        void startShow(string tipText, Color fadeColor)
        {
            _frame.anchoredPosition3D = _posStart;
            _msg.text = tipText;
            _msg.color = fadeColor;
            _run = _show(tipText, fadeColor);
            StartCoroutine(_run);
        }

        IEnumerator _show(string tipText, Color fadeColor)
        {
            Vector3 delta = _posShow - _posStart;
            // Turns elapsed time into the curve's 0 to 1 input; with the default 0.2 s tween, 0.1
            // s elapsed evaluates the curve at 0.5.
            float inverse = 1f / _tweenTime;

            float time = 0f;
            while (time < _tweenTime)
            {
                _frame.anchoredPosition3D = _posStart + delta * _posCurve.Evaluate(time * inverse);
                time += Time.unscaledDeltaTime;
                yield return null;
            }
            _frame.anchoredPosition3D = _posShow;

            time = _stayTime;
            while (time > 0f)
            {
                time -= Time.unscaledDeltaTime;
                yield return null;
            }

            // Counting down from _tweenTime plays the same curve backwards, from 1 to 0, so the
            // frame slides back toward _posStart.
            time = _tweenTime;
            while (time > 0f)
            {
                _frame.anchoredPosition3D = _posStart + delta * _posCurve.Evaluate(time * inverse);
                time -= Time.unscaledDeltaTime;
                yield return null;
            }
            _frame.anchoredPosition3D = _posStart;
            // Clearing _run frees the slot so Update can start the next queued tip.
            _run = null;
        }

        private struct tipInfo
        {
            public string tip;
            public Color color;

            public tipInfo(string tip, Color color)
            {
                this.tip = tip;
                this.color = color;
            }
        }
    }
}
