/*
 * Holds the icon image and text label that collect-panel slots fill in.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SoulsGame
{
    public class Ui_Collect_ItemSlot : MonoBehaviour
    {
        public RawImage Icon;
        public Text Label;
    }
}
