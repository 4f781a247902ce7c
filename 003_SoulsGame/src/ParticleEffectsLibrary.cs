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

    /// <summary>
    /// Unity does not serialize this private list, so it stays null until code assigns it.
    /// </summary>
    private List<Transform> SpawnedTransforms;

    #endregion
}
