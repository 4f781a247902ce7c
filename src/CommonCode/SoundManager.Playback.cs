/*
 * Plays and switches background music, ambient loops and sound effects for a single registered
 * instance. Awake must run first: it registers the instance, records each source's starting volume
 * and groups the configured music clips by key. Music and ambient changes record a target clip and
 * then restart one fade coroutine per channel, stopping any earlier one so that only the newest
 * runs. The mute and volume properties write either to the stored level, to the audio source, or
 * to both.
 */
namespace CommonCode
{
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;

    public partial class SoundManager : MonoBehaviour
    {
        [SerializeField] private string _curBgmGrpKey = "";

        [SerializeField] private float _bgmBlankTime = 10f;
        [SerializeField] private float _bgmFadeTime = 3f;
        [SerializeField] private float _ambFadeTime = 3f;

        float bgmVolume = 1f;
        float ambVolume = 1f;
        float sndVolume = 1f;

        Dictionary<AudioClip, float> PendingOneShots = new Dictionary<AudioClip, float>(32);
        /// <summary>
        /// Group key to clips, filled once in Awake from _bgmList; entries that share a key go into
        /// the same list.
        /// </summary>
        Dictionary<string, List<RefAudioClip>> bgmGroups = new Dictionary<string, List<RefAudioClip>>(32);
        Hashtable AmbientSources = new Hashtable(32);

        public string CurBgmGrpKey
        {
            get { return _curBgmGrpKey; }
        }

        private void Awake() {
            MonoSingleton<SoundManager>.Instance = this;
            if (Main.IsMobileBuild) {
                bgmSource.volume = 1;
            }
            // These stored levels are read after the mobile override, so on mobile builds
            // bgmVolume starts at 1.
            bgmVolume = bgmSource.volume;
            ambVolume = ambSource.volume;
            sndVolume = sndSource.volume;
            ambSource.loop = true;
            for (int i = 0; i < _bgmList.Length; i++) {
                KeyRefAudio kyRefAudio = _bgmList[i];
                // ReadOr returns null for a key not yet seen, so the first entry for a key creates
                // that key's list.
                List<RefAudioClip> raList = UnityExtensions.ReadOr<List<RefAudioClip>>(bgmGroups, kyRefAudio._key, null);
                if (raList == null) {
                    raList = new List<RefAudioClip>(8);
                    bgmGroups[kyRefAudio._key] = raList;
                }
                raList.Add(kyRefAudio._val);
            }
        }
        private void PlayBgmGroup(bool blocking = false)
        {
            // An unknown or unset group key plays nothing and leaves the current music alone.
            List<RefAudioClip> lst = UnityExtensions.ReadOr<List<RefAudioClip>>(bgmGroups, _curBgmGrpKey, (List<RefAudioClip>)null);
            if (lst == null)
            {
                return;
            }

            RefAudioClip r = UnityExtensions.RandomElement<RefAudioClip>(lst, (RefAudioClip)null);

            PlayBgmClip(r.loaded, blocking);
        }

        private void PlayBgmClip(AudioClip clip, bool blocking = false)
        {
            if (clip != null)
            {
                // Sets bgmActive when the clip name contains either of the space-separated tokens
                // loop or Loop.
                bgmActive = UnityExtensions.ContainsAnyToken(clip.name, "loop Loop", ' ');
                // The key is the name before '#', so "forest#2" gives "forest"; a name with no '#'
                // comes back unchanged and is then keyed as "repeat".
                bgmKey = UnityExtensions.SubstringBefore(clip.name, '#');
                if (bgmKey == clip.name)
                {
                    bgmKey = "repeat";
                }
            }
            else
            {
                bgmActive = false;
                bgmKey = "";
            }

            // bgmActive and bgmKey are already updated here, even when the same clip keeps playing
            // and no fade starts.
            if (bgmSource.isPlaying && bgmSource.clip == clip)
            {
                return;
            }

            if (clip == null)
            {
                // A null clip is stored as EmptyBgmToken, so the fade routine always receives a
                // target.
                bgmClipTarget = EmptyBgmToken;
            }
            else
            {
                bgmClipTarget = clip;
            }

            // A blocking call disables both fades; fading out only happens when something is
            // already audible.
            bool fadeOut = !blocking && bgmSource.isPlaying;
            bool fadeIn = !blocking && (bgmSource.isPlaying || bgmActive);

            if (bgmRoutine != null)
            {
                StopCoroutine(bgmRoutine);
            }
            StartCoroutine(bgmRoutine = _fadeBgmRoutine(fadeOut, fadeIn));
        }

        public bool IsPlayingAmb()
        {
            return ambSource.isPlaying;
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
            {
                StopCoroutine(ambRoutine);
            }
            StartCoroutine(ambRoutine = CreateAmbientRoutine());
        }

        public void stopBgm(bool play_now = true, bool playBgmInOtherScene = true)
        {
            bgmClipTarget = EmptyBgmToken;

            //调用协程
            if (bgmRoutine != null)
            {
                StopCoroutine(bgmRoutine);
            }

            // play_now and playBgmInOtherScene go into the two positions that PlayBgmClip fills
            // with fadeOut and fadeIn.
            StartCoroutine(bgmRoutine = _fadeBgmRoutine(play_now, playBgmInOtherScene));
        }

        public bool BgmMute
        {
            get { return bgmSource.mute; }
        }

        public bool AmbMute
        {
            get { return ambSource.mute; }
            set { ambSource.mute = value; }
        }

        public bool SndMute
        {
            set
            {
                sndSource.mute = value;

                // Muting sound effects also mutes every AudioSource stored in AmbientSources.
                foreach (DictionaryEntry info in AmbientSources)
                {
                    (info.Value as AudioSource).mute = value;
                }
            }
        }

        public float BgmVolume
        {
            get
            {
                return bgmVolume;
            }
        }
        public float AmbVolume
        {
            set
            {
                ambVolume = value;
                
                // While an ambient routine reference is held, only the stored level changes and
                // the source volume is left alone.
                if (ambRoutine == null)
                    ambSource.volume = value;
            }
        }
        public float SndVolume
        {
            get
            {
                return sndVolume;
            }
            set
            {
                sndVolume = value;
                sndSource.volume = value;
            }
        }

        public static SoundManager Inst
        {
            get { return MonoSingleton<SoundManager>.Instance; }
        }
    }
}
