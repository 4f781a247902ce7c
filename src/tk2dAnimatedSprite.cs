using UnityEngine;

// Animated sprite - is a sprite with animation definition included.
[AddComponentMenu("2D Toolkit/Sprite/tk2dAnimatedSprite (Obsolete)")]
public class tk2dAnimatedSprite : tk2dSprite
{
	[SerializeField]
	private tk2dSpriteAnimator _animator;
	[SerializeField]
	private tk2dSpriteAnimation anim;
	[SerializeField]
	private int clipId;

	public bool playAutomatically;
	public bool createCollider;

	public FrameEventHandler AnimationCompleteDelegate;
	public ClipFrameEventHandler FrameEventDelegate;

	public delegate void FrameEventHandler(tk2dAnimatedSprite sprite, int clipId);
	public delegate void ClipFrameEventHandler(tk2dAnimatedSprite sprite, tk2dSpriteAnimationClip clip, tk2dSpriteAnimationFrame frame, int frameNum);

	public tk2dSpriteAnimator SpriteAnimatorInternal
	{
		get
		{
			CheckAddAnimatorInternal();
			return _animator;
		}
	}

	/// <summary>
	/// Every wrapper member goes through SpriteAnimatorInternal, so even a read such as Playing can
	/// add a tk2dSpriteAnimator to this GameObject. The three serialized fields are copied only
	/// into an animator this method adds; an animator already on the object keeps its own Library,
	/// DefaultClipId and playAutomatically.
	/// </summary>
	void CheckAddAnimatorInternal()
	{
		if (_animator == null)
		{
			// Prefer an animator already on the object so a second one is never added beside it.
			_animator = GetComponent<tk2dSpriteAnimator>();
			if (_animator == null)
			{
				_animator = gameObject.AddComponent<tk2dSpriteAnimator>();
				_animator.Library = anim;
				_animator.DefaultClipId = clipId;
				_animator.playAutomatically = playAutomatically;
			}
		}
	}

	public static bool GlobalPaused
	{
		// Static and forwarded to the animator class, so setting it affects every animator, not
		// just this sprite.
		get { return tk2dSpriteAnimator.GlobalPaused; }
		set { tk2dSpriteAnimator.GlobalPaused = value; }
	}

	public static float DefaultFps
	{
		get { return tk2dSpriteAnimator.DefaultFps; }
	}

	/// <summary>
	/// The base sprite gets a box collider only when createCollider is set.
	/// </summary>
	protected override bool NeedBoxCollider()
	{
		return createCollider;
	}

	void Start()
	{
		CheckAddAnimatorInternal();
	}

	void OnEnable()
	{
		// Plain assignment replaces whatever handler the animator held, so this sprite becomes the
		// only receiver of both callbacks while enabled.
		SpriteAnimatorInternal.AnimationCompleted = OnAnimationCompleted;
		SpriteAnimatorInternal.FrameTriggered = OnFrameTriggered;
	}

	void OnDisable()
	{
		// Clears both callbacks outright, including any handler set on the animator by other code.
		SpriteAnimatorInternal.AnimationCompleted = null;
		SpriteAnimatorInternal.FrameTriggered = null;
	}

	// Called by the sprite animator
	void OnAnimationCompleted(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip)
	{
		if (AnimationCompleteDelegate != null)
		{
			// Stays -1 when the animator has no library or the finished clip is not one of its
			// clips.
			int clipIndex = -1;
			tk2dSpriteAnimationClip[] clips = (animator.Library != null) ? animator.Library.Clips : null;
			if (clips != null)
			{
				for (int i = 0; i < clips.Length; ++i)
				{
					// Matched by reference, so an equal copy of a clip is not found. If the
					// finished clip is Clips[2], handlers receive 2.
					if (clips[i] == clip)
					{
						clipIndex = i;
						break;
					}
				}
			}
			AnimationCompleteDelegate(this, clipIndex);
		}
	}

	// Called by the sprite animator
	void OnFrameTriggered(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip, int frame)
	{
		// frame indexes clip.frames directly, so it must lie between 0 and frames.Length - 1.
		if (FrameEventDelegate != null)
			FrameEventDelegate(this, clip, clip.frames[frame], frame);
	}

	/// <summary>
	/// <para>Whether the animation is currently paused.</para>
	/// </summary>
	public bool Paused {
		get { return SpriteAnimatorInternal.Paused; }
		set { SpriteAnimatorInternal.Paused = value; }
	}

