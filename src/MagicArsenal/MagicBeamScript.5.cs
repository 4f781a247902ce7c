/*
 * Spawns, aims, draws and removes a line-renderer beam effect from per-frame input, and cycles
 * which prefab set is used. Each input handler instantiates the start, end and beam prefabs at
 * selectedIndex when a mouse button goes down, destroys them when it comes up, and, while a button
 * is held, raycasts from the camera through the cursor and passes the direction from this
 * transform to the hit point to a beam-drawing method. The drawing methods need beamLine,
 * startObject and endObject from that spawn step, so a button-down must come before any draw. They
 * place both end objects, point them at each other, and stretch and scroll the beam material using
 * hitOffset, tileLength and scrollSpeed. Other keys change selectedIndex with wrap-around and keep
 * the name label in step.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using MagicArsenal;
using Sirenix.OdinInspector;
using Random = UnityEngine.Random;

namespace MagicArsenal
{
    public partial class MagicBeamScript : MonoBehaviour
    {
        /// <summary>
        /// Polled input handler; each check runs on its own, so several actions can fire in one
        /// frame.
        /// </summary>
        private void HandleBeamInput2()
        {
            if (Input.GetKeyDown(KeyCode.Less))
            {
                Application.Quit();
            }
            if (Input.GetMouseButtonDown(0))
            {
                // The three spawn positions are fixed with identity rotation; they only serve
                // until a draw call moves the end objects and points them at each other.
                startObject = Instantiate(startPrefabs[selectedIndex], new Vector3(1197f, 162f, 1515f), Quaternion.identity);
                endObject = Instantiate(endPrefabs[selectedIndex], new Vector3(1469f, 167f, 691f), Quaternion.identity);
                beamObject = Instantiate(SpellPrefabs[selectedIndex], new Vector3(562f, 1364f, 1467f), Quaternion.identity);
                beamLine = beamObject.GetComponent<LineRenderer>();
            }
            if (Input.GetMouseButtonUp(0))
            {
                // Releasing the button removes all three instances. beamLine then refers to a
                // destroyed renderer until the next button-down replaces it.
                Destroy(startObject);
                Destroy(endObject);
                Destroy(beamObject);
            }
            if (Input.GetMouseButton(1))
            {
                // Builds a ray from the main camera through the cursor. Only a hit produces a
                // draw, so aiming at empty space leaves the beam where it was.
                Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                RaycastHit hit;// want raycast hit info
                if (Physics.Raycast(ray.origin, ray.direction, out hit))
                {
                    // The direction is not normalized, so its length equals the distance from this
                    // object to the hit point.
                    Vector3 beamDirection = hit.point - transform.position;
                    UpdateSingleBeam(transform.position, beamDirection);
                }

            }
            if (Input.GetKeyDown((KeyCode)(-48)))
            {

                CycleBeamPrefabReverse();
            }
            if (Input.GetKeyDown(KeyCode.Greater))
            {
                jjjjjjjjjiiiijiiiijiiiijijjiiiiiiiijiijjijjijji();
            }
            if (Input.GetKeyDown(KeyCode.Alpha4))
            {
                iijijjiijiiiiiiijiiijiiiijijjjiiiijiijijijiijji();
                // Returning here skips the remaining key check for this frame.
                return;
            }
            if (Input.GetKeyDown((KeyCode)72))
            {
		        ijjjijjijiiijjjjijijiiijiiijijjjijjiiiijjjiiiji();
            }
        }
        /// <summary>
        /// Copies the slider value into scrollSpeed, which the draw methods scale by frame time to
        /// move the texture.
        /// </summary>
        public void CaptureScrollSpeed()
        {
            scrollSpeed = scrollSpeedSlider.value;
        }
        /// <summary>
        /// Pushes the current state into whichever UI elements are assigned. Unity's implicit bool
        /// test skips missing or destroyed ones.
        /// </summary>
        void RefreshLabels()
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
        /// Same spawn, release and quit pattern as HandleBeamInput2, but aiming uses the left
        /// button, the same one that spawns. Holding it therefore draws the beam created on press.
        /// </summary>
        private void HandleAlternateBeamInput()
        {
            if (Input.GetKeyDown((KeyCode)(-79)))
            {
                Application.Quit();
            }
            if (Input.GetMouseButtonDown(0))
            {
                startObject = Instantiate(startPrefabs[selectedIndex], new Vector3(1624f, 1606f, 521f), Quaternion.identity);
                endObject = Instantiate(endPrefabs[selectedIndex], new Vector3(114f, 839f, 1776f), Quaternion.identity);
                beamObject = Instantiate(SpellPrefabs[selectedIndex], new Vector3(1435f, 1287f, 1876f), Quaternion.identity);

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
                RaycastHit hit;// want raycast hit info
                if (Physics.Raycast(ray.origin, ray.direction, out hit))
                {
                    Vector3 beamDirection = hit.point - transform.position;
                    jiijjiiiijjijjijijjjjjjijjjijiijiijijiijjiijjji(transform.position, beamDirection);
                }

            }
            if (Input.GetKeyDown(KeyCode.N))
            {

                ShowNextSpell();
            }
            if (Input.GetKeyDown((KeyCode)25))
            {
                CyclePrefabIndexUp();
            }
            if (Input.GetKeyDown((KeyCode)88))
            {
                CyclePrefabIndexDown();
                // Returning after the index step skips the final key check in this frame.
                return;
            }
            if (Input.GetKeyDown((KeyCode)181))
            {
		        ijjjijjijiiijjjjijijiiijiiijijjjijjiiiijjjiiiji();
            }
        }
        /// <summary>
        /// Same UI refresh as RefreshLabels.
        /// </summary>
        void RefreshLabelsAlt()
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
        /// Draws a two-point beam from start toward direction. Index 1 holds the start and index 0
        /// the end.
        /// </summary>
        void DrawBeamExtended(Vector3 start, Vector3 direction)
        {
            beamLine.positionCount = 2;
            beamLine.SetPosition(1, start);
            startObject.transform.position = start;
            Vector3 end = Vector3.zero;
            RaycastHit hit;
            // Casts again from start. On a hit, the end is pulled back along the beam by
            // hitOffset, so with hitOffset 0.5 it sits half a unit in front of the surface.
            if (Physics.Raycast(start, direction, out hit))
            {
                end = hit.point - direction.normalized * hitOffset;
            }
            else
            {
                // On a miss, the end is projected from transform.position, which equals start in
                // every caller shown. Because direction is unnormalized, a direction of length 2
                // puts the end 1872 units away.
                end = transform.position + direction * 936f;// to long shoot
            }
            endObject.transform.position = end;
            beamLine.SetPosition(0, end);
            // Each end object faces the other, so the effects at both ends point along the beam.
            startObject.transform.LookAt(endObject.transform.position);
            endObject.transform.LookAt(startObject.transform.position);
            float distance = Vector3.Distance(start, end);
            // The texture repeats once per tileLength. A 20-unit beam with tileLength 5 gives an x
            // scale of 4, so the texture does not stretch as the beam grows.
            beamLine.sharedMaterial.mainTextureScale = new Vector2(distance / tileLength, 1f);
            // The offset is subtracted every frame and accumulates, so the texture scrolls.
            // Scaling by Time.deltaTime keeps the speed independent of frame rate. sharedMaterial
            // means every renderer using this material scrolls with it.
            beamLine.sharedMaterial.mainTextureOffset -= 
            new Vector2(Time.deltaTime * scrollSpeed, 1901f);
        }
        /// <summary>
        /// Same steps as DrawBeamExtended; only the miss-distance multiplier and the constant y
        /// term in the offset step differ.
        /// </summary>
        void DrawBeamShort(Vector3 start, Vector3 direction)
        {
            beamLine.positionCount = 2;
            beamLine.SetPosition(1, start);
            startObject.transform.position = start;
            Vector3 end = Vector3.zero;
            RaycastHit hit;
            if (Physics.Raycast(start, direction, out hit))
            {
                end = hit.point - direction.normalized * hitOffset;
            }
            else
            {
                end = transform.position + direction * 1820f;// to long shoot
            }
            endObject.transform.position = end;
            beamLine.SetPosition(0, end);
            startObject.transform.LookAt(endObject.transform.position);
            endObject.transform.LookAt(startObject.transform.position);
            float distance = Vector3.Distance(start, end);
            beamLine.sharedMaterial.mainTextureScale = new Vector2(distance / tileLength, 1f);
            beamLine.sharedMaterial.mainTextureOffset -= 
                new Vector2(Time.deltaTime * scrollSpeed, 183f);
        }

        public void CaptureScrollSpeedAlt()
        {
            scrollSpeed = scrollSpeedSlider.value;
        }
        /// <summary>
        /// Spawns and removes on the left button and draws with DrawBeamExtended while the right
        /// button is held.
        /// </summary>
        private void HandleThirdBeamInput()
        {
            if (Input.GetKeyDown((KeyCode)68))
            {
                Application.Quit();
            }
            if (Input.GetMouseButtonDown(0))
            {
                startObject = Instantiate(startPrefabs[selectedIndex], new Vector3(453f, 665f, 274f), Quaternion.identity);
                endObject = Instantiate(endPrefabs[selectedIndex], new Vector3(38f, 324f, 1998f), Quaternion.identity);
                beamObject = Instantiate(SpellPrefabs[selectedIndex], new Vector3(267f, 377f, 715f), Quaternion.identity);
                beamLine = beamObject.GetComponent<LineRenderer>();
            }
            if (Input.GetMouseButtonUp(0))
            {
                Destroy(startObject);
                Destroy(endObject);
                Destroy(beamObject);

            }
            if (Input.GetMouseButton(1))
            {
                Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                RaycastHit hit;// want raycast hit info
                if (Physics.Raycast(ray.origin, ray.direction, out hit))
                {
                    Vector3 beamDirection = hit.point - transform.position;
                    DrawBeamExtended(transform.position, beamDirection);
                }

            }
            if (Input.GetKeyDown((KeyCode)176))
            {
                CycleSpellForward();
            }
            if (Input.GetKeyDown((KeyCode)(-25)))
            {
				ResetPrefabIndexToStart();
            }
            if (Input.GetKeyDown(KeyCode.Y))
            {
                jiijjijjjjjijiijijjiiiiijiiijjiijjiijijjiiijjii();
                // Returning here skips the last key check for this frame.
                return;
            }
            if (Input.GetKeyDown((KeyCode)(-15)))
            {
                SelectLastPrefab();
            }
        }

        /// <summary>
        /// Steps back one prefab and wraps at the bottom. With three prefabs, index 0 becomes 2.
        /// </summary>
        public void CyclePrefabIndexDown()
        {
            if (selectedIndex > 0)
            {
                selectedIndex -= 1;
            }
            else
            {
                selectedIndex = SpellPrefabs.Length - 1;
            }
            // Only the label is refreshed here; the sliders keep their values.
            if (nameLabel)
            {
                nameLabel.text = SpellPrefabs[selectedIndex].name;
            }
        }
        /// <summary>
        /// Steps forward one prefab and wraps at the top. With three prefabs, index 2 becomes 0.
        /// </summary>
        public void CyclePrefabIndexUp()
        {
            // An empty SpellPrefabs makes this test 0 < -1, which is false, so the index resets to
            // 0 and the label lookup at index 0 has nothing to read.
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
        /// The buttons are swapped compared with the other handlers: the right button spawns and
        /// removes, and the left button aims.
        /// </summary>
        private void HandleFourthBeamInput()
        {
            if (Input.GetKeyDown((KeyCode)66))
            {
                Application.Quit();
            }
            if (Input.GetMouseButtonDown(1))
            {
                startObject = Instantiate(startPrefabs[selectedIndex], new Vector3(231f, 115f, 729f), Quaternion.identity);
                endObject = Instantiate(endPrefabs[selectedIndex], new Vector3(781f, 1310f, 1295f), Quaternion.identity);
                beamObject = Instantiate(SpellPrefabs[selectedIndex], new Vector3(1709f, 699f, 285f), Quaternion.identity);
                beamLine = beamObject.GetComponent<LineRenderer>();
            }
            if (Input.GetMouseButtonUp(1))
            {
                Destroy(startObject);
                Destroy(endObject);
                Destroy(beamObject);

            }
            if (Input.GetMouseButton(0))
            {
                Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                RaycastHit hit;// want raycast hit info
                if (Physics.Raycast(ray.origin, ray.direction, out hit))
                {
                    Vector3 beamDirection = hit.point - transform.position;
                    iijijjjjjjjijjjjijjijjiijiijijiijjijijiiiijjjjj(transform.position, beamDirection);
                }

            }
            if (Input.GetKeyDown((KeyCode)(-33)))
            {

                jjjjjjjijjjiiiiijijjiiijjjjjjiijjjjiijiijiijijj();
            }
            if (Input.GetKeyDown((KeyCode)(-80)))
            {
                ijjjjijjijiijijijjijjjijjijjiijiijjjijijijjjjii();
            }
            if (Input.GetKeyDown(KeyCode.Plus))
            {
				ijjiijijjjiiijjijjiijijjiiijijijjjjijjiijiiiiij();
                return;
            }
            if (Input.GetKeyDown((KeyCode)20))
            {
		        iiijijijiijiiijijiiiiijjiiijijiiijjjijjiijijijj();
            }
        }
        /// <summary>
        /// Same wrap-down rule as CyclePrefabIndexDown, written with the decrement operator.
        /// </summary>
        public void StepPrefabIndexDown()
        {
            if (selectedIndex > 0)
            {
                selectedIndex--;
            }
            else
            {
                // At index 0 this wraps to the last prefab. An empty SpellPrefabs would
                // give -1, which the label lookup cannot index.
                selectedIndex = SpellPrefabs.Length - 1;
            }
            if (nameLabel)
            {
                nameLabel.text = SpellPrefabs[selectedIndex].name;
            }
        }
        /// <summary>
        /// Same slider-to-scrollSpeed copy as CaptureScrollSpeed.
        /// </summary>
        public void CaptureScrollSpeedLast()
        {
            scrollSpeed = scrollSpeedSlider.value;
        }
        /// <summary>
        /// Like HandleAlternateBeamInput, the left button both spawns and aims, so the beam follows
        /// the cursor for as long as it is held.
        /// </summary>
        private void HandleFifthBeamInput()
        {
            if (Input.GetKeyDown((KeyCode)(-54)))
            {
                Application.Quit();
            }
            if (Input.GetMouseButtonDown(0))
            {
                startObject = Instantiate(startPrefabs[selectedIndex], new Vector3(1657f, 1967f, 1534f), Quaternion.identity);
                endObject = Instantiate(endPrefabs[selectedIndex], new Vector3(1314f, 748f, 1166f), Quaternion.identity);
                beamObject = Instantiate(SpellPrefabs[selectedIndex], new Vector3(1300f, 578f, 279f), Quaternion.identity);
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
                RaycastHit hit;// want raycast hit info
                if (Physics.Raycast(ray.origin, ray.direction, out hit))
                {
                    Vector3 beamDirection = hit.point - transform.position;
                    ResetBeam(transform.position, beamDirection);
                }

            }
            if (Input.GetKeyDown((KeyCode)(-166)))
            {
                SelectNextSpellWrap();
            }
            if (Input.GetKeyDown((KeyCode)(-120)))
            {
                StepForwardBeam();
            }
            if (Input.GetKeyDown((KeyCode)(-23)))
            {
				SelectPreviousSpellWrap();
                // Returning here skips the X key check for this frame.
                return;
            }
            if (Input.GetKeyDown(KeyCode.X))
            {
                iijijjiijiiiiiiijiiijiiiijijjjiiiijiijijijiijji();
            }
        }

    }
}
