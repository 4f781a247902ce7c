/*
 * Pairs a component reference with a string, drawn by Odin as one unlabeled inspector row.
 */
using UnityEngine;
using Sirenix.OdinInspector;

namespace CommonCode {
    [System.Serializable]
    public class Ex_DataComp_pair {
        [HideLabel]
        [BoxGroup("1/comp", false)]
        [HorizontalGroup("1", Width=0.4f, LabelWidth = 0)]
        public Component _comp;
        /// <summary>
        /// Nested under group "1", so it sits beside the component box and takes the remaining
        /// width.
        /// </summary>
        [BoxGroup("1/dataStr", false)]
        [HideLabel]
        public string _dataStr;
    }
}
