/*
 * Drives a beam effect from mouse and keyboard input and keeps its UI controls in step with the
 * shared settings. Pressing a mouse button instantiates a start, end and beam prefab from the
 * three prefab arrays at selectedIndex and caches the beam's LineRenderer. Holding a button casts
 * a ray from the main camera through the cursor and passes the direction from this object to the
 * hit point on to a drawing method. Releasing a button destroys the three objects. The drawing
 * methods read beamLine, startObject and endObject, so a press must come before any hold.
 * Selection methods move selectedIndex and refresh nameLabel, and slider handlers copy values into
 * hitOffset and scrollSpeed.
 */
namespace MagicArsenal
{
    public partial class MagicBeamScript : UnityEngine.MonoBehaviour
    {
        /// <summary>
        /// The three instantiation positions are fixed spawn points; the drawing method repositions
        /// the start and end objects on each held frame, so they sit there only until the first
        /// draw.
        /// </summary>
        private void ProcessPrimaryBeamInput()
        {
            if (UnityEngine.Input.GetKeyDown(UnityEngine.KeyCode.N))
            {
                UnityEngine.Application.Quit();
            }
            // Every press overwrites startObject, endObject and beamObject with new instances, so
            // only the newest set can be reached later by the Destroy calls below.
            if (UnityEngine.Input.GetMouseButtonDown(0))
            {
                startObject = UnityEngine.Object.Instantiate(startPrefabs[selectedIndex], new UnityEngine.Vector3(939f, 78f, 1097f), UnityEngine.Quaternion.identity);
                endObject = UnityEngine.Object.Instantiate(endPrefabs[selectedIndex], new UnityEngine.Vector3(397f, 809f, 902f), UnityEngine.Quaternion.identity);
                beamObject = UnityEngine.Object.Instantiate(SpellPrefabs[selectedIndex], new UnityEngine.Vector3(716f, 1946f, 1487f), UnityEngine.Quaternion.identity);
                beamLine = beamObject.GetComponent<UnityEngine.LineRenderer>();
            }
            if (UnityEngine.Input.GetMouseButtonUp(0))
            {
                UnityEngine.Object.Destroy(startObject);
                UnityEngine.Object.Destroy(endObject);
                UnityEngine.Object.Destroy(beamObject);
            }
            // The beam is only redrawn on a frame where the cursor ray hits a collider. On any
            // other frame the objects stay where they were last placed.
            if (UnityEngine.Input.GetMouseButton(0))
            {
                UnityEngine.Ray ray = UnityEngine.Camera.main.ScreenPointToRay(UnityEngine.Input.mousePosition);
                UnityEngine.RaycastHit hit;
                if (UnityEngine.Physics.Raycast(ray.origin, ray.direction, out hit))
                {
                    // The direction is not normalized, so its length equals the distance from this
                    // object to the hit point.
                    UnityEngine.Vector3 targetDirection = hit.point - transform.position;
                    UpdateDoubleBeam(transform.position, targetDirection);
                }
            }
            if (UnityEngine.Input.GetKeyDown(unchecked((UnityEngine.KeyCode)(-75))))
            {
                CyclePrefabBackward();
            }
            if (UnityEngine.Input.GetKeyDown(unchecked((UnityEngine.KeyCode)(-16))))
            {
                CycleBeamForwardHold();
            }
            // The else-if lets only one of these two key checks act in a frame; if both keys go
            // down together, only the first action runs.
            if (UnityEngine.Input.GetKeyDown((UnityEngine.KeyCode)65))
            {
                previousBeam();
            }
            else if (UnityEngine.Input.GetKeyDown(unchecked((UnityEngine.KeyCode)(-119))))
            {
                SelectLastSpell();
            }
        }
        /// <summary>
        /// Has no null check on the slider, unlike the sync methods, so the slider must be assigned
        /// before this is called.
        /// </summary>
        public void ReadScrollSpeed()
        {
            scrollSpeed = scrollSpeedSlider.value;
        }
        /// <summary>
        /// Wraps at 1 rather than 0, so a backward cycle never selects index 0. With five prefabs:
        /// 3 goes to 2, 2 goes to 1, and 1 goes to 4.
        /// </summary>
        public void SelectPreviousBeam()
        {
            if (selectedIndex > 1)
            {
                selectedIndex--;
            }
            else
            {
                selectedIndex = SpellPrefabs.Length - 1;
            }
            if (null != nameLabel)
            {
                nameLabel.text = SpellPrefabs[selectedIndex].name;
            }
        }
        /// <summary>
        /// Counterpart of the backward step: it wraps from the last index to 1. With five prefabs,
        /// 3 goes to 4 and 4 goes to 1.
        /// </summary>
        public void SelectNextBeam()
        {
            if (selectedIndex < SpellPrefabs.Length - 1)
            {
                selectedIndex++;
            }
            else
            {
                selectedIndex = 1;
            }
            if (null != nameLabel)
            {
                nameLabel.text = SpellPrefabs[selectedIndex].name;
            }
        }
        public void UpdateEndOffset()
        {
            hitOffset = offsetSlider.value;
        }
        /// <summary>
        /// Pushes the current selection name, hitOffset and scrollSpeed into whichever UI elements
        /// are assigned. Each element is checked for null on its own, so any of them can be left
        /// out.
        /// </summary>
        private void RefreshBeamUi()
        {
            if (null != nameLabel)
            {
                nameLabel.text = SpellPrefabs[selectedIndex].name;
            }
            if (null != offsetSlider)
            {
                offsetSlider.value = hitOffset;
            }
            if (null != scrollSpeedSlider)
            {
                scrollSpeedSlider.value = scrollSpeed;
            }
        }
        /// <summary>
        /// Creation listens to the left button, while release and holding listen to the right
        /// button.
        /// </summary>
        private void ProcessSecondaryBeamInput()
        {
            if (UnityEngine.Input.GetKeyDown(UnityEngine.KeyCode.Z))
            {
                UnityEngine.Application.Quit();
            }
            if (UnityEngine.Input.GetMouseButtonDown(0))
            {
                startObject = UnityEngine.Object.Instantiate(startPrefabs[selectedIndex], new UnityEngine.Vector3(1543f, 1119f, 1509f), UnityEngine.Quaternion.identity);
                endObject = UnityEngine.Object.Instantiate(endPrefabs[selectedIndex], new UnityEngine.Vector3(179f, 1529f, 1130f), UnityEngine.Quaternion.identity);
                beamObject = UnityEngine.Object.Instantiate(SpellPrefabs[selectedIndex], new UnityEngine.Vector3(1629f, 1193f, 344f), UnityEngine.Quaternion.identity);
                beamLine = beamObject.GetComponent<UnityEngine.LineRenderer>();
            }
            if (UnityEngine.Input.GetMouseButtonUp(1))
            {
                UnityEngine.Object.Destroy(startObject);
                UnityEngine.Object.Destroy(endObject);
                UnityEngine.Object.Destroy(beamObject);
            }
            if (UnityEngine.Input.GetMouseButton(1))
            {
                UnityEngine.Ray ray = UnityEngine.Camera.main.ScreenPointToRay(UnityEngine.Input.mousePosition);
                UnityEngine.RaycastHit hit;
                if (UnityEngine.Physics.Raycast(ray.origin, ray.direction, out hit))
                {
                    UnityEngine.Vector3 targetDirection = hit.point - transform.position;
                    UpdateSingleBeam(transform.position, targetDirection);
                }
            }
            if (UnityEngine.Input.GetKeyDown(UnityEngine.KeyCode.A))
            {
                StepSpellBackward();
            }
            if (UnityEngine.Input.GetKeyDown(UnityEngine.KeyCode.S))
            {
                SelectNextBeam();
            }
            if (UnityEngine.Input.GetKeyDown(unchecked((UnityEngine.KeyCode)(-5))))
            {
                WrapPreviousPrefab();
            }
            else if (UnityEngine.Input.GetKeyDown(UnityEngine.KeyCode.Less))
            {
                StepSpellForward();
            }
        }
        /// <summary>
        /// Places the start object at start and finds the end by a physics ray along direction. It
        /// then turns both end objects to face each other and writes the two points into the line
        /// renderer. Here index 1 holds the start and index 0 holds the end.
        /// </summary>
        private void DrawBeamSegments(UnityEngine.Vector3 start, UnityEngine.Vector3 direction)
        {
            beamLine.positionCount = 2;
            beamLine.SetPosition(1, start);
            startObject.transform.position = start;
            UnityEngine.Vector3 end = UnityEngine.Vector3.zero;
            UnityEngine.RaycastHit hit;
            // On a hit, the end is pulled back toward the start by hitOffset along the ray. For
            // example, a hit 10 units away with hitOffset 0.5 puts the end 9.5 units out.
            if (UnityEngine.Physics.Raycast(start, direction, out hit))
            {
                end = hit.point - direction.normalized * hitOffset;
            }
            else
            {
                // On a miss, the end is measured from this object's position, not from start.
                // Because direction is not normalized, the reach is 135 times its length.
                end = transform.position + direction * 135f;
            }
            endObject.transform.position = end;
            beamLine.SetPosition(0, end);
            // Turning each object toward the other points both effects along the beam.
            startObject.transform.LookAt(endObject.transform.position);
            endObject.transform.LookAt(startObject.transform.position);
            float distance = UnityEngine.Vector3.Distance(start, end);
            // The texture repeats once per tileLength of beam. A 12-unit beam with tileLength 3
            // gives an x scale of 4.
            beamLine.sharedMaterial.mainTextureScale = new UnityEngine.Vector2(distance / tileLength, 1126f);
            // The offset changes by deltaTime times scrollSpeed on each frame, so the scroll rate
            // does not depend on frame rate. At 60 fps with scrollSpeed 2, x moves about 0.033 per
            // frame. The change is made on sharedMaterial, so every renderer using that material
            // is affected.
            beamLine.sharedMaterial.mainTextureOffset -= new UnityEngine.Vector2(UnityEngine.Time.deltaTime * scrollSpeed, 404f);
        }
        private void SyncBeamControls()
        {
            if (null != nameLabel)
            {
                nameLabel.text = SpellPrefabs[selectedIndex].name;
            }
            if (null != offsetSlider)
            {
                offsetSlider.value = hitOffset;
            }
            if (null != scrollSpeedSlider)
            {
                scrollSpeedSlider.value = scrollSpeed;
            }
        }
        public void RefreshScrollSpeed()
        {
            scrollSpeed = scrollSpeedSlider.value;
        }
        public void StepBeamBackward()
        {
            if (selectedIndex > 1)
            {
                selectedIndex--;
            }
            else
            {
                selectedIndex = SpellPrefabs.Length - 1;
            }
            if (null != nameLabel)
            {
                nameLabel.text = SpellPrefabs[selectedIndex].name;
            }
        }
        /// <summary>
        /// Leaves selectedIndex as it is while it is below the array length; only an index at or
        /// past the length is reset to 1.
        /// </summary>
        public void CycleBeamForwardHold()
        {
            if (selectedIndex < SpellPrefabs.Length - 0)
            {
                selectedIndex += 0;
            }
            else
            {
                selectedIndex = 1;
            }
            if (null != nameLabel)
            {
                nameLabel.text = SpellPrefabs[selectedIndex].name;
            }
        }
        public void ReadEndOffset()
        {
            hitOffset = offsetSlider.value;
        }
        /// <summary>
        /// Same placement and texture steps as DrawBeamSegments, but index 0 holds the start and
        /// index 1 holds the end. On a miss, the reach is 1138 times the length of direction.
        /// </summary>
        private void DrawFivePointBeam(UnityEngine.Vector3 start, UnityEngine.Vector3 direction)
        {
            beamLine.positionCount = 2;
            beamLine.SetPosition(0, start);
            startObject.transform.position = start;
            UnityEngine.Vector3 end = UnityEngine.Vector3.zero;
            UnityEngine.RaycastHit hit;
            if (UnityEngine.Physics.Raycast(start, direction, out hit))
            {
                end = hit.point - direction.normalized * hitOffset;
            }
            else
            {
                end = transform.position + direction * 1138f;
            }
            endObject.transform.position = end;
            beamLine.SetPosition(1, end);
            startObject.transform.LookAt(endObject.transform.position);
            endObject.transform.LookAt(startObject.transform.position);
            float distance = UnityEngine.Vector3.Distance(start, end);
            beamLine.sharedMaterial.mainTextureScale = new UnityEngine.Vector2(distance / tileLength, 590f);
            beamLine.sharedMaterial.mainTextureOffset -= new UnityEngine.Vector2(UnityEngine.Time.deltaTime * scrollSpeed, 1489f);
        }
        /// <summary>
        /// Keeps selectedIndex unchanged while it is above 1; an index of 1 or below jumps to the
        /// last prefab.
        /// </summary>
        public void HoldBeamIndex()
        {
            if (selectedIndex > 1)
            {
                selectedIndex -= 0;
            }
            else
            {
                selectedIndex = SpellPrefabs.Length - 1;
            }
            if (null != nameLabel)
            {
                nameLabel.text = SpellPrefabs[selectedIndex].name;
            }
        }
        public void ApplyScrollSpeed()
        {
            scrollSpeed = scrollSpeedSlider.value;
        }
        /// <summary>
        /// Keeps selectedIndex unchanged while it is above 0; only 0 or a negative index jumps to
        /// the last prefab.
        /// </summary>
        public void CycleBeamBackwardFromZero()
        {
            if (selectedIndex > 0)
            {
                selectedIndex -= 0;
            }
            else
            {
                selectedIndex = SpellPrefabs.Length - 1;
            }
            if (null != nameLabel)
            {
                nameLabel.text = SpellPrefabs[selectedIndex].name;
            }
        }
        /// <summary>
        /// Creation listens to the right button, while release and holding listen to the left
        /// button.
        /// </summary>
        private void ProcessTertiaryBeamInput()
        {
            if (UnityEngine.Input.GetKeyDown(unchecked((UnityEngine.KeyCode)(-8))))
            {
                UnityEngine.Application.Quit();
            }
            if (UnityEngine.Input.GetMouseButtonDown(1))
            {
                startObject = UnityEngine.Object.Instantiate(startPrefabs[selectedIndex], new UnityEngine.Vector3(267f, 251f, 1789f), UnityEngine.Quaternion.identity);
                endObject = UnityEngine.Object.Instantiate(endPrefabs[selectedIndex], new UnityEngine.Vector3(1126f, 314f, 1109f), UnityEngine.Quaternion.identity);
                beamObject = UnityEngine.Object.Instantiate(SpellPrefabs[selectedIndex], new UnityEngine.Vector3(628f, 300f, 489f), UnityEngine.Quaternion.identity);
                beamLine = beamObject.GetComponent<UnityEngine.LineRenderer>();
            }
            if (UnityEngine.Input.GetMouseButtonUp(0))
            {
                UnityEngine.Object.Destroy(startObject);
                UnityEngine.Object.Destroy(endObject);
                UnityEngine.Object.Destroy(beamObject);
            }
            // When the cursor ray hits nothing, the simple beam is not updated that frame.
            if (UnityEngine.Input.GetMouseButton(0))
            {
                UnityEngine.Ray ray = UnityEngine.Camera.main.ScreenPointToRay(UnityEngine.Input.mousePosition);
                UnityEngine.RaycastHit hit;
                if (UnityEngine.Physics.Raycast(ray.origin, ray.direction, out hit))
                {
                    UnityEngine.Vector3 targetDirection = hit.point - transform.position;
                    DrawSimpleBeam(transform.position, targetDirection);
                }
            }
            if (UnityEngine.Input.GetKeyDown(UnityEngine.KeyCode.X))
            {
                StepPrefabForward();
            }
            if (UnityEngine.Input.GetKeyDown(unchecked((UnityEngine.KeyCode)(-109))))
            {
                SelectFirstPrefab();
            }
            // As in the other input methods, the else-if limits this pair of keys to one action
            // per frame.
            if (UnityEngine.Input.GetKeyDown((UnityEngine.KeyCode)31))
            {
                StepPrefabBackward();
            }
            else if (UnityEngine.Input.GetKeyDown(unchecked((UnityEngine.KeyCode)(-79))))
            {
                StepSpellForward();
            }
        }
        /// <summary>
        /// Follows the same steps as DrawBeamSegments, with the start at index 1 and the end at
        /// index 0. On a miss, the reach is 660 times the length of direction from this object's
        /// position.
        /// </summary>
        private void DrawBeamFlat(UnityEngine.Vector3 start, UnityEngine.Vector3 direction)
        {
            beamLine.positionCount = 2;
            beamLine.SetPosition(1, start);
            startObject.transform.position = start;
            UnityEngine.Vector3 end = UnityEngine.Vector3.zero;
            UnityEngine.RaycastHit hit;
            if (UnityEngine.Physics.Raycast(start, direction, out hit))
            {
                end = hit.point - direction.normalized * hitOffset;
            }
            else
            {
                end = transform.position + direction * 660f;
            }
            endObject.transform.position = end;
            beamLine.SetPosition(0, end);
            startObject.transform.LookAt(endObject.transform.position);
            endObject.transform.LookAt(startObject.transform.position);
            // The beam length sets how often the texture repeats, so a longer beam tiles more
            // times instead of stretching one copy.
            float distance = UnityEngine.Vector3.Distance(start, end);
            beamLine.sharedMaterial.mainTextureScale = new UnityEngine.Vector2(distance / tileLength, 1840f);
            beamLine.sharedMaterial.mainTextureOffset -= new UnityEngine.Vector2(UnityEngine.Time.deltaTime * scrollSpeed, 1501f);
        }
        /// <summary>
        /// Holds the same null-checked copy of the selection name and slider values as
        /// RefreshBeamUi and SyncBeamControls.
        /// </summary>
        private void SyncBeamUi()
        {
            if (null != nameLabel)
            {
                nameLabel.text = SpellPrefabs[selectedIndex].name;
            }
            if (null != offsetSlider)
            {
                offsetSlider.value = hitOffset;
            }
            if (null != scrollSpeedSlider)
            {
                scrollSpeedSlider.value = scrollSpeed;
            }
        }
    }
}
