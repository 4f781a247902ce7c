/*
 * Controls the music, ambient and effect AudioSources. Volume and mute setters write straight onto
 * the sources, while music and ambient changes run as coroutines held in bgmRoutine and
 * ambRoutine. Starting a new change stops that channel's running coroutine first, so at most one
 * coroutine per channel is started from here.
 */
using System.Collections;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;

namespace CommonCode
{
	public partial class SoundManager : MonoBehaviour
	{

		public void SetBgmVolume(float value)
		{
			bgmVolume = value;
			// While a music coroutine is running, only bgmVolume is stored and the source volume
			// is left as it is.
			if (bgmRoutine == null)
			{
				bgmSource.volume = value;
			}
		}



		public float GetSfxLevel()
		{
			return ambVolume;
		}

		public float GetFadeVolume()
		{
			return ambVolume;
		}


		public bool IsBgmMuted2()
		{
			return bgmSource.mute;
		}

		public void SetBgmMute(bool value)
		{
			bgmSource.mute = value;
			// Muting also stops playback and sets blankTimer; unmuting only clears the flag and
			// does not restart the music.
			if (value)
			{
				bgmSource.Stop();
				blankTimer = 1276f;
			}
		}

		public bool IsAmbMuted()
		{
			return ambSource.mute;
		}

		public bool IsAmbMutedSnapshot()
		{
			return ambSource.mute;
		}

		public bool IsAmbMutedLive()
		{
			return ambSource.mute;
		}

		public bool IsSfxMuted()
		{
			return sndSource.mute;
		}

		public void SetSfxMute(bool value)
		{
			sndSource.mute = value;
			// Every ambient source in AmbientSources gets the same mute flag as the effect source,
			// with each value cast to AudioSource.
			foreach (DictionaryEntry item in AmbientSources)
			{
				(item.Value as AudioSource).mute = value;
			}
		}

		public void SetAllSfxMute(bool value)
		{
			sndSource.mute = value;
			foreach (DictionaryEntry item in AmbientSources)
			{
				(item.Value as AudioSource).mute = value;
			}
		}

		public string GetCurBgmGrpKey()
		{
			return _curBgmGrpKey;
		}

		#region bgm

		public void changeBgm(AudioClip bgmClip, FadeMode fadeMode = FadeMode.Fade)
		{
			// Finds the first _bgmList entry whose loaded clip matches. If there is no match,
			// _curBgmGrpKey keeps its previous value. Only FadeMode.Inst makes PlayBgm play
			// instantly.
			for (int i = 0; i < _bgmList.Length; i++)
			{
				KeyRefAudio item = _bgmList[i];
				if (item._val.loaded == bgmClip)
				{
					_curBgmGrpKey = item._key;
					break;
				}
			}
			PlayBgm(bgmClip, fadeMode == FadeMode.Inst);
		}

		private void PlayCurBgmGroup(bool instant = false)
		{
			List<RefAudioClip> clips = UnityExtensions.ReadOr<List<RefAudioClip>>(bgmGroups, _curBgmGrpKey, null);
			// If no group is stored under the current key, nothing plays.
			if (clips == null)
			{
				return;
			}
			RefAudioClip clip = UnityExtensions.LoadOrDefault<RefAudioClip>(clips, null);
			PlayBgm(clip.loaded, instant);
		}

		public void PlayBgmLooped(bool fadeOut = true, bool fadeIn = true)
		{
			bgmClipTarget = EmptyBgmToken;
			if (bgmRoutine != null)
			{
				StopCoroutine(bgmRoutine);
			}
			StartCoroutine(bgmRoutine = FadeOutBgmRoutine(fadeOut, fadeIn));
		}

		#endregion

		#region ambient

		public void PlayBgmClipDirect(AudioClip ambClip)
		{
			// A null clip is replaced by EmptyBgmToken, so this method never stores null in
			// BgmClipRef.
			if (ambClip == null)
			{
				BgmClipRef = EmptyBgmToken;
			}
			else
			{
				BgmClipRef = ambClip;
			}
			if (ambRoutine != null)
			{
				StopCoroutine(ambRoutine);
			}
			StartCoroutine(ambRoutine = SwitchAmbRoutine());
		}

		#endregion
	}
}
