/*
 * A ScriptableObject asset, loaded from Resources under its class name, holds references to
 * preload. Its coroutine reads each reference's loaded object once and keeps it in a static set,
 * and later runs only replay progress.
 */
using Sirenix.OdinInspector;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CommonCode
{
    [CreateAssetMenu(menuName = "Cfg/GlbPreload")]
    public class GlbPreload : ScriptableObject
    {
        [SerializeField] private RefObject[] _baseResArray;

        private static GlbPreload _inst;

        /// <summary>
        /// Static, so loaded objects stay referenced across calls; while it is empty, the coroutine
        /// does the real loading.
        /// </summary>
        private static HashSet<UnityEngine.Object> _keepList = new HashSet<UnityEngine.Object>();

        public static GlbPreload Inst
        {
            get
            {
                // If no asset is found, the field stays null and the load is retried on the next
                // access.
                if (_inst == null)
                    _inst = Resources.Load<GlbPreload>(nameof(GlbPreload));
                return _inst;
            }
        }

        [Button]
        private void CheckRepeat()
        {
            var hash = new HashSet<string>();
            foreach (var res in this._baseResArray)
            {
                // The key pairs the name with the runtime type, so one name used by different
                // subtypes is not reported.
                var key = string.Format("{0}_{1}", res.rResName, res.GetType());
                if (hash.Contains(key))
                {
                    Debug.LogError(key + " repeat");
                }
                else
                {
                    hash.Add(key);
                }
            }
        }

        public System.Collections.IEnumerator PreloadBaseRes(Action<float> onProc = null)
        {
            var total = this._baseResArray.Length;
            var curr = 0;
            if (_keepList.Count == 0)
            {
                foreach (var refObj in this._baseResArray)
                {
                    // Waits one frame per entry; with 12 entries, the third reports 3/12 = 0.25.
                    var newRef = refObj.loaded; _keepList.Add(newRef); yield return null; ++curr; onProc?.Invoke((float)curr / total);
                }
            }
            else
            {
                // Steps ten entries per frame, so 25 entries take three frames before the final
                // 1.0.
                for (int i = 0; i < this._baseResArray.Length; i += 10)
                {
                    yield return null; curr += 10; onProc?.Invoke((float)curr / total);
                }

                onProc?.Invoke(1.0f);
            }
        }
    }
}
