/*
 * Lets UI controls cycle through SpellPrefabs, copy slider values into hitOffset and scrollSpeed,
 * and copy those fields back out to the controls. The stepping methods wrap at both ends of the
 * array and then refresh nameLabel. The slider handlers read a slider into its field. The sync
 * methods write the selected prefab's name, hitOffset and scrollSpeed into whichever controls are
 * assigned.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MagicArsenal
{
    public partial class MagicBeamScript : MonoBehaviour
    {
        /// <summary>
        /// Steps back one index, wrapping from 0 to the last entry (with 4 prefabs, 0 becomes 3);
        /// an empty SpellPrefabs gives -1 and the label lookup throws.
        /// </summary>
        public void PreviousPrefab()
        {
            if (selectedIndex > 0)
            {
                selectedIndex--;
            }
            else
            {
                selectedIndex = SpellPrefabs.Length - 1;
            }

            // Unity's bool conversion skips the label when it is unassigned or destroyed.
            if ((bool)nameLabel)
            {
                nameLabel.text = SpellPrefabs[selectedIndex].name;
            }
        }

        /// <summary>
        /// Steps forward one index, wrapping from the last entry to 0 (with 4 prefabs, 3 becomes
        /// 0).
        /// </summary>
        public void NextPrefab()
        {
            if (selectedIndex < SpellPrefabs.Length - 1)
            {
                selectedIndex++;
            }
            else
            {
                selectedIndex = 0;
            }

            if ((bool)nameLabel)
            {
                nameLabel.text = SpellPrefabs[selectedIndex].name;
            }
        }

        public void ReadScrollSpeed()
        {
            // There is no null check, so scrollSpeedSlider must be assigned before this runs.
            scrollSpeed = scrollSpeedSlider.value;
        }

        /// <summary>
        /// Uses the same forward wrap as NextPrefab.
        /// </summary>
        public void AdvancePrefab2()
        {
            if (selectedIndex < SpellPrefabs.Length - 1)
            {
                selectedIndex++;
            }
            else
            {
                selectedIndex = 0;
            }

            if ((bool)nameLabel)
            {
                nameLabel.text = SpellPrefabs[selectedIndex].name;
            }
        }


        public void OnScrollSpeedSliderChanged()
        {
            scrollSpeed = scrollSpeedSlider.value;
        }

        public void OnHitOffsetChanged2()
        {
            hitOffset = offsetSlider.value;
        }


        public void OnHitOffsetSliderChanged()
        {
            hitOffset = offsetSlider.value;
        }


        public void ReadHitOffset()
        {
            hitOffset = offsetSlider.value;
        }

        /// <summary>
        /// Each control is checked on its own, so a missing one is skipped; selectedIndex must
        /// already be valid.
        /// </summary>
        void SyncUI()
        {
            if ((bool)nameLabel)
            {
                nameLabel.text = SpellPrefabs[selectedIndex].name;
            }
            if ((bool)offsetSlider)
            {
                offsetSlider.value = hitOffset;
            }
            if ((bool)scrollSpeedSlider)
            {
                scrollSpeedSlider.value = scrollSpeed;
            }
        }

        public void UpdateScrollSpeed()
        {
            scrollSpeed = scrollSpeedSlider.value;
        }


        /// <summary>
        /// Writes the same state into the controls as SyncUI.
        /// </summary>
        void SyncUIOnStart()
        {
            if ((bool)nameLabel)
            {
                nameLabel.text = SpellPrefabs[selectedIndex].name;
            }
            if ((bool)offsetSlider)
            {
                offsetSlider.value = hitOffset;
            }
            if ((bool)scrollSpeedSlider)
            {
                scrollSpeedSlider.value = scrollSpeed;
            }
        }

        /// <summary>
        /// Copies the slider into scrollSpeed, as the other scroll speed handlers do.
        /// </summary>
        public void ReadScrollSpeed2()
        {
            scrollSpeed = scrollSpeedSlider.value;
        }
    }
}
