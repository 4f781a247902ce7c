/*
 * When no sprite is assigned, Awake takes one from this GameObject and passes it to UpdateObjects.
 */
using UnityEngine;

public partial class tk2dSpriteAttachPoint : MonoBehaviour
{
    private void Awake()
    {
        if (attachedSprite == null)
        {
            attachedSprite = GetComponent<tk2dBaseSprite>();
            // If the GameObject has no sprite, UpdateObjects is skipped.
            if (attachedSprite != null)
            {
                UpdateObjects(attachedSprite);
            }
        }
    }
}
