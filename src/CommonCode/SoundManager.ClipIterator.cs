/*
 * Implements the non-generic IEnumerator members of the clip-playing coroutine: Reset always
 * throws NotSupportedException, and Current returns the current field.
 */
namespace CommonCode
{
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;

    public partial class SoundManager : MonoBehaviour
    {
        private sealed partial class ClipPlayCoroutine : IEnumerator, System.IDisposable, IEnumerator<object>
        {
            [System.Diagnostics.DebuggerHidden]
            void System.Collections.IEnumerator.Reset()
            {
                throw new System.NotSupportedException();
            }

            /// <summary>
            /// The getter, like Reset, is marked DebuggerHidden, so the debugger steps over it.
            /// </summary>
            object System.Collections.IEnumerator.Current
            {
                [System.Diagnostics.DebuggerHidden]
                get { return current; }
            }
        }
    }
}
