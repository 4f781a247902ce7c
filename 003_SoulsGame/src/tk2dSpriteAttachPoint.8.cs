using UnityEngine;

[ExecuteInEditMode]
[AddComponentMenu("2D Toolkit/Sprite/tk2dSpriteAttachPoint")]
public partial class tk2dSpriteAttachPoint : MonoBehaviour
{
    private void Awake()
    {
        // Keeps an already assigned sprite; only an empty reference is looked up.
        if (attachedSprite == null)
        {
            attachedSprite = GetComponent<tk2dBaseSprite>();
            // Without a sprite here, attach points stay untouched.
            if (attachedSprite != null)
            {
                UpdateAttachPoints(attachedSprite);
            }
        }
    }
}
