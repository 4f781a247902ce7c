/*
 * Serializable data record holding a guide id, a message, a hint position string and a hint
 * rectangle size.
 */
using Sirenix.OdinInspector;
using System;

namespace SoulsGame
{
    using UnityEngine;

    [Serializable] public class Ui_GuideMsg
    {
        public string _guideId;
        
        public string _hintPos;

        public Vector2 _hintRectSize;

        public string _msg;
    }
}
