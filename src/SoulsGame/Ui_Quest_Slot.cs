/*
 * Holds references to one quest entry's text fields and reward objects, plus attached data,
 * without any behavior.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using Sirenix.OdinInspector;
namespace SoulsGame
{
    public class Ui_Quest_Slot : MonoBehaviour
    {
        public Text TitleText;
        public Text DescriptionText;
        public Text ProgressText;
        public GameObject[] RewardObjects;
        /// <summary>
        /// Declared as object, so any code reading it must cast it.
        /// </summary>
        public object BoundData;
    }
}
