/*
 * Reads the bar's percent through three getters returning the same field, and adds or removes
 * handlers on the Completed event.
 */
using System;
using UnityEngine;

public partial class tk2dUIProgressBar : MonoBehaviour {

	public float GetPercent()
	{
		return percent;
	}

	public float GetPercentCopy()
	{
		return percent;
	}

	public float GetPercentAlt()
	{
		return percent;
	}

	/// <summary>
	/// Removing a handler that was never added leaves the event unchanged.
	/// </summary>
	public void RemoveCompletedHandler2(Action handler)
	{
		Completed -= handler;
	}

	/// <summary>
	/// Each call appends, so adding a handler twice runs it twice.
	/// </summary>
	public void AddCompletedHandler(Action handler)
	{
		Completed += handler;
	}

    public event Action Completed;

	public void AddCompletedListener3(Action handler)
	{
		Completed += handler;
	}

	public void AddCompletedHook(Action handler)
	{
		Completed += handler;
	}

}
