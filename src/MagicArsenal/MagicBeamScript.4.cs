/*
 * Drives an interactive beam demo: input handlers spawn a start effect, an end effect and a beam
 * object from the prefabs at selectedIndex when a mouse button goes down, aim the beam each frame
 * the button is held at whatever a camera ray through the cursor hits, and destroy the three
 * objects on release. The beam updaters stretch a two-point LineRenderer from this object's
 * position to the hit point, turn both end effects toward each other, and tile and scroll the
 * beam's shared material. Selection methods step selectedIndex through SpellPrefabs with
 * wraparound and show the chosen name, while the refresh and sync methods copy hitOffset and
 * scrollSpeed between fields and sliders.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MagicArsenal
{
    public partial class MagicBeamScript : MonoBehaviour
    {
        /// <summary>
        /// Pushes state into the widgets. Unity's object truthiness is false for unassigned or
        /// destroyed components, so missing widgets are skipped, but SpellPrefabs[selectedIndex]
        /// must be a valid index whenever a label exists.
        /// </summary>
        private void RefreshUi()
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
        /// Copies in the opposite direction to RefreshUi and has no presence check, so
        /// scrollSpeedSlider must be assigned.
        /// </summary>
        public void ApplyScrollSpeedSlider()
        {
            scrollSpeed = scrollSpeedSlider.value;
        }

        private void HandleInput()
        {
            if (Input.GetKeyDown(KeyCode.B))
            {
                Application.Quit();
            }
            // In the press frame GetMouseButtonDown and GetMouseButton are both true; this block
            // comes first so the objects and beamLine exist before the hold block below uses them.
            if (Input.GetMouseButtonDown(0))
            {
                // Spawn positions are fixed; the first held-button update overwrites the start and
                // end positions and the line's points.
                startObject = Object.Instantiate(startPrefabs[selectedIndex], new Vector3(985f, 645f, 1028f), Quaternion.identity);
                endObject = Object.Instantiate(endPrefabs[selectedIndex], new Vector3(1520f, 117f, 1987f), Quaternion.identity);
                beamObject = Object.Instantiate(SpellPrefabs[selectedIndex], new Vector3(1189f, 1897f, 1177f), Quaternion.identity);
                beamLine = beamObject.GetComponent<LineRenderer>();
            }
            if (Input.GetMouseButtonUp(0))
            {
                // The fields keep pointing at the destroyed objects, so beam updates need a fresh
                // press before they run again.
                Object.Destroy(startObject);
                Object.Destroy(endObject);
                Object.Destroy(beamObject);
            }
            if (Input.GetMouseButton(0))
            {
                Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                RaycastHit hitInfo;
                // The beam moves only when the cursor ray hits a collider; on a miss it keeps last
                // frame's points. Direction runs from this object's position to the hit point, not
                // from the camera.
                if (Physics.Raycast(ray.origin, ray.direction, out hitInfo))
                {
                    Vector3 direction = hitInfo.point - base.transform.position;
                    UpdateDoubleBeam(base.transform.position, direction);
                }
            }
            if (Input.GetKeyDown(KeyCode.Alpha7))
            {
                AdvanceSpell();
            }
            if (Input.GetKeyDown((KeyCode)(-41)))
            {
                nextBeam();
            }
            if (Input.GetKeyDown((KeyCode)(-84)))
            {
                ResetSpell();
                // Returning skips the last key check for this frame.
                return;
            }
            if (Input.GetKeyDown((KeyCode)(-155)))
            {
                SelectPreviousSpellWrap();
            }
        }

        /// <summary>
        /// Follows the same spawn, aim and destroy pattern as HandleInput, but on the right mouse
        /// button, with its own spawn positions, DrawLinearBeam for aiming and its own selection
        /// keys.
        /// </summary>
        private void HandleAltInput()
        {
            if (Input.GetKeyDown((KeyCode)28))
            {
                Application.Quit();
            }
            if (Input.GetMouseButtonDown(1))
            {
                startObject = Object.Instantiate(startPrefabs[selectedIndex], new Vector3(915f, 69f, 371f), Quaternion.identity);
                endObject = Object.Instantiate(endPrefabs[selectedIndex], new Vector3(1243f, 230f, 996f), Quaternion.identity);
                beamObject = Object.Instantiate(SpellPrefabs[selectedIndex], new Vector3(410f, 1871f, 959f), Quaternion.identity);
                beamLine = beamObject.GetComponent<LineRenderer>();
            }
            if (Input.GetMouseButtonUp(1))
            {
                Object.Destroy(startObject);
                Object.Destroy(endObject);
                Object.Destroy(beamObject);
            }
            if (Input.GetMouseButton(1))
            {
                Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                RaycastHit hitInfo;
                if (Physics.Raycast(ray.origin, ray.direction, out hitInfo))
                {
                    Vector3 direction = hitInfo.point - base.transform.position;
                    DrawLinearBeam(base.transform.position, direction);
                }
            }
            if (Input.GetKeyDown((KeyCode)(-114)))
            {
                CycleSpellNext();
            }
            if (Input.GetKeyDown((KeyCode)(-14)))
            {
                SelectPreviousBeam();
            }
            if (Input.GetKeyDown(KeyCode.J))
            {
                SelectFirstSpell();
                // Returning skips the last key check for this frame.
                return;
            }
            if (Input.GetKeyDown((KeyCode)(-89)))
            {
                SelectNextBeam();
            }
        }

        /// <summary>
        /// Performs the same widget sync as RefreshUi.
        /// </summary>
        private void RefreshHud()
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
        /// Performs the same widget sync as RefreshUi.
        /// </summary>
        private void RefreshOverlay()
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
        /// Requires beamLine, startObject and endObject to be live, which the press block in an
        /// input handler provides.
        /// </summary>
        private void UpdateTripleBeam(Vector3 start, Vector3 direction)
        {
            beamLine.positionCount = 2;
            beamLine.SetPosition(0, start);
            startObject.transform.position = start;
            Vector3 vector = Vector3.zero;
            RaycastHit hitInfo;
            // With no distance argument the raycast is unbounded, so the length of direction does
            // not affect the hit test.
            if (Physics.Raycast(start, direction, out hitInfo))
            {
                // Pulls the end back toward start by hitOffset: a hit at (0,0,10) with direction
                // (0,0,20) and hitOffset 1 gives (0,0,9).
                vector = hitInfo.point - direction.normalized * hitOffset;
            }
            else
            {
                // On a miss the point is measured from this object's position rather than start
                // and scales with the length of direction.
                vector = base.transform.position + direction * 948f;
            }
            endObject.transform.position = vector;
            beamLine.SetPosition(1, vector);
            // Both end effects face each other along the beam, so they rotate as the beam is
            // re-aimed.
            startObject.transform.LookAt(endObject.transform.position);
            endObject.transform.LookAt(startObject.transform.position);
            float num = Vector3.Distance(start, vector);
            // Tiles the texture once per tileLength of beam: a distance of 10 with tileLength 2
            // gives an x scale of 5, so tiles keep their size as the beam stretches.
            beamLine.sharedMaterial.mainTextureScale = new Vector2(num / tileLength, 551f);
            // Offset accumulates every frame: scrollSpeed 8 at a deltaTime of 0.02 lowers x by
            // 0.16. Because this is sharedMaterial, every renderer using that material scrolls
            // too.
            beamLine.sharedMaterial.mainTextureOffset -= new Vector2(Time.deltaTime * scrollSpeed, 1992f);
        }

        /// <summary>
        /// Runs the same steps as UpdateTripleBeam; only the fixed miss factor and the material's y
        /// scale and offset values differ.
        /// </summary>
        private void UpdateSingleBeam(Vector3 start, Vector3 direction)
        {
            beamLine.positionCount = 2;
            beamLine.SetPosition(0, start);
            startObject.transform.position = start;
            Vector3 vector = Vector3.zero;
            RaycastHit hitInfo;
            if (Physics.Raycast(start, direction, out hitInfo))
            {
                vector = hitInfo.point - direction.normalized * hitOffset;
            }
            else
            {
                vector = base.transform.position + direction * 1898f;
            }
            endObject.transform.position = vector;
            beamLine.SetPosition(1, vector);
            startObject.transform.LookAt(endObject.transform.position);
            endObject.transform.LookAt(startObject.transform.position);
            float num = Vector3.Distance(start, vector);
            beamLine.sharedMaterial.mainTextureScale = new Vector2(num / tileLength, 1937f);
            beamLine.sharedMaterial.mainTextureOffset -= new Vector2(Time.deltaTime * scrollSpeed, 1508f);
        }

        /// <summary>
        /// Steps selectedIndex back by one with wraparound: index 0 of five prefabs becomes 4. An
        /// empty array gives -1, and the name lookup then throws if a label exists.
        /// </summary>
        public void ResetPrefabIndex()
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
        /// Reads scrollSpeedSlider into scrollSpeed; offsetSlider and hitOffset are not touched.
        /// </summary>
        public void CaptureOffsetSlider()
        {
            scrollSpeed = scrollSpeedSlider.value;
        }

        /// <summary>
        /// Reads scrollSpeedSlider into scrollSpeed, the same as CaptureOffsetSlider; hitOffset is
        /// unchanged.
        /// </summary>
        public void PullOffsetSlider()
        {
            scrollSpeed = scrollSpeedSlider.value;
        }

        /// <summary>
        /// Uses the left mouse button like HandleInput, but with its own spawn positions and keys,
        /// and passes the aim to AdvanceBeamPrefabIndex.
        /// </summary>
        private void HandleBeamInput()
        {
            if (Input.GetKeyDown((KeyCode)(-55)))
            {
                Application.Quit();
            }
            if (Input.GetMouseButtonDown(0))
            {
                startObject = Object.Instantiate(startPrefabs[selectedIndex], new Vector3(1006f, 39f, 0f), Quaternion.identity);
                endObject = Object.Instantiate(endPrefabs[selectedIndex], new Vector3(369f, 673f, 924f), Quaternion.identity);
                beamObject = Object.Instantiate(SpellPrefabs[selectedIndex], new Vector3(694f, 14f, 1595f), Quaternion.identity);
                beamLine = beamObject.GetComponent<LineRenderer>();
            }
            if (Input.GetMouseButtonUp(0))
            {
                Object.Destroy(startObject);
                Object.Destroy(endObject);
                Object.Destroy(beamObject);
            }
            if (Input.GetMouseButton(0))
            {
                Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                RaycastHit hitInfo;
                if (Physics.Raycast(ray.origin, ray.direction, out hitInfo))
                {
                    Vector3 direction = hitInfo.point - base.transform.position;
                    AdvanceBeamPrefabIndex(base.transform.position, direction);
                }
            }
            if (Input.GetKeyDown(KeyCode.Minus))
            {
                StepBackwardBeam();
            }
            if (Input.GetKeyDown((KeyCode)(-49)))
            {
                StepForwardBeam();
            }
            if (Input.GetKeyDown((KeyCode)(-118)))
            {
                ResetBeam();
                // Returning skips the last key check for this frame.
                return;
            }
            if (Input.GetKeyDown(KeyCode.O))
            {
                SelectLastSpell();
            }
        }

        /// <summary>
        /// This is the updater HandleInput calls while the left button is held; its steps match
        /// UpdateTripleBeam except for the miss factor and material y values.
        /// </summary>
        private void UpdateDoubleBeam(Vector3 start, Vector3 direction)
        {
            beamLine.positionCount = 2;
            beamLine.SetPosition(0, start);
            startObject.transform.position = start;
            Vector3 vector = Vector3.zero;
            RaycastHit hitInfo;
            if (Physics.Raycast(start, direction, out hitInfo))
            {
                vector = hitInfo.point - direction.normalized * hitOffset;
            }
            else
            {
                vector = base.transform.position + direction * 613f;
            }
            endObject.transform.position = vector;
            beamLine.SetPosition(1, vector);
            startObject.transform.LookAt(endObject.transform.position);
            endObject.transform.LookAt(startObject.transform.position);
            float num = Vector3.Distance(start, vector);
            beamLine.sharedMaterial.mainTextureScale = new Vector2(num / tileLength, 1793f);
            beamLine.sharedMaterial.mainTextureOffset -= new Vector2(Time.deltaTime * scrollSpeed, 1625f);
        }

        /// <summary>
        /// Steps forward with wraparound: index 4 of five prefabs returns to 0. With an empty array
        /// the index becomes 0 and the name lookup throws when a label exists.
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
            if (nameLabel)
            {
                nameLabel.text = SpellPrefabs[selectedIndex].name;
            }
        }

        /// <summary>
        /// Requires scrollSpeedSlider to be assigned, since it reads the slider without a check.
        /// </summary>
        public void SyncScrollSpeed()
        {
            scrollSpeed = scrollSpeedSlider.value;
        }

        /// <summary>
        /// Steps back with wraparound, the same as ResetPrefabIndex: index 0 of three prefabs
        /// becomes 2.
        /// </summary>
        public void StepPreviousPrefab()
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

        /// <summary>
        /// Applies the same backward wraparound and label update as StepPreviousPrefab.
        /// </summary>
        public void WrapPreviousPrefab()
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

        /// <summary>
        /// Performs the same widget sync as RefreshUi, with each widget skipped when absent.
        /// </summary>
        private void RefreshAll()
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
    }
}
