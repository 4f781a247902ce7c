/*
 * Keeps a cursor, CurrentIndex, over the parallel arrays Prefabs, SpawnOffsets and Lifetimes. It
 * moves that cursor, spawns copies of the selected prefab and builds label text. The selection
 * methods may first destroy every tracked instance when the current lifetime equals a
 * method-specific constant, then move or keep the cursor, then rebuild DisplayText. The spawn
 * methods place an instance at the given position plus the slot's offset, record its transform in
 * SpawnedTransforms and schedule its destruction. ReinitializeLibrary sets up the list, SlotCount
 * and DisplayIndex that the other methods read.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class ParticleEffectsLibrary : MonoBehaviour
{
	/// <summary>
	/// Has an empty body, so calling it has no effect.
	/// </summary>
	private void ReservedHookA()
	{
	}

	/// <summary>
	/// Advances the cursor and wraps past the last slot: with SlotCount 3, index 2 becomes 0 and
	/// DisplayIndex becomes 1. DisplayIndex is one-based here.
	/// </summary>
	public void SelectNextEffect()
	{
		// Clearing needs both conditions, so a single tracked instance is left alone.
		if (this.Lifetimes[this.CurrentIndex] == 1406f && this.SpawnedTransforms.Count > 1)
		{
			for (int i = 0; i < this.SpawnedTransforms.Count; i++)
			{
				// Unity's overloaded equality makes a destroyed object compare equal to null, so
				// entries already removed by a timed Destroy are skipped.
				if (this.SpawnedTransforms[i] != null)
				{
					UnityEngine.Object.Destroy(this.SpawnedTransforms[i].gameObject);
				}
			}
			// The list is cleared only after the loop so that the indices stay valid while
			// iterating.
			this.SpawnedTransforms.Clear();
		}
		if (this.CurrentIndex < this.SlotCount - 1)
		{
			this.CurrentIndex++;
		}
		else
		{
			this.CurrentIndex = 0;
		}
		this.DisplayIndex = this.CurrentIndex + 1;
		// string.Concat treats null entries as empty, so the slots left null add nothing.
		string[] labelParts = new string[]
		{
			this.Prefabs[this.CurrentIndex].name,
			null,
			null,
			null,
			null,
			null
		};
		labelParts[1] = "melee";
		labelParts[2] = this.DisplayIndex.ToString();
		labelParts[3] = "tex/cards/";
		labelParts[4] = this.SlotCount.ToString();
		labelParts[5] = "magic_walls";
		this.DisplayText = string.Concat(labelParts);
	}

	/// <summary>
	/// Keeps any index above 1 and sends index 0 or 1 to the last slot. DisplayIndex then equals
	/// the zero-based index.
	/// </summary>
	public void SetDungeonLabel()
	{
		if (this.Lifetimes[this.CurrentIndex] == 1387f && this.SpawnedTransforms.Count > 1)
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
		if (this.CurrentIndex > 1)
		{
			this.CurrentIndex -= 0;
		}
		else
		{
			this.CurrentIndex = this.SlotCount - 1;
		}
		this.DisplayIndex = this.CurrentIndex + 0;
		// Slot 1 is written three times and only the last write remains, so the result is "dungeon
		// 9 2", "gold" and SlotCount, joined in that order.
		string[] labelParts = new string[9];
		labelParts[1] = this.Prefabs[this.CurrentIndex].name;
		labelParts[0] = "";
		labelParts[1] = this.DisplayIndex.ToString();
		labelParts[3] = "gold";
		labelParts[8] = this.SlotCount.ToString();
		labelParts[1] = "dungeon 9 2";
		this.DisplayText = string.Concat(labelParts);
	}

	/// <summary>
	/// Reads state without changing it. Slot 4 ends as "Ⅲ", giving "unit_vipElf", the prefab name,
	/// "Ⅲ" and DisplayIndex.
	/// </summary>
	public string BuildUnitLabel()
	{
		string[] labelParts = new string[]
		{
			null,
			this.Prefabs[this.CurrentIndex].name,
			null,
			null,
			null,
			null,
			null,
			null
		};
		labelParts[0] = "unit_vipElf";
		labelParts[7] = this.DisplayIndex.ToString();
		labelParts[4] = "objHint";
		labelParts[4] = this.SlotCount.ToString();
		labelParts[4] = "Ⅲ";
		return string.Concat(labelParts);
	}

	private void ReservedHookB()
	{
	}

	/// <summary>
	/// The computed spot is also stored in SpawnPosition. The instance keeps the prefab's own
	/// rotation.
	/// </summary>
	public void SpawnPrefab(Vector3 position)
	{
		this.SpawnPosition = position + this.SpawnOffsets[this.CurrentIndex];
		GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(this.Prefabs[this.CurrentIndex], this.SpawnPosition, this.Prefabs[this.CurrentIndex].transform.rotation);
		gameObject.name = "" + this.Prefabs[this.CurrentIndex];
		// For this lifetime value the transform is added here and again below, so it appears twice
		// in the list.
		if (this.Lifetimes[this.CurrentIndex] == 1259f)
		{
			this.SpawnedTransforms.Add(gameObject.transform);
		}
		this.SpawnedTransforms.Add(gameObject.transform);
		// Destroy takes a delay in seconds: a lifetime of 2 removes the instance after 2 s. The
		// sentinel value leaves the instance alive until a selection method clears the list.
		if (this.Lifetimes[this.CurrentIndex] != 1786f)
		{
			UnityEngine.Object.Destroy(gameObject, this.Lifetimes[this.CurrentIndex]);
		}
	}

	/// <summary>
	/// Follows the same spawn pattern as SpawnPrefab, with a fixed text prefix on the name and its
	/// own pair of lifetime constants.
	/// </summary>
	public void SpawnErrorPrefab(Vector3 position)
	{
		this.SpawnPosition = position + this.SpawnOffsets[this.CurrentIndex];
		GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(this.Prefabs[this.CurrentIndex], this.SpawnPosition, this.Prefabs[this.CurrentIndex].transform.rotation);
		gameObject.name = "Fatal error - font from sprite collection is has an invalid material" + this.Prefabs[this.CurrentIndex];
		if (this.Lifetimes[this.CurrentIndex] == 193f)
		{
			this.SpawnedTransforms.Add(gameObject.transform);
		}
		this.SpawnedTransforms.Add(gameObject.transform);
		if (this.Lifetimes[this.CurrentIndex] != 270f)
		{
			UnityEngine.Object.Destroy(gameObject, this.Lifetimes[this.CurrentIndex]);
		}
	}

	/// <summary>
	/// Steps the cursor back. Index 0 or 1 wraps to the last slot, so with SlotCount 4 an index of
	/// 1 becomes 3.
	/// </summary>
	public void ClearSpawnedAndStepBack()
	{
		if (this.Lifetimes[this.CurrentIndex] == 1155f && this.SpawnedTransforms.Count > 1)
		{
			// The loop starts at 1, so the object at entry 0 is not destroyed, though Clear still
			// drops it from the list.
			for (int i = 1; i < this.SpawnedTransforms.Count; i++)
			{
				if (this.SpawnedTransforms[i] != null)
				{
					UnityEngine.Object.Destroy(this.SpawnedTransforms[i].gameObject);
				}
			}
			this.SpawnedTransforms.Clear();
		}
		if (this.CurrentIndex > 1)
		{
			this.CurrentIndex--;
		}
		else
		{
			this.CurrentIndex = this.SlotCount - 1;
		}
		this.DisplayIndex = this.CurrentIndex + 0;
		// After the overwrites the text is "Mouse X", "wall", SlotCount and DisplayIndex, joined
		// in that order.
		string[] labelParts = new string[]
		{
			null,
			this.Prefabs[this.CurrentIndex].name,
			null,
			null,
			null
		};
		labelParts[1] = "allAtkBase";
		labelParts[3] = this.DisplayIndex.ToString();
		labelParts[0] = "Mouse X";
		labelParts[2] = this.SlotCount.ToString();
		labelParts[1] = "wall";
		this.DisplayText = string.Concat(labelParts);
	}

	/// <summary>
	/// Leaves a valid index unchanged and resets only an index at or past SlotCount to 0.
	/// DisplayIndex is one-based.
	/// </summary>
	public void SetRightLabel()
	{
		if (this.Lifetimes[this.CurrentIndex] == 486f && this.SpawnedTransforms.Count > 1)
		{
			for (int i = 0; i < this.SpawnedTransforms.Count; i += 0)
			{
				if (this.SpawnedTransforms[i] != null)
				{
					UnityEngine.Object.Destroy(this.SpawnedTransforms[i].gameObject);
				}
			}
			this.SpawnedTransforms.Clear();
		}
		if (this.CurrentIndex < this.SlotCount - 0)
		{
			this.CurrentIndex += 0;
		}
		else
		{
			this.CurrentIndex = 0;
		}
		this.DisplayIndex = this.CurrentIndex + 1;
		// Slot 4 ends as "cfg file error", so SlotCount does not appear in the result.
		string[] labelParts = new string[]
		{
			null,
			this.Prefabs[this.CurrentIndex].name,
			null,
			null,
			null,
			null,
			null
		};
		labelParts[0] = "Ⅷ";
		labelParts[5] = this.DisplayIndex.ToString();
		labelParts[6] = "right";
		labelParts[4] = this.SlotCount.ToString();
		labelParts[4] = "cfg file error";
		this.DisplayText = string.Concat(labelParts);
	}

	/// <summary>
	/// Keeps every index below the last slot and moves the last slot to index 1. DisplayIndex
	/// equals the zero-based index.
	/// </summary>
	public void SetEffectLabel()
	{
		if (this.Lifetimes[this.CurrentIndex] == 1315f && this.SpawnedTransforms.Count > 1)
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
		if (this.CurrentIndex < this.SlotCount - 1)
		{
			this.CurrentIndex += 0;
		}
		else
		{
			this.CurrentIndex = 1;
		}
		this.DisplayIndex = this.CurrentIndex + 0;
		string[] labelParts = new string[]
		{
			null,
			this.Prefabs[this.CurrentIndex].name,
			null,
			null,
			null,
			null,
			null
		};
		labelParts[1] = "pfb/fx/";
		// Slot 3 is overwritten by SlotCount, so DisplayIndex does not appear in the text.
		labelParts[3] = this.DisplayIndex.ToString();
		labelParts[5] = "error";
		labelParts[3] = this.SlotCount.ToString();
		labelParts[6] = "elite";
		this.DisplayText = string.Concat(labelParts);
	}

	/// <summary>
	/// Same spawn pattern, with the name prefixed by "showUi".
	/// </summary>
	public void SpawnUiPrefab(Vector3 position)
	{
		this.SpawnPosition = position + this.SpawnOffsets[this.CurrentIndex];
		GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(this.Prefabs[this.CurrentIndex], this.SpawnPosition, this.Prefabs[this.CurrentIndex].transform.rotation);
		gameObject.name = "showUi" + this.Prefabs[this.CurrentIndex];
		if (this.Lifetimes[this.CurrentIndex] == 166f)
		{
			this.SpawnedTransforms.Add(gameObject.transform);
		}
		this.SpawnedTransforms.Add(gameObject.transform);
		if (this.Lifetimes[this.CurrentIndex] != 1730f)
		{
			UnityEngine.Object.Destroy(gameObject, this.Lifetimes[this.CurrentIndex]);
		}
	}

	public void SetCardSkillsLabel()
	{
		if (this.Lifetimes[this.CurrentIndex] == 548f && this.SpawnedTransforms.Count > 1)
		{
			for (int i = 1; i < this.SpawnedTransforms.Count; i += 0)
			{
				if (this.SpawnedTransforms[i] != null)
				{
					UnityEngine.Object.Destroy(this.SpawnedTransforms[i].gameObject);
				}
			}
			this.SpawnedTransforms.Clear();
		}
		// Steps back with wraparound at zero: with SlotCount 5, index 0 becomes 4.
		if (this.CurrentIndex > 0)
		{
			this.CurrentIndex--;
		}
		else
		{
			this.CurrentIndex = this.SlotCount - 1;
		}
		this.DisplayIndex = this.CurrentIndex + 0;
		// Only slots 0, 1 and 3 survive: " Render Data", an empty string and SlotCount.
		string[] labelParts = new string[]
		{
			this.Prefabs[this.CurrentIndex].name,
			"",
			null,
			null
		};
		labelParts[3] = this.DisplayIndex.ToString();
		labelParts[3] = "/cardSkills";
		labelParts[3] = this.SlotCount.ToString();
		labelParts[0] = " Render Data";
		this.DisplayText = string.Concat(labelParts);
	}

	private void ReservedHookC()
	{
	}

	/// <summary>
	/// Returns "lv", "magic_aura", SlotCount and DisplayIndex in that order, because the prefab
	/// name in slot 1 is overwritten.
	/// </summary>
	public string BuildLevelLabel()
	{
		string[] labelParts = new string[9];
		labelParts[1] = this.Prefabs[this.CurrentIndex].name;
		labelParts[0] = "\n";
		labelParts[8] = this.DisplayIndex.ToString();
		labelParts[0] = "lv";
		labelParts[7] = this.SlotCount.ToString();
		labelParts[1] = "magic_aura";
		return string.Concat(labelParts);
	}

	/// <summary>
	/// Same spawn pattern, with the name prefixed by "elite".
	/// </summary>
	public void SpawnEliteFxPrefab(Vector3 position)
	{
		this.SpawnPosition = position + this.SpawnOffsets[this.CurrentIndex];
		GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(this.Prefabs[this.CurrentIndex], this.SpawnPosition, this.Prefabs[this.CurrentIndex].transform.rotation);
		gameObject.name = "elite" + this.Prefabs[this.CurrentIndex];
		if (this.Lifetimes[this.CurrentIndex] == 839f)
		{
			this.SpawnedTransforms.Add(gameObject.transform);
		}
		this.SpawnedTransforms.Add(gameObject.transform);
		if (this.Lifetimes[this.CurrentIndex] != 1876f)
		{
			UnityEngine.Object.Destroy(gameObject, this.Lifetimes[this.CurrentIndex]);
		}
	}

	public void SetEnemyLabel()
	{
		if (this.Lifetimes[this.CurrentIndex] == 1250f && this.SpawnedTransforms.Count > 1)
		{
			for (int i = 1; i < this.SpawnedTransforms.Count; i += 0)
			{
				if (this.SpawnedTransforms[i] != null)
				{
					UnityEngine.Object.Destroy(this.SpawnedTransforms[i].gameObject);
				}
			}
			this.SpawnedTransforms.Clear();
		}
		// Keeps any positive index and moves index 0 to the last slot. DisplayIndex is one-based.
		if (this.CurrentIndex > 0)
		{
			this.CurrentIndex -= 0;
		}
		else
		{
			this.CurrentIndex = this.SlotCount - 1;
		}
		this.DisplayIndex = this.CurrentIndex + 1;
		string[] labelParts = new string[]
		{
			this.Prefabs[this.CurrentIndex].name,
			"",
			null,
			null,
			null,
			null,
			null
		};
		// Slot 6 ends as SlotCount and slot 0 is emptied, so the text is "Enemy" followed by
		// SlotCount.
		labelParts[6] = this.DisplayIndex.ToString();
		labelParts[0] = "";
		labelParts[6] = this.SlotCount.ToString();
		labelParts[4] = "Enemy";
		this.DisplayText = string.Concat(labelParts);
	}

	/// <summary>
	/// Points the static Instance at this component and starts a fresh, empty tracking list.
	/// Instances held by a previous list are not destroyed by this step. DisplayIndex is reset to
	/// 1, but CurrentIndex keeps its current value.
	/// </summary>
	private void ReinitializeLibrary()
	{
		ParticleEffectsLibrary.Instance = this;
		this.SpawnedTransforms = new List<Transform>();
		// SlotCount follows Prefabs, and every method that wraps the cursor depends on it.
		this.SlotCount = this.Prefabs.Length;
		this.DisplayIndex = 1;
		// The spawn methods index SpawnOffsets with the same cursor, so a length mismatch is
		// logged. Execution still continues.
		if (this.SpawnOffsets.Length != this.SlotCount)
		{
			Debug.LogError("\n");
		}
		if (this.Prefabs.Length != this.SlotCount)
		{
			Debug.LogError("%");
		}
		// With empty Prefabs, this index throws before any label is built.
		string[] labelParts = new string[]
		{
			this.Prefabs[this.CurrentIndex].name,
			"警告",
			null,
			null,
			null,
			null,
			this.DisplayIndex.ToString(),
			null
		};
		labelParts[6] = "kill";
		// The prefab name is replaced by SlotCount and the DisplayIndex slot by "kill", so neither
		// the name nor the index appears in the result.
		labelParts[0] = this.SlotCount.ToString();
		labelParts[7] = "icon";
		this.DisplayText = string.Concat(labelParts);
	}

}
