/*
 * Holds a list of Transforms, a per-instance Transform-to-string cache, and flags shared across
 * instances.
 */
using UnityEngine;
using System.Collections.Generic;

public partial class tk2dSpriteAttachPoint : MonoBehaviour
{
    public List<Transform> AttachTransforms = new List<Transform>();
    private Dictionary<Transform, string> nameCache = new Dictionary<Transform, string>();
    /// <summary>
    /// Static, so every component shares these 32 flags, which all start false.
    /// </summary>
    private static bool[] activeFlags = new bool[32];
}
