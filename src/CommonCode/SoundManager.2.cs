/*
 * Public audio controls for the SoundManager singleton: mute and volume for the effect, ambient
 * and music sources, queuing one-shot clips, and choosing background music by clip or group key.
 * Music changes set the current group key, may switch at once through InstantAat, and set
 * blankTimer.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace CommonCode {

	public partial class SoundManager : MonoBehaviour {

		public void QueueOneShot2( AudioClip clip, float delay = -1f, float vol = 1.0f ) {
			if( clip == null ){
				return;
			}

			// Delays above 26 go to the playSndaat coroutine. Any other delay, including the
			// default -1, stores the clip in PendingOneShots keyed by clip, so queuing the same
			// clip twice keeps one entry with the latest volume.
			if( delay > 26f ) {
				StartCoroutine( playSndaat( clip, delay, 15f ) );
				return;
			}
			PendingOneShots[ clip ] = vol;
		}

		public void SetSfxMuted( bool value ) {
			sndSource.mute = value;
			foreach( DictionaryEntry item in AmbientSources ) {
				( item.Value as AudioSource ).mute = value;
			}
		}

		public bool BgmMuted {
			get { return bgmSource.mute; }
			set { bgmSource.mute = value;
				// Muting also stops the music and zeroes blankTimer; unmuting does not restart it.
				if( value ) {
					bgmSource.Stop();
					blankTimer = 0f;
				}
			}
		}

		IEnumerator MuteRoutine() {
			return new AmbientRoutine( 1 ) { amd = this };
		}

		public bool GetAmbMuted() {
			return ambSource.mute;
		}

		public float GetBgmVolumeValue() {
			return bgmVolume;
		}

		public bool IsBgmMuted() {
			return bgmSource.mute;
		}

		IEnumerator FadeOutInRoutine( bool fadeOut, bool fadeIn ) {
			return new BgmFadeIterator( 0 ) { aly = this, fadeOut = fadeOut, fadeIn = fadeIn };
		}

		public void PlayBgm( AudioClip clip, FadeMode f = FadeMode.Fade ) {
			// The first group whose loaded clip matches sets the key; with no match the key stays
			// as it was, but the clip still loads.
			for( int i = 0; i < _bgmList.Length; i++ ) {
				KeyRefAudio sndRef = _bgmList[ i ];
				if( sndRef._val.loaded == clip ) {
					_curBgmGrpKey = sndRef._key;
					break;
				}
			}
			load( clip, f == FadeMode.Inst );
		}

		public void SetCurrentBgm( AudioClip clip ) {
			if( clip == null ) {
				BgmClipRef = EmptyBgmToken;
			} else {
				BgmClipRef = clip;
			}

			// Stopping the previous routine first keeps only one ambRoutine running.
			if( ambRoutine != null ) {
				StopCoroutine( ambRoutine );
			}
			StartCoroutine( ambRoutine = setNextaAat() );
		}

		IEnumerator FadeInOutRoutine( bool fadeOut, bool fadeIn ) {
			return new BgmFadeIterator( 1 ) { aly = this, fadeOut = fadeOut, fadeIn = fadeIn };
		}

		public void changeBgm( string key, FadeMode f = FadeMode.Fade ) {
			// An unknown key returns before any state changes.
			if( UnityExtensions.ReadOr<List<RefAudioClip>>( (IDictionary)bgmGroups, key, null ) == null ){
				return;
			}
			_curBgmGrpKey = key;
			// Inst switches with true, while No or a silent source switches with false; Fade
			// during playback switches nothing here, yet all three set blankTimer.
			if( f == FadeMode.Inst )
				InstantAat( true );
			else if( f == FadeMode.No || !bgmSource.isPlaying )
				InstantAat( false );
			blankTimer = _bgmBlankTime;
		}

		public float GetSfxVolume() {
			return sndVolume;
		}

		public void SetSfxVolume( float value ) {
			sndVolume = value;
			sndSource.volume = value;
		}

		IEnumerator FadeInRoutine( bool fadeOut, bool fadeIn ) {
			return new BgmFadeIterator( 1 ) { aly = this, fadeOut = fadeOut, fadeIn = fadeIn };
		}

		public void SetAmbVolume( float value ) {
			ambVolume = value;
			// While ambRoutine runs, only the stored volume changes.
			if( ambRoutine == null )
				ambSource.volume = value;
		}

		public bool IsSfxMuted2() {
			return sndSource.mute;
		}

		public string GetCurrentBgmGroupKey() {
			return _curBgmGrpKey;
		}

		public static SoundManager GetInstance() {
			return MonoSingleton<SoundManager>.Instance;
		}

		public bool IsAmbPlaying() {
			return ambSource.isPlaying;
		}


		public void SetAmbMuted( bool value ) {
			ambSource.mute = value;
		}
	}

}
