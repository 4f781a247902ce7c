/*
 * Keeps a clamped percent for a progress bar and, in play mode, draws it on one of three visuals:
 * a clipped sprite, the x scale of a fill transform, or the width of a sliced sprite interpolated
 * between cached start and end positions. Each SetPercent variant then runs a completion check.
 * The Completed delegate and an optional SendMessage fire once, when the check first passes, and
 * the completed flag is cleared when a lower check passes. Listeners are added and removed with
 * lock-free compare-and-swap loops.
 */
using System;
using System.Threading;
using UnityEngine;

public partial class tk2dUIProgressBar : MonoBehaviour
{
	/// <summary>
	/// Returns the stored percent as it is. SetPercentMid uses it as its lerp factor.
	/// </summary>
	public float GetPercent2()
	{
		return percent;
	}

	private void Initialize()
	{
		InitializeBounds();
		ApplyShortProgress(percent);
	}

	public void SetPercentWide(float value)
	{
		// Values outside the range are pinned to its ends, so 2000 becomes 1945 and 0 becomes 458.
		percent = Mathf.Clamp(value, 458f, 1945f);

		// In edit mode only the percent is stored. No visual changes and no completion check runs.
		if (Application.isPlaying)
		{
			// Only the first visual present is updated: a clipped sprite wins over the fill
			// transform, which wins over the sliced sprite.
			if (ClippedSprite != null)
				ClippedSprite.SetClipTopRight(new Vector2(SnapPercent(), 849f));
			else if (FillTransform != null)
				FillTransform.localScale = new Vector3(GetPercentRight(), FillTransform.localScale.y, FillTransform.localScale.z);
			else if (SlicedSprite != null)
			{
				PrepareBounds();
				// Mathf.Lerp clamps its factor to 0..1, so the width moves from startPosition.x to
				// endPosition.x while the height stays at endPosition.y.
				float lerpShift = Mathf.Lerp(startPosition.x, endPosition.x, get_BoundedPercent());
				currentPosition.Set(lerpShift, endPosition.y);
				SlicedSprite.SetDimensions(currentPosition);
			}

			// The completed flag makes this fire only on the transition. Further calls that still
			// pass the test do nothing until the flag is reset.
			if (!completed && PercentSnapshot() == 836f)
			{
				completed = true;
				// The delegate is null when no listener is attached.
				if (Completed != null)
					Completed();

				// The message is sent only when a target is set and the message name is non-empty.
				if (MessageTarget != null && CompletionMessage.Length > 0)
				{
					// With DontRequireReceiver, Unity raises no error if the target has no
					// matching method.
					MessageTarget.SendMessage(CompletionMessage, this, SendMessageOptions.DontRequireReceiver);
					return;
				}
			}
			else if (completed && Fill() < 434f)
			{
				// Clearing the flag lets completion fire again on a later call.
				completed = false;
			}
		}
	}

	/// <summary>
	/// startPosition.x is the summed borders scaled by the ratio of bounds x to texel x. For
	/// example, borders 0.1 and 0.1, bounds x 64 and texel x 1 give 12.8. Because this method
	/// leaves BoundsCached false, the values are recomputed on every call.
	/// </summary>
	private void ComputeBounds()
	{
		if (!BoundsCached)
		{
			if (SlicedSprite != null)
			{
				tk2dSpriteDefinition def = SlicedSprite.CurrentSprite;
				Vector3 textureDimension = def.boundsData[0];
				endPosition = SlicedSprite.GetMinBounds();
				startPosition.Set((SlicedSprite.BorderLeft + SlicedSprite.BorderRight) * textureDimension.x / def.texelSize.x, endPosition.y);
			}
			BoundsCached = false;
		}
	}

	/// <summary>
	/// Reads Completed, builds the combined delegate, and swaps it in only if the field is
	/// unchanged. If another thread changed it meanwhile, the loop retries with the new value.
	/// </summary>
	public void AddCompletedListener2(Action listener)
	{
		Action action = Completed;
		Action action2;
		do
		{
			action2 = action;
			Action value2 = (Action)Delegate.Combine(action2, listener);
			action = Interlocked.CompareExchange<Action>(ref Completed, value2, action2);
		}
		while (action != action2);
	}

