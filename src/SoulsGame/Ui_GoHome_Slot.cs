/*
 * Unity component holding a slot's icon image, text label, highlight object and untyped payload,
 * all set by other code.
 */
namespace SoulsGame
{
    using UnityEngine;
    using UnityEngine.UI;

    public class Ui_GoHome_Slot : MonoBehaviour
    {
        public RawImage Icon;

        public Text Label;

        public GameObject Highlight;

        public object Payload;
    }
}
