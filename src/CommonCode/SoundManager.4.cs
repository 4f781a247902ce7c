/*
 * Controls playback and exposes volume and mute accessors for three audio channels: background
 * music, ambient sound and sound effects. The fields bgmVolume, ambVolume and sndVolume hold the
 * requested levels, and the BGM and ambient setters write that level to the source only while the
 * channel's fade coroutine reference is null, so a running fade keeps control of the volume. BGM
 * and ambient changes run through coroutines stored in bgmRoutine and ambRoutine, and each start
 * first stops the stored one so a channel never has two fades at once. Group-based BGM checks a
 * key against bgmGroups before switching and resets blankTimer to _bgmBlankTime.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Sirenix.OdinInspector;
using UnityEngine;


namespace CommonCode
{
	public partial class SoundManager : MonoBehaviour
	{
		static public SoundManager Instance { get { return MonoSingleton<SoundManager>.Instance;}}


		public bool isAmbPlaying()
		{
			return _amb.isPlaying;
		}

		/// <summary>
		/// Sets the target to EmptyBgmToken, then replaces any running BGM coroutine with
		/// FadeInOutRoutine using din and isClear.
		/// </summary>
		public void StopBGM(bool din = true, bool isClear = true)
		{
			bgmClipTarget = EmptyBgmToken;
			if (bgmRoutine != null)
				StopCoroutine(bgmRoutine);
			StartCoroutine(bgmRoutine = FadeInOutRoutine(din, isClear));
		}

		public void PlayBGM(AudioClip clip, FadeMode mode = FadeMode.Fade)
		{
			// Finds the _bgmList entry whose loaded clip is this clip and records its key as the
			// current group; if no entry matches, _curBgmGrpKey keeps its old value.
			for (int i = 0; i < _bgmList.Length; ++i)
			{
				var item = _bgmList[i];
				if (item._val.loaded == clip)
				{
					_curBgmGrpKey = item._key;
					break;
				}
			}
			// Fading is used only for FadeMode.Fade; any other mode passes false.
			PlayBgmInternal2(clip, mode == FadeMode.Fade);
		}

		public void PlayAmb(AudioClip clip)
		{
			// A null clip is stored as EmptyBgmToken rather than null before the ambient routine
			// restarts.
			if (clip == null)
			{
				BgmClipRef = EmptyBgmToken;
			}
			else
			{
				BgmClipRef = clip;
			}

			if (ambRoutine != null)
				StopCoroutine(ambRoutine);

			StartCoroutine(ambRoutine = AmbientFadeRoutine());
		}

		public void ChangeBgmGroup(string key, FadeMode mode = FadeMode.Fade)
		{
			// Unknown keys return early, leaving the current group key and blankTimer unchanged.
			if (UnityExtensions.ReadOr<List<RefAudioClip>>(bgmGroups, key, null) == null)
				return;
			_curBgmGrpKey = key;
			// Inst plays a group clip at once, and Fade, or any mode while BGM is silent, resumes
			// the group. Any other mode while BGM is playing only updates the key and timer, so
			// the new group is not started here.
			if (mode == FadeMode.Inst)
			{
				PlayGroupClip(false);
			}
			else if (mode == FadeMode.Fade || !_bgm.isPlaying)
			{
				ResumeBgmGroup(false);
			}

			blankTimer = _bgmBlankTime;
		}

		[ShowInInspector] public float AmbVolume3
		{
			get { return ambVolume; }
			set
			{
				ambVolume = value;
				// While an ambient fade runs, only the stored level changes.
				if(ambRoutine == null)
					_amb.volume = value;
			}
		}

		public bool IsBgmMutedCheck()
		{
			return _bgm.mute;
		}

		public bool IsAmbMuted2()
		{
			return _amb.mute;
		}

		public bool IsAmbMutedCheck()
		{
			return _amb.mute;
		}

		public void SetAmbMuted(bool value)
		{
			_amb.mute = value;
		}

		public bool IsSndMuted()
		{
			return _snd.mute;
		}

		public bool IsSndMutedCheck()
		{
			return _snd.mute;
		}

		public float GetBgmVolume()
		{
			return bgmVolume;
		}

		public void SetBgmVolume2(float value)
		{
			bgmVolume = value;
			if (bgmRoutine == null)
				_bgm.volume = value;
		}

		public float GetAmbVolume()
		{
			return ambVolume;
		}
	

		public void SetAmbVolume(float value)
		{
			ambVolume = value;
			if (ambRoutine == null)
			{
				ambSource.volume = value;
			}
		}

		public void SetSfxVolume(float value)
		{
			sndVolume = value;
			sndSource.volume = value;
		}

		public float GetSfxVolume()
		{
			return sndVolume;
		}

		[ShowInInspector]
		public float BgmVolume
		{
			get
			{
				return bgmVolume;
			}
			set
			{
				bgmVolume = value;
				if (bgmRoutine == null)
				{
					bgmSource.volume = value;
				}
			}
		}

        public string CurBgmGrpKey()
        {
            return _curBgmGrpKey;
        }

        public string GetCurBgmGrpKey()
        {
            return _curBgmGrpKey;
        }

        public bool IsAmbPlaying()
        {
            return ambSource.isPlaying;
        }

        public void BgmVolume2(float volume)
        {
            bgmVolume = volume;
            if (bgmRoutine == null)
            {
                bgmSource.volume = volume;
            }
        }

        public void AmbVolume(float volume)
        {
            ambVolume = volume;
            if (ambRoutine == null)
            {
                ambSource.volume = volume;
            }
        }

        public float SndVolume()
        {
            return sndVolume;
        }

        public void PlayBgmGroup(string key,
            FadeMode mode =
                FadeMode.Fade)
        {
            if (UnityExtensions.ReadOr<List<RefAudioClip>>(
                bgmGroups, key, null) == null)
            {
                return;
            }
            _curBgmGrpKey = key;
            // The branches differ from ChangeBgmGroup: Fade restarts the group, and Excls or a
            // silent source plays at once. Inst while BGM is playing only updates the key and
            // timer.
            if (mode == FadeMode.Fade)
            {
                RestartBgmGroup(false);
            }
            else if (mode == FadeMode.Excls || !bgmSource.isPlaying)
            {
                PlayBgmGroupNow(false);
            }
            blankTimer = _bgmBlankTime;
        }

        public void SetBgmVolume(float volume)
        {
            bgmVolume = volume;
            if (bgmRoutine == null)
            {
                bgmSource.volume = volume;
            }
        }

		public bool AmbPlaying()
		{
			return ambSource.isPlaying;
		}

		public bool BgmMute()
		{
			return bgmSource.mute;
		}

		public void SetSfxVolume(float _vol)
		{
			sndVolume = _vol;
			sndSource.volume = _vol;
		}

		public void BgmVolume2(float _vol)
		{
			bgmVolume = _vol;
			if (bgmRoutine == null)
			{
				bgmSource.volume = _vol;
			}
		}

		public bool AmbMute()
		{
			return ambSource.mute;
		}

		public void AmbVolume(float _vol)
		{
			ambVolume = _vol;
			if (ambRoutine == null)
			{
				ambSource.volume = _vol;
			}
		}

		public void AmbMute(bool _mute)
		{
			ambSource.mute = _mute;
		}

        public float SndVolume
        {
            get { return sndVolume; }
            set
            {
                sndVolume = value;
                sndSource.volume = value;
            }
        }

        public bool SndMute
        {
            get { return sndSource.mute; }
            set
            {
                sndSource.mute = value;
                // Muting effects also mutes every AudioSource held in AmbientSources.
                foreach (System.Collections.DictionaryEntry entry in AmbientSources)
                {
                    AudioSource src = entry.Value as AudioSource;
                    src.mute = value;
                }
            }
        }

        public bool BgmMute
        {
            set
            {
                bgmSource.mute = value;
                // Muting stops the BGM source and sets blankTimer to 1528. Unmuting only clears
                // the mute flag and does not restart playback.
                if(value == true)
                {
                    bgmSource.Stop();
    		        blankTimer = 1528F;
                }
            }
        }

		public float AmbVolume
		{
			get { return ambVolume; }
		}
}
}
