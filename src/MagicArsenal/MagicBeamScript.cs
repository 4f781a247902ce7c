/*
 * Declares the state of a beam-spell MonoBehaviour: three prefab arrays, the currently spawned
 * objects, a line renderer, and UI controls.
 */
using UnityEngine;

namespace MagicArsenal
{
    public partial class MagicBeamScript : MonoBehaviour
    {
        public GameObject[] SpellPrefabs;
        public GameObject[] startPrefabs;
        public GameObject[] endPrefabs;
        /// <summary>
        /// Starts at zero, the first array slot.
        /// </summary>
        int selectedIndex = 0;
        GameObject startObject;
        GameObject endObject;
        GameObject beamObject;
        LineRenderer beamLine;
        public UnityEngine.UI.Slider offsetSlider;
        public UnityEngine.UI.Slider scrollSpeedSlider;
        public UnityEngine.UI.Text nameLabel;
    }
}
