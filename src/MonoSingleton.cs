/*
 * Caches one T per type, found lazily among Glb's children first, then anywhere through
 * FindObjectOfType.
 */
using UnityEngine;

public static class MonoSingleton<T> where T : MonoBehaviour {
	static T _instance;

	public static T Instance {
		get {
			if (_instance == null) {
				_instance =
					SharedRunner.Glb.GetComponentInChildren<T>();
				if (_instance != null) {
					return _instance;
				}

				_instance = Object.FindObjectOfType<T>();
			}

			return _instance;
		}
		set {
			// Once an instance is cached, a different non-null value is ignored; null still clears
			// it.
			if (_instance != null && _instance != value &&
			    value != null) {
				return;
			}

			_instance = value;
		}
	}

	public static bool HasInstance => _instance != null;
}
