/*
 * Keeps one current state for each type parameter T and builds each state on demand by name
 * through CommandRouter.Dispatch, then caches it. ChangeState resets the outgoing state before
 * emitting the incoming one with the given arguments, and a per-T persistent updater object runs
 * coroutines.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using CommonCode;

public static class StateManager<T> where T : IEventEmitter {
	
	public static bool IsReady;
	private static IEventEmitter current;
	static StateUpdater updater;


	public static bool ChangeState(string name , params object[] args) {
		// The first call must name a resolvable state or it throws; later calls return false when
		// the target is already current.
		if (current == null) {
			
			var state = GetState(name);
			if(state == null){
				throw new UnityException("no init state : " +name);
			}
			state.Emit(args);
			current = state;

		} else {
            var state = GetState(name);
			if(state==null){
				return false;
			}
			if(state==current){
				return false;
			}

			// While IsReady is false, the outgoing state's cache entry is dropped under its short
			// type name, e.g. a current state of type Game.Login removes key "Login", so a later
			// GetState("Login") builds a new instance.
			if (!IsReady) {
				var typeName = current.GetType().ToString();
				int i = typeName.LastIndexOf('.');
				if (i != -1) {
					++i;
					typeName = typeName.Substring(i, typeName.Length - i);
				}
                cache.Remove(typeName);
			}
			
            current.Reset();

            state.Emit(args);
            current = state;
		}


		return true;
	}

	
	public static IEventEmitter Current
	{
		get
		{
			return StateManager<T>.current;
		}
	}


	public static IEventEmitter GetState(string name)
	{
		
		var state = UnityExtensions.ReadOr<IEventEmitter>(StateManager<T>.cache, name,null);
		if (state == null) {

			state = CommandRouter.Dispatch(name, System.Array.Empty<object>()) as IEventEmitter ;
			
			// A name with no registered creator yields null, which is not T either, so GetState
			// throws instead of returning null.
			if (!(state is T)) {
				throw new UnityEngine.UnityException(name + " is not " + typeof(T));
			}
			StateManager<T>.cache[name]=state;
		}
		return state;
	}


	static StateUpdater Updater { 
		get {
			if (StateManager<T>.updater == null) {
				var updaterObject = new GameObject(typeof(T).ToString() + "_Updater");
				StateManager<T>.updater = updaterObject.AddComponent<StateUpdater>();
				UnityEngine.Object.DontDestroyOnLoad(updaterObject);
			}
			return StateManager<T>.updater;
		}
	}
	
	public static void StartRoutine(IEnumerator routine){
		StateManager<T>.Updater.StartCoroutine(routine);
	}
	
	public static void StopRoutine(IEnumerator routine){
		StateManager<T>.Updater.StopCoroutine(routine);
	}


	private static System.Collections.Generic.Dictionary<string, IEventEmitter> cache = new System.Collections.Generic.Dictionary<string, IEventEmitter>(32);

}
