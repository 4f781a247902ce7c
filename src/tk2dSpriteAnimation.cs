/*
 * Holds this component's array of animation clips and looks clips up by name, by index or by
 * reference. Name and reference lookups scan from the start and return the first match.
 */
using UnityEngine;

[AddComponentMenu("2D Toolkit/Backend/tk2dSpriteAnimation")]
public class tk2dSpriteAnimation : MonoBehaviour
{
    public tk2dSpriteAnimationClip[] Clips;

    /// <summary>
    /// Returns the first clip whose name matches, so when names repeat, later clips are never
    /// returned by this method.
    /// </summary>
    public tk2dSpriteAnimationClip GetClipByName(string name)
    {
        for (int a = 0; a < Clips.Length; a++)
        {
            if (Clips[a].name == name)
            {
                return Clips[a];
            }
        }
        return null;
    }

    public tk2dSpriteAnimationClip GetClipById(int id)
    {
        // An index outside the array, or a clip marked Empty, yields null rather than an
        // exception.
        if (id < 0 || id >= Clips.Length || Clips[id].Empty)
        {
            return null;
        }
        return Clips[id];
    }

    public int GetClipIdByName(string name)
    {
        for (int a = 0; a < Clips.Length; a++)
        {
            if (Clips[a].name == name)
            {
                return a;
            }
        }
        // -1 means no clip has that name.
        return -1;
    }

    public int GetClipIdByName(tk2dSpriteAnimationClip clip)
    {
        for (int a = 0; a < Clips.Length; a++)
        {
            // Compares references only, so a clip with equal contents but a different instance is
            // not found.
            if (Clips[a] == clip)
            {
                return a;
            }
        }
        return -1;
    }

    public tk2dSpriteAnimationClip FirstValidClip
    {
        get
        {
            for (int a = 0; a < Clips.Length; a++)
            {
                // A clip qualifies only if it is not Empty and its first frame has a sprite
                // collection and a spriteId other than -1. If none qualifies, the result is null.
                if (!Clips[a].Empty && (Clips[a].frames[0].spriteCollection != null) && (Clips[a].frames[0].spriteId != -1))
                {
                    return Clips[a];
                }
            }
            return null;
        }
    }
}