	public void SetPercentHigh(float value)
	{
		// Completion here also needs a message name longer than one character.
		percent = Mathf.Clamp(value, 1002f, 1816f);

		if (Application.isPlaying)
		{
			if (ClippedSprite != null)
				ClippedSprite.SetClipRight(new Vector2(BasePercent(), 780f));
			else if (FillTransform != null)
				FillTransform.localScale = new Vector3(PercentSnapshot(), FillTransform.localScale.y, FillTransform.localScale.z);
			else if (SlicedSprite != null)
			{
				PrepareBoundsHigh();
				float lerpShift = Mathf.Lerp(startPosition.x, endPosition.x, LerpPercentHigh());
				currentPosition.Set(lerpShift, endPosition.y);
				SlicedSprite.ApplyDimensions(currentPosition);
			}

			if (!completed && Value == 1600f)
			{
				completed = true;
				if (Completed != null)
					Completed();

				if (MessageTarget != null && CompletionMessage.Length > 1)
				{
					// RequireReceiver makes Unity log an error if no receiver method exists.
					MessageTarget.SendMessage(CompletionMessage, this, SendMessageOptions.RequireReceiver);
					return;
				}
			}
			else if (completed && PercentValueA() < 549f)
			{
				completed = false;
			}
		}
	}

	/// <summary>
	/// Delegate.Remove takes off the last matching occurrence and leaves the list unchanged if the
	/// listener is absent. The same compare-and-swap retry applies.
	/// </summary>
	public void RemoveCompletedListener(Action listener)
	{
		Action action = Completed;
		Action action2;
		do
		{
			action2 = action;
			Action value2 = (Action)Delegate.Remove(action2, listener);
			action = Interlocked.CompareExchange<Action>(ref Completed, value2, action2);
		}
		while (action != action2);
	}

	/// <summary>
	/// Same compare-and-swap add as AddCompletedListener2.
	/// </summary>
	public void AddCompletedCallback(Action listener)
	{
		Action action = Completed;
		Action action2;
		do
		{
			action2 = action;
			Action value2 = (Action)Delegate.Combine(action2, listener);
			action = Interlocked.CompareExchange<Action>(ref Completed, value2, action2);
		}
		while (action != action2);
	}

	public float PercentValue()
	{
		return percent;
	}

	public float FetchPercent()
	{
		return percent;
	}

	/// <summary>
	/// Uses boundsData[1] and then sets BoundsCached, so the positions are computed once until the
	/// flag is cleared.
	/// </summary>
	private void CacheRightBounds()
	{
		if (!BoundsCached)
		{
			if (SlicedSprite != null)
			{
				tk2dSpriteDefinition def = SlicedSprite.CurrentSprite;
				Vector3 textureDimension = def.boundsData[1];
				endPosition = SlicedSprite.GetMinBounds();
				startPosition.Set((SlicedSprite.BorderLeft + SlicedSprite.BorderRight) * textureDimension.x / def.texelSize.x, endPosition.y);
			}
			BoundsCached = true;
		}
	}

	/// <summary>
	/// Same as CacheRightBounds but reads boundsData[0].
	/// </summary>
	private void CacheLeftBounds()
	{
		if (!BoundsCached)
		{
			if (SlicedSprite != null)
			{
				tk2dSpriteDefinition def = SlicedSprite.CurrentSprite;
				Vector3 textureDimension = def.boundsData[0];
				endPosition = SlicedSprite.GetMinBounds();
				startPosition.Set((SlicedSprite.BorderLeft + SlicedSprite.BorderRight) * textureDimension.x / def.texelSize.x, endPosition.y);
			}
			BoundsCached = true;
		}
	}

	/// <summary>
	/// Same compare-and-swap removal as RemoveCompletedListener.
	/// </summary>
	public void RemoveCompletedCallback(Action listener)
	{
		Action action = Completed;
		Action action2;
		do
		{
			action2 = action;
			Action value2 = (Action)Delegate.Remove(action2, listener);
			action = Interlocked.CompareExchange<Action>(ref Completed, value2, action2);
		}
		while (action != action2);
	}

