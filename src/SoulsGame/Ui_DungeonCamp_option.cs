/*
 * Holds the card image, name, background, description and exit button of one option, plus an
 * untyped object bound to it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SoulsGame
{
    public class Ui_DungeonCamp_option : MonoBehaviour
    {
        public RawImage CardTexture;
        public Text NameText;
        public Image BgImage;
        public Text DescText;
        public GameObject BtnExit;

        public object BoundCard;
    }
}
