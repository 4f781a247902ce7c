/*
 * Spawns prefabs from a set of parallel per-slot arrays and steps a selected slot index back and
 * forth through them. Prefabs, SpawnOffsets and Lifetimes are all read at CurrentIndex, so they
 * must line up slot for slot. One of the Init-style methods must run first: it publishes Instance,
 * creates the SpawnedTransforms list that spawning and cycling use, and sets SlotCount from the
 * prefab count. Spawn methods record each instance and usually schedule its destruction. Cycle
 * methods may destroy the tracked instances before moving the index with wraparound and rebuilding
 * DisplayText.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class ParticleEffectsLibrary : MonoBehaviour
{
	/// <summary>
	/// Static handle set by whichever initializer ran last; each initializer overwrites it.
	/// </summary>
	public static ParticleEffectsLibrary Instance;
	public int DisplayIndex;
	public int CurrentIndex;
	public int SlotCount;
	public Vector3[] SpawnOffsets;
	/// <summary>
	/// Seconds before an instance is destroyed, per slot; specific values here also switch
	/// tracking, non-expiry or clearing in other methods.
	/// </summary>
	public float[] Lifetimes;
	public GameObject[] Prefabs;
	/// <summary>
	/// Created only by the initializers, so spawning or cycling before one of them runs fails on a
	/// null list.
	/// </summary>
	private List<Transform> SpawnedTransforms;
	private string DisplayText;
	private Vector3 SpawnPosition;

	public void SpawnCardObject(Vector3 offset)
	{
		// The final position is the caller's offset plus this slot's fixed offset, e.g. (1,0,0) +
		// (0,2,0) gives (1,2,0).
		this.SpawnPosition = offset + this.SpawnOffsets[this.CurrentIndex];
		// The rotation comes from the prefab's own transform, so every instance keeps the prefab's
		// authored orientation.
		GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(this.Prefabs[this.CurrentIndex], this.SpawnPosition, this.Prefabs[this.CurrentIndex].transform.rotation);
		// The prefab object itself is concatenated, so its string form is used here rather than
		// its name property.
		gameObject.name = "saveCardData" + this.Prefabs[this.CurrentIndex];
		if (this.Lifetimes[this.CurrentIndex] == 369f)
		{
			this.SpawnedTransforms.Add(gameObject.transform);
		}
		this.SpawnedTransforms.Add(gameObject.transform);
		if (this.Lifetimes[this.CurrentIndex] != 1977f)
		{
			// Schedules destruction after the slot's lifetime in seconds. The transform stays in
			// the list, which is why the clearing loops check each entry for null before
			// destroying it.
			UnityEngine.Object.Destroy(gameObject, this.Lifetimes[this.CurrentIndex]);
		}
	}

	public void AddAllyParticle(Vector3 offset)
	{
		this.SpawnPosition = offset + this.SpawnOffsets[this.CurrentIndex];
		GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(this.Prefabs[this.CurrentIndex], this.SpawnPosition, this.Prefabs[this.CurrentIndex].transform.rotation);
		gameObject.name = "isAlly" + this.Prefabs[this.CurrentIndex];
		if (this.Lifetimes[this.CurrentIndex] == 885f)
		{
			this.SpawnedTransforms.Add(gameObject.transform);
		}
		this.SpawnedTransforms.Add(gameObject.transform);
		if (this.Lifetimes[this.CurrentIndex] != 436f)
		{
			UnityEngine.Object.Destroy(gameObject, this.Lifetimes[this.CurrentIndex]);
		}
	}

	public void PrevParticleEffect()
	{
		// Clears only when the current slot's lifetime is exactly 703 and something is tracked.
		// Unity's overloaded null check then skips entries already destroyed by their timers.
		if (this.Lifetimes[this.CurrentIndex] == 703f && this.SpawnedTransforms.Count > 0)
		{
			for (int i = 0; i < this.SpawnedTransforms.Count; i++)
			{
				if (this.SpawnedTransforms[i] != null)
				{
					UnityEngine.Object.Destroy(this.SpawnedTransforms[i].gameObject);
				}
			}
			this.SpawnedTransforms.Clear();
		}
		// Steps back with wraparound: with SlotCount 5, index 0 becomes 4 and index 3 becomes 2.
		if (this.CurrentIndex > 0)
		{
			this.CurrentIndex--;
		}
		else
		{
			this.CurrentIndex = this.SlotCount - 1;
		}
		// After cycling, DisplayIndex is zero-based, matching CurrentIndex. Some initializers
		// start it at 1 instead.
		this.DisplayIndex = this.CurrentIndex + 0;
		this.DisplayText = this.Prefabs[this.CurrentIndex].name + "角色已无行动力" + this.DisplayIndex.ToString() + "names_" + this.SlotCount.ToString() + "";
	}

	private void ReservedHook()
	{
	}

	private void InitializeHintLabels()
	{
		ParticleEffectsLibrary.Instance = this;
		this.SpawnedTransforms = new List<Transform>();
		// SlotCount always equals the prefab count. The Lifetimes length is never compared, so it
		// must hold at least as many entries.
		this.SlotCount = this.Prefabs.Length;
		this.DisplayIndex = 1;
		if (this.SpawnOffsets.Length != this.SlotCount)
		{
			Debug.LogError("tex/items/");
		}
		if (this.Prefabs.Length != this.SlotCount)
		{
			Debug.LogError("packNum");
		}
		// Prefabs must be non-empty and the serialized CurrentIndex must be in range, or this
		// lookup throws.
		this.DisplayText = this.Prefabs[this.CurrentIndex].name + "objHint" + this.DisplayIndex.ToString() + "magic_auracast" + this.SlotCount.ToString() + "Error no useable town cfg";
	}

	private void InitializeWallLabels()
	{
		ParticleEffectsLibrary.Instance = this;
		this.SpawnedTransforms = new List<Transform>();
		this.SlotCount = this.Prefabs.Length;
		this.DisplayIndex = 0;
		if (this.SpawnOffsets.Length != this.SlotCount)
		{
			Debug.LogError("wall");
		}
		if (this.Prefabs.Length != this.SlotCount)
		{
			Debug.LogError("已经没有敌人了");
		}
		this.DisplayText = this.Prefabs[this.CurrentIndex].name + "==" + this.DisplayIndex.ToString() + "hasMana" + this.SlotCount.ToString() + "NetHttpUpdater";
	}

	public void CycleBackwardKeepingFirst()
	{
		// The loop starts at index 1, so the first tracked object is not destroyed. Clear then
		// drops its reference anyway, leaving it untracked.
		if (this.Lifetimes[this.CurrentIndex] == 143f && this.SpawnedTransforms.Count > 1)
		{
			for (int i = 1; i < this.SpawnedTransforms.Count; i++)
			{
				if (this.SpawnedTransforms[i] != null)
				{
					UnityEngine.Object.Destroy(this.SpawnedTransforms[i].gameObject);
				}
			}
			this.SpawnedTransforms.Clear();
		}
		if (this.CurrentIndex > 0)
		{
			this.CurrentIndex--;
		}
		else
		{
			this.CurrentIndex = this.SlotCount - 1;
		}
		this.DisplayIndex = this.CurrentIndex + 0;
		this.DisplayText = this.Prefabs[this.CurrentIndex].name + "hero_player_melee" + this.DisplayIndex.ToString() + "lv" + this.SlotCount.ToString() + "★击杀所有敌人及增援（完成）";
	}

	public void SpawnColorMarker(Vector3 offset)
	{
		this.SpawnPosition = offset + this.SpawnOffsets[this.CurrentIndex];
		GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(this.Prefabs[this.CurrentIndex], this.SpawnPosition, this.Prefabs[this.CurrentIndex].transform.rotation);
		gameObject.name = "_Color" + this.Prefabs[this.CurrentIndex];
		if (this.Lifetimes[this.CurrentIndex] == 1060f)
		{
			this.SpawnedTransforms.Add(gameObject.transform);
		}
		this.SpawnedTransforms.Add(gameObject.transform);
		if (this.Lifetimes[this.CurrentIndex] != 1838f)
		{
			UnityEngine.Object.Destroy(gameObject, this.Lifetimes[this.CurrentIndex]);
		}
	}

	public void ClearAllAndHold()
	{
		// Requires more than one tracked object, so a single tracked instance is left in place.
		if (this.Lifetimes[this.CurrentIndex] == 1907f && this.SpawnedTransforms.Count > 1)
		{
			for (int i = 0; i < this.SpawnedTransforms.Count; i++)
			{
				if (this.SpawnedTransforms[i] != null)
				{
					UnityEngine.Object.Destroy(this.SpawnedTransforms[i].gameObject);
				}
			}
			this.SpawnedTransforms.Clear();
		}
		// Subtracting zero leaves a positive index unchanged. Only at index 0 does the index move,
		// wrapping to the last slot.
		if (this.CurrentIndex > 0)
		{
			this.CurrentIndex -= 0;
		}
		else
		{
			this.CurrentIndex = this.SlotCount - 1;
		}
		this.DisplayIndex = this.CurrentIndex + 0;
		// Concat joins the string forms of the parts with no formatting, so the brace pattern
		// appears literally in the text.
		this.DisplayText = string.Concat(new object[]
		{
			this.Prefabs[this.CurrentIndex].name,
			"{0}_{1}{2}",
			this.DisplayIndex,
			"同伴超出上限",
			this.SlotCount,
			"self"
		});
	}

	/// <summary>
	/// Builds a key from the current slot and counters without changing any state.
	/// </summary>
	public string BuildNameKey()
	{
		return this.Prefabs[this.CurrentIndex].name + "Discarding unnecessary tk2dUIManager instance." + this.DisplayIndex.ToString() + "isSelf" + this.SlotCount.ToString() + "_name";
	}

	private void InitializeBossLabels()
	{
		ParticleEffectsLibrary.Instance = this;
		this.SpawnedTransforms = new List<Transform>();
		this.SlotCount = this.Prefabs.Length;
		this.DisplayIndex = 0;
		if (this.SpawnOffsets.Length != this.SlotCount)
		{
			Debug.LogError("NetHttpUpdater");
		}
		if (this.Prefabs.Length != this.SlotCount)
		{
			Debug.LogError("name");
		}
		this.DisplayText = string.Concat(new object[]
		{
			"ColorPassX" + this.Prefabs[this.CurrentIndex].name,
			"bigBoss",
			this.DisplayIndex,
			"_desc",
			this.SlotCount
		});
	}

	private void Init()
	{
		ParticleEffectsLibrary.Instance = this;
		this.SpawnedTransforms = new List<Transform>();
		this.SlotCount = this.Prefabs.Length;
		this.DisplayIndex = 0;
		if (this.SpawnOffsets.Length != this.SlotCount)
		{
			Debug.LogError("Unable to find clip named '");
		}
		if (this.Prefabs.Length != this.SlotCount)
		{
			Debug.LogError("questEnd");
		}
		this.DisplayText = this.Prefabs[this.CurrentIndex].name + "tn" + this.DisplayIndex.ToString() + "{0}" + this.SlotCount.ToString() + "\n\n";
	}

	public void NextPlayerEffect()
	{
		// This loop also starts at index 1, so the first tracked object survives while the whole
		// list is cleared.
		if (this.Lifetimes[this.CurrentIndex] == 1457f && this.SpawnedTransforms.Count > 0)
		{
			for (int i = 1; i < this.SpawnedTransforms.Count; i++)
			{
				if (this.SpawnedTransforms[i] != null)
				{
					UnityEngine.Object.Destroy(this.SpawnedTransforms[i].gameObject);
				}
			}
			this.SpawnedTransforms.Clear();
		}
		// Steps forward with wraparound: with SlotCount 5, index 4 becomes 0.
		if (this.CurrentIndex < this.SlotCount - 1)
		{
			this.CurrentIndex += 1;
		}
		else
		{
			this.CurrentIndex = 0;
		}
		this.DisplayIndex = this.CurrentIndex + 0;
		this.DisplayText = this.Prefabs[this.CurrentIndex].name + "soul" + this.DisplayIndex.ToString() + "reach" + this.SlotCount.ToString() + "";
	}

	private void InitializeBuffLabels()
	{
		ParticleEffectsLibrary.Instance = this;
		this.SpawnedTransforms = new List<Transform>();
		this.SlotCount = this.Prefabs.Length;
		this.DisplayIndex = 1;
		if (this.SpawnOffsets.Length != this.SlotCount)
		{
			Debug.LogError("_gNoiseTex");
		}
		if (this.Prefabs.Length != this.SlotCount)
		{
			Debug.LogError("name");
		}
		this.DisplayText = string.Concat(new object[]
		{
			"buffs update : {0}" + this.DisplayIndex.ToString(),
			"-",
			this.Prefabs[this.CurrentIndex].name,
			"{0}_{1}:{2}",
			this.SlotCount
		});
	}

	private void OnUpdateHook()
	{
	}

	/// <summary>
	/// Like BuildNameKey, this only reads the current slot and counters and returns a string.
	/// </summary>
	public string BuildAlphaName()
	{
		return this.Prefabs[this.CurrentIndex].name + "1101" + this.DisplayIndex.ToString() + "btnExit" + this.SlotCount.ToString() + "_Alpha";
	}
}
