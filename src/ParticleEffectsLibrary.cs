/*
 * Holds parallel arrays of particle effect prefabs, spawn offsets and lifetimes. On Awake it
 * registers itself as the shared static instance and builds a label naming the current prefab and
 * its position in the list.
 */
using System.Collections.Generic;
using UnityEngine;

//Class for library of Particle Effects
public partial class ParticleEffectsLibrary : MonoBehaviour
{
    #region Variables

    //Static instance of ParticleEffectsLibrary to make referencing easier
    public static ParticleEffectsLibrary Instance;

    public int SlotCount;

    public int CurrentIndex;

    public int DisplayIndex;

    public Vector3[] SpawnOffsets;

    public float[] Lifetimes;

    public GameObject[] Prefabs;

    private List<Transform> SpawnedTransforms;

    #endregion

    private void Awake()
    {
        // Each Awake overwrites Instance, so with several copies in a scene the last one to wake
        // is the one referenced.
        ParticleEffectsLibrary.Instance = this;
        this.SpawnedTransforms = new List<Transform>();
        // Slot count comes from Prefabs, and SpawnOffsets is checked against it; a mismatch only
        // logs an error and Awake continues.
        this.SlotCount = this.Prefabs.Length;
        this.DisplayIndex = 1;
        if (this.SpawnOffsets.Length != this.SlotCount)
        {
            Debug.LogError("ParticleEffectsLibrary-ParticleEffectSpawnOffset: Not all arrays match length, double check counts.");
        }
        if (this.Prefabs.Length != this.SlotCount)
        {
            Debug.LogError("ParticleEffectsLibrary-ParticleEffectPrefabs: Not all arrays match length, double check counts.");
        }
        // Requires a non-empty Prefabs array and CurrentIndex in range. With CurrentIndex 0 and
        // five prefabs, the first named Fire, this gives "Fire (1 of 5)".
        this.DisplayText = this.Prefabs[this.CurrentIndex].name + " (" + this.DisplayIndex.ToString() + " of " + this.SlotCount.ToString() + ")";
    }

    private string DisplayText = "";

    private Vector3 SpawnPosition = Vector3.zero;
}
