// Stand-ins for the engine's audio and animation components: nothing is heard or animated; each
// keeps its state (clip, volume, playing; parameters, current state) and gives it back.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic, Linear, Custom }
    public enum AudioVelocityUpdateMode { Auto, Fixed, Dynamic }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool bypassEffects { get; set; }
        public bool ignoreListenerPause { get; set; }
        public float spatialBlend { get; set; }
        public float panStereo { get; set; }
        public int priority { get; set; } = 128;
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public float dopplerLevel { get; set; } = 1f;
        public float spread { get; set; }
        public AudioRolloffMode rolloffMode { get; set; }
        public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }
        public float time { get; set; }
        public int timeSamples { get; set; }
        bool m_Playing;
        public bool isPlaying => m_Playing && isActiveAndEnabled;
        /// <summary>The clips played one-shot, in order (the stand-in records what would be heard).</summary>
        public List<AudioClip> PlayedOneShots { get; } = new List<AudioClip>();
        public void Play() { m_Playing = clip != null; time = 0; }
        /// <summary>
        /// Delays and schedules are ignored, so all three start playing at once, while the engine
        /// starts the clip after the delay or at the given DSP time.
        /// </summary>
        public void Play(ulong delay) => Play();
        public void PlayDelayed(float delay) => Play();
        public void PlayScheduled(double time) => Play();
        public void Stop() { m_Playing = false; time = 0; }
        public void Pause() { m_Playing = false; }
        public void UnPause() { m_Playing = clip != null; }
        public void PlayOneShot(AudioClip c) => PlayedOneShots.Add(c);
        public void PlayOneShot(AudioClip c, float volumeScale) => PlayedOneShots.Add(c);
        /// <summary>
        /// Nothing happens here, while the engine creates a temporary object with an AudioSource at
        /// the point and destroys it once the clip ends.
        /// </summary>
        public static void PlayClipAtPoint(AudioClip c, Vector3 position) { }
        public static void PlayClipAtPoint(AudioClip c, Vector3 position, float volume) { }
        public void SetScheduledEndTime(double time) { }
    }

    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
    }

    public class AudioReverbZone : Behaviour { }
    public class AudioLowPassFilter : Behaviour { public float cutoffFrequency { get; set; } = 5000f; }

    public enum AnimatorCullingMode { AlwaysAnimate, CullUpdateTransforms, CullCompletely }
    public enum AnimatorUpdateMode { Normal, AnimatePhysics, UnscaledTime }
    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }
    public enum AnimationCullingType { AlwaysAnimate, BasedOnRenderers }
    public enum PlayMode { StopSameLayer, StopAll = 4 }
    public enum QueueMode { CompleteOthers, PlayNow = 2 }
    public enum AnimationBlendMode { Blend, Additive }

    public class RuntimeAnimatorController : Object { public AnimationClip[] animationClips { get; set; } = new AnimationClip[0]; }
    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        readonly Dictionary<string, AnimationClip> m_Overrides = new Dictionary<string, AnimationClip>();
        public AnimatorOverrideController() { }
        public AnimatorOverrideController(RuntimeAnimatorController controller) { runtimeAnimatorController = controller; }
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public AnimationClip this[string name] { get => m_Overrides.TryGetValue(name, out var c) ? c : null; set => m_Overrides[name] = value; }
        public AnimationClip this[AnimationClip clip] { get => this[clip.name]; set => this[clip.name] = value; }
    }

    public class AnimationClip : Object
    {
        public float length { get; set; } = 1f;
        public float frameRate { get; set; } = 60f;
        public WrapMode wrapMode { get; set; }
        public bool legacy { get; set; }
        public bool isLooping => wrapMode == WrapMode.Loop;
        public AnimationEvent[] events { get; set; } = new AnimationEvent[0];
        public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve) { }
        public void AddEvent(AnimationEvent evt) { var l = new List<AnimationEvent>(events) { evt }; events = l.ToArray(); }
        public void SampleAnimation(GameObject go, float time) { }
    }

    public class AnimationEvent
    {
        public string functionName { get; set; }
        public float time { get; set; }
        public float floatParameter { get; set; }
        public int intParameter { get; set; }
        public string stringParameter { get; set; }
        public Object objectReferenceParameter { get; set; }
    }

    public struct AnimatorStateInfo
    {
        internal int m_Hash; internal string m_Name; internal float m_Time;
        public bool IsName(string name) => m_Name == name || Animator.StringToHash(name) == m_Hash;
        /// <summary>
        /// Tag, length, speed, loop and tag hash are fixed values here (false, 1, 1, false, 0),
        /// while the engine reads them from the current state.
        /// </summary>
        public bool IsTag(string tag) => false;
        public int fullPathHash => m_Hash;
        public int shortNameHash => m_Hash;
        public int nameHash => m_Hash;
        public float normalizedTime => m_Time;
        public float length => 1f;
        public float speed => 1f;
        public bool loop => false;
        public int tagHash => 0;
    }

    public struct AnimatorClipInfo { public AnimationClip clip { get; set; } public float weight { get; set; } }

    public class AnimatorControllerParameter
    {
        public string name { get; set; }
        public AnimatorControllerParameterType type { get; set; }
        public int nameHash => Animator.StringToHash(name);
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<int, object> m_Params = new Dictionary<int, object>();
        readonly Dictionary<int, string> m_Names = new Dictionary<int, string>();
        string m_State = "";
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public float speed { get; set; } = 1f;
        public bool applyRootMotion { get; set; }
        public AnimatorCullingMode cullingMode { get; set; }
        public AnimatorUpdateMode updateMode { get; set; }
        public bool isInitialized => true;
        public bool hasBoundPlayables => false;
        public int layerCount => 1;
        public Avatar avatar { get; set; }
        public bool keepAnimatorControllerStateOnDisable { get; set; }
        public AnimatorControllerParameter[] parameters
        {
            get { var l = new List<AnimatorControllerParameter>(); foreach (var kv in m_Names) l.Add(new AnimatorControllerParameter { name = kv.Value }); return l.ToArray(); }
        }
        /// <summary>The state last played (the stand-in keeps it for the code and for tests).</summary>
        public string CurrentState => m_State;
        public static int StringToHash(string name) { unchecked { int h = 17; foreach (char c in name ?? "") h = h * 31 + c; return h; } }
        int Key(string name) { int h = StringToHash(name); m_Names[h] = name; return h; }
        public void SetTrigger(string name) => m_Params[Key(name)] = true;
        public void SetTrigger(int id) => m_Params[id] = true;
        public void ResetTrigger(string name) => m_Params[Key(name)] = false;
        public void ResetTrigger(int id) => m_Params[id] = false;
        public void SetBool(string name, bool value) => m_Params[Key(name)] = value;
        public void SetBool(int id, bool value) => m_Params[id] = value;
        public bool GetBool(string name) => m_Params.TryGetValue(StringToHash(name), out var v) && v is bool b && b;
        public bool GetBool(int id) => m_Params.TryGetValue(id, out var v) && v is bool b && b;
        public void SetFloat(string name, float value) => m_Params[Key(name)] = value;
        public void SetFloat(int id, float value) => m_Params[id] = value;
        /// <summary>
        /// Damping is ignored and the value is set at once, while the engine moves the parameter
        /// toward the value over time.
        /// </summary>
        public void SetFloat(string name, float value, float dampTime, float deltaTime) => SetFloat(name, value);
        public float GetFloat(string name) => m_Params.TryGetValue(StringToHash(name), out var v) && v is float f ? f : 0f;
        public float GetFloat(int id) => m_Params.TryGetValue(id, out var v) && v is float f ? f : 0f;
        public void SetInteger(string name, int value) => m_Params[Key(name)] = value;
        public void SetInteger(int id, int value) => m_Params[id] = value;
        public int GetInteger(string name) => m_Params.TryGetValue(StringToHash(name), out var v) && v is int i ? i : 0;
        public int GetInteger(int id) => m_Params.TryGetValue(id, out var v) && v is int i ? i : 0;
        public void Play(string stateName) => Play(stateName, -1, 0f);
        public void Play(string stateName, int layer) => Play(stateName, layer, 0f);
        public void Play(string stateName, int layer, float normalizedTime) { m_State = stateName; }
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = 0f) { m_State = m_Names.TryGetValue(stateNameHash, out var n) ? n : stateNameHash.ToString(); }
        /// <summary>
        /// Cross-fades jump straight to the state, so IsInTransition is always false and
        /// GetNextAnimatorStateInfo gives a default value, unlike the engine.
        /// </summary>
        public void CrossFade(string stateName, float normalizedTransitionDuration) => Play(stateName);
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer) => Play(stateName);
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer, float normalizedTimeOffset) => Play(stateName);
        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration) => Play(stateName);
        /// <summary>
        /// normalizedTime is always 1 here, as if the state had just finished one pass, while the
        /// engine reports the state's real progress.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo { m_Name = m_State, m_Hash = StringToHash(m_State), m_Time = 1f };
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) => default;
        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex) => new AnimatorClipInfo[0];
        public bool IsInTransition(int layerIndex) => false;
        public bool HasState(int layerIndex, int stateID) => true;
        public void SetLayerWeight(int layerIndex, float weight) { }
        public float GetLayerWeight(int layerIndex) => 1f;
        /// <summary>
        /// Every name gives layer 0 here, while the engine returns -1 for a layer that does not
        /// exist.
        /// </summary>
        public int GetLayerIndex(string layerName) => 0;
        public void Rebind() { m_Params.Clear(); }
        public void Update(float deltaTime) { }
        public void StartPlayback() { }
        public void StopPlayback() { }
    }

    public class Avatar : Object { }

    public class AnimationState
    {
        public string name { get; set; }
        public AnimationClip clip { get; set; }
        public float time { get; set; }
        public float normalizedTime { get; set; }
        public float speed { get; set; } = 1f;
        public float length => clip != null ? clip.length : 1f;
        public float weight { get; set; } = 1f;
        public bool enabled { get; set; }
        public WrapMode wrapMode { get; set; }
        public int layer { get; set; }
        public AnimationBlendMode blendMode { get; set; }
    }

    public class Animation : Behaviour, IEnumerable
    {
        readonly Dictionary<string, AnimationState> m_States = new Dictionary<string, AnimationState>();
        string m_Playing;
        public AnimationClip clip { get; set; }
        public bool playAutomatically { get; set; } = true;
        public WrapMode wrapMode { get; set; }
        public bool animatePhysics { get; set; }
        public AnimationCullingType cullingType { get; set; }
        public bool isPlaying => m_Playing != null;
        public AnimationState this[string name] { get { if (!m_States.TryGetValue(name, out var s)) m_States[name] = s = new AnimationState { name = name }; return s; } }
        public int GetClipCount() => m_States.Count;
        public void AddClip(AnimationClip c, string newName) => m_States[newName] = new AnimationState { name = newName, clip = c };
        public void RemoveClip(string clipName) => m_States.Remove(clipName);
        public AnimationClip GetClip(string name) => m_States.TryGetValue(name, out var s) ? s.clip : null;
        public bool Play() { m_Playing = clip != null ? clip.name : ""; return true; }
        /// <summary>
        /// An unknown name gets a new state with no clip, and the call still returns true, while
        /// the engine returns false when no animation has that name.
        /// </summary>
        public bool Play(string animation) { m_Playing = animation; this[animation].enabled = true; return true; }
        public bool Play(PlayMode mode) => Play();
        public bool Play(string animation, PlayMode mode) => Play(animation);
        public void CrossFade(string animation) => Play(animation);
        public void CrossFade(string animation, float fadeLength) => Play(animation);
        public void CrossFade(string animation, float fadeLength, PlayMode mode) => Play(animation);
        public AnimationState PlayQueued(string animation) { Play(animation); return this[animation]; }
        public AnimationState PlayQueued(string animation, QueueMode queue) => PlayQueued(animation);
        public void Stop() => m_Playing = null;
        public void Stop(string name) { if (m_Playing == name) m_Playing = null; }
        public void Rewind() { }
        public void Rewind(string name) { }
        public void Sample() { }
        public bool IsPlaying(string name) => m_Playing == name;
        public void Blend(string animation, float targetWeight = 1f, float fadeLength = 0.3f) { }
        public IEnumerator GetEnumerator() => m_States.Values.GetEnumerator();
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> m_Values = new Dictionary<string, float>();
        /// <summary>
        /// Always succeeds here, while the engine returns false when no exposed parameter has that
        /// name.
        /// </summary>
        public bool SetFloat(string name, float value) { m_Values[name] = value; return true; }
        public bool GetFloat(string name, out float value) => m_Values.TryGetValue(name, out value);
        public AudioMixerGroup[] FindMatchingGroups(string subPath) => new AudioMixerGroup[0];
        /// <summary>
        /// Any name gives a new snapshot here, while the engine returns null when the mixer has no
        /// snapshot of that name.
        /// </summary>
        public AudioMixerSnapshot FindSnapshot(string name) => new AudioMixerSnapshot { name = name };
    }
    public class AudioMixerGroup : Object { public AudioMixer audioMixer { get; set; } }
    public class AudioMixerSnapshot : Object { public void TransitionTo(float timeToReach) { } }
}
