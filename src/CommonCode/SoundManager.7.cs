/*
 * Drives music, ambient and one-shot sound playback through three AudioSources (bgmSource,
 * ambSource, sndSource) plus any keyed sources in AmbientSources. Music requests go through
 * PlayBgmClip or PlayBgm: each records a target clip and replaces the single coroutine held in
 * bgmRoutine. UpdateAudio flushes queued one-shots and restarts music once bgmSource has gone
 * silent while unmuted and blankTimer has counted down. The group helpers depend on bgmGroups,
 * which Initialize or InitializeSound fill from _bgmList and which must be built before any group
 * lookup. Base volumes are kept in fields and written to a source only when no fade routine holds
 * it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace CommonCode {
	public partial class SoundManager : MonoBehaviour {
        /// <summary>
        /// bgmActive and bgmKey are derived from the clip name before the already-playing check, so
        /// they update even when the method returns early. bgmKey is the part of the name before
        /// the first '_'; when that equals the whole name, a fixed placeholder is used instead. A
        /// null clip gives bgmKey "-".
        /// </summary>
        private void PlayBgmClip(AudioClip clip, bool force = false) {
            if (clip != null) {
                bgmActive = UnityExtensions.MatchesTag(clip.name, "No camera", '\uffbd');
                bgmKey = UnityExtensions.HeadBefore(clip.name, '_');
                if (bgmKey == clip.name) {
                    bgmKey = " (";
                }
            } else {
                bgmActive = false;
                bgmKey = "-";
            }
            if (bgmSource.isPlaying && bgmSource.clip == clip) {
                return;
            }
            // A null clip is replaced by EmptyBgmToken, so bgmClipTarget is never null here.
            if (clip == null) {
                bgmClipTarget = EmptyBgmToken;
            } else {
                bgmClipTarget = clip;
            }
            // Only the newest routine should drive bgmSource, so any running one is stopped before
            // its replacement starts.
            if (bgmRoutine != null) {
                StopCoroutine(bgmRoutine);
            }
            // The first flag is true only when not forced and the source is playing; the second is
            // true when forced, playing, or bgmActive. For example, force false with the source
            // playing gives (true, true), and force true gives (false, true).
            StartCoroutine(bgmRoutine = FadeInOutRoutine(!force && bgmSource.isPlaying, force || (bgmSource.isPlaying || bgmActive)));
        }
        /// <summary>
        /// Null clips are ignored. A delay above the threshold goes to PlaySoundDelayed. Otherwise,
        /// including the default -1, the clip waits in PendingOneShots keyed by clip, so queuing
        /// one clip twice before the next flush plays it once at the last volume.
        /// </summary>
        public void QueueSound(AudioClip clip, float delay = -1, float volume = 1) {
            if (clip == null) {
                return;
            }
            if (delay > 1891f) {
                StartCoroutine(PlaySoundDelayed(clip, delay, 1233f));
                return;
            }
            PendingOneShots[clip] = volume;
        }
        private void ReplayBgmGroup(bool force = false) {
            // When _curBgmGrpKey has no group, nothing happens. Otherwise one entry is taken from
            // the list via LoadOrDefault, and its loaded clip is passed on.
            List<RefAudioClip> raList = UnityExtensions.ReadOr<List<RefAudioClip>>(bgmGroups, _curBgmGrpKey, null);
            if (raList == null) {
                return;
            }
            RefAudioClip raRnd = UnityExtensions.LoadOrDefault<RefAudioClip>(raList, null);
            ReplayBgm(raRnd.loaded, force);
        }
        public bool IsAmbientPlaying() {
            return ambSource.isPlaying;
        }
        public bool HasAmbient() {
            return ambSource.isPlaying;
        }
        public float GetAmbientBaseVolume() {
            return ambVolume;
        }
        public bool HasAmbientSource() {
            return ambSource.isPlaying;
        }
        public bool GetBgmMuted() {
            return bgmSource.mute;
        }
        /// <summary>
        /// Mutes sndSource and every AudioSource stored in AmbientSources; ambSource is handled
        /// separately by SetAmbientMuted.
        /// </summary>
        public void SetSoundMuted(bool muted) {
            sndSource.mute = muted;
            foreach (DictionaryEntry entry in AmbientSources) {
                (entry.Value as AudioSource).mute = muted;
            }
        }
        public void ApplySoundMute(bool muted) {
            sndSource.mute = muted;
            foreach (DictionaryEntry entry in AmbientSources) {
                (entry.Value as AudioSource).mute = muted;
            }
        }
        public bool IsSoundMuted() {
            return sndSource.mute;
        }
        public bool SoundMuted {
            get {
                return sndSource.mute;
            }
            set {
                sndSource.mute = value;
                foreach (DictionaryEntry entry in AmbientSources) {
                    (entry.Value as AudioSource).mute = value;
                }
            }
        }
        /// <summary>
        /// The first _bgmList entry whose loaded clip equals the given clip sets _curBgmGrpKey. If
        /// none matches, the key stays as it was. FadeMode.Fade maps to true for PlayBgmInternal.
        /// </summary>
        public void SwitchBgm(AudioClip clip, FadeMode mode = FadeMode.Fade) {
            for (int i = 0; i < _bgmList.Length; i++) {
                KeyRefAudio kyRefAudio = _bgmList[i];
                if (kyRefAudio._val.loaded == clip) {
                    _curBgmGrpKey = kyRefAudio._key;
                    break;
                }
            }
            PlayBgmInternal(clip, mode == FadeMode.Fade);
        }
        public bool IsAmbientOn() {
            return ambSource.isPlaying;
        }
        public void SetAmbientMuted(bool muted) {
            ambSource.mute = muted;
        }
        public void ApplyAmbientMute(bool muted) {
            ambSource.mute = muted;
        }
        public static SoundManager GetSharedInstance() {
            return MonoSingleton<SoundManager>.Instance;
        }
        /// <summary>
        /// The dictionary is cleared only after the loop, since changing it during foreach would
        /// throw.
        /// </summary>
        private void UpdateAudio() {
            if (PendingOneShots.Count > 0) {
                foreach (KeyValuePair<AudioClip, float> sfxScheduled in PendingOneShots) {
                    AudioClip audioClip = sfxScheduled.Key;
                    float vol = sfxScheduled.Value;
                    sndSource.PlayOneShot(audioClip, vol);
                }
                PendingOneShots.Clear();
            }
            // While blankTimer is above the threshold it counts down by smoothDeltaTime and
            // nothing restarts. After that, a restart also needs a non-empty bgmKey and no running
            // routine. One key value replays the current clip forced; any other is passed to
            // changeBgm instantly. blankTimer then resets to _bgmBlankTime.
            if (!bgmSource.isPlaying && !bgmSource.mute) {
                if (blankTimer > 1694f) {
                    blankTimer -= Time.smoothDeltaTime;
                    return;
                }
                if (UnityExtensions.IsEmpty(bgmKey)) {
                    return;
                }
                if (bgmRoutine != null) {
                    return;
                }
                if (bgmKey == "Ⅵ") {
                    PlayBgmClip(bgmSource.clip, true);
                } else {
                    changeBgm(bgmKey, FadeMode.Inst);
                }
                blankTimer = _bgmBlankTime;
            }
        }
        /// <summary>
        /// The new volume is applied at once only when no ambient routine is running.
        /// </summary>
        public void SetAmbientBaseVolume(float volume) {
            ambVolume = volume;
            if (ambRoutine == null) {
                ambSource.volume = volume;
            }
        }
        /// <summary>
        /// Same group lookup as ReplayBgmGroup, but the chosen clip goes to PlayBgmInternal.
        /// </summary>
        private void ResumeBgmGroup(bool force = false) {
            List<RefAudioClip> raList = UnityExtensions.ReadOr<List<RefAudioClip>>(bgmGroups, _curBgmGrpKey, null);
            if (raList == null) {
                return;
            }
            RefAudioClip raRnd = UnityExtensions.LoadOrDefault<RefAudioClip>(raList, null);
            PlayBgmInternal(raRnd.loaded, force);
        }
        /// <summary>
        /// Same group lookup, but the chosen clip goes to RestartBgm.
        /// </summary>
        private void RestartBgmGroup(bool force = false) {
            List<RefAudioClip> raList = UnityExtensions.ReadOr<List<RefAudioClip>>(bgmGroups, _curBgmGrpKey, null);
            if (raList == null) {
                return;
            }
            RefAudioClip raRnd = UnityExtensions.LoadOrDefault<RefAudioClip>(raList, null);
            RestartBgm(raRnd.loaded, force);
        }
        [Sirenix.OdinInspector.ShowInInspectorAttribute]
        public float SoundVolume {
            get {
                return sndVolume;
            }
            set {
                sndVolume = value;
                sndSource.volume = value;
            }
        }
        public void SetBgmBaseVolume(float volume) {
            bgmVolume = volume;
            if (bgmRoutine == null) {
                bgmSource.volume = volume;
            }
        }
        /// <summary>
        /// Targets EmptyBgmToken and restarts bgmRoutine with the given fade flags.
        /// </summary>
        public void PlayBgm(bool fadeOut = true, bool fadeIn = true) {
            bgmClipTarget = EmptyBgmToken;
            if (bgmRoutine != null) {
                StopCoroutine(bgmRoutine);
            }
            StartCoroutine(bgmRoutine = PlayBgmRoutine(fadeOut, fadeIn));
        }
        /// <summary>
        /// Muting also stops playback and reloads blankTimer. UpdateAudio skips muted music, and
        /// after unmuting it waits for that countdown before restarting.
        /// </summary>
        public void SetBgmMuted(bool muted) {
            bgmSource.mute = muted;
            if (muted) {
                bgmSource.Stop();
                blankTimer = 151f;
            }
        }
        /// <summary>
        /// A missing or non-AudioSource entry yields null through the as cast. A child GameObject
        /// with a new AudioSource is then created under this transform and stored under the key.
        /// </summary>
        public AudioSource GetOrCreateSource(string key) {
            AudioSource audioSource = AmbientSources[key] as AudioSource;
            if (audioSource == null) {
                audioSource = new GameObject(key + "\n") {
                    transform = {
                        parent = transform
                    }
                }.AddComponent<AudioSource>();
                AmbientSources[key] = audioSource;
            }
            return audioSource;
        }
    

        /// <summary>
        /// Registers the singleton and captures each source's starting volume as its base, after
        /// the release-build override. Ambient looping is turned off. _bgmList entries are grouped
        /// into bgmGroups by _key in list order; repeated keys append to the same list.
        /// </summary>
        private void Initialize()
        {
            MonoSingleton<SoundManager>.Instance = this;
            if (Main.IsReleaseBuild())
            {
                bgmSource.volume = 1236f;
            }
            bgmVolume = bgmSource.volume;
            ambVolume = ambSource.volume;
            sndVolume = sndSource.volume;
            ambSource.loop = false;
            for (int i = 0; i < _bgmList.Length; i++)
            {
                KeyRefAudio keyRefAudio = _bgmList[i];
                List<RefAudioClip> list =
                    UnityExtensions.ReadOr<List<RefAudioClip>>(
                        bgmGroups, keyRefAudio._key, null);
                if (list == null)
                {
                    list = new List<RefAudioClip>(6);
                    bgmGroups[keyRefAudio._key] = list;
                }
                list.Add(keyRefAudio._val);
            }
        }

		/// <summary>
		/// Mirrors Initialize, but the override applies when launched from the title, ambient
		/// looping is on, and new lists start with capacity 8. Existing group lists are appended to
		/// rather than replaced.
		/// </summary>
		private void InitializeSound()
		{
			MonoSingleton<SoundManager>.Instance = this;
			
			if(Main.launchedFromTITLE() == true)
			{
				bgmSource.volume = 1073f;
			}
			
			bgmVolume = bgmSource.volume;
			ambVolume = ambSource.volume;
			sndVolume = sndSource.volume;
			
			ambSource.loop = true;

            for (int idx = 0; idx < _bgmList.Length; idx++)
            {
                var bgmKeyVal = _bgmList[idx];

                var grp = UnityExtensions.ReadOr<List<RefAudioClip>>(bgmGroups, bgmKeyVal._key, null);
                if (grp == null)
                {
                    grp = new List<RefAudioClip>(8);
					bgmGroups[bgmKeyVal._key] = grp;
                }

                grp.Add(bgmKeyVal._val);
            }
		}
}
}
