/*
 * A partial MonoBehaviour that runs a beam-spell demo from mouse and key input. On mouse press it
 * spawns a start effect, an end effect and a beam prefab for the selected index, and on release it
 * destroys them. While the button is held it raycasts from the camera through the cursor and draws
 * a beam from this object toward the hit point. The beam drawers fill a two-point LineRenderer,
 * put the start and end objects at its ends facing each other, and tile and scroll the shared
 * material by beam length. The other methods wrap selectedIndex around SpellPrefabs or copy
 * hitOffset and scrollSpeed between fields and sliders. startPrefabs and endPrefabs are indexed by
 * selectedIndex, which runs up to SpellPrefabs.Length - 1, so they need at least that many
 * entries.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MagicArsenal
{
    public partial class MagicBeamScript : MonoBehaviour
    {
        /// <summary>
        /// Pushes the selected spell name, hitOffset and scrollSpeed into the UI. Each widget is
        /// null-checked, so a scene without it still runs, but selectedIndex must be a valid
        /// SpellPrefabs index whenever the label exists.
        /// </summary>
        private void RefreshUI()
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

        /// <summary>
        /// Writes the same three UI values as RefreshUI, in the same order.
        /// </summary>
        private void RefreshPanel2()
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

        private void RefreshDisplay()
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

        /// <summary>
        /// Copies the slider into the field with no null check, so scrollSpeedSlider must be
        /// assigned before any UI event calls this.
        /// </summary>
        public void ApplyScrollSpeed()
        { 
            scrollSpeed = scrollSpeedSlider.value;
        }

        /// <summary>
        /// Draws one frame of the beam from startPos along direction and moves the start and end
        /// effects to match, so it must run every frame the beam is visible.
        /// </summary>
        private void DrawBeam(Vector3 startPos, Vector3 direction)
        {
            this.beamLine.positionCount = 2;
            this.beamLine.SetPosition(0, startPos);

            this.startObject.transform.position = startPos;

            Vector3 vector = Vector3.zero;

            RaycastHit raycastHit;
            // The ray has no length limit, so any collider ahead ends the beam.
            if (Physics.Raycast(startPos, direction, out raycastHit))
            {
                // Pulls the end back toward the start by hitOffset: with direction (0,0,10), a hit
                // at (0,0,5) and hitOffset 0.5, the end lands at (0,0,4.5). A negative offset
                // pushes it past the surface.
                vector = raycastHit.point - direction.normalized * this.hitOffset;
            }
            else
            {
                // On a miss the end is measured from transform.position with direction
                // unnormalized, so a direction of length 2 places it 2290 units away.
                vector = transform.position + direction * 1145f;
            }

            this.endObject.transform.position = vector;

            this.beamLine.SetPosition(1, vector);

            // The end is positioned first, so both LookAt calls use this frame's positions and the
            // two effects face each other.
            this.startObject.transform.LookAt(this.endObject.transform.position);
            this.endObject.transform.LookAt(this.startObject.transform.position);

            float num = Vector3.Distance(startPos, vector);

            // Repeats the texture once per tileLength of beam: a 10-unit beam with tileLength 2
            // gives 5 repeats.
            this.beamLine.sharedMaterial.mainTextureScale = new UnityEngine.Vector2(num / this.tileLength, 1f);

            // The offset drifts by deltaTime * scrollSpeed each frame, so the scroll rate does not
            // depend on frame rate. Using sharedMaterial changes every renderer that shares this
            // material.
            this.beamLine.sharedMaterial.mainTextureOffset -= new UnityEngine.Vector2(Time.deltaTime * this.scrollSpeed, 0f);
        }

        public void ReadScrollSpeed()
        { 
            scrollSpeed = scrollSpeedSlider.value;
        }

        public void OnHitOffsetChanged()
        { 
            hitOffset = offsetSlider.value;
        }

        /// <summary>
        /// Follows the same steps as DrawBeam, with different miss distance, vertical tiling and
        /// vertical scroll values.
        /// </summary>
        private void CastBeam(Vector3 startPos, Vector3 direction)
        {
            beamLine.positionCount = 2;
            beamLine.SetPosition(0, startPos);


            startObject.transform.position = startPos;

            UnityEngine.Vector3 impactPos = UnityEngine.Vector3.zero;

            RaycastHit hitInfo;
            if (Physics.Raycast(startPos, direction, out hitInfo))
            {
                impactPos = hitInfo.point - direction.normalized * hitOffset;
            }
            else
            {
                // A miss puts the end 472 times the direction vector from this object.
                impactPos = transform.position + direction * 472;
            }


            endObject.transform.position = impactPos;

            beamLine.SetPosition(1, impactPos);

            startObject.transform.LookAt(endObject.transform.position);
            endObject.transform.LookAt(startObject.transform.position);

            float distance = Vector3.Distance(startPos, impactPos);
            // The vertical texture scale is a fixed 1123 rather than 1.
            beamLine.sharedMaterial.mainTextureScale =
                new UnityEngine.Vector2(distance / tileLength, 1123);
            // The offset also moves by a fixed 125 vertically each frame, independent of
            // deltaTime.
            beamLine.sharedMaterial.mainTextureOffset -=
                new UnityEngine.Vector2(Time.deltaTime * scrollSpeed, 125f);
        }

        /// <summary>
        /// Polls input once per frame. In the frame of a press, GetMouseButton is also true, so the
        /// objects spawned here are placed by FireBeam in that same frame.
        /// </summary>
        private void HandleInput()
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                Application.Quit();
            }

            if (Input.GetMouseButtonDown(0))
            {
                // These spawn positions only hold until the beam code moves the objects.
                startObject = Instantiate(startPrefabs[selectedIndex], new Vector3(41f, 362f, 1714f), Quaternion.identity);
                endObject = Instantiate(endPrefabs[selectedIndex], new Vector3(1237f, 165f, 1232f), Quaternion.identity);
                beamObject = Instantiate(SpellPrefabs[selectedIndex], new Vector3(1152f, 406f, 311f), Quaternion.identity);
                // The beam prefab must carry a LineRenderer, or the beam drawers get a null
                // beamLine.
                beamLine = beamObject.GetComponent<LineRenderer>();
            }

            if (Input.GetMouseButtonUp(0))
            {
                // Destroy takes effect at the end of the frame, and the fields keep pointing at
                // the destroyed objects until the next press.
                Destroy(startObject);
                Destroy(endObject);
                Destroy(beamObject);
            }

            if (Input.GetMouseButton(0))
            {
                // Needs a camera tagged MainCamera. If the cursor ray hits nothing, no beam is
                // drawn that frame.
                Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                RaycastHit raycastHit;

                if (Physics.Raycast(ray.origin, ray.direction, out raycastHit))
                {
                    // Aims from this object to the point under the cursor. The vector is not
                    // normalized.
                    Vector3 direction = raycastHit.point - transform.position;

                    FireBeam(transform.position, direction);
                }
            }

            if (Input.GetKeyDown((KeyCode)10))
            {
                ChangeSpell();
            }

            if (Input.GetKeyDown(KeyCode.LeftArrow))
            {
                PreviousSpell();
            }

            if (Input.GetKeyDown(KeyCode.Tilde))
            {
                SelectLastSpell();
                // Returning here skips the Alpha7 check for this frame.
                return;
            }

            if (Input.GetKeyDown(KeyCode.Alpha7))
            {
                ResetSpell();
            }
        }

        /// <summary>
        /// Copies the slider into the field with no null check.
        /// </summary>
        public void LoadScrollSpeed()
        {
            scrollSpeed = scrollSpeedSlider.value;
        }

        /// <summary>
        /// Steps forward with wraparound: with 3 spells, index 2 goes to 0. Then it refreshes only
        /// the name label.
        /// </summary>
        public void StepSpell()
        {
            if (selectedIndex < SpellPrefabs.Length - 1)
            {
                selectedIndex++;
            }
            else
            {
                selectedIndex = 0;
            }

            if (nameLabel != null)
            {
                nameLabel.text = SpellPrefabs[selectedIndex].name;
            }
        }

        /// <summary>
        /// Same UI sync as RefreshUI.
        /// </summary>
        private void RefreshLabels()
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

        /// <summary>
        /// Copies the slider into the field with no null check.
        /// </summary>
        public void SyncScrollSpeed()
        {
            scrollSpeed = scrollSpeedSlider.value;
        }

        /// <summary>
        /// Copies the slider into the field with no null check.
        /// </summary>
        public void SyncHitOffset()
        { 
            hitOffset = offsetSlider.value;
        }

        /// <summary>
        /// Forward step with wraparound, same as StepSpell.
        /// </summary>
        public void ShowNextSpell()
        {
            if (selectedIndex < SpellPrefabs.Length - 1)
            {
                selectedIndex++;
            }
            else
            {
                selectedIndex = 0;
            }

            if (nameLabel != null)
            {
                nameLabel.text = SpellPrefabs[selectedIndex].name;
            }
        }

        /// <summary>
        /// Steps back with wraparound: index 0 goes to SpellPrefabs.Length - 1, so with 3 spells it
        /// goes to 2.
        /// </summary>
        public void SelectPreviousSpell()
        {
            if (selectedIndex > 0)
            {
                selectedIndex--;
            }
            else
            {
                selectedIndex = SpellPrefabs.Length - 1;
            }

            if (nameLabel != null)
            {
                nameLabel.text = SpellPrefabs[selectedIndex].name;
            }
        }

        /// <summary>
        /// Copies the slider into the field with no null check.
        /// </summary>
        public void LoadHitOffset()
        {
            hitOffset = offsetSlider.value;
        }

        /// <summary>
        /// Forward step with wraparound, same as StepSpell.
        /// </summary>
        public void AdvanceSpell()
        {
            if (selectedIndex < SpellPrefabs.Length - 1)
            {
                selectedIndex++;
            }
            else
            {
                selectedIndex = 0;
            }

            if (nameLabel != null)
            {
                nameLabel.text = SpellPrefabs[selectedIndex].name;
            }
        }

        /// <summary>
        /// Same UI sync as RefreshUI.
        /// </summary>
        private void RefreshControls()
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

        /// <summary>
        /// Forward step with wraparound, same as StepSpell.
        /// </summary>
        public void CycleSpellForward()
        {
            if (selectedIndex < SpellPrefabs.Length - 1)
            {
                selectedIndex++;
            }
            else
            {
                selectedIndex = 0;
            }

            if (nameLabel != null)
            {
                nameLabel.text = SpellPrefabs[selectedIndex].name;
            }
        }

        /// <summary>
        /// Forward step with wraparound. HandleHitInput calls it on RightArrow.
        /// </summary>
        public void SkipSpell()
        {
            if (selectedIndex < SpellPrefabs.Length - 1)
            {
                selectedIndex++;
            }
            else
            {
                selectedIndex = 0;
            }

            if (nameLabel != null)
            {
                nameLabel.text = SpellPrefabs[selectedIndex].name;
            }
        }

        /// <summary>
        /// Forward step with wraparound, same as StepSpell.
        /// </summary>
        public void IncrementSpell()
        {
            if (selectedIndex < SpellPrefabs.Length - 1)
            {
                selectedIndex++;
            }
            else
            {
                selectedIndex = 0;
            }

            if (nameLabel != null)
            {
                nameLabel.text = SpellPrefabs[selectedIndex].name;
            }
        }

        /// <summary>
        /// Forward step with wraparound, same as StepSpell.
        /// </summary>
        public void CycleSpellNext()
        {
            if (selectedIndex < SpellPrefabs.Length - 1)
            {
                selectedIndex++;
            }
            else
            {
                selectedIndex = 0;
            }

            if (nameLabel != null)
            {
                nameLabel.text = SpellPrefabs[selectedIndex].name;
            }
        }

        /// <summary>
        /// Copies the slider into the field with no null check.
        /// </summary>
        public void PullHitOffset()
        {
            hitOffset = offsetSlider.value;
        }

        /// <summary>
        /// Follows HandleInput's press, hold and release order, but quits on Period, spawns at
        /// other positions, draws through ShootBeam and maps spell changes to other keys.
        /// </summary>
        private void HandleHitInput()
        {
            if (Input.GetKeyDown(KeyCode.Period))
            {
                Application.Quit();
            }

            if (Input.GetMouseButtonDown(0))
            {
                startObject = Instantiate(startPrefabs[selectedIndex], new Vector3(663f, 1200f, 1127f), Quaternion.identity);
                endObject = Instantiate(endPrefabs[selectedIndex], new Vector3(418f, 1730f, 42f), Quaternion.identity);
                beamObject = Instantiate(SpellPrefabs[selectedIndex], new Vector3(38f, 1861f, 1755f), Quaternion.identity);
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
                RaycastHit raycastHit;
                

                if (Physics.Raycast(ray.origin, ray.direction, out raycastHit))
                {
                    Vector3 direction = raycastHit.point - transform.position;

                    ShootBeam(transform.position, direction);
                }
            }

            if (Input.GetKeyDown(KeyCode.RightArrow))
            {
                SkipSpell();
            }
            
            if (Input.GetKeyDown(KeyCode.D))
            {
                SelectNextSpell();
            }
            
            if (Input.GetKeyDown(KeyCode.A))
            {
                ToggleSpell();
                // Returning here skips the LeftArrow check for this frame.
                return;
            }
            
            if (Input.GetKeyDown(KeyCode.LeftArrow))
            {
                RestoreSpell();
            }
        }

        /// <summary>
        /// Backward step with wraparound, same as SelectPreviousSpell.
        /// </summary>
        public void StepSpellBack()
        {
            if (selectedIndex > 0)
            {
                selectedIndex--;
            }
            else
            {
                selectedIndex = SpellPrefabs.Length - 1;
            }

            if (nameLabel != null)
            {
                nameLabel.text = SpellPrefabs[selectedIndex].name;
            }
        }
    }
}
