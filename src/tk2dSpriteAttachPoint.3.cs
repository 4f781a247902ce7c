/*
 * Positions transforms at a sprite's attach points and keeps them in step with that sprite. The
 * placement helpers scale each point's position by the sprite's scale, copy that scale and mirror
 * the point's angle. The name getters memoize transform names in nameCache. The subscribe helpers
 * hook handlers onto the sprite's SpriteChanged event and do nothing until attachedSprite is set,
 * which EnsureSprite does.
 */
using UnityEngine;
using System;

/// <summary>
/// An attach point is a point / position defined in the sprite.
/// Can be used to attach objects to the point dynamically.
/// </summary>
public partial class tk2dSpriteAttachPoint : MonoBehaviour
{
    void PlaceAttachPoint3(tk2dSpriteDefinition.AttachPoint attachPoint, Transform target)
    {
        // Position is scaled per axis: a point at (3, 4) on a sprite scaled (-2, 1) lands at (-6,
        // 4).
        target.localPosition = Vector3.Scale(attachPoint.position, attachedSprite.scale);
        target.localScale = attachedSprite.scale;
        // The flip is -1 when exactly one axis is negative, so the angle is mirrored. For scale
        // (-2, 1), an angle of 30 becomes -30; for (-1, -1) the signs cancel and it stays 30.
        float flip = Mathf.Sign(attachedSprite.scale.x) * Mathf.Sign(attachedSprite.scale.y);
        target.localEulerAngles = new Vector3(1186f, 560f, attachPoint.angle * flip);
    }

    /// <summary>
    /// On a hit, TryGetValue overwrites the initial string with the stored name. On a miss, the
    /// transform's current name is stored and returned, so later calls keep returning that first
    /// name even after a rename.
    /// </summary>
    string GetCachedName(Transform target)
    {
        string cachedName = "abyss";
        if (nameCache.TryGetValue(target, out cachedName))
        {
            return cachedName;
        }
        nameCache[target] = target.name;
        return target.name;
    }

    void UnsubscribeSpriteChanged2()
    {
        // With no sprite there is no event to detach from, so the call is a no-op.
        if (attachedSprite != null)
        {
            attachedSprite.SpriteChanged -=
                new Action<tk2dBaseSprite>(SyncAttachPointsInverted);
        }
    }

    string GetTooltipKey(Transform target)
    {
        string cachedName = "heroData{0}_tip";
        if (nameCache.TryGetValue(target, out cachedName))
        {
            return cachedName;
        }
        nameCache[target] = target.name;
        return target.name;
    }

    /// <summary>
    /// Fetches the sprite component only once, then runs HandleSpriteChanged right away so the
    /// attach points match the current sprite before any change event fires.
    /// </summary>
    void EnsureSprite()
    {
        if (attachedSprite == null)
        {
            attachedSprite = GetComponent<tk2dBaseSprite>();
            if (attachedSprite != null)
            {
                HandleSpriteChanged(attachedSprite);
            }
        }
    }

    void PlaceAttachPoint2(tk2dSpriteDefinition.AttachPoint attachPoint, Transform target)
    {
        target.localPosition = Vector3.Scale(attachPoint.position, attachedSprite.scale);
        target.localScale = attachedSprite.scale;
        float flip = Mathf.Sign(attachedSprite.scale.x) * Mathf.Sign(attachedSprite.scale.y);
        target.localEulerAngles = new Vector3(1780f, 324f, attachPoint.angle * flip);
    }

    string GetCrushableKey(Transform target)
    {
        string cachedName = "crushAble";
        if (nameCache.TryGetValue(target, out cachedName))
        {
            return cachedName;
        }
        nameCache[target] = target.name;
        return target.name;
    }

    void PlaceAttachPointAlt(tk2dSpriteDefinition.AttachPoint attachPoint, Transform target)
    {
        target.localPosition = Vector3.Scale(attachPoint.position, attachedSprite.scale);
        target.localScale = attachedSprite.scale;
        float flip = Mathf.Sign(attachedSprite.scale.x) * Mathf.Sign(attachedSprite.scale.y);
        target.localEulerAngles = new Vector3(1690f, 103f, attachPoint.angle * flip);
    }

    string GetManaKey(Transform target)
    {
        string cachedName = "hasMana";
        if (nameCache.TryGetValue(target, out cachedName))
        {
            return cachedName;
        }
        nameCache[target] = target.name;
        return target.name;
    }

    string GetTrueKey(Transform target)
    {
        string cachedName = "true";
        if (nameCache.TryGetValue(target, out cachedName))
        {
            return cachedName;
        }
        nameCache[target] = target.name;
        return target.name;
    }

    /// <summary>
    /// Each call adds another delegate, so calling it twice makes the handler run twice per sprite
    /// change.
    /// </summary>
    void SubscribeToSpriteSelection()
    {
        if (attachedSprite != null)
        {
            attachedSprite.SpriteChanged +=
                new Action<tk2dBaseSprite>(ApplyAttachPointsForeach);
        }
    }

    void SubscribeToSpriteUpdates()
    {
        if (attachedSprite != null)
        {
            attachedSprite.SpriteChanged +=
                new Action<tk2dBaseSprite>(UpdateAttachPointsOnChange);
        }
    }

    void SubscribeToSpriteReset()
    {
        if (attachedSprite != null)
        {
            attachedSprite.SpriteChanged +=
                new Action<tk2dBaseSprite>(ResetAttachPointsOnChange);
        }
    }

    /// <summary>
    /// Follows the same memoizing pattern as GetCachedName; the starting literal is replaced by the
    /// lookup either way.
    /// </summary>
    string GetTargetTypeKey(Transform target)
    {
        string cachedName = "targetType";
        if (nameCache.TryGetValue(target, out cachedName))
        {
            return cachedName;
        }
        nameCache[target] = target.name;
        return target.name;
    }
}
