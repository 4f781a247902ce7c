/*
 * Steps a sprite through the frames of a clip once per LateUpdate and keeps the position in
 * clipTime, counted in frames rather than seconds. Play and its overloads set the clip, rate and
 * start time and show the first frame. After that, UpdateAnimation advances clipTime by delta time
 * times fps, and FrameAt maps it to a frame index according to the clip's wrap mode.
 * SetFrameInternal draws a frame only when it differs from previousFrame, so each frame's event
 * fires once; Play and SetFrame reset previousFrame to -1 before a jump. Pausing can be set per
 * animator or for all of them through a static flag.
 */
using System;
using UnityEngine;

/// <summary>
/// Plays clips of a tk2dSpriteAnimation on the sprite of its object: each frame of a clip shows
/// a sprite for 1/fps seconds. Raises FrameTriggered on frames marked with an event and
/// AnimationCompleted when a clip that doesn't loop ends.
/// </summary>
[AddComponentMenu("2D Toolkit/Sprite/tk2dSpriteAnimator")]
public class tk2dSpriteAnimator : MonoBehaviour
{
	[SerializeField]
	private tk2dSpriteAnimation library;

	[SerializeField]
	private int defaultClipId = 0;

	public bool playAutomatically = false;

	/// <summary>
	/// Shared by every animator; UpdateAnimation checks it together with the per-instance paused
	/// flag.
	/// </summary>
	private static bool globalPaused = false;

	private bool paused = false;

	private tk2dSpriteAnimationClip currentClip;

	/// <summary>
	/// Position in the clip counted in frames: 2.5 means halfway through frame 2.
	/// </summary>
	private float clipTime;

	/// <summary>
	/// Stays -1 until a clip is played or a rate is set.
	/// </summary>
	private float clipFps = -1f;

	/// <summary>
	/// Index of the frame last shown; -1 forces the next frame to be drawn and its event raised.
	/// </summary>
	private int previousFrame = -1;

	private bool playing;

	private tk2dBaseSprite sprite;

	public Action<tk2dSpriteAnimator, tk2dSpriteAnimationClip> AnimationCompleted;

	public Action<tk2dSpriteAnimator, tk2dSpriteAnimationClip, int> FrameTriggered;

	public static float DefaultFps
	{
		get { return 0f; }
	}

	public static bool GlobalPaused
	{
		get { return globalPaused; }
		set { globalPaused = value; }
	}

	public bool Paused
	{
		get { return paused; }
		set { paused = value; }
	}

	public tk2dSpriteAnimation Library
	{
		get { return library; }
		set { library = value; }
	}

	public int DefaultClipId
	{
		get { return defaultClipId; }
		set { defaultClipId = value; }
	}

	public tk2dSpriteAnimationClip DefaultClip
	{
		get { return GetClipById(defaultClipId); }
	}

	public tk2dSpriteAnimationClip CurrentClip
	{
		get { return currentClip; }
	}

	public bool Playing
	{
		get { return playing; }
	}

	/// <summary>Frames a second of the clip playing (its own fps unless Play overrode it).</summary>
	public float ClipFps
	{
		get { return clipFps; }
		// A value of 0 or below falls back to the current clip's fps, or keeps the old rate when
		// no clip is set; setting 0 on a 12 fps clip gives 12.
		set { clipFps = value > 0f ? value : (currentClip != null ? currentClip.fps : clipFps); }
	}

	public float ClipTimeSeconds
	{
		// clipTime counts frames, so 6 at 12 fps is 0.5 s; a rate of 0 or below gives 0.
		get { return clipFps > 0f ? clipTime / clipFps : 0f; }
	}

	private tk2dBaseSprite Sprite
	{
		get
		{
			// Looked up once and cached; while no tk2dBaseSprite is found, the lookup repeats on
			// every access.
			if (sprite == null)
			{
				sprite = GetComponent<tk2dBaseSprite>();
			}
			return sprite;
		}
	}

	private void Start()
	{
		if (playAutomatically && DefaultClip != null)
		{
			Play(DefaultClip);
		}
	}

	private void LateUpdate()
	{
		// Time.deltaTime is scaled by Time.timeScale, so slow motion also slows the clips.
		UpdateAnimation(Time.deltaTime);
	}

