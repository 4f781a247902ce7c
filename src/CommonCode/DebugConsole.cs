/*
 * An on-screen debug console, created on first use from a Resources prefab and kept across scene
 * loads. Static log calls format each message as a colored rich-text line, keep the newest in a
 * shared queue and rebuild one text field from it. Awake hooks Unity's threaded log callback so
 * that errors and exceptions show in a separate error text, when _showError allows it. Errors
 * raised off the main thread are stored under a lock and shown by the next Update, and only the
 * latest one is kept.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace CommonCode
{
    public class DebugConsole : MonoBehaviour
    {
        [SerializeField]
        bool _isOn;
        [SerializeField]
        bool _showError;
        [SerializeField]
        Text _error;   
        [SerializeField]
        Text _log;
        [SerializeField]
        int _maxLine = 16;
        [SerializeField]
        Color _defaultColor = new Color(1.0f, 1.0f, 1.0f, 1.0f);


        /// <summary>
        /// Static and shared; it holds at most _maxLine formatted lines, and the oldest is dropped
        /// first.
        /// </summary>
        static Queue<string> _logs = new Queue<string>();

        static DebugConsole _instance;
        static bool _isInited;

        /// <summary>
        /// Set in Awake and compared in the log callback, because Unity UI may only be changed on
        /// the main thread.
        /// </summary>
        static int _mainThreadId;
        readonly object _errorLock = new object();
        string _pendingError;

        static DebugConsole Instance
        {
            get
            {
                // Creation is lazy and happens once; later calls return the stored instance.
                if (!_isInited)
                {
                    _instance = Instantiate(Resources.Load<GameObject>("DebugConsole")).GetComponent<DebugConsole>();
                    _instance.name = "DebugConsole";
                    _isInited = true;
                }
                return _instance;
            }
        }

        #region public

    #region Error
    public static void errorLog(object tipText)
    {
        if (Instance == null)
            return;
        
        if (!Instance._showError)
            return;

        ObjectUtil.SetActive(Instance._error.gameObject, true);            
        _instance._error.text = tipText.ToString();
    }
    #endregion
    #region Log
    public static void log(object tipText, Color _c = default(Color))
    {
        if (Instance == null)
            return;
        
        if (!Instance._isOn)
            return;

        // A default Color is all zeros with alpha 0, so leaving out the argument, or passing any
        // translucent color, falls back to _defaultColor.
        if(_c.a < 1.0f)
            _c = Instance._defaultColor;

        int r = (int)(_c.r * 255.0f);
        int g = (int)(_c.g * 255.0f);
        int b = (int)(_c.b * 255.0f);
        int a = (int)(_c.a * 255.0f);
        // For example, white (1,1,1,1) gives "ffffffff", so the line becomes
        // <color=#ffffffff>text</color>.
        string str = string.Format("{0}{1}{2}{3}", r.ToString("x2"), g.ToString("x2"), b.ToString("x2"), a.ToString("x2"));
        string strlog =  string.Format("<color=#{0}>{1}</color>", str, tipText!=null?tipText.ToString():"null");

        _logs.Enqueue(strlog);
        // With _maxLine 16, the 17th enqueue drops the oldest line.
        if (_logs.Count > _instance._maxLine)
        {
            _logs.Dequeue();
        }
        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        foreach (string txt in _logs)
        {
            sb.Append(txt).Append('\n');
        }
        // Strips the trailing newline left by the loop.
        sb.Remove(sb.Length-1,1);
        _instance._log.text = sb.ToString();
    }
    #endregion
    #region clear
    public static void clear()
    {
        if (Instance == null)
            return;
        
        // When the console is off, clear leaves the queued lines as they are.
        if (!Instance._isOn)
            return;

        _logs.Clear();
        _instance._log.text = "";
    }
    #endregion

    #endregion


    #region life cycle
        void Awake()
        {
            // The error panel stays hidden until the first error arrives.
            ObjectUtil.SetActive(_error.gameObject, false);
            DontDestroyOnLoad(this.gameObject);
            _mainThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
            Application.logMessageReceivedThreaded += onLogMessageReceived;
        }

        void Update()
        {
            string pending;
            // The pending error is read and reset in one locked step, so a message set between the
            // read and the reset is not lost.
            lock (_errorLock)
            {
                pending = _pendingError;
                _pendingError = null;
            }
            if (pending != null)
                errorLog(pending);
        }
        #endregion

    #region Warning
        private void onLogMessageReceived(string condition, string stackTrace, LogType type)
        {
            if(type == LogType.Error || type == LogType.Exception)
            {
                string text = condition + "\n\n" + stackTrace;
                if (System.Threading.Thread.CurrentThread.ManagedThreadId == _mainThreadId)
                {
                    errorLog(text);
                }
                else
                {
                    lock (_errorLock)
                    {
                        _pendingError = text;
                    }
                }
            }
        }
        #endregion
    }
}