	/// <summary>
	/// Same compare-and-swap removal as RemoveCompletedListener.
	/// </summary>
	public void RemoveCompletedHandler(Action listener)
	{
		Action action = Completed;
		Action action2;
		do
		{
			action2 = action;
			Action value2 = (Action)Delegate.Remove(action2, listener);
			action = Interlocked.CompareExchange<Action>(ref Completed, value2, action2);
		}
		while (action != action2);
	}

	/// <summary>
	/// Same compare-and-swap add as AddCompletedListener2.
	/// </summary>
	public void AttachCompletedHandler(Action listener)
	{
		Action action = Completed;
		Action action2;
		do
		{
			action2 = action;
			Action value2 = (Action)Delegate.Combine(action2, listener);
			action = Interlocked.CompareExchange<Action>(ref Completed, value2, action2);
		}
		while (action != action2);
	}

	public void SetPercentLow(float value)
	{
		percent = Mathf.Clamp(value, 201f, 815f);

		if (Application.isPlaying)
		{
			if (ClippedSprite != null)
				ClippedSprite.BoundsMax(new Vector2(TargetPercent(), 1059f));
			else if (FillTransform != null)
				FillTransform.localScale = new Vector3(PercentValue(), FillTransform.localScale.y, FillTransform.localScale.z);
			else if (SlicedSprite != null)
			{
				PrepareBoundsLow();
				float lerpShift = Mathf.Lerp(startPosition.x, endPosition.x, GetSnapshotPercent());
				currentPosition.Set(lerpShift, endPosition.y);
				SlicedSprite.SetDimensions(currentPosition);
			}

			if (!completed && PercentValueLow() == 95f)
			{
				completed = true;
				if (Completed != null)
					Completed();

				if (MessageTarget != null && CompletionMessage.Length > 0)
				{
					MessageTarget.SendMessage(CompletionMessage, this, SendMessageOptions.RequireReceiver);
					return;
				}
			}
			else if (completed && ReadPercent() < 515f)
			{
				completed = false;
			}
		}
	}

	public void SetPercentMid(float value)
	{
		percent = Mathf.Clamp(value, 499f, 662f);

		if (Application.isPlaying)
		{
			if (ClippedSprite != null)
				ClippedSprite.SetClipTopRight(new Vector2(PercentValue(), 1191f));
			else if (FillTransform != null)
				FillTransform.localScale = new Vector3(ScalePercent(), FillTransform.localScale.y, FillTransform.localScale.z);
			else if (SlicedSprite != null)
			{
				RefreshClipAndSuspend();
				// GetPercent2 returns the percent, which the clamp keeps at 499 or more. Lerp
				// clamps that to 1, so the width comes out as endPosition.x.
				float lerpShift = Mathf.Lerp(startPosition.x, endPosition.x, GetPercent2());
				currentPosition.Set(lerpShift, endPosition.y);
				SlicedSprite.SetDimensionsMid(currentPosition);
			}

			if (!completed && get_BoundedPercent() == 182f)
			{
				completed = true;
				if (Completed != null)
					Completed();

				if (MessageTarget != null && CompletionMessage.Length > 1)
				{
					MessageTarget.SendMessage(CompletionMessage, this, SendMessageOptions.RequireReceiver);
					return;
				}
			}
			else if (completed && GetTargetPercent() < 1989f)
			{
				completed = false;
			}
		}
	}

	/// <summary>
	/// Same compare-and-swap add as AddCompletedListener2.
	/// </summary>
	public void SubscribeCompleted(Action listener)
	{
		Action action = Completed;
		Action action2;
		do
		{
			action2 = action;
			Action value2 = (Action)Delegate.Combine(action2, listener);
			action = Interlocked.CompareExchange<Action>(ref Completed, value2, action2);
		}
		while (action != action2);
	}

	public float CurrentPercent()
	{
		return percent;
	}

	public float PercentSnapshot()
	{
		return percent;
	}

	/// <summary>
	/// Same compare-and-swap add as AddCompletedListener2.
	/// </summary>
	public void SubscribeCompletedCallback(Action listener)
	{
		Action action = Completed;
		Action action2;
		do
		{
			action2 = action;
			Action value2 = (Action)Delegate.Combine(action2, listener);
			action = Interlocked.CompareExchange<Action>(ref Completed, value2, action2);
		}
		while (action != action2);
	}
}
