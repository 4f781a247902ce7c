/*
 * Pairs a string key with a value field marked ObjectRef, closed into serializable subclasses for
 * three Ref types.
 */
using System;
using UnityEngine;

namespace CommonCode {
    [Serializable]
	public class KeyRef<T> {
		public string   _key;
		[ObjectRef]
		public T        _val;
	}

	[Serializable]
	public class KeyRefObj : KeyRef<RefObject> {
	}

	[Serializable]
	public class KeyRefAudio : KeyRef<RefAudioClip> {
	}

	[Serializable]
	public class KeyRefGameObj : KeyRef<RefGameObject> {
	}
}
