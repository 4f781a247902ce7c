using UnityEngine;

/// <summary>One clip of a tk2dSpriteAnimation: frames shown at fps, played as wrapMode says.</summary>
[System.Serializable]
public class tk2dSpriteAnimationClip
{
	public enum WrapMode
	{
		Loop,
		LoopSection,
		Once,
		PingPong,
		RandomFrame,
		RandomLoop,
		Single
	}

	public string name = "Default";

	public tk2dSpriteAnimationFrame[] frames = new tk2dSpriteAnimationFrame[0];

	public float fps = 30.0f;

	/// <summary>First frame of the looped part (LoopSection).</summary>
	public int loopStart = 0;

	public WrapMode wrapMode = WrapMode.Loop;

	public bool Empty
	{
		get { return name.Length == 0 || frames == null || frames.Length == 0; }
	}

	public int Length
	{
		get { return frames.Length; }
	}

	public tk2dSpriteAnimationFrame GetFrame(int frame)
	{
		return frames[frame];
	}
}