	public bool IsPlaying(string name)
	{
		return playing && currentClip != null && currentClip.name == name;
	}

	public bool IsPlaying(tk2dSpriteAnimationClip clip)
	{
		return playing && currentClip != null && currentClip == clip;
	}

	public tk2dSpriteAnimationClip GetClipById(int id)
	{
		return library == null ? null : library.GetClipById(id);
	}

	public tk2dSpriteAnimationClip GetClipByName(string name)
	{
		return library == null ? null : library.GetClipByName(name);
	}

	public int GetClipIdByName(string name)
	{
		return library == null ? -1 : library.GetClipIdByName(name);
	}

	public void Play()
	{
		// With neither a current clip nor a default clip, Play(null) logs an error.
		if (currentClip == null)
		{
			currentClip = DefaultClip;
		}
		Play(currentClip);
	}

	public void Play(string name)
	{
		Play(GetClipByName(name));
	}

	public void Play(tk2dSpriteAnimationClip clip)
	{
		Play(clip, 0f, -1f);
	}

	public void PlayFrom(string name, float clipStartTime)
	{
		PlayFrom(GetClipByName(name), clipStartTime);
	}

	public void PlayFrom(tk2dSpriteAnimationClip clip, float clipStartTime)
	{
		Play(clip, clipStartTime, -1f);
	}

	public void PlayFromFrame(string name, int frame)
	{
		PlayFromFrame(GetClipByName(name), frame);
	}

	public void PlayFromFrame(tk2dSpriteAnimationClip clip, int frame)
	{
		if (clip == null)
		{
			return;
		}
		// The frame is turned into seconds here and Play turns it back into frames: frame 3 at 12
		// fps becomes 0.25 s and then clipTime 3.
		Play(clip, frame / clip.fps, -1f);
	}

	/// <summary>
	/// Starts clip at clipStartTime seconds, at overrideFps when above 0. A clip already playing
	/// goes on where it is.
	/// </summary>
	public void Play(tk2dSpriteAnimationClip clip, float clipStartTime, float overrideFps)
	{
		if (clip == null)
		{
			Debug.LogError("tk2dSpriteAnimator: no such clip on " + name);
			return;
		}
		float fps = overrideFps > 0f ? overrideFps : clip.fps;
		// Replaying the running clip from time 0 keeps its position and only changes the rate.
		if (playing && clip == currentClip && clipStartTime == 0f)
		{
			clipFps = fps;
			return;
		}
		currentClip = clip;
		clipFps = fps;
		paused = false;
		// Reset so the starting frame is drawn and its event raised even if it matches the frame
		// last shown.
		previousFrame = -1;
		// Seconds to frames: starting at 0.5 s at 10 fps gives clipTime 5.
		clipTime = clipStartTime * fps;
		// Single-mode clips, one-frame clips and clips with no positive rate show one frame and
		// stay stopped, so UpdateAnimation skips them.
		if (clip.wrapMode == tk2dSpriteAnimationClip.WrapMode.Single || clip.frames.Length == 1 || fps <= 0f)
		{
			playing = false;
			SetFrameInternal(Mathf.Clamp((int)clipTime, 0, clip.frames.Length - 1), true);
			return;
		}
		if (clip.wrapMode == tk2dSpriteAnimationClip.WrapMode.RandomFrame || clip.wrapMode == tk2dSpriteAnimationClip.WrapMode.RandomLoop)
		{
			// Random modes ignore the start time and pick a frame from 0 to count - 1.
			clipTime = UnityEngine.Random.Range(0, clip.frames.Length);
		}
		playing = true;
		SetFrameInternal(FrameAt(clipTime), true);
	}

	public void Stop()
	{
		// The frame on screen stays as it is.
		playing = false;
	}

	public void StopAndResetFrame()
	{
		if (currentClip != null)
		{
			// Frame 0 is drawn directly, without its event and without changing previousFrame.
			SetSprite(currentClip.frames[0]);
		}
		Stop();
	}

	public void Pause()
	{
		paused = true;
	}

	public void Resume()
	{
		paused = false;
	}

	public void SetFrame(int currFrame)
	{
		SetFrame(currFrame, true);
	}

