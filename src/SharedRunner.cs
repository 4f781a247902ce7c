/*
 * Runs shared services on one persistent Glb object, loaded from a Resources prefab named Glb or
 * created empty, whose StateUpdater hosts every coroutine started here. Keyed repeating routines
 * stay in _routines until their condition fails, prefab instances are cached per prefab, DeltaTime
 * applies a separate scale, and string-named groups hold flat and percent modifier pairs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using Sirenix.OdinInspector;
using UnityEngine;

public static class SharedRunner {
	public const string BtKey = "bt";
	public const string TnKey = "tn";

	static GameObject _glb;

	internal static GameObject Glb {
		get {
			// Unity's overloaded == treats a destroyed object as null, so a destroyed Glb is
			// rebuilt here.
			if (_glb == null) {
				var res = Resources.Load("Glb") as GameObject;
				if (res != null) {
					_glb = UnityEngine.Object.Instantiate(res);
					_glb.name = "Glb";
				} else {
					_glb = new GameObject("Glb");
				}

				// Keeps Glb, and the coroutines it hosts, across scene loads.
				UnityEngine.Object.DontDestroyOnLoad(_glb);
			}

			return _glb;
		}
	}

	static StateUpdater _updater;

	static StateUpdater Updater {
		get {
			if (_updater == null) {
				_updater = Glb.AddComponent<StateUpdater>();
			}

			return _updater;
		}
	}

	public static void StartRoutine(IEnumerator routine) =>
		Updater.StartCoroutine(routine);

	public static void StopRoutine(IEnumerator routine) =>
		Updater.StopCoroutine(routine);

	public static bool HasKey(string key) =>
		_routines.ContainsKey(key);

	public static void RunWhile(string key, Func<bool> func, float interval = -1) {
		// A routine already stored under key is stopped first; a missing key yields null, so the
		// first call only starts one. A negative interval rechecks func every frame, and 0.5
		// rechecks it every half second.
		if (_routines[key] is IEnumerator) {
			Updater.StopCoroutine(_routines[
				key] as IEnumerator);
		}

		var routine = RepeatWhile(key,
			func, interval);
		_routines[key] = routine;
		Updater.StartCoroutine(routine);
	}

	/// <summary>
	/// Stops the routine but keeps its entry, so HasKey still reports the key afterwards.
	/// </summary>
	public static void StopKeyed(string key) {
		if (_routines[key] is IEnumerator) {
			Updater.StopCoroutine(_routines[
				key] as IEnumerator);
		}
	}

	public static void StopAllContaining(string part) {
		// Iterates a copy because removing from _routines while enumerating it breaks the
		// enumerator; matching is by substring, so part "bt" also stops "bt_1".
		foreach (DictionaryEntry entry in _routines.Clone() as Hashtable) {
			var key = entry.Key as string;
			var routine = entry.Value as IEnumerator;
			if (key.Contains(part)) {
				_routines.Remove(key);
				if (routine != null) {
					Updater.StopCoroutine(routine);
				}
			}
		}
	}

	static IEnumerator RepeatWhile(string key,
		Func<bool> func, float interval = -1) {
		// func is tested before the first wait, so a condition that is already false ends the
		// routine without yielding.
		if (interval < 0) {
			while (func()) {
				yield return null;
			}
		} else {
			var wait = new WaitForSeconds(interval);
			while (func()) {
				yield return wait;
			}
		}

		// Reached only when func returns false; a routine stopped from outside never gets here.
		_routines.Remove(key);
	}

	private static Hashtable _routines = new Hashtable(128);

	static GameObject CreateCached(GameObject prefab) {
		var obj = _cache[
			prefab] as GameObject;
		// A destroyed instance also compares null here, so it is instantiated again under the same
		// prefab key.
		if (obj == null) {
			obj = UnityEngine.Object.Instantiate(prefab);
			_cache[
				prefab] = obj;
		}

		return obj;
	}

	static Hashtable _cache = new Hashtable(128);
	public static GameObject GetCached(this GameObject prefab) => _cache[
		prefab] as GameObject;

	public static GameObject GetOrCreate(this GameObject prefab) =>
		CreateCached(prefab);

	public static void DestroyCached(this GameObject prefab) {
		UnityEngine.Object.DestroyImmediate(_cache[
			prefab] as GameObject);
		_cache.Remove(prefab);
	}

	/// <summary>
	/// Example: a smoothed frame of 0.02 s with TimeScale 0.5 gives 0.01.
	/// </summary>
	public static float DeltaTime => Time.smoothDeltaTime * _timeScale;
	static float _timeScale = 1;

	public static float TimeScale {
		get => _timeScale;
		set => _timeScale = value;
	}

	private static Dictionary<string, Dictionary<string, (float, float)>> _values = new Dictionary<string, Dictionary<string, (float, float)>>(4);

	public static (float addNum, float numPctAdd) GetValue(this string group, string name) {
		_values.TryGetValue(group, out var entries);
		if (entries == null) {
			return (0, 0);
		}

		if (!entries.TryGetValue(name,
			out var value)) {
			return (0, 0);
		} else {
			return value;
		}
	}

	public static void SetValue(this string group,
		string name,
		float addNum, float numPctAdd) {
		_values.TryGetValue(group, out var entries);
		if (entries == null) {
			entries = new Dictionary<string, (float, float)>(256);
			_values[
				group] = entries;
		}

		entries[name] =
			(addNum, numPctAdd);
	}

	public static void AddValue(this string group,
		string name,
		float addNum, float numPctAdd = 0) {
		_values.TryGetValue(group, out var entries);
		if (entries == null) {
			entries = new Dictionary<string, (float, float)>(256);
			_values[
				group] = entries;
		}

		if (!entries.TryGetValue(name, out var current)) {
			current = (0f, 0);
		}

		// Adds onto the stored pair: (5, 10) plus AddValue(3, 5) becomes (8, 15); a new name
		// starts from zero.
		entries[name] =
			(current.Item1 + addNum,
				current.Item2 + numPctAdd);
	}

	public static void ClearGroup(this string group) {
		_values.TryGetValue(group, out var entries);
		// An unknown group is created empty first, so the group key exists afterwards.
		if (entries == null) {
			entries = new Dictionary<string, (float, float)>(256);
			_values[
				group] = entries;
		}

		entries.Clear();
	}

	public static void RemoveValue(this string group,
		string name) {
		_values.TryGetValue(group, out var entries);
		if (entries == null) {
			entries = new Dictionary<string, (float, float)>(256);
			_values[
				group] = entries;
		}

		entries.Remove(name);
	}

	/// <summary>
	/// Empties every group but keeps the group keys.
	/// </summary>
	public static void ClearAll() {
		foreach (var pair in _values) {
			pair.Value.Clear();
		}
	}

	public static void LogValues() {
		var sb = new System.Text.StringBuilder();
		foreach (var group in _values) {
			sb.Append("grp " + group.Key + ":\n");
			foreach (var entry in group.Value) {
				// Writes lines such as "hp = 5 +10%" under each group header.
				sb.Append($"{entry.Key} = {entry.Value.Item1} +{entry.Value.Item2}%\n");
			}
		}

		UnityExtensions.Log(sb.ToString(), Color.yellow);
	}

	public static IEnumerable TestOptions = new ValueDropdownList<string> {"test"};
}
