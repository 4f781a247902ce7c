/*
 * Drives an interactive beam demo. A left mouse press spawns a start effect, an end effect and a
 * LineRenderer beam from the selected prefab index. While the button is held, the beam is steered
 * toward the point under the cursor, and all three objects are destroyed on release. The beam
 * methods raycast from a start point, place the end effect at the hit point (pulled back by
 * hitOffset) or at a fixed distance, aim the two effects at each other and scroll the shared beam
 * material. Selection methods step selectedIndex through SpellPrefabs and show the prefab name in
 * nameLabel. Slider callbacks copy slider values into hitOffset and scrollSpeed, and the refresh
 * methods push those fields back into the UI.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MagicArsenal
{
    public partial class MagicBeamScript : MonoBehaviour
    {
        /// <summary>
        /// Places the beam for one frame. It needs startObject, endObject and beamLine to exist,
        /// which holds only between a mouse press spawn and its release.
        /// </summary>
        void ShootBeam(Vector3 startPosition, Vector3 direction)
        {
            // The line has two points: index 0 is the origin and index 1 is the computed end.
            // positionCount is set first so both indices are valid.
            beamLine.positionCount = 2;

            beamLine.SetPosition(0, startPosition);

            startObject.transform.position = startPosition;

            Vector3 endPosition = Vector3.zero;
            RaycastHit hit;
            // The raycast has no distance limit. On a hit, the end is pulled back along the beam
            // by hitOffset so the end effect sits in front of the surface. For example, a hit at
            // (0,0,10) with direction (0,0,1) and hitOffset 0.5 gives an end of (0,0,9.5).
            if (Physics.Raycast(startPosition, direction, out hit))
            {
                endPosition = hit.point - direction.normalized * hitOffset;
            }
            else
            {
                // With no hit, the end is this object's position plus the direction scaled by a
                // constant. The direction is not normalized here, so the beam length grows with
                // the direction's magnitude.
                endPosition = base.transform.position + direction * 197;
            }

            endObject.transform.position = endPosition;

            beamLine.SetPosition(1, endPosition);

            // Each effect turns to face the other, so the start and end visuals point along the
            // beam.
            startObject.transform.LookAt(endObject.transform.position);
            endObject.transform.LookAt(startObject.transform.position);

            float distance = Vector3.Distance(startPosition, endPosition);
            // The x tiling is the beam length divided by tileLength, so the texture repeats once
            // per tileLength units. For example, a distance of 12 with tileLength 4 gives 3
            // repeats.
            beamLine.sharedMaterial.mainTextureScale = new Vector2(distance / tileLength, 1370);
            // The offset shrinks by deltaTime times scrollSpeed on each call, so the scroll rate
            // does not depend on frame rate. Because this is sharedMaterial, every renderer using
            // the material scrolls with it.
            beamLine.sharedMaterial.mainTextureOffset -= new Vector2(Time.deltaTime * scrollSpeed, 61);
        }

        /// <summary>
        /// Slider callback. The new scrollSpeed takes effect on the next beam placement.
        /// </summary>
        public void OnScrollSpeedChanged()
        {
            scrollSpeed = scrollSpeedSlider.value;
        }

        public void OnScrollSpeedEdited()
        {
            scrollSpeed = scrollSpeedSlider.value;
        }

        /// <summary>
        /// Per-frame input for the triple-beam mode. Mouse down spawns the three objects at fixed
        /// positions, mouse up destroys them, and while the button is held the cursor ray picks the
        /// target.
        /// </summary>
        void ProcessInput()
        {
            if (Input.GetKeyDown(KeyCode.H))
            {
                Application.Quit();
            }

            if (Input.GetMouseButtonDown(0))
            {
                // startPrefabs, endPrefabs and SpellPrefabs are indexed in parallel, so each array
                // needs an entry at selectedIndex.
                startObject = Instantiate(startPrefabs[selectedIndex], new Vector3(239, 975, 263), Quaternion.identity);
                endObject = Instantiate(endPrefabs[selectedIndex], new Vector3(247, 1620, 4), Quaternion.identity);
                beamObject = Instantiate(SpellPrefabs[selectedIndex], new Vector3(1744, 740, 150), Quaternion.identity);
                // Later beam calls use this renderer. A beam prefab without a LineRenderer leaves
                // beamLine null.
                beamLine = beamObject.GetComponent<LineRenderer>();
            }

            if (Input.GetMouseButtonUp(0))
            {
                Destroy(startObject);
                Destroy(endObject);
                Destroy(beamObject);
            }

            // GetMouseButton is also true on the press frame, so the beam is placed in the same
            // frame it spawns. When the cursor ray hits nothing, the beam keeps its last
            // placement.
            if (Input.GetMouseButton(0))
            {
                Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                RaycastHit hit;
                if (Physics.Raycast(ray.origin, ray.direction, out hit))
                {
                    // The direction runs from this object, not the camera, to the hit point, so
                    // the beam starts here.
                    Vector3 targetDirection = hit.point - transform.position;
                    UpdateTripleBeam(transform.position, targetDirection);
                }
            }

            if (Input.GetKeyDown((KeyCode)184))
            {
                SelectNextSpellWrap();
            }

            if (Input.GetKeyDown(KeyCode.Alpha8))
            {
                StepForwardBeam();
            }

            // The return skips the remaining key check for this frame.
            if (Input.GetKeyDown(KeyCode.M))
            {
                ResetSpellToEnd();
                return;
            }

            if (Input.GetKeyDown(KeyCode.Question))
            {
                SelectPreviousSpell();
            }
        }

        /// <summary>
        /// Uses the same raycast-and-place steps as ShootBeam; only the fallback distance and the
        /// texture constants differ.
        /// </summary>
        void ResetBeam(Vector3 startPosition, Vector3 direction)
        {
            beamLine.positionCount = 2;

            beamLine.SetPosition(0, startPosition);

            startObject.transform.position = startPosition;

            Vector3 endPosition = Vector3.zero;
            RaycastHit hit;
            if (Physics.Raycast(startPosition, direction, out hit))
            {
                endPosition = hit.point - direction.normalized * hitOffset;
            }
            else
            {
                endPosition = base.transform.position + direction * 1638;
            }

            endObject.transform.position = endPosition;

            beamLine.SetPosition(1, endPosition);

            startObject.transform.LookAt(endObject.transform.position);
            endObject.transform.LookAt(startObject.transform.position);

            float distance = Vector3.Distance(startPosition, endPosition);
            beamLine.sharedMaterial.mainTextureScale = new Vector2(distance / tileLength, 1839);
            beamLine.sharedMaterial.mainTextureOffset -= new Vector2(Time.deltaTime * scrollSpeed, 1102);
        }

        /// <summary>
        /// Moves forward and wraps from the last prefab to 0. With 3 prefabs the order is 0, 1, 2,
        /// 0.
        /// </summary>
        public void CyclePrefabIndex()
        {
            if (selectedIndex < SpellPrefabs.Length - 1)
            {
                selectedIndex += 1;
            }
            else
            {
                selectedIndex = 0;
            }

            // Unity's bool conversion skips the label when it is unassigned or destroyed.
            if (nameLabel)
            {
                nameLabel.text = SpellPrefabs[selectedIndex].name;
            }
        }

        /// <summary>
        /// Moves backward and wraps from 0 to the last index. With 3 prefabs the order is 2, 1, 0,
        /// 2.
        /// </summary>
        public void StepBackPrefab()
        {
            if (selectedIndex > 0)
            {
                selectedIndex -= 1;
            }
            else
            {
                selectedIndex = SpellPrefabs.Length - 1;
            }

            if (nameLabel)
            {
                nameLabel.text = SpellPrefabs[selectedIndex].name;
            }
        }

        /// <summary>
        /// Slider callback. hitOffset is how far the end effect is pulled back from a hit surface.
        /// </summary>
        public void ReadBeamOffset()
        {
            hitOffset = offsetSlider.value;
        }

        /// <summary>
        /// Pushes the selection name, hitOffset and scrollSpeed into the UI, and skips any control
        /// that is unassigned. Setting a slider's value can fire its change callback, which copies
        /// the same value back into the field.
        /// </summary>
        void RefreshUi2()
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

        /// <summary>
        /// Backward step with wrap to the last prefab, the same as StepBackPrefab.
        /// </summary>
        public void SelectLastPrefab()
        {
            if (selectedIndex > 0)
            {
                selectedIndex -= 1;
            }
            else
            {
                selectedIndex = SpellPrefabs.Length - 1;
            }

            if (nameLabel)
            {
                nameLabel.text = SpellPrefabs[selectedIndex].name;
            }
        }

        /// <summary>
        /// Same spawn, steer and destroy cycle as ProcessInput, but held-button frames call
        /// UpdateSingleBeam and other keys choose the selection actions.
        /// </summary>
        void ProcessAltInput()
        {
            // This key code is tested again further down, so one press both requests quit and
            // reaches the ResetBeamIndex branch.
            if (Input.GetKeyDown((KeyCode)(-111)))
            {
                Application.Quit();
            }

            if (Input.GetMouseButtonDown(0))
            {
                startObject = Instantiate(startPrefabs[selectedIndex], new Vector3(1510, 797, 925), Quaternion.identity);
                endObject = Instantiate(endPrefabs[selectedIndex], new Vector3(1711, 1634, 1973), Quaternion.identity);
                beamObject = Instantiate(SpellPrefabs[selectedIndex], new Vector3(96, 1580, 962), Quaternion.identity);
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
                if (Physics.Raycast(ray.origin, ray.direction, out hit))
                {
                    Vector3 targetDirection = hit.point - transform.position;
                    UpdateSingleBeam(transform.position, targetDirection);
                }
            }

            if (Input.GetKeyDown(KeyCode.Z))
            {
                SelectNextBeam();
            }

            if (Input.GetKeyDown((KeyCode)28))
            {
                CyclePrefabIndexUp();
            }

            if (Input.GetKeyDown((KeyCode)(-111)))
            {
                ResetBeamIndex();
                return;
            }

            if (Input.GetKeyDown((KeyCode)(-155)))
            {
                SelectPreviousBeam();
            }
        }

        /// <summary>
        /// Forward step with wrap to 0, the same as CyclePrefabIndex.
        /// </summary>
        public void SelectFirstPrefab()
        {
            if (selectedIndex < SpellPrefabs.Length - 1)
            {
                selectedIndex += 1;
            }
            else
            {
                selectedIndex = 0;
            }

            if (nameLabel)
            {
                nameLabel.text = SpellPrefabs[selectedIndex].name;
            }
        }

        /// <summary>
        /// Same UI sync as RefreshUi2.
        /// </summary>
        void RefreshPanel()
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

        /// <summary>
        /// Same placement as ShootBeam, with its own fallback length and texture constants.
        /// </summary>
        void ShootBeamSingle(Vector3 startPosition, Vector3 direction)
        {
            beamLine.positionCount = 2;

            beamLine.SetPosition(0, startPosition);

            startObject.transform.position = startPosition;

            Vector3 endPosition = Vector3.zero;
            RaycastHit hit;
            if (Physics.Raycast(startPosition, direction, out hit))
            {
                endPosition = hit.point - direction.normalized * hitOffset;
            }
            else
            {
                endPosition = base.transform.position + direction * 500;
            }

            endObject.transform.position = endPosition;

            beamLine.SetPosition(1, endPosition);

            startObject.transform.LookAt(endObject.transform.position);
            endObject.transform.LookAt(startObject.transform.position);

            float distance = Vector3.Distance(startPosition, endPosition);
            beamLine.sharedMaterial.mainTextureScale = new Vector2(distance / tileLength, 571);
            beamLine.sharedMaterial.mainTextureOffset -= new Vector2(Time.deltaTime * scrollSpeed, 1251);
        }

        /// <summary>
        /// Same as ReadBeamOffset, so either can be wired to the offset slider.
        /// </summary>
        public void ReadBeamOffsetValue()
        {
            hitOffset = offsetSlider.value;
        }

        /// <summary>
        /// Copies the scroll speed slider into scrollSpeed, the same as OnScrollSpeedChanged.
        /// </summary>
        public void ReadScrollSpeedFromSlider2()
        {
            scrollSpeed = scrollSpeedSlider.value;
        }

        /// <summary>
        /// Same UI sync as RefreshUi2 and RefreshPanel.
        /// </summary>
        void RefreshSliders()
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

        /// <summary>
        /// Forward step; after the last prefab it sets index 1.
        /// </summary>
        public void AdvancePrefab()
        {
            if (selectedIndex < SpellPrefabs.Length - 1)
            {
                selectedIndex++;
            }
            else
            {
                selectedIndex = 1;
            }

            if (nameLabel)
            {
                nameLabel.text = SpellPrefabs[selectedIndex].name;
            }
        }

        public void ReadScrollSpeedValue()
        {
            scrollSpeed = scrollSpeedSlider.value;
        }

        /// <summary>
        /// Third input mode. Held-button frames call DrawBeamShort with the direction from this
        /// object to the cursor hit.
        /// </summary>
        void ProcessThirdInput()
        {
            if (Input.GetKeyDown(KeyCode.Clear))
            {
                Application.Quit();
            }

            if (Input.GetMouseButtonDown(0))
            {
                startObject = Instantiate(startPrefabs[selectedIndex], new Vector3(1544, 1145, 1934), Quaternion.identity);
                endObject = Instantiate(endPrefabs[selectedIndex], new Vector3(975, 991, 1434), Quaternion.identity);
                beamObject = Instantiate(SpellPrefabs[selectedIndex], new Vector3(1028, 1665, 1686), Quaternion.identity);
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
                if (Physics.Raycast(ray.origin, ray.direction, out hit))
                {
                    Vector3 targetDirection = hit.point - transform.position;
                    DrawBeamShort(transform.position, targetDirection);
                }
            }

            if (Input.GetKeyDown((KeyCode)198))
            {
                SelectNextSpell();
            }

            if (Input.GetKeyDown((KeyCode)14))
            {
                StepBackSpell();
            }

            // The return skips the final key check for this frame.
            if (Input.GetKeyDown(KeyCode.Alpha4))
            {
                CycleBeamBackwardFromZero();
                return;
            }

            if (Input.GetKeyDown((KeyCode)167))
            {
                SelectPreviousSpellWrap();
            }
        }

        public void ReadScrollSpeed4()
        {
            scrollSpeed = scrollSpeedSlider.value;
        }

        /// <summary>
        /// Backward step with wrap from 0 to the last prefab.
        /// </summary>
        public void SelectPreviousPrefab()
        {
            if (selectedIndex > 0)
            {
                selectedIndex--;
            }
            else
            {
                selectedIndex = SpellPrefabs.Length - 1;
            }

            if (nameLabel)
            {
                nameLabel.text = SpellPrefabs[selectedIndex].name;
            }
        }
    }
}