	/// <summary>
	/// <para>The animation library used by the animator.</para>
	/// </summary>
	public tk2dSpriteAnimation Library {
		get { return SpriteAnimatorInternal.Library; }
		set { SpriteAnimatorInternal.Library = value; }
	}

	/// <summary>
	/// <para>The index of the default clip.</para>
	/// </summary>
	public int DefaultClipId {
		get { return SpriteAnimatorInternal.DefaultClipId; }
		set { SpriteAnimatorInternal.DefaultClipId = value; }
	}

	/// <summary>
	/// <para>Current animation's fps.</para>
	/// </summary>
	public float ClipFps {
		get { return SpriteAnimatorInternal.ClipFps; }
		set { SpriteAnimatorInternal.ClipFps = value; }
	}

	/// <summary>
	/// <para>Current animation's clip.</para>
	/// </summary>
	public tk2dSpriteAnimationClip CurrentClip {
		get { return SpriteAnimatorInternal.CurrentClip; }
	}

	/// <summary>
	/// <para>Gets the clip time (in seconds)</para>
	/// </summary>
	public float ClipTimeSeconds {
		get { return SpriteAnimatorInternal.ClipTimeSeconds; }
	}

	/// <summary>
	/// <para>Gets a value indicating whether an animation is currently playing.</para>
	/// </summary>
	public bool Playing {
		get { return SpriteAnimatorInternal.Playing; }
	}

	/// <summary>
	/// <para>Gets a value indicating whether an animation is currently playing.</para>
	/// </summary>
	[System.Obsolete]
	public bool isPlaying()
	{
		return SpriteAnimatorInternal.Playing;
	}

	/// <summary>
	/// <para>Gets a value indicating whether the given clip is currently playing.</para>
	/// </summary>
	public bool IsPlaying(tk2dSpriteAnimationClip clip)
	{
		return SpriteAnimatorInternal.IsPlaying(clip);
	}

	/// <summary>
	/// <para>Gets a value indicating whether the named clip is currently playing.</para>
	/// </summary>
	public bool IsPlaying(string name)
	{
		return SpriteAnimatorInternal.IsPlaying(name);
	}

	/// <summary>
	/// <para>Sets current sprite frame based on the frame number given.</para>
	/// </summary>
	/// <param name="currFrame">Frame number.</param>
	public void SetFrame(int currFrame)
	{
		SpriteAnimatorInternal.SetFrame(currFrame);
	}

	/// <summary>
	/// <para>Sets Frame of currently playing animation.</para>
	/// </summary>
	/// <param name="currFrame">Frame number.</param>
	/// <param name="triggerEvent">Generate events.</param>
	public void SetFrame(int currFrame, bool triggerEvent)
	{
		SpriteAnimatorInternal.SetFrame(currFrame, triggerEvent);
	}

	/// <summary>
	/// <para>Updates animation.</para>
	/// </summary>
	/// <param name="deltaTime">Delta time.</param>
	public void UpdateAnimation(float deltaTime)
	{
		SpriteAnimatorInternal.UpdateAnimation(deltaTime);
	}

	/// <summary>
	/// <para>Plays the default animation.</para>
	/// </summary>
	public void Play()
	{
		// Without a default clip this does nothing and raises no error. The same holds for the
		// other default-clip overloads below.
		if (SpriteAnimatorInternal.DefaultClip != null) {
			SpriteAnimatorInternal.Play(SpriteAnimatorInternal.DefaultClip);
		}
	}

	/// <summary>
	/// <para>Plays the default animation from the given time.</para>
	/// </summary>
	/// <param name="clipStartTime">Seconds to offset animation by.</param>
	public void Play(float clipStartTime)
	{
		if (SpriteAnimatorInternal.DefaultClip != null) {
			SpriteAnimatorInternal.PlayFrom(SpriteAnimatorInternal.DefaultClip, clipStartTime);
		}
	}

	/// <summary>
	/// <para>Plays the named animation.</para>
	/// </summary>
	/// <param name="name">Animation name.</param>
	public void Play(string name)
	{
		SpriteAnimatorInternal.Play(name);
	}

