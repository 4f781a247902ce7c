/*
 * Stops handling the attached sprite's changes; does nothing when none is attached.
 */
using UnityEngine;

public partial class tk2dSpriteAttachPoint : MonoBehaviour {
    void DetachFromSprite() {
        if (attachedSprite != null) {
            attachedSprite.SpriteChanged -= HandleSpriteChanged;
        }
    }
}