	/// <summary>Moves the clip playing to a frame, raising its event when asked.</summary>
	public void SetFrame(int currFrame, bool triggerEvent)
	{
		if (currentClip == null)
		{
			currentClip = DefaultClip;
		}
		if (currentClip == null)
		{
			return;
		}
		// Wraps past the end: frame 5 of a 4-frame clip becomes 1.
		int frame = currFrame % currentClip.frames.Length;
		// Half a frame in, so truncating the time later still gives this frame.
		clipTime = frame + 0.5f;
		previousFrame = -1;
		SetFrameInternal(frame, triggerEvent);
	}

	/// <summary>Moves the clip on by deltaTime seconds (nothing while paused or stopped).</summary>
	public void UpdateAnimation(float deltaTime)
	{
		if (!playing || paused || globalPaused || currentClip == null)
		{
			return;
		}
		// Advances in frames: 0.02 s at 10 fps adds 0.2.
		clipTime += deltaTime * clipFps;
		int count = currentClip.frames.Length;
		switch (currentClip.wrapMode)
		{
			case tk2dSpriteAnimationClip.WrapMode.Once:
				// With 4 frames, clipTime 3.9 plus 0.2 gives 4.1, so frame 3 is shown, playback
				// stops and AnimationCompleted fires once.
				if (clipTime >= count)
				{
					SetFrameInternal(count - 1, true);
					playing = false;
					if (AnimationCompleted != null)
					{
						AnimationCompleted(this, currentClip);
					}
					return;
				}
				break;
			case tk2dSpriteAnimationClip.WrapMode.RandomLoop:
				// A new random frame is drawn each time clipTime crosses a whole number; the
				// fraction is kept so that frame lengths stay even.
				if ((int)clipTime != (int)(clipTime - deltaTime * clipFps))
				{
					clipTime = UnityEngine.Random.Range(0, count) + (clipTime - (int)clipTime);
				}
				break;
			case tk2dSpriteAnimationClip.WrapMode.RandomFrame:
				// RandomFrame keeps the frame that Play picked.
				return;
		}
		SetFrameInternal(FrameAt(clipTime), true);
	}

	/// <summary>The frame shown at a clip time counted in frames, after the wrap mode.</summary>
	private int FrameAt(float time)
	{
		int count = currentClip.frames.Length;
		int t = (int)time;
		switch (currentClip.wrapMode)
		{
			case tk2dSpriteAnimationClip.WrapMode.LoopSection:
			{
				// Before loopStart the clip plays straight through; after it, frames loopStart to
				// count - 1 repeat. With 6 frames and loopStart 2, t = 7 gives 2 + 5 % 4 = 3.
				int start = Mathf.Clamp(currentClip.loopStart, 0, count - 1);
				if (t < start)
				{
					return t;
				}
				return start + (t - start) % (count - start);
			}
			case tk2dSpriteAnimationClip.WrapMode.PingPong:
			{
				if (count < 2)
				{
					return 0;
				}
				// Plays up and back without repeating the end frames: 4 frames give period 6 and
				// the sequence 0,1,2,3,2,1, so t = 5 gives 6 - 5 = 1.
				int period = 2 * count - 2;
				int p = t % period;
				return p < count ? p : period - p;
			}
			case tk2dSpriteAnimationClip.WrapMode.Once:
				// Clamped so that the last frame holds once the end is reached.
				return Mathf.Min(t, count - 1);
			default:
				return t % count;
		}
	}

	private void SetFrameInternal(int frame, bool triggerEvent)
	{
		// The same frame again means no redraw and no second event.
		if (frame == previousFrame)
		{
			return;
		}
		previousFrame = frame;
		tk2dSpriteAnimationFrame f = currentClip.frames[frame];
		SetSprite(f);
		if (triggerEvent && f.triggerEvent && FrameTriggered != null)
		{
			FrameTriggered(this, currentClip, frame);
		}
	}

	private void SetSprite(tk2dSpriteAnimationFrame f)
	{
		// Without a tk2dBaseSprite the frame is still tracked, but nothing is drawn.
		if (Sprite != null)
		{
			Sprite.SetSprite(f.spriteCollection, f.spriteId);
		}
	}
}
