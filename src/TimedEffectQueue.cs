/*
 * Buffers effect requests in first-in, first-out order and releases at most one per dispatch call,
 * once enough time has passed since the previous dispatch. Enqueue stores a target (a Game_XObj or
 * a boxed Vector3) with text, color and duration. The dispatch methods differ only in their
 * minimum gap: each resolves the target to a position and passes it on to CardDraw. All three
 * share lastDispatchTime, so a dispatch by any one of them also delays the others.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SoulsGame;
using UnityEngine;

internal class TimedEffectQueue
{
	public void Enqueue(object target, string tipText, Color color, float duration)
	{
		this.pendingEffects.Enqueue(new ValueTuple<object, string, Color, float>(target, tipText, color, duration));
	}

	public bool IsEmpty()
	{
		return this.pendingEffects.Count < 1;
	}

	/// <summary>
	/// Example: if the last dispatch was at 10, a call at 10.5 does nothing because the gap of 0.5
	/// is under 0.75, while a call at 10.75 dispatches.
	/// </summary>
	public void DispatchNext(float currentTime)
	{
		if (this.pendingEffects.Count < 1)
		{
			return;
		}
		if (currentTime - this.lastDispatchTime < 0.75f)
		{
			return;
		}
		// The timestamp is set before dequeuing, so the gap is measured from the latest dispatch,
		// not from when the entry was queued.
		this.lastDispatchTime = currentTime;
		ValueTuple<object, string, Color, float> entry = this.pendingEffects.Dequeue();
		// Any target that is not a Game_XObj is unboxed as a Vector3.
		if (entry.Item1 is Game_XObj)
		{
			Game_XObj targetObj = entry.Item1 as Game_XObj;
			if (targetObj != null)
			{
				CardDraw.jjiijijjiijjjjjjjjiijjijiiiiiiijjijjjiijjjjijjj(targetObj.transform.position, entry.Item2, entry.Item3, entry.Item4);
				return;
			}
		}
		else
		{
			CardDraw.jjiijijjiijjjjjjjjiijjijiiiiiiijjijjjiijjjjijjj((Vector3)entry.Item1, entry.Item2, entry.Item3, entry.Item4);
		}
	}

	public void DispatchEffect711(float currentTime)
	{
		if (this.pendingEffects.Count < 1)
		{
			return;
		}
		if (currentTime - this.lastDispatchTime < 711f)
		{
			return;
		}
		this.lastDispatchTime = currentTime;
		ValueTuple<object, string, Color, float> entry = this.pendingEffects.Dequeue();
		if (entry.Item1 is Game_XObj)
		{
			Game_XObj targetObj = entry.Item1 as Game_XObj;
			if (targetObj != null)
			{
				CardDraw.jjiijijjiijjjjjjjjiijjijiiiiiiijjijjjiijjjjijjj(targetObj.transform.position, entry.Item2, entry.Item3, entry.Item4);
				return;
			}
		}
		else
		{
			CardDraw.jjiijijjiijjjjjjjjiijjijiiiiiiijjijjjiijjjjijjj((Vector3)entry.Item1, entry.Item2, entry.Item3, entry.Item4);
		}
	}

	public void DispatchEffect1343(float currentTime)
	{
		if (this.pendingEffects.Count < 1)
		{
			return;
		}
		if (currentTime - this.lastDispatchTime < 1343f)
		{
			return;
		}
		this.lastDispatchTime = currentTime;
		ValueTuple<object, string, Color, float> entry = this.pendingEffects.Dequeue();
		if (entry.Item1 is Game_XObj)
		{
			Game_XObj targetObj = entry.Item1 as Game_XObj;
			if (targetObj != null)
			{
				CardDraw.jjiijijjiijjjjjjjjiijjijiiiiiiijjijjjiijjjjijjj(targetObj.transform.position, entry.Item2, entry.Item3, entry.Item4);
				return;
			}
		}
		else
		{
			CardDraw.jjiijijjiijjjjjjjjiijjijiiiiiiijjijjjiijjjjijjj((Vector3)entry.Item1, entry.Item2, entry.Item3, entry.Item4);
		}
	}

	/// <summary>
	/// The queue starts with a capacity of 8 and grows beyond that as needed.
	/// </summary>
	private Queue<ValueTuple<object, string, Color, float>> pendingEffects = new Queue<ValueTuple<object, string, Color, float>>(8);

	/// <summary>
	/// This starts at 0, so the first dispatch needs currentTime to be at least the method's gap.
	/// </summary>
	private float lastDispatchTime;
}
