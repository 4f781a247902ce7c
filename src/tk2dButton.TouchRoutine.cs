/*
 * Coroutine that follows one press on the button, from a touch finger or the mouse, until release.
 * It sets inputLocked for its whole run. On press it scales the button and swaps its sprite. Each
 * frame it raycasts the button's collider to tell when the pointer leaves or comes back, and it
 * raises the Pressed, Released2, Released and Hovered events. A release over the button sends
 * ExtraSpriteName to targetObject, then waits scaleDuration before restoring the sprite and
 * unlocking.
 */
using UnityEngine;
using System.Collections;

public partial class tk2dButton : MonoBehaviour
{
	public delegate void ClickHandler(tk2dButton source);

	/// <summary>
	/// A fingerId of -1 makes the loop follow the left mouse button instead of a touch.
	/// </summary>
	IEnumerator TouchRoutine(int fingerId)
	{
		inputLocked = true;
		bool isOver = true;

		// Read once before any tween, so each tween below receives the same starting scale.
		Vector3 buttonScale = transform.localScale;
		if (downScaleAmount != 1.0f) {
			yield return StartCoroutine(StartScaleTweenOther(buttonScale, 1f, downScaleAmount));
		}
		PlaySound(PressSound);
		if (upSpriteId != -1) {
			sprite.spriteId = upSpriteId;
		}
		if (Pressed != null) {
			Pressed(this);
		}

		// While held down
		for ( ; ; ) {
			Vector3 pos = Vector3.zero;
			bool mouseDown = true;
			if (fingerId != -1) {
				bool found = false;
				for (int i = 0; i < Input.touchCount; ++i) {
					Touch touch = Input.GetTouch(i);
					if (touch.fingerId == fingerId) {
						// An ended or cancelled touch breaks out before found is set, so the hold
						// ends on that frame.
						if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled) {
							break;
						}
						pos = touch.position;
						found = true;
					}
				}
				if (!found) {
					mouseDown = false;
				}
			}
			else {
				if (!Input.GetMouseButton(0)) {
					mouseDown = false;
				}
				pos = Input.mousePosition;
			}
			if (!mouseDown) {
				break;
			}

			Ray ray = TargetCamera.ScreenPointToRay(pos);
			RaycastHit hit;
			bool raycast = GetComponent<Collider>().Raycast(ray, out hit, float.PositiveInfinity);
			// isOver records whether the press is shown, so the press effects are only undone or
			// redone when the raycast result changes.
			if (isOver && !raycast) {
				if (downScaleAmount != 1.0f) {
					yield return StartCoroutine(StartScaleTweenOther(buttonScale, downScaleAmount, 1f));
				}
				PlaySound(ReleaseSound);
				if (downSpriteId != -1) {
					sprite.spriteId = downSpriteId;
				}
				if (Released2 != null) {
					Released2(this);
				}
				isOver = false;
			}
			else if (!isOver && raycast) {
				if (downScaleAmount != 1.0f) {
					yield return StartCoroutine(StartScaleTweenOther(buttonScale, 1f, downScaleAmount));
				}
				PlaySound(PressSound);
				if (upSpriteId != -1) {
					sprite.spriteId = upSpriteId;
				}
				if (Pressed != null) {
					Pressed(this);
				}
				isOver = true;
			}
			if (isOver && Released != null) {
				Released(this);
			}
			// Yielding 0 resumes the check on the next frame.
			yield return 0;
		}

		// Released
		if (isOver) {
			if (downScaleAmount != 1.0f) {
				yield return StartCoroutine(StartScaleTweenOther(buttonScale, downScaleAmount, 1f));
			}
			PlaySound(HoverSound);
			if (hoverSpriteId != -1) {
				sprite.spriteId = hoverSpriteId;
			}
			if (targetObject) {
				targetObject.SendMessage(ExtraSpriteName);
			}
			if (Released2 != null) {
				Released2(this);
			}
			if (Hovered != null) {
				Hovered(this);
			}
			// Unity cannot start a coroutine on an inactive object, so the wait is skipped in that
			// case.
			if (gameObject.activeInHierarchy) {
				yield return StartCoroutine(WaitSeconds(scaleDuration));
			}
			if (downSpriteId != -1) {
				sprite.spriteId = downSpriteId;
			}
		}

		inputLocked = false;
	}
}
