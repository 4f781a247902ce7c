/*
 * Holds audio clip references as public fields of a serializable class, so Unity can store and
 * edit them within whichever object embeds it.
 */
using System;
using CommonCode;

namespace SoulsGame
{
    [Serializable]
    public class Cfg_BasePfb_Audio
    {
        /// <summary>
        /// An array, so this slot can hold several clips.
        /// </summary>
        public RefAudioClip[] _parry;
        public RefAudioClip[] _armor;
        public RefAudioClip[] _cardForge;
        public RefAudioClip _crushChest;
        public RefAudioClip _openLock;
        public RefAudioClip _openLockFailed;
        public RefAudioClip[] _mining;
        public RefAudioClip _miningGot;
        public RefAudioClip _roleCast;
        public RefAudioClip _roleCastGround;
        public RefAudioClip[] _coins;
        public RefAudioClip _waveEnter;
    }
}
