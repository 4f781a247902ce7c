/*
 * Runs a finite state machine whose states are created by name, cached and switched between, where
 * each switch resets the old state and emits the new one with the given arguments. States come
 * from CommandRouter.Dispatch and must be of type T, and coroutines are passed on to an optional
 * MonoBehaviour.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

namespace CommonCode
{
    [Serializable]
    public class FsmObj<T>
    {
        private MonoBehaviour _updater = null;

        /// <summary>
        /// Holds states built by GetState, keyed by name, so each name maps to one reused instance.
        /// </summary>
        private Dictionary<string, IEventEmitter> _stateList = new Dictionary<string, IEventEmitter>(32);

        private IEventEmitter _curState = null;

        public FsmObj(MonoBehaviour updater = null)
        {
            _updater = updater;
        }

        public IEventEmitter rCurState
        {
            get
            {
                return _curState;
            }
        }

        /// <summary>
        /// Does nothing when no updater was given.
        /// </summary>
        public void StartCoroutine(IEnumerator ptr)
        {
            if (_updater != null)
            {
                _updater.StartCoroutine(ptr);
            }
        }

        public void StopCoroutine(IEnumerator ptr)
        {
            if (_updater != null)
            {
                _updater.StopCoroutine(ptr);
            }
        }

        public bool GotoState(string name, params object[] args)
        {	
            // The first call only sets the initial state, so no Reset is called.
            if (_curState == null)
            {
                var state = GetState(name);
                if (state == null)
                {
                    throw new UnityException("no init state : " + name);
                }

                state.Emit(args);
                _curState = state;
            }
            else
            {
                IEventEmitter toState = GetState(name);
                if (toState == null)
                {
                    return false;
                }
                else if (toState == _curState)
                {
                    // Returns false for the current state, so it is neither reset nor emitted
                    // again.
                    return false;
                }
                // The old state is reset before the new one emits.
                _curState.Reset();

                toState.Emit(args);
                _curState = toState;
            }

            return true;
        }

        public IEventEmitter GetState(string name)
        {
            // Checks the cache first; on a miss, dispatches the name with no arguments and throws
            // unless the result is a T.
            IEventEmitter state = UnityExtensions.ReadOr<IEventEmitter>(_stateList, name, null);

            if (state == null)
            {
                state = CommandRouter.Dispatch(name, Array.Empty<object>()) as IEventEmitter;
                if (!(state is T))
                {
                    throw new UnityException(name + " is not " + typeof(T));
                }

                _stateList[name] = state;
            }

            return state;
        }
    } 
}
