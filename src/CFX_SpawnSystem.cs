/*
 * Keeps pools of inactive copies of prefabs, keyed by each prefab's instance ID, and hands them
 * out through static calls that forward to one scene-wide instance. Start fills a pool for each
 * listed prefab, and PreloadObject creates the pool and its cursor on first use. GetNextObject
 * returns the entry at the cursor and advances it, and UnloadObjects destroys a pool's copies and
 * drops its cursor. The static calls rely on Awake having set the instance first.
 */
using System.Collections.Generic;
using UnityEngine;


public class CFX_SpawnSystem : MonoBehaviour {
	


	// STATIC ACCESSORS
	static CFX_SpawnSystem instance;


	// PUBLIC SERVICES
	public GameObject[] prefabs = new GameObject[0];
	/// <summary>
	/// Read by the same index as prefabs in Start, so it must be at least as long as prefabs or
	/// Start throws.
	/// </summary>
	public int[] preloadCounts = new int[0];
	public bool parentToSpawner = true;

	public bool ShowInHierarchy;
	public bool UseRoundRobin;
	public bool AutoExpandPool;


	// PRIVATE SERVICES
	Dictionary<int, List<GameObject>> poolDict = new Dictionary<int, List<GameObject>>();
	Dictionary<int, int> poolIndexes = new Dictionary<int, int>();


	bool allObjectsPreloaded = false;


	// ACCESSORS
	public static bool AllObjectsLoaded {
		get {
			// Throws if no instance has run Awake yet, since instance is still null.
			return instance.allObjectsPreloaded;
		}
	}



	// MONOBEHAVIOR METHODS
	void Start() {
		allObjectsPreloaded = false;
		for (int i = 0; i < prefabs.Length; i++) {
			PreloadObject(prefabs[i], preloadCounts[i]);
		}
		// Set only after every preload finishes, so an exception during preloading leaves it
		// false.
		allObjectsPreloaded = true;
	}

	void Awake() {
		// A later instance still replaces the earlier one, so the static calls then use the
		// newest.
		if (instance != null) Debug.LogWarning("CFX_SpawnSystem: There should only be one instance of CFX_SpawnSystem per Scene!\n", gameObject);
		instance = this;
	}



	public static void UnloadObjects(GameObject prefab) {
		instance._UnloadObjects(prefab);
	}

	public static void PreloadObject(GameObject prefab, int preloadAmount = 1) {
		instance._PreloadObject(prefab, preloadAmount);
	}


	public static GameObject GetNextObject(GameObject prefab, bool activateObject = true) {
		return instance._GetNextObject(prefab, activateObject);
	}

	// PRIVATE METHODS
	void _UnloadObjects(GameObject prefab) {
		var instanceID = prefab.GetInstanceID();
		if (!poolDict.ContainsKey(instanceID)) {
			Debug.LogWarning("[CFX_SpawnSystem.removeObjectsFromPool()] There aren't any preloaded object for: " + prefab.name + " (ID:" + instanceID + ")\n", gameObject);
			return;
		}

		// Walks backwards so RemoveAt never shifts an entry that has not been visited yet.
		for (int i = poolDict[instanceID].Count - 1; i >= 0; --i) {
			var obj = poolDict[instanceID][i];
			poolDict[instanceID].RemoveAt(i);
			Destroy(obj);
		}

		poolDict.Remove(instanceID);
		poolIndexes.Remove(instanceID);
	}



	void _PreloadObject(GameObject prefab, int preloadAmount = 1) {
		var instanceID = prefab.GetInstanceID();
		if (!poolDict.ContainsKey(instanceID)) {
			poolDict.Add(instanceID, new List<GameObject>());
			poolIndexes.Add(instanceID, 0);
		}

		for (int i = 0; i < preloadAmount; ++i) {
			var obj = Instantiate(prefab);
			// Pooled copies start inactive, which is how round-robin mode recognises them as free.
			obj.SetActive(false);
			// Make sure pooled effects are only deactivated, not destroyed, when they finish
			var autoDestructList = obj.GetComponentsInChildren<CFX_AutoDestructShuriken>(true);
			for (int j = 0; j < autoDestructList.Length; ++j) {
				autoDestructList[j].DeactivateOnly = true;
			}
			var lightIntensityFaderList = obj.GetComponentsInChildren<CFX_LightIntensityFade>(true);
			for (int j = 0; j < lightIntensityFaderList.Length; ++j) {
				lightIntensityFaderList[j].DestroyOnFinish = false;
			}

			poolDict[instanceID].Add(obj);

			if (ShowInHierarchy) {
				obj.hideFlags = HideFlags.HideInHierarchy;
			}

			if (parentToSpawner) {
				obj.transform.parent = transform;
			}
		}
	}





	GameObject _GetNextObject(GameObject prefab, bool activateObject = true) {
		var instanceID = prefab.GetInstanceID();

		if (!poolIndexes.ContainsKey(instanceID)) {
			Debug.LogError("[CFX_SpawnSystem.GetNextObject()] Object hasn't been preloaded: " + prefab.name + " (ID:" + instanceID + ")\n", this);
			return null;
		}

		var currentIndex = poolIndexes[instanceID];
		var obj = default(GameObject);

		if (UseRoundRobin) {
			var i = currentIndex;
			var found = false;
			// With three entries and the cursor at 1, this checks 1, 2 and then 0, stopping at the
			// first entry that is non-null and inactive. The cursor ends just past that entry. If
			// none qualifies, the loop stops once the cursor is back at 1.
			do {
				obj = poolDict[instanceID][currentIndex];
				IterateIndex(instanceID);
				currentIndex = poolIndexes[instanceID];
				if (obj != null && !obj.activeSelf) {
					found = true;
					break;
				}
			}
			while (currentIndex != i); // If back to initial index, an object wasn't found...

			if (!found) {
				if (AutoExpandPool) {
					Debug.Log("[CFX_SpawnSystem.GetNextObject()] A new instance has been created for \"" + prefab.name + "\" because no active instance were found in the pool.\n", this);
					// The new copy is appended at the end of the list and taken from there; the
					// cursor is left where the loop stopped.
					PreloadObject(prefab, 1);
					var l = poolDict[instanceID];
					obj = l[l.Count - 1];
				}
				else {
					Debug.LogWarning("[CFX_SpawnSystem.GetNextObject()] There are no active instances available in the pool for \"" + prefab.name + "\"\nYou may need to increase the preloaded object count for this prefab?", this);
					return null;
				}
			}
		}
		else {
			// Plain mode takes the cursor's entry whether it is active, inactive or destroyed.
			obj = poolDict[instanceID][currentIndex];
			IterateIndex(instanceID);
		}

		if (activateObject && obj != null) {
			obj.SetActive(true);
		}

		return obj;
	}

	private void IterateIndex(int instanceID) {
		poolIndexes[instanceID]++;
		// Wraps to the start of the list. With three entries, index 2 becomes 3 and then resets to
		// 0.
		if (poolIndexes[instanceID] >= poolDict[instanceID].Count) poolIndexes[instanceID] = 0;
	}

}
// #END OF FILE
