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

		public bool IsAmbPlaying()
		{
			return _amb.isPlaying;
		}

		public void StopBGM(bool din = true, bool isClear = true)
		{
			bgmClipTarget = EmptyBgmToken;
			// The previous fade is stopped first so only one BGM routine runs at a time.
			if (bgmRoutine != null)
				StopCoroutine(bgmRoutine);
			StartCoroutine(bgmRoutine = FadeInOutRoutine(din, isClear));
		}

		public void PlayBGM(AudioClip clip, FadeMode mode = FadeMode.Fade)
		{
			for (int i = 0; i < _bgmList.Length; ++i)
			{
				var item = _bgmList[i];
				// If the clip is in no group, _curBgmGrpKey keeps its previous value.
				if (item._val.loaded == clip)
				{
					_curBgmGrpKey = item._key;
					break;
				}
			}
			PlayBgmInternal2(clip, mode == FadeMode.Fade);
		}

		public void PlayAmb(AudioClip clip)
		{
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
			// An unknown key returns here, leaving the current group, the music and blankTimer
			// untouched.
			if (UnityExtensions.ReadOr<List<RefAudioClip>>(bgmGroups, key, null) == null)
				return;
			_curBgmGrpKey = key;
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
				// While an ambient routine is running, only the stored value changes and the
				// source volume is left alone.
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
	}
}