	/// <summary>
	/// <para>Plays the named animation from the given time.</para>
	/// </summary>
	/// <param name="name">Animation name.</param>
	/// <param name="clipStartTime">Seconds to offset animation by.</param>
	public void Play(string name, float clipStartTime)
	{
		SpriteAnimatorInternal.PlayFrom(name, clipStartTime);
	}

	/// <summary>
	/// <para>Plays an animation clip from the given time.</para>
	/// </summary>
	/// <param name="clip">Animation clip.</param>
	/// <param name="clipStartTime">Seconds to offset animation by.</param>
	public void Play(tk2dSpriteAnimationClip clip, float clipStartTime) {
		SpriteAnimatorInternal.PlayFrom(clip, clipStartTime);
	}

	/// <summary>
	/// <para>Plays an animation clip from the given time at the given frame rate.</para>
	/// </summary>
	/// <param name="clip">Animation clip.</param>
	/// <param name="clipStartTime">Seconds to offset animation by.</param>
	/// <param name="overrideFps">Clip fps.</param>
	public void Play(tk2dSpriteAnimationClip clip, float clipStartTime, float overrideFps) {
		SpriteAnimatorInternal.Play(clip, clipStartTime, overrideFps);
	}

	/// <summary>
	/// <para>Plays the default animation from the specified frame.</para>
	/// </summary>
	/// <param name="frame">Frame number.</param>
	public void PlayFromFrame(int frame)
	{
		if (SpriteAnimatorInternal.DefaultClip != null) {
			SpriteAnimatorInternal.PlayFromFrame(SpriteAnimatorInternal.DefaultClip, frame);
		}
	}

	/// <summary>
	/// <para>Plays the named animation from the specified frame.</para>
	/// </summary>
	/// <param name="name">Animation name.</param>
	/// <param name="frame">Frame number.</param>
	public void PlayFromFrame(string name, int frame)
	{
		SpriteAnimatorInternal.PlayFromFrame(name, frame);
	}

#region Control Functions

	/// <summary>
	/// <para>Pauses the current animation.</para>
	/// </summary>
	public void Pause()
	{
		SpriteAnimatorInternal.Pause();
	}

	/// <summary>
	/// <para>Resumes the current animation if any.</para>
	/// </summary>
	public void Resume()
	{
		SpriteAnimatorInternal.Resume();
	}

	/// <summary>
	/// <para>Stops the current animation.</para>
	/// </summary>
	public void Stop()
	{
		SpriteAnimatorInternal.Stop();
	}

	/// <summary>
	/// <para>Stops the current animation and resets the sprite to the first frame.</para>
	/// </summary>
	public void StopAndResetFrame() 
	{
		SpriteAnimatorInternal.StopAndResetFrame();
	}
#endregion

	/// <summary>
	/// <para>Tries to retrieve an animation clip with the specified name.</para>
	/// </summary>
	/// <param name="name">The name of the animation clip to retrieve.</param>
	/// <returns>An animation clip for the given name if it exists; null otherwise.</returns>
	public tk2dSpriteAnimationClip GetClipByName(string name)
	{
		return SpriteAnimatorInternal.GetClipByName(name);
	}

	/// <summary>
	/// <para>Tries to get the clip id for the specified clip name.</para>
	/// </summary>
	/// <param name="name">The name of the clip to match.</param>
	/// <returns>The clip id for the corresponding clip name; -1 if no match.</returns>
	public int GetClipIdByName(string name)
	{
		return SpriteAnimatorInternal.GetClipIdByName(name);
	}

	/// <summary>
	/// <para>Create an animated sprite showing the first frame of the given clip.</para>
	/// </summary>
	public static tk2dAnimatedSprite AddComponent(GameObject go, tk2dSpriteAnimation spriteAnimation, int clipId)
	{
		// clipId must be a valid index into spriteAnimation.Clips, and that clip needs at least
		// one frame, or this throws before the component is added.
		tk2dSpriteAnimationClip clip = spriteAnimation.Clips[clipId];
		tk2dAnimatedSprite sprite = go.AddComponent<tk2dAnimatedSprite>();
		// The sprite shows the clip's first frame right away, before any animation update runs.
		sprite.SetSprite(clip.frames[0].spriteCollection, clip.frames[0].spriteId);

		sprite.anim = spriteAnimation;
		sprite.clipId = clipId;
		sprite.Library = spriteAnimation;
		sprite.DefaultClipId = clipId;

		return sprite;
	}
}
