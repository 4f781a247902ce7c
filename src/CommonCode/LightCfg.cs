/*
 * Holds one serializable lighting setup, keyed by an id string, whose fields Odin Inspector lays
 * out in boxed groups.
 */
using UnityEngine;
using Sirenix.OdinInspector;
using System;

namespace CommonCode
{
    [Serializable]
    public class LightCfg
    {
        [HideLabel]
        public string _id;

        //base config
        [BoxGroup("1/darkness")]
        [Range(0, 256)]
        [HideLabel]
        public float _darkness;

        [HideLabel]
        [BoxGroup("1/exCharSight")]
        public float _exCharSight;

        /// <summary>
        /// Defaults to opaque white, so ambient tint is neutral until changed.
        /// </summary>
        public Color _amb = new Color(1, 1, 1, 1);

        [HorizontalGroup("1",0.33f, LabelWidth = 0)]
        [HideLabel]
        [BoxGroup("1/ambPower")]
        public float _ambPower = 1;
    }
}
