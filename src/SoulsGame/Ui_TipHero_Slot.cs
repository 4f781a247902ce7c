/*
 * Groups the image, text and canvas group of one UI slot, assigned in the inspector, and exposes
 * its transform as a RectTransform.
 */
using UnityEngine;
using System;
using Sirenix.OdinInspector;
using UnityEngine.UI;
using DG.Tweening;
using JsonFx.Json;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace SoulsGame
{
    public class Ui_TipHero_Slot : MonoBehaviour
    {
        public RawImage SlotImage;
        public Text SlotText;
        public CanvasGroup SlotGroup;
        
        [HideInInspector] public Vector3 HiddenOffset;
        
        public RectTransform SlotRoot
        {
            // Yields null if the transform is not a RectTransform.
            get { return transform as RectTransform; }
        }
    }
}
