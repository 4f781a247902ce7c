/*
 * Extension methods that scale card stats by table bonuses, show and hide info and tip panels,
 * type text out over time, play hero speech and voice lines, and preload a card's effect and sound
 * assets. CalcStat sums offset and scale entries that SharedRunner.GetValue returns from the "tn"
 * and "bt" tables. TypeText starts a coroutine and records it, with the full message, in
 * TypewriterRoutines under the Text's instance id; FinishTypewriter uses that record to jump to
 * the full text. Speak picks a line, ShowSpeech shows it, and every PlayVoice overload funnels
 * into the Json_XObj string overload. PreloadAssets loads voice clips under the same names that
 * overload builds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SoulsGame;
public static partial class CardDraw
{
    /// <summary>
    /// The result is (modValue + offset) * scale; for example, a mod value of 10 with offset 2 and
    /// scale 1.5 gives (10 + 2) * 1.5 = 18.
    /// </summary>
    public static float CalcStat(this int level, object[] args, Json_XObj obj, ModType modType, float defaultValue)
    {
        var modValue = UnityExtensions.GetModValue<ModType>(args, modType, defaultValue);
        var bonus = CalcStat(level, obj, modType);
        return (modValue + bonus.Item1) * bonus.Item2;
    }
    public static ValueTuple<float/*w*/, float/*rsz*/> CalcStat(this int level, Json_XObj obj, ModType modType)
    {
        var typeName = modType.ToString();
        // Offset starts at 0 and scale at 1, and each scale entry is added rather than multiplied,
        // so two entries of 0.1 give a scale of 1.2.
        ValueTuple<float/*offset*/, float/*scale*/> result = new(0f, 1f);

        var tags = UnityExtensions.SplitTrimmed(obj._tag, ' ');
        // The prefix is fixed at 0, so every key looked up below begins with "0_".
        int prefix = 0;
        var entryLevel = level;
        (float, float) entry = SharedRunner.GetValue("tn", $"{prefix}_{typeName}{entryLevel}");
        result.Item1 += entry.Item1;
        result.Item2 += entry.Item2;

        // This is the object-specific key: the type name followed by the config id.
        entry = SharedRunner.GetValue("tn", $"{prefix}_{typeName}{obj._id}");
        result.Item1 += entry.Item1;
        result.Item2 += entry.Item2;

        foreach (var tag in tags)
        {
            // Each space-separated tag in _tag adds its own "0_tag:Type" entry.
            entry = SharedRunner.GetValue("tn", $"{prefix}_{tag}:{typeName}");
            result.Item1 += entry.Item1;
            result.Item2 += entry.Item2;
        }

        entry = SharedRunner.GetValue("tn", $"{prefix}_{typeName}");
        result.Item1 += entry.Item1;
        result.Item2 += entry.Item2;

        // The same four lookups repeat against the "bt" table; since everything is summed, the
        // order does not change the result.
        entry = SharedRunner.GetValue("bt", $"{prefix}_{typeName}{entryLevel}");
        result.Item1 += entry.Item1;
        result.Item2 += entry.Item2;

        entry = SharedRunner.GetValue("bt", $"{prefix}_{typeName}{obj._id}");
        result.Item1 += entry.Item1;
        result.Item2 += entry.Item2;

        foreach (var tag in tags)
        {
            entry = SharedRunner.GetValue("bt", $"{prefix}_{tag}:{typeName}");
            result.Item1 += entry.Item1;
            result.Item2 += entry.Item2;
        }

        entry = SharedRunner.GetValue("bt", $"{prefix}_{typeName}");
        result.Item1 += entry.Item1;
        result.Item2 += entry.Item2;

        return result;
    }

    /// <summary>
    /// Showing gets or creates the panel from its prefab, activates it and initialises it with obj;
    /// hiding only deactivates the cached instance.
    /// </summary>
    public static void ShowObjInfo(this Game_XObj obj, bool show = true)
    {
        if (show)
        {
            var panel = SharedRunner.GetOrCreate(Cfg_BasePfb.Inst.ActiveUi._objInfo.loaded);
            ObjectUtil.SetActive(panel, true);
            panel.GetComponent<Ui_Generic>().init(obj);
            return;
        }
        ObjectUtil.SetActive(SharedRunner.GetCached(Cfg_BasePfb.Inst.ActiveUi._objInfo.loaded), false);
    }

    /// <summary>
    /// An empty message returns early and leaves any running typewriter untouched. A running
    /// routine for the same Text is stopped first so two coroutines never write to it; the stored
    /// message lets FinishTypewriter complete it.
    /// </summary>
    public static void TypeText(this Text textComp, string msg, float duration = 0.3f)
    {
        if (UnityExtensions.IsEmpty(msg)) { return; }

        if (TypewriterRoutines.ContainsKey(textComp.GetInstanceID()))
        { SharedRunner.StopRoutine(TypewriterRoutines[textComp.GetInstanceID()].Item1); }
        var routine = TypewriterRoutine(textComp, msg, duration);
        SharedRunner.StartRoutine(routine);
        TypewriterRoutines[textComp.GetInstanceID()] = new(routine, msg);
    }
    /// <summary>
    /// Returns false when no typewriter is recorded for this Text. Entries are not removed when a
    /// routine ends by itself, so a later call still returns true and rewrites the full text.
    /// </summary>
    public static bool FinishTypewriter(this Text textComp)
    {
        var instanceId = textComp.GetInstanceID();
        if (!TypewriterRoutines.ContainsKey(instanceId)) { return false; }

        var running = TypewriterRoutines[instanceId];
        SharedRunner.StopRoutine(running.Item1);
        textComp.text = running.Item2;
        TypewriterRoutines.Remove(instanceId);
        return true;
    }

    static IEnumerator
                TypewriterRoutine(
                this Text textComp,
                string msg, float duration)
    {
        // The full text is set before the first frame; the loop then trims it back to the visible
        // prefix.
        textComp.text = msg;
        var remaining = duration;
        while (remaining > 0f)
        {
            remaining -= FrameTimer.DeltaTime;
            if (remaining < 0f) { remaining = 0f; }
            // The hidden character count is ceil(length * remaining / duration); with 10
            // characters, duration 0.3 and 0.15 remaining, 5 are hidden and 5 shown. A duration of
            // 0 skips the loop and leaves the full text.
            var shown = msg.Substring(0, msg.Length -
                Mathf.CeilToInt((float)msg.Length * remaining / duration));
            // The text is assigned only when the prefix changes, so an unchanged value is not
            // reassigned.
            if (shown != textComp.text) { textComp.text = shown; }
            yield return null;
        }

        textComp.text = msg;
    }

    public static void Speak(this Game_XObj obj, string eventName)
    {
        // Nothing is said when obj.obj is null, when it is not a Save_Card, or when IsThrottled
        // returns true for the object's name with 10f.
        if (obj.obj != null && !UnityExtensions.IsThrottled(obj.name, 10f))
        {
            Speak(obj.obj as Save_Card, eventName);
        }
    }
    public static void Speak(this Save_Card card, string eventName)
    {
        // Lines come from the card config id and the event name; a null result means the card has
        // nothing to say.
        var lines = EffectFunctionTestModule.GetHeroLuaFunctionInformationList(card.rObjCfg._id, eventName);
        if (lines == null) { return; }

        // One (message, voice) pair is picked at random, with a default pair as the fallback.
        var line = UnityExtensions.RandomElement(lines, default(ValueTuple<string, string>));
        ShowSpeech(card, line.Item1, line.Item2);
    }
    public static void ShowSpeech(this Save_Card card, string msg, string voice)
    {
        var cardTex = UnityExtensions.GetTexture(card._cardImg, "tex/cards/");
        SoulsGame.Ui_TipHero.CurrentInstance.showTip(cardTex, msg);
        // Voice plays at volume 1 only when a voice name is present; the tip is shown either way.
        if (UnityExtensions.HasText(voice))
        {
            PlayVoice(card.rObjCfg, voice, 1f);
        }
    }
    public static void ShowFloatTip(this string msg, UnityEngine.Vector4 area, bool show = true)
    {
        if (show)
        {
            var tip = SharedRunner.GetOrCreate(Cfg_BasePfb.Inst.ActiveUi._floatTip.loaded);
            ObjectUtil.SetActive(tip, true);
            tip.GetComponent<Ui_Generic>().init((msg, area));
            return;
        }
        ObjectUtil.SetActive(SharedRunner.GetCached(Cfg_BasePfb.Inst.ActiveUi._floatTip.loaded), false);
    }

    /// <summary>Counts a click on a unit, per unit id, in the save counters.</summary>
    public static void playCountClick(this Game_XObj obj)
    {
        // The counter key is the data id, or the object's name when ObjData is null.
        GameState.AddCounter("clickObj", obj.ObjData == null ? obj.name : obj.ObjData._id, 1, false);
    }

    public static void PlayVoice(this Save_Card card, ActorAnimation anim, float volume = 1f)
    {
        // Skill cards never play voice lines.
        if (card.rIsSkillCard) { return; }
        PlayVoice(card.rObjCfg, anim, volume);
    }
    public static void PlayVoice(this Json_XObj obj, ActorAnimation anim, float volume = 1f)
    {
        if (obj.rSndData.Item2 == null) { return; }

        // The clip list is indexed by the animation's integer value; a null list means no voice
        // for that animation.
        var clips = obj.rSndData.Item2[(int)anim];
        if (clips == null) { return; }

        var clipName = UnityExtensions.RandomElement(clips, null);
        PlayVoice(obj, clipName, volume);
    }
    public static void PlayVoice(this Save_Card card, string clipName, float volume = 1f)
    {
        PlayVoice(card.rObjCfg, clipName, volume);
    }
    public static void PlayVoice(this Json_XObj obj, string clipName, float volume = 1f)
    {
        if (obj.rSndData.Item2 == null) { return; }

        UnityEngine.AudioClip clip;
        // When _sndType is set, the clip name is prefixed with it and an underscore.
        if (UnityExtensions.IsEmpty(obj._sndType))
        { clip = UnityExtensions.GetAudioClip(clipName, "audio/cv/"); }
        else
        { clip = UnityExtensions.GetAudioClip(obj._sndType + "_" + clipName, "audio/cv/"); }

        // Each object id has its own voice source; any clip it is playing is stopped so the new
        // line replaces it, and pitch comes from rSndData.Item1.
        var source = CommonCode.SoundManager.Instance.getObjCvComp(obj._id);
        if (source.isPlaying) { source.Stop(); }
        source.clip = clip;
        source.pitch = obj.rSndData.Item1;
        source.volume = volume;
        source.Play();
    }
    public static void PreloadAssets(this Json_XObj obj)
    {
        // Each skill has five effect pairs; the first item is a prefab under pfb/fx/ and the
        // second a texture under tex/fx/.
        foreach (var skill in obj._skills)
        {
            var fx = skill.rFx;
            if (UnityExtensions.HasText(fx.Item1)) { UnityExtensions.LoadResource<UnityEngine.GameObject>(fx.Item1, "pfb/fx/"); }
            if (UnityExtensions.HasText(fx.Item2)) { UnityExtensions.GetTexture(fx.Item2, "tex/fx/"); }
            fx = skill.rFxCast;
            if (UnityExtensions.HasText(fx.Item1)) { UnityExtensions.LoadResource<UnityEngine.GameObject>(fx.Item1, "pfb/fx/"); }
            if (UnityExtensions.HasText(fx.Item2)) { UnityExtensions.GetTexture(fx.Item2, "tex/fx/"); }
            fx = skill.rFxHit;
            if (UnityExtensions.HasText(fx.Item1)) { UnityExtensions.LoadResource<UnityEngine.GameObject>(fx.Item1, "pfb/fx/"); }
            if (UnityExtensions.HasText(fx.Item2)) { UnityExtensions.GetTexture(fx.Item2, "tex/fx/"); }
            fx = skill.rFxEnd;
            if (UnityExtensions.HasText(fx.Item1)) { UnityExtensions.LoadResource<UnityEngine.GameObject>(fx.Item1, "pfb/fx/"); }
            if (UnityExtensions.HasText(fx.Item2)) { UnityExtensions.GetTexture(fx.Item2, "tex/fx/"); }
            fx = skill.rFxKeep;
            if (UnityExtensions.HasText(fx.Item1)) { UnityExtensions.LoadResource<UnityEngine.GameObject>(fx.Item1, "pfb/fx/"); }
            if (UnityExtensions.HasText(fx.Item2)) { UnityExtensions.GetTexture(fx.Item2, "tex/fx/"); }

            // 音效
            var sndData = skill.rSndData;
            // Up to three lists of skill sound names are loaded from audio/snd/, skipping any that
            // HasItems rejects.
            if (UnityExtensions.HasItems(sndData.Item2))
            {
                foreach (var sndName in sndData.Item2)
                    UnityExtensions.GetAudioClip(sndName, "audio/snd/");
            }
            if (UnityExtensions.HasItems(sndData.Item3))
                foreach (var sndName in sndData.Item3)
                    UnityExtensions.GetAudioClip(sndName, "audio/snd/");
            if (UnityExtensions.HasItems(sndData.Item4))
                foreach (var sndName in sndData.Item4)
                    UnityExtensions.GetAudioClip(sndName, "audio/snd/");
        }

        // Voice clips follow the same _sndType prefix rule as PlayVoice, so the names preloaded
        // here match the names played later.
        var voiceData = obj.rSndData;
        if (voiceData.Item2 != null)
        {
            if (UnityExtensions.IsEmpty(obj._sndType))
            {
                foreach (var voiceSet in voiceData.Item2)
                    if (UnityExtensions.HasItems(voiceSet))
                        foreach (var voiceName in voiceSet)
                            UnityExtensions.GetAudioClip(voiceName, "audio/cv/");
            }
            else
            {
                foreach (var voiceSet in voiceData.Item2)
                    if (UnityExtensions.HasItems(voiceSet))
                        foreach (var voiceName in voiceSet)
                            UnityExtensions.GetAudioClip(obj._sndType + "_" + voiceName, "audio/cv/");
            }
        }
    }
}
