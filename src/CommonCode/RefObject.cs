/*
 * Declares serializable, non-generic subclasses of RefRes, each closing it over one Unity type:
 * Object, GameObject, AudioClip or Texture2D.
 */
using System;
using UnityEngine;

namespace CommonCode
{
    [Serializable]
    public class RefObject : RefRes<UnityEngine.Object>
    {
    }


    [Serializable]
    public class RefGameObject : RefRes<GameObject>
    {

    }

    [Serializable]
    public class RefAudioClip : RefRes<AudioClip>
    {

    }


    [Serializable]
    public class RefTexture2D : RefRes<Texture2D>
    {

    }

}
