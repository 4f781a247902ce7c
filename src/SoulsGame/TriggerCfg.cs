/*
 * Serializable trigger settings: a delay, an effect reference, sound references and the lifecycle
 * hook, which defaults to onDisable.
 */
using JsonFx.Json;
using System;
using UnityEngine;
using Sirenix.OdinInspector;

namespace SoulsGame
{
[Serializable]
public class TriggerCfg
{
    [BoxGroup("trigger/delay")]
    [HideLabel]
	public float _delay;

	public CommonCode.RefGameObject _fx;
	public CommonCode.RefAudioClip[] _snd;

    [BoxGroup("trigger/trigger")]
    [HorizontalGroup("trigger",0.6f)]
    [HideLabel]
    public LifecycleHook _trigger = LifecycleHook.onDisable;
}
}
