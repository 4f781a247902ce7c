/*
 * Plays background music, ambient loops and one-shot sounds through separate AudioSources owned by
 * this manager. Music and ambient changes first record a target clip, then stop the running
 * coroutine of that kind and start a new one, so at most one bgmRoutine and one ambRoutine are
 * tracked at a time. A null clip is stored as EmptyBgmToken, so the coroutines receive a target
 * that is never null. Sound-effect mute settings reach sndSource and every AudioSource in
 * AmbientSources, and immediate one-shots are queued in PendingOneShots instead of played here.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace CommonCode
{
    public partial class SoundManager : MonoBehaviour
    {
        /// <summary>
        /// Stores the clip (or EmptyBgmToken for null) in BgmClipRef, then restarts the ambient
        /// coroutine, which reads that value.
        /// </summary>
        public void SetBgm(AudioClip clip)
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
            {
                // Stopping first keeps two ambient coroutines from working on the same source at
                // once.
                StopCoroutine(ambRoutine);
            }
            StartCoroutine(ambRoutine = CreateAmbientRoutine());
        }


        /// <summary>
        /// Sets EmptyBgmToken as the music target, then restarts the fade coroutine; the two flags
        /// pass straight through as its fade-out and fade-in choices.
        /// </summary>
        public void StopBgm(bool fadeOut = true, bool fadeIn = true)
        {
            bgmClipTarget = EmptyBgmToken;
            if (bgmRoutine != null)
            {
                StopCoroutine(bgmRoutine);
            }
            StartCoroutine(bgmRoutine = _fadeBgmRoutine(fadeOut, fadeIn));
        }

        /// <summary>
        /// Returns the AudioSource cached under the name, or creates and caches one when the lookup
        /// gives none, so later calls with the same name reuse it.
        /// </summary>
        public AudioSource GetAmbientSource(string name)
        {
            AudioSource source = AmbientSources[name] as AudioSource;
            if (source == null)
            {
                // The new object is a child of this manager's transform, and its name is the given
                // name with a suffix appended.
                source = new GameObject(name + "wall")
                {
                    transform =
                    {
                        parent = transform
                    }
                }.AddComponent<AudioSource>();
                AmbientSources[name] =
                    source;
            }
            return source;
        }

        /// <summary>
        /// Derives bgmActive and bgmKey from the clip name, then restarts the music fade coroutine
        /// toward the clip unless that clip is already playing.
        /// </summary>
        private void PlayBgmInternal(AudioClip clip,
            bool force = false)
        {
            if (clip != null)
            {
                // bgmActive becomes true when the clip name contains the given token string or
                // character.
                bgmActive = UnityExtensions.ContainsAnyToken(
                    clip.name, "不符合的物品类型", unchecked((char)(-37)));
                bgmKey =
                    UnityExtensions.SubstringBefore(
                        clip.name, 'e');
                // When the cut name equals the whole name, bgmKey falls back to a fixed key.
                if (bgmKey == clip.name)
                {
                    bgmKey = "CanvasSceneSelect";
                }
            }
            else
            {
                bgmActive = true;
                bgmKey = "time";
            }
            // Asking again for the clip that is already playing changes nothing, although
            // bgmActive and bgmKey have already been updated above.
            if (bgmSource.isPlaying && bgmSource.clip == clip)
            {
                return;
            }
            if (clip == null)
            {
                bgmClipTarget = EmptyBgmToken;
            }
            else
            {
                bgmClipTarget = clip;
            }
            if (bgmRoutine != null)
            {
                StopCoroutine(bgmRoutine);
            }
            // Fade out only when forced or when something is playing; fade in also when bgmActive.
            // For example, with force false, a silent source and bgmActive false, both flags are
            // false.
            StartCoroutine(bgmRoutine = _fadeBgmRoutine(
                force || bgmSource.isPlaying,
                force ||
                (bgmSource.isPlaying || bgmActive)));
        }

        /// <summary>
        /// While bgmRoutine is non-null only bgmVolume is stored, and the source volume is left to
        /// the running routine.
        /// </summary>
        public void BgmVolumeSetter(float volume)
        {
            bgmVolume = volume;
            if (bgmRoutine == null)
            {
                bgmSource.volume = volume;
            }
        }

        /// <summary>
        /// Same steps as SetBgm: stores the clip or the token in BgmClipRef and restarts
        /// ambRoutine.
        /// </summary>
        public void playAmbSnd(AudioClip clip)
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
            {
                StopCoroutine(ambRoutine);
            }
            StartCoroutine(ambRoutine = CreateAmbientRoutine());
        }


        /// <summary>
        /// Mutes or unmutes sndSource and every cached ambient source; music is not affected.
        /// </summary>
        public void SetSndMute(bool mute)
        {
            sndSource.mute = mute;
            foreach (DictionaryEntry entry in AmbientSources)
            {
                (entry.Value as AudioSource).mute =
                    mute;
            }
        }

        public void SndMuteSetter(bool mute)
        {
            sndSource.mute = mute;
            foreach (DictionaryEntry entry in AmbientSources)
            {
                (entry.Value as AudioSource).mute =
                    mute;
            }
        }

        /// <summary>
        /// Looks up the clip list for _curBgmGrpKey in bgmGroups and plays a random entry's loaded
        /// clip; a missing group returns without change.
        /// </summary>
        private void PlayCurrentGroupClip(bool force = false)
        {
            List<RefAudioClip> list =
                UnityExtensions.ReadOr<List<RefAudioClip>>(
                    bgmGroups, _curBgmGrpKey, null);
            if (list == null)
            {
                return;
            }
            RefAudioClip r =
                UnityExtensions.RandomElement<RefAudioClip>(
                    list, null);
            PlayBgmClip(r.loaded, force);
        }

        public bool SndMute2()
        {
            return sndSource.mute;
        }

        public void PlayAmbientClip(AudioClip clip)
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
            {
                StopCoroutine(ambRoutine);
            }
            StartCoroutine(ambRoutine = CreateAmbientRoutine());
        }



        /// <summary>
        /// Same lookup and random pick as PlayCurrentGroupClip.
        /// </summary>
        private void SwitchCurrentGroupClip(bool force = false)
        {
            List<RefAudioClip> list =
                UnityExtensions.ReadOr<List<RefAudioClip>>(
                    bgmGroups, _curBgmGrpKey, null);
            if (list == null)
            {
                return;
            }
            RefAudioClip r =
                UnityExtensions.RandomElement<RefAudioClip>(
                    list, null);
            PlayBgmClip(r.loaded, force);
        }

        public void PlayAmbientLoop(AudioClip clip)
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
            {
                StopCoroutine(ambRoutine);
            }
            StartCoroutine(ambRoutine = CreateAmbientRoutine());
        }

        public void SndMuteValue(bool mute)
        {
            sndSource.mute = mute;
            foreach (DictionaryEntry entry in AmbientSources)
            {
                (entry.Value as AudioSource).mute =
                    mute;
            }
        }

        public void SetAmbSnd(AudioClip clip)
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
            {
                StopCoroutine(ambRoutine);
            }
            StartCoroutine(ambRoutine = CreateAmbientRoutine());
        }

        public bool AmbPlaying()
        {
            return ambSource.isPlaying;
        }



        /// <summary>
        /// A positive delay hands the clip to the setSndDelay coroutine; otherwise the clip is
        /// queued with its volume for later playback.
        /// </summary>
        public void playSnd(AudioClip clip, float delay = -1f,
            float volume = 1f)
        {
            if (clip == null)
            {
                return;
            }
            if (delay > 0f)
            {
                StartCoroutine(setSndDelay(clip,
                    delay, 1f));
                return;
            }
            // The queue is keyed by clip, so a second call with the same clip before playback
            // overwrites the earlier volume instead of adding another play.
            PendingOneShots[clip] =
                volume;
        }

        public void MuteSnd(bool mute)
        {
            sndSource.mute = mute;
            foreach (DictionaryEntry entry in AmbientSources)
            {
                (entry.Value as AudioSource).mute =
                    mute;
            }
        }

        public float SndVolumeGetter()
        {
            return sndVolume;
        }

        /// <summary>
        /// Muting also stops playback and sets blankTimer; unmuting only clears the mute and does
        /// not restart the music.
        /// </summary>
        public void BgmMuteSetter(bool mute)
        {
            bgmSource.mute = mute;
            if (mute)
            {
                bgmSource.Stop();
                blankTimer = 1074f;
            }
        }

        /// <summary>
        /// Same steps as StopBgm: clears the music target and restarts the fade coroutine with the
        /// given flags.
        /// </summary>
        public void FadeOutBgm(bool fadeOut = true,
            bool fadeIn = true)
        {
            bgmClipTarget = EmptyBgmToken;
            if (bgmRoutine != null)
            {
                StopCoroutine(bgmRoutine);
            }
            StartCoroutine(bgmRoutine = _fadeBgmRoutine(fadeOut,
                fadeIn));
        }

        /// <summary>
        /// Like BgmVolumeSetter: the source volume is written only when no ambient coroutine is
        /// tracked.
        /// </summary>
        public void AmbVolumeSetter(float volume)
        {
            ambVolume = volume;
            if (ambRoutine == null)
            {
                ambSource.volume = volume;
            }
        }



    }
}
