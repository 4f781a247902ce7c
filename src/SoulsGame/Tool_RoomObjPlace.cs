/*
 * Declares a Unity component that also runs in edit mode, plus a serializable pair of strings,
 * _key and _audio.
 */
using System;
using DG.Tweening;
using JsonFx.Json;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace SoulsGame
{
    /// <summary>
    /// ExecuteInEditMode makes Unity invoke this component's callbacks in the editor, not just in
    /// play mode.
    /// </summary>
    [ExecuteInEditMode]
    public class Tool_RoomObjPlace : MonoBehaviour
    {
        private void OnValidate()
        {
        }

        public Tool_RoomObjPlace()
        {
        }
    }

    [Serializable]
    public class Vals_Audio_Cfg
    {
        public string _key;
        public string _audio;
    }
}
