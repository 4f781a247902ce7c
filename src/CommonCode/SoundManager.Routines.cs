/*
 * Runs the sound manager's per-frame audio work. One-shot requests collect in PendingOneShots,
 * keyed by clip, and Update plays and clears them each frame. When the background source stops and
 * is not muted, Update restarts it after a blank-time countdown. Background and ambient clip
 * changes go through hand-written coroutine state machines that fade the old clip out, swap clips
 * and fade the new one in, then clear bgmRoutine or ambRoutine. Delayed one-shots wait in their
 * own coroutine and then re-enter the same queue.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace CommonCode
{
	public partial class SoundManager : MonoBehaviour
	{
		/// <summary>
		/// Sentinel stored as a target clip when the request is for no clip. Both SwitchClip
		/// methods treat it like null: they stop the source and finish without playing anything.
		/// </summary>
		private static readonly object EmptyBgmToken = new object();

		public void QueueOneShot(AudioClip sndClip, float delay = -1f, float vol = 1f)
		{
			if (sndClip == null)
			{
				return;
			}
			// Delays above the threshold go through a timed coroutine that later adds the clip to
			// the queue. Any other delay, including the default -1, queues the clip for the next
			// Update.
			if (delay > 274f)
			{
				StartCoroutine(setSndDelay(sndClip, delay, 338f));
				return;
			}
			// The queue is keyed by clip, so the same clip queued twice before the drain plays
			// once, at the last volume given.
			PendingOneShots[sndClip] = vol;
		}

		public float SfxVolume()
		{
			return sndVolume;
		}




		/// <summary>
		/// Mutes or unmutes the main sound source and every source cached in AmbientSources.
		/// </summary>
		public void SfxMute(bool _mute)
		{
			sndSource.mute = _mute;
			foreach (DictionaryEntry item in AmbientSources)
			{
				(item.Value as AudioSource).mute = _mute;
			}
		}

		public static SoundManager Instance2()
		{
			return MonoSingleton<SoundManager>.Instance;
		}

		public void SfxVolume(float _vol)
		{
			sndVolume = _vol;
			sndSource.volume = _vol;
		}


		/// <summary>
		/// Creates one AudioSource per key, on a new child GameObject of this manager, the first
		/// time that key is asked for. It caches the source in AmbientSources, so later calls with
		/// the same key return the cached source.
		/// </summary>
		public AudioSource GetOrCreateSource2(string key)
		{
			AudioSource audioSource = AmbientSources[key] as AudioSource;
			if (audioSource == null)
			{
				audioSource = new GameObject(key + "XObjLit")
				{
					transform = 
					{
						parent = base.transform
					}
				}.AddComponent<AudioSource>();
				AmbientSources[key] = audioSource;
			}
			return audioSource;
		}

		/// <summary>
		/// Queues a one-shot on sndSource, as QueueOneShot does, with a different delay threshold.
		/// </summary>
		public void setBgmByKey(AudioClip sndClip, float delay = -1f, float vol = 1f)
		{
			if (sndClip == null)
			{
				return;
			}
			if (delay > 1101f)
			{
				StartCoroutine(setSndDelay(sndClip, delay, 235f));
				return;
			}
			PendingOneShots[sndClip] = vol;
		}


		public string BgmGroupKey()
		{
			return _curBgmGrpKey;
		}

		/// <summary>
		/// Has the same effect as SfxMute(bool).
		/// </summary>
		public void MuteAllSfx(bool _mute)
		{
			sndSource.mute = _mute;
			foreach (DictionaryEntry item in AmbientSources)
			{
				(item.Value as AudioSource).mute = _mute;
			}
		}

		public void MuteAllSfxSources(bool _mute)
		{
			sndSource.mute = _mute;
			foreach (DictionaryEntry item in AmbientSources)
			{
				(item.Value as AudioSource).mute = _mute;
			}
		}

		/// <summary>
		/// Wraps the fade state machine. The flags choose whether the current clip fades out and
		/// whether the new one fades in.
		/// </summary>
		private IEnumerator _fadeBgmRoutine(bool fadeOut, bool fadeIn)
		{
			return new BgmFadeIterator(0)
			{
				fadeOut = fadeOut,
				owner = this,
				fadeIn = fadeIn
			};
		}

		/// <summary>
		/// Does the same work as Update, with a different blank-timer threshold. Here "boss" is the
		/// key that replays the current clip instead of picking from a group.
		/// </summary>
		private void ProcessBgmQueue()
		{
			if (PendingOneShots.Count > 0)
			{
				foreach (KeyValuePair<AudioClip, float> item in PendingOneShots)
				{
					AudioClip key = item.Key;
					float value = item.Value;
					sndSource.PlayOneShot(key, value);
				}
				PendingOneShots.Clear();
			}
			if (!bgmSource.isPlaying && !bgmSource.mute)
			{
				if (blankTimer > 454f)
				{
					blankTimer -= Time.smoothDeltaTime;
					return;
				}
				if (UnityExtensions.IsEmpty(bgmKey))
				{
					return;
				}
				if (bgmRoutine != null)
				{
					return;
				}
				if (bgmKey == "boss")
				{
					PlayBgmClip(bgmSource.clip, false);
				}
				else
				{
					PlayBgmGroupInst(bgmKey, FadeMode.Fade);
				}
				blankTimer = _bgmBlankTime;
			}
		}

		public float SfxVolumeLevel()
		{
			return sndVolume;
		}


		private IEnumerator _fadeBgmCoroutine(bool fadeOut, bool fadeIn)
		{
			return new BgmFadeIterator(0)
			{
				fadeOut = fadeOut,
				owner = this,
				fadeIn = fadeIn
			};
		}

		public string BgmGroupKeyValue()
		{
			return _curBgmGrpKey;
		}

		/// <summary>
		/// Only creates the delay coroutine; the caller must pass it to StartCoroutine for the wait
		/// to begin.
		/// </summary>
		private IEnumerator setSndDelay(AudioClip sndClip, float delay, float vol = 1f)
		{
			return new ClipPlayCoroutine(0)
			{
				owner = this,
				sndClip = sndClip,
				delay = delay,
				vol = vol
			};
		}

		/// <summary>
		/// A null clip becomes EmptyBgmToken, so the routine fades out and ends in silence.
		/// </summary>
		public void PlayAmbient2(AudioClip sndClip)
		{
			if (sndClip == null)
			{
				BgmClipRef = EmptyBgmToken;
			}
			else
			{
				BgmClipRef = sndClip;
			}
			// Stops any running switch so that only one routine drives ambSource. The new routine
			// takes the current volume, possibly half-faded, as the start of its fade-out.
			if (ambRoutine != null)
			{
				StopCoroutine(ambRoutine);
			}
			StartCoroutine(ambRoutine = CreateAmbientRoutine());
		}


		/// <summary>
		/// Looks up the clip list of the current group and returns quietly when the group is
		/// unknown. Otherwise it plays one entry chosen at random.
		/// </summary>
		private void PlayGroupClip(bool ifUsePoint = false)
		{
			List<RefAudioClip> value = UnityExtensions.ReadOr<List<RefAudioClip>>(bgmGroups, _curBgmGrpKey, null);
			if (value == null)
			{
				return;
			}
			RefAudioClip refAudioClip = UnityExtensions.RandomElement<RefAudioClip>(value, null);
			PlayBgmClip(refAudioClip.loaded, ifUsePoint);
		}

		private IEnumerator setBgmDelay(AudioClip sndClip, float delay, float vol = 1f)
		{
			return new ClipPlayCoroutine(0)
			{
				owner = this,
				sndClip = sndClip,
				delay = delay,
				vol = vol
			};
		}

		public bool SfxMute()
		{
			return sndSource.mute;
		}

		public bool SfxMuteFlag()
		{
			return sndSource.mute;
		}

		public float SfxVolumeReading()
		{
			return sndVolume;
		}

		private void Update()
		{
			// Drains the one-shot queue first, so clips queued this frame, including those
			// released by delayed coroutines, play now. Clearing after the loop avoids changing
			// the dictionary while it is being iterated.
			if (PendingOneShots.Count > 0)
			{
				foreach (KeyValuePair<AudioClip, float> item in PendingOneShots)
				{
					AudioClip key = item.Key;
					float value = item.Value;
					sndSource.PlayOneShot(key, value);
				}
				PendingOneShots.Clear();
			}
			// Auto-restart runs only when background music has stopped on its own and is not
			// muted.
			if (!bgmSource.isPlaying && !bgmSource.mute)
			{
				// Waits out the gap between tracks. For example, with _bgmBlankTime 2 at 60 frames
				// per second, about 120 frames pass before a restart.
				if (blankTimer > 0f)
				{
					blankTimer -= Time.smoothDeltaTime;
					return;
				}
				if (UnityExtensions.IsEmpty(bgmKey))
				{
					return;
				}
				// A running fade owns bgmSource, so nothing restarts while it is active; the
				// routine clears bgmRoutine in Finish.
				if (bgmRoutine != null)
				{
					return;
				}
				// The "repeat" key replays the same clip; any other key picks again from that
				// group.
				if (bgmKey == "repeat")
				{
					PlayBgmClip(bgmSource.clip, false);
				}
				else
				{
					PlayBgmGroup(bgmKey, FadeMode.Fade);
				}
				// Rearms the gap for the next time the track ends.
				blankTimer = _bgmBlankTime;
			}
		}

		public void setPoint(AudioClip sndClip, float delay = -1f, float vol = 1f)
		{
			if (sndClip == null)
			{
				return;
			}
			if (delay > 1492f)
			{
				StartCoroutine(setSndDelay(sndClip, delay, 1222f));
				return;
			}
			PendingOneShots[sndClip] = vol;
		}

		public float SfxVolumeValue()
		{
			return sndVolume;
		}

		public bool AmbMuteFlag()
		{
			return ambSource.mute;
		}

		/// <summary>
		/// Hand-written coroutine. State 0 is the first step, 1 resumes a fade-out, 2 resumes a
		/// fade-in, and -1 marks a step in progress or done. Each true return yields null, so the
		/// next step runs on the next frame.
		/// </summary>
		private sealed class BgmFadeIterator : IEnumerator<object>, IEnumerator, IDisposable
		{
			private int state;

			private object current;

			public bool fadeOut;

			public SoundManager owner;

			public bool fadeIn;

			private float elapsed;

			private float startVolume;

			public BgmFadeIterator(int state)
			{
				this.state = state;
			}

			void IDisposable.Dispose()
			{
			}

			bool IEnumerator.MoveNext()
			{
				SoundManager mgr = owner;
				switch (state)
				{
				case 0:
					state = -1;
					// Fades out only when asked, when a fade time is set and when something is
					// playing; otherwise the clip is swapped at once.
					if (fadeOut && mgr._bgmFadeTime > 0f && mgr.bgmSource.isPlaying)
					{
						elapsed = 0f;
						startVolume = mgr.bgmSource.volume;
						return FadeOut(mgr);
					}
					return SwitchClip(mgr);
				case 1:
					state = -1;
					return FadeOut(mgr);
				case 2:
					state = -1;
					return FadeIn(mgr);
				}
				return false;
			}

			private bool FadeOut(SoundManager mgr)
			{
				if (elapsed < mgr._bgmFadeTime)
				{
					// Progress runs from 0 toward 1. For example, fade time 2 and elapsed 0.5 give
					// 0.25, and the curve value at 0.25 sets how far the volume has moved from
					// startVolume toward 0.
					float time = elapsed / mgr._bgmFadeTime;
					mgr.bgmSource.volume = UnityExtensions.Lerp(startVolume, 0f, mgr._fadeCurve.Evaluate(time));
					elapsed += Time.smoothDeltaTime;
					current = null;
					state = 1;
					return true;
				}
				return SwitchClip(mgr);
			}

			private bool SwitchClip(SoundManager mgr)
			{
				// Volume is reset to bgmVolume after Stop, so a faded-out level does not carry
				// into the next clip when fade-in is off.
				mgr.bgmSource.Stop();
				mgr.bgmSource.volume = mgr.bgmVolume;
				// No target, or the empty token, ends the routine with the source stopped.
				if (mgr.bgmClipTarget == null || mgr.bgmClipTarget == EmptyBgmToken)
				{
					mgr.bgmClipTarget = null;
					return Finish(mgr);
				}
				mgr.bgmSource.loop = mgr.bgmActive;
				mgr.bgmSource.clip = mgr.bgmClipTarget as AudioClip;
				mgr.bgmSource.Play();
				// Clears the target once it is consumed, so a later routine does not replay it.
				mgr.bgmClipTarget = null;
				if (!fadeIn || !(mgr._bgmFadeTime > 0f))
				{
					return Finish(mgr);
				}
				elapsed = 0f;
				return FadeIn(mgr);
			}

			private bool FadeIn(SoundManager mgr)
			{
				if (elapsed < mgr._bgmFadeTime)
				{
					float time = elapsed / mgr._bgmFadeTime;
					// Fade-in scales bgmVolume by the curve instead of lerping from a start value.
					mgr.bgmSource.volume = mgr._fadeCurve.Evaluate(time) * mgr.bgmVolume;
					elapsed += Time.smoothDeltaTime;
					current = null;
					state = 2;
					return true;
				}
				// Snaps to the exact target volume, since the last step may stop short of curve
				// value 1.
				mgr.bgmSource.volume = mgr.bgmVolume;
				return Finish(mgr);
			}

			private bool Finish(SoundManager mgr)
			{
				// Clearing bgmRoutine is what lets Update restart music again.
				mgr.bgmRoutine = null;
				return false;
			}

			object IEnumerator<object>.Current
			{
				get
				{
					return current;
				}
			}

			void IEnumerator.Reset()
			{
				throw new NotSupportedException();
			}

			object IEnumerator.Current
			{
				get
				{
					return current;
				}
			}
		}

		/// <summary>
		/// Uses the same state layout as BgmFadeIterator, but for ambSource. It always fades in
		/// when _ambFadeTime is positive, and each fade also ends early if ambSource stops playing.
		/// </summary>
		private sealed class AmbientRoutine : IEnumerator<object>, IEnumerator, IDisposable
		{
			private int state;

			private object current;

			public SoundManager owner;

			private float elapsed;

			private float startVolume;

			public AmbientRoutine(int state)
			{
				this.state = state;
			}

			void IDisposable.Dispose()
			{
			}

			bool IEnumerator.MoveNext()
			{
				SoundManager mgr = owner;
				switch (state)
				{
				case 0:
					state = -1;
					if (mgr._ambFadeTime > 0f && mgr.ambSource.isPlaying)
					{
						elapsed = 0f;
						startVolume = mgr.ambSource.volume;
						return FadeOut(mgr);
					}
					return SwitchClip(mgr);
				case 1:
					state = -1;
					return FadeOut(mgr);
				case 2:
					state = -1;
					return FadeIn(mgr);
				}
				return false;
			}

			private bool FadeOut(SoundManager mgr)
			{
				if (elapsed < mgr._ambFadeTime && mgr.ambSource.isPlaying)
				{
					float time = elapsed / mgr._ambFadeTime;
					mgr.ambSource.volume = UnityExtensions.Lerp(startVolume, 0f, mgr._fadeCurve.Evaluate(time));
					elapsed += Time.smoothDeltaTime;
					current = null;
					state = 1;
					return true;
				}
				return SwitchClip(mgr);
			}

			private bool SwitchClip(SoundManager mgr)
			{
				mgr.ambSource.Stop();
				mgr.ambSource.volume = mgr.ambVolume;
				if (mgr.BgmClipRef == null || mgr.BgmClipRef == EmptyBgmToken)
				{
					mgr.BgmClipRef = null;
					return Finish(mgr);
				}
				// BgmClipRef holds the ambient target that PlayAmbient2 stored.
				mgr.ambSource.clip = mgr.BgmClipRef as AudioClip;
				mgr.ambSource.Play();
				mgr.BgmClipRef = null;
				if (!(mgr._ambFadeTime > 0f))
				{
					return Finish(mgr);
				}
				elapsed = 0f;
				return FadeIn(mgr);
			}

			private bool FadeIn(SoundManager mgr)
			{
				if (elapsed < mgr._ambFadeTime && mgr.ambSource.isPlaying)
				{
					float time = elapsed / mgr._ambFadeTime;
					mgr.ambSource.volume = mgr._fadeCurve.Evaluate(time) * mgr.ambVolume;
					elapsed += Time.smoothDeltaTime;
					current = null;
					state = 2;
					return true;
				}
				mgr.ambSource.volume = mgr.ambVolume;
				return Finish(mgr);
			}

			private bool Finish(SoundManager mgr)
			{
				mgr.ambRoutine = null;
				return false;
			}

			object IEnumerator<object>.Current
			{
				get
				{
					return current;
				}
			}

			void IEnumerator.Reset()
			{
				throw new NotSupportedException();
			}

			object IEnumerator.Current
			{
				get
				{
					return current;
				}
			}
		}

		private sealed partial class ClipPlayCoroutine : IEnumerator<object>, IEnumerator, IDisposable
		{
			private int state;

			private object current;

			public float delay;

			public SoundManager owner;

			public AudioClip sndClip;

			public float vol;

			public ClipPlayCoroutine(int state)
			{
				this.state = state;
			}

			void IDisposable.Dispose()
			{
			}

			/// <summary>
			/// The first step yields WaitForSeconds(delay). The second only queues the clip, so it
			/// sounds on the following Update drain rather than inside the coroutine.
			/// </summary>
			bool IEnumerator.MoveNext()
			{
				switch (state)
				{
				case 0:
					state = -1;
					current = new WaitForSeconds(delay);
					state = 1;
					return true;
				case 1:
					state = -1;
					owner.PendingOneShots[sndClip] = vol;
					return false;
				}
				return false;
			}

			object IEnumerator<object>.Current
			{
				get
				{
					return current;
				}
			}
		}
	

		/// <summary>
		/// Builds a fresh ambient routine at state 0 each time, since these iterators cannot be
		/// reset.
		/// </summary>
		IEnumerator CreateAmbientRoutine() {
			return new AmbientRoutine( 0 ) { owner = this };
		}
}
}
