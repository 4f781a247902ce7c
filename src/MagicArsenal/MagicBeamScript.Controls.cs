/*
 * Drives a beam effect from mouse and keyboard input. Pressing the left button spawns start, end
 * and beam objects from the prefab arrays at the selected index. Holding it casts a ray from the
 * main camera through the cursor and redraws the beam toward the hit point, and releasing it
 * destroys the three objects. A/D and the arrow keys cycle the selected index with wraparound. The
 * sliders and name label mirror the current settings, and Escape quits.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MagicArsenal
{
    public partial class MagicBeamScript : MonoBehaviour
    {
        void Update()
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                Application.Quit();
            }

            if (Input.GetMouseButtonDown(0))
            {
                // All three prefab arrays are indexed by selectedIndex, which is bounded by
                // SpellPrefabs.Length, so each needs at least that many entries.
                startObject = Instantiate(startPrefabs[selectedIndex], new Vector3(0, 0, 0), Quaternion.identity);
                endObject = Instantiate(endPrefabs[selectedIndex], new Vector3(0, 0, 0), Quaternion.identity);
                beamObject = Instantiate(SpellPrefabs[selectedIndex], new Vector3(0, 0, 0), Quaternion.identity);
                beamLine = beamObject.GetComponent<LineRenderer>();
            }

            if (Input.GetMouseButtonUp(0))
            {
                Destroy(startObject);
                Destroy(endObject);
                Destroy(beamObject);
            }

            if (Input.GetMouseButton(0))
            {
                Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                RaycastHit hit;
                // When the ray hits no collider, the beam keeps its last drawn state for this
                // frame.
                if (Physics.Raycast(ray.origin, ray.direction, out hit))
                {
                    // The vector is unnormalized; e.g. a hit at (0,0,10) from a position of
                    // (0,0,2) gives (0,0,8).
                    Vector3 forward = hit.point - transform.position;
                    DrawLinearBeam(transform.position, forward);
                }
            }

            if (Input.GetKeyDown(KeyCode.RightArrow))
            {
                nextBeam();
            }

            if (Input.GetKeyDown(KeyCode.D))
            {
                nextBeam();
            }

            if (Input.GetKeyDown(KeyCode.A))
            {
                // Returning early means that pressing A and LeftArrow in the same frame steps back
                // only once.
                previousBeam();
                return;
            }
            if (Input.GetKeyDown(KeyCode.LeftArrow))
            {
                previousBeam();
            }
        }

        public void previousBeam()
        {
            if (selectedIndex > 0)
            {
                selectedIndex--;
            }
            else
            {
                // Wraps to the last entry; e.g. with 5 prefabs, index 0 becomes 4.
                selectedIndex = SpellPrefabs.Length - 1;
            }

            if (nameLabel)
            {
                nameLabel.text = SpellPrefabs[selectedIndex].name;
            }
        }

        public void OnOffsetSliderUpdated()
        {
            hitOffset = offsetSlider.value;
        }

        private void SyncBeamUi()
        {
            if (nameLabel)
            {
                nameLabel.text = SpellPrefabs[selectedIndex].name;
            }
            if (offsetSlider)
            {
                offsetSlider.value = hitOffset;
            }
            if (scrollSpeedSlider)
            {
                scrollSpeedSlider.value = scrollSpeed;
            }
        }

        private void Start()
        {
            if (nameLabel != null)
            {
                nameLabel.text = SpellPrefabs[selectedIndex].name;
            }

            if (offsetSlider != null)
            {
                offsetSlider.value = hitOffset;
            }

            if (scrollSpeedSlider != null)
            {
                scrollSpeedSlider.value = scrollSpeed;
            }
        }

        public void nextBeam()
        {
            if (selectedIndex < SpellPrefabs.Length - 1)
            {
                selectedIndex++;
            }
            else
            {
                // Wraps from the last entry back to the first.
                selectedIndex = 0;
            }
            if (null != nameLabel)
            {
                nameLabel.text = SpellPrefabs[selectedIndex].name;
            }
        }
    }
}
