/*
 * Stops reacting to sprite changes while this component is disabled.
 */
using UnityEngine;

public partial class tk2dSpriteAttachPoint : MonoBehaviour {
	void OnDisable() {
		if (attachedSprite != null) {
			// Unhooks UpdateObjects, so a disabled attach point ignores SpriteChanged events.
			attachedSprite.SpriteChanged -= UpdateObjects;
		}
	}
}
