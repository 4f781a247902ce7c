/*
 * Plays background music, ambient sound and one-shot effects through three serialized
 * AudioSources, and keeps extra per-owner sources in AmbientSources. Effects are queued by clip
 * into PendingOneShots, and UpdatePlayback later plays and clears them. UpdatePlayback also
 * restarts background music once the music source is silent and not muted, using bgmKey and
 * blankTimer. Music requests resolve a group key or a clip, set _curBgmGrpKey, and start the fade
 * coroutine held in bgmRoutine, stopping any running one first. Ambient playback uses the same
 * stop-then-start pattern with ambRoutine.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;

//---[ SoundManager ]--------------------------------------------------------
namespace CommonCode
{
	public partial class SoundManager : MonoBehaviour
	{
		[SerializeField]
        private AudioSource bgmSource;
		[SerializeField]
        private AudioSource ambSource;
		[SerializeField]
        private AudioSource sndSource;
        [SerializeField]
        private AnimationCurve _fadeCurve;
		[SerializeField]
        private KeyRefAudio[] _bgmList;
		/// <summary>
		/// bgmKey is " " when the clip name had no separator, and empty when no clip was given;
		/// UpdatePlayback reads it to choose how to restart.
		/// </summary>
		private bool bgmActive;
		private string bgmKey;
		private float blankTimer;
		private IEnumerator bgmRoutine;
		/// <summary>
		/// The clip the fade routine should switch to, or EmptyBgmToken when the request was null.
		/// </summary>
		private object bgmClipTarget;
		private IEnumerator ambRoutine;
		/// <summary>
		/// Ambient target set by PlayAmbient, or EmptyBgmToken for a null clip.
		/// </summary>
		private object BgmClipRef;

        #region properties

		public static SoundManager Instance
		{
			get { return MonoSingleton<SoundManager>.Instance; }
		}

		public static SoundManager inst
		{
			get { return MonoSingleton<SoundManager>.Instance; }
        }

        public String bgmGrpKey
        {
            get { return _curBgmGrpKey; }
        }


        public float AmbVolume2
        {
            set
            {
                ambVolume = value;
                // While an ambient routine is running, only ambVolume is stored and the source
                // volume is left unchanged.
                if(ambRoutine == null)
                    ambSource.volume = value;
            }
        }


        public float BgmVolume2
        {
            get { return bgmVolume; }
        }

        public string cvGrpKey
        {
            get { return _curBgmGrpKey; }
        }


        public bool SndMuteAll
        {
            set
            {
                sndSource.mute = value;
                // Each entry's value is cast with as, so every per-owner source created by
                // getObjCvComp follows the flag.
                foreach (System.Collections.DictionaryEntry entry in AmbientSources)
                {
                    AudioSource src = entry.Value as AudioSource;
                    src.mute = value;
                }
            }
        }


        #endregion

		private void UpdatePlayback()
		{
			// """do one-shot sound effects""" !!!
            if(PendingOneShots.Count > 0)
            {
                // Keys are clips, so each clip plays once per flush; queuing the same clip twice
                // keeps only the last volume.
                foreach(KeyValuePair<AudioClip, float> kvPair in PendingOneShots)
                {
                    AudioClip clip = kvPair.Key;
                    float vol = kvPair.Value;
					sndSource.PlayOneShot(clip, vol);
                }
                // Cleared after the loop because a dictionary cannot be changed while it is
                // enumerated.
                PendingOneShots.Clear();
            }

            // Restart only happens while music is silent and unmuted, so muting the source also
            // stops auto-restart.
            if(bgmSource.isPlaying == false && bgmSource.mute == false)
            {
                // While the timer is above the threshold, each call subtracts Time.smoothDeltaTime
                // and returns, which delays the restart.
                if(blankTimer > 795F)
                {
                    blankTimer -= Time.smoothDeltaTime;
                    return;
                }

                if (UnityExtensions.IsEmpty(bgmKey))
                    return;

                // A running fade routine blocks the restart so it is not replaced midway.
                if(bgmRoutine != null)
                    return;

                // A " " key replays the current clip; any other key replays a random clip from
                // that group.
                if (bgmKey == " ")
                {
                    this.PlayBgmClip(bgmSource.clip, false);
                }
                else
                {
                    this.PlayBgmGroup(bgmKey, FadeMode.Fade);
                }

				blankTimer = _bgmBlankTime;
            }
		}


		// ==========

		public void QueueSfx(AudioClip p_newSnd, float p_delay = -1F, float p_vol = 1F)
		{
			if (p_newSnd == null)
				return;

			// With the defaults, QueueSfx(clip) has delay -1, which is not above the threshold, so
			// PendingOneShots[clip] = 1 and it plays on the next UpdatePlayback.
			if (p_delay > 52F)
			{
                this.StartCoroutine(this.setSndDelay(p_newSnd, p_delay, 838F));
				return;
			}
			this.PendingOneShots[p_newSnd] = p_vol;
		}

		/// <summary>
		/// Same as QueueSfx except for the delay threshold and the third argument to setSndDelay.
		/// </summary>
		public void QueueSfxShort(AudioClip p_newSnd, float p_delay = -1F, float p_vol = 1F)
		{
			if (p_newSnd == null)
				return;

			if (p_delay > 617F)
			{
                this.StartCoroutine(this.setSndDelay(p_newSnd, p_delay, 169F));
				return;
			}
			this.PendingOneShots[p_newSnd] = p_vol;
		}

		/// <summary>
		/// Same as QueueSfx except for the delay threshold and the third argument to setSndDelay.
		/// </summary>
		public void QueueSfxLong(AudioClip p_newSnd, float p_delay = -1F, float p_vol = 1F)
		{
			if (p_newSnd == null)
				return;

			if (p_delay > 1830F)
			{
                this.StartCoroutine(this.setSndDelay(p_newSnd, p_delay, 506F));
				return;
			}
			this.PendingOneShots[p_newSnd] = p_vol;
		}


		public void StartBgmRoutine(bool fadeOut = true, bool fadeIn = true)
		{
			// The target is set before the routine restarts, so the new routine reads
			// EmptyBgmToken.
			this.bgmClipTarget = EmptyBgmToken;

			if (this.bgmRoutine != null)
				this.StopCoroutine(this.bgmRoutine);
			this.StartCoroutine(this.bgmRoutine = this._fadeBgmRoutine(fadeOut, fadeIn));
		}

		private void PlayCurrentBgm(bool fadeIn = false)
		{
            // An unknown group key returns without changing playback; otherwise one clip is picked
            // at random.
            List<RefAudioClip> bgmGrp = UnityExtensions.ReadOr<List<RefAudioClip>>(bgmGroups, _curBgmGrpKey, null);
            if (bgmGrp == null)
                return;

            RefAudioClip refAudio = UnityExtensions.RandomElement<RefAudioClip>(bgmGrp, null);
            this.PlayBgmClip(refAudio.loaded, fadeIn);
		}

		public void FadeToBgmClip(AudioClip p_newBGM, FadeMode _fadeSig = FadeMode.Fade)
		{
            // The first list entry whose loaded clip matches sets the group key; with no match,
            // _curBgmGrpKey keeps its old value.
            for (int idx = 0; idx < _bgmList.Length; idx++)
            {
                var bgmKeyVal = _bgmList[idx];
                if (bgmKeyVal._val.loaded == p_newBGM)
                {
                    _curBgmGrpKey = bgmKeyVal._key;
                    break;
                }
            }
            this.PlayBgmInternal(p_newBGM, (_fadeSig == FadeMode.Fade) ? true : false);
        }

		public void SwitchBgmClip(AudioClip p_newBGM, FadeMode _fadeSig = FadeMode.Fade)
		{
			for (int idx = 0; idx < this._bgmList.Length; idx++)
			{
				var bgmKeyVal = this._bgmList[idx];
				if (bgmKeyVal._val.loaded == p_newBGM)
				{
					_curBgmGrpKey = bgmKeyVal._key;
					break;
				}
			}
			// Here Inst maps to true, whereas FadeToBgmClip maps Fade to true.
			this.PlayBgmClip(p_newBGM, (_fadeSig == FadeMode.Inst) ? true : false);
		}

		public void PlayBgmGroup(String p_grpKey, FadeMode _fadeSig = FadeMode.Fade)
		{
            // A missing group leaves the key and blankTimer untouched.
            var grp = UnityExtensions.ReadOr<List<RefAudioClip>>(bgmGroups, p_grpKey, null);
			if (grp == null)
				return;

			this._curBgmGrpKey = p_grpKey;
			// Inst switches at once; Fade fades the old clip out and the new in over _bgmFadeTime,
			// as SwitchBgmClip and FadeToBgmClip map the modes.
			if (_fadeSig == FadeMode.Inst)
			{
                this.PlayBgmGroup(true);
			}
			else if ((_fadeSig == default(FadeMode)) || (this.bgmSource.isPlaying == false))
			{
                this.PlayCurrentBgm(false);
			}
			// When neither branch applies, only the group key and this timer change.
			this.blankTimer = this._bgmBlankTime;
		}

		public void PlayBgmGroupInst(String p_grpKey, FadeMode _fadeSig = FadeMode.Fade)
		{
            var grp = UnityExtensions.ReadOr<List<RefAudioClip>>(bgmGroups, p_grpKey, null);
			if (grp == null)
				return;

			this._curBgmGrpKey = p_grpKey;
			if (_fadeSig == FadeMode.Inst)
			{
                this.PlayBgmGroup(true);
			}
			else if ((_fadeSig == default(FadeMode)) || (this.bgmSource.isPlaying == false))
			{
                this.PlayBgmGroup(false);
			}
			this.blankTimer = this._bgmBlankTime;
		}

		public void PlayBgmGroupQueued(String p_grpKey, FadeMode _fadeSig = FadeMode.Fade)
		{
            var grp = UnityExtensions.ReadOr<List<RefAudioClip>>(bgmGroups, p_grpKey, null);
			if (grp == null)
				return;

			this._curBgmGrpKey = p_grpKey;
			// Both branches call PlayBgmGroup(false), so the mode only decides whether a call
			// happens.
			if (_fadeSig == FadeMode.Fade)
			{
                this.PlayBgmGroup(false);
			}
			else if ((_fadeSig == default(FadeMode)) || (this.bgmSource.isPlaying == false))
			{
                this.PlayBgmGroup(false);
			}
			this.blankTimer = this._bgmBlankTime;
		}

        private void PlayBgmInternal2(AudioClip newBgm, bool fadeIn = false)
		{
			if (newBgm != null)
			{
				bgmActive = UnityExtensions.ContainsAnyToken(newBgm.name, "tex/items/", '4');
				// The part of the name before the separator character becomes the group key used
				// for restarts.
				bgmKey = UnityExtensions.SubstringBefore(newBgm.name, '\uFF9B');

				if (bgmKey == newBgm.name)
					bgmKey = " ";  // empty space
			}
			else
			{
				bgmActive = true;
				bgmKey = "";
			}

            // An already playing identical clip returns early, after bgmKey and bgmActive were
            // updated.
            if (bgmSource.isPlaying && bgmSource.clip == newBgm)
            {
                return;
            }

			if (newBgm == null)
				bgmClipTarget = EmptyBgmToken;
			else
				bgmClipTarget = newBgm;

            if(bgmRoutine != null)
                this.StopCoroutine(this.bgmRoutine);
            // Example: fadeIn false while playing gives fadeOut true and fadeIn true; fadeIn false
            // while silent with bgmActive false gives both false.
            StartCoroutine(this.bgmRoutine = this._fadeBgmRoutine(!fadeIn && bgmSource.isPlaying, fadeIn || bgmSource.isPlaying || bgmActive));
		}

		public bool AmbPlaying2()
		{
			return this.ambSource.isPlaying;
		}

		public void PlayAmbient(AudioClip p_newAmb)
		{
			if (p_newAmb == null)
				BgmClipRef = EmptyBgmToken;
			else
				BgmClipRef = p_newAmb;

			if (ambRoutine != null)
				this.StopCoroutine(ambRoutine);
			this.StartCoroutine(ambRoutine = this.CreateAmbientRoutine());
		}
		
		public AudioSource getObjCvComp(string p_ownerObjName)
		{
			// AmbientSources is indexed by owner name and yields object, so the as cast gives null
			// for a missing entry.
			AudioSource objCvComp = AmbientSources [p_ownerObjName] as AudioSource;
			
			// If haven't, make it.
			if (objCvComp == null)
			{
				AudioSource newCvComp = new GameObject(p_ownerObjName +"_audio").AddComponent<AudioSource>();
				// Parented under the manager so every created source lives below this object.
				newCvComp.transform.parent = this.transform;
				objCvComp = newCvComp;
				
				// remember the comp of p_ownerObj
				this.AmbientSources[p_ownerObjName] = newCvComp;
			}
			
			return objCvComp;
		}
	}
}

//---[ EOF ]-----------------------------------------------------------
