/*
 * Creates a beam from a prefab that carries a LineRenderer, along with optional start and end
 * effect objects. Each beam-line method then stretches the line from this object's position along
 * its forward axis, either to a raycast hit pulled back by HitOffset or to a fixed BeamLength. It
 * also places and turns both effects at the ends and scales and scrolls the line's texture. All
 * these methods share the beamInstance, beamLine, startEffect and endEffect fields: a spawn method
 * fills them, the beam-line methods do nothing until beamInstance exists, and the
 * DestroyBeamObjects methods destroy whatever the fields refer to. Methods gated on AutoPlay start
 * a beam without an outside call.
 */
using UnityEngine;

namespace MagicArsenal
{
    public partial class MagicBeamStatic : MonoBehaviour
    {
        /// <summary>
        /// Builds a two-point beam and its effects, storing them in the shared fields that the
        /// beam-line and destroy methods read. Calling it again overwrites the references without
        /// destroying the earlier objects, so later teardown reaches only the newest set.
        /// </summary>
        public void SpawnBeam()
        {
            // A UnityEngine.Object tests false when null or destroyed. Without a prefab nothing is
            // created and the fields keep their previous values.
            if (this.BeamPrefab)
            {
                if (this.StartEffectPrefab)
                {
                    // The effect is left unparented at the prefab's own pose; the beam-line
                    // methods move it to the beam's start every call.
                    this.startEffect = UnityEngine.Object.Instantiate<GameObject>(this.StartEffectPrefab);
                }
                // Unity's overloaded != null treats a destroyed object as null, the same as the
                // implicit test used for the start effect.
                if (this.EndEffectPrefab != null)
                {
                    this.endEffect = UnityEngine.Object.Instantiate<GameObject>(this.EndEffectPrefab);
                }
                this.beamInstance = UnityEngine.Object.Instantiate<GameObject>(this.BeamPrefab);
                this.beamInstance.transform.position = base.transform.position;
                // Assigning parent keeps the world pose set just above, so from here on the beam
                // object follows this object's movement.
                this.beamInstance.transform.parent = base.transform;
                this.beamInstance.transform.rotation = base.transform.rotation;
                // GetComponent returns null when the prefab's root has no LineRenderer, and the
                // next line then throws a NullReferenceException.
                this.beamLine = this.beamInstance.GetComponent<LineRenderer>();
                // World space means the points written later are not shifted by the parent
                // transform they sit under.
                this.beamLine.useWorldSpace = true;
                // Index 0 receives the far end and index 1 this object's position, as the
                // beam-line methods write them.
                this.beamLine.positionCount = 2;
                return;
            }
            // MonoBehaviour.print sends the message to the console log; no objects are created on
            // this path.
            print("Add a prefab with a line renderer to the MagicBeamStatic script on " + base.gameObject.name + "!");
        }

        /// <summary>
        /// Starts a two-point beam only when AutoPlay is set; otherwise it does nothing.
        /// </summary>
        private void RunWhenEnabledOne()
        {
            if (this.AutoPlay)
            {
                this.SpawnBeam();
            }
        }

        private void EmptyHookOne()
        {
        }

        private void SpawnBeamWhenEnabled()
        {
            if (this.AutoPlay)
            {
                this.SpawnBeam();
            }
        }

        /// <summary>
        /// Behaves exactly like RunWhenEnabledOne: it spawns a two-point beam when AutoPlay is
        /// true.
        /// </summary>
        private void ClearBeamWhenEnabled()
        {
            if (this.AutoPlay)
            {
                this.SpawnBeam();
            }
        }

        /// <summary>
        /// Hands off entirely to RemoveBeam.
        /// </summary>
        private void ProcessBeamOne()
        {
            this.RemoveBeam();
        }

        /// <summary>
        /// Hands off entirely to DestroyBeamRefs.
        /// </summary>
        private void ProcessBeamTwo()
        {
            this.DestroyBeamRefs();
        }

        /// <summary>
        /// Follows SpawnBeam step for step, except that the line renderer is given seven positions
        /// instead of two.
        /// </summary>
        public void SpawnSegmentedBeam()
        {
            if (this.BeamPrefab)
            {
                if (this.StartEffectPrefab)
                {
                    this.startEffect = UnityEngine.Object.Instantiate<GameObject>(this.StartEffectPrefab);
                }
                if (this.EndEffectPrefab)
                {
                    this.endEffect = UnityEngine.Object.Instantiate<GameObject>(this.EndEffectPrefab);
                }
                this.beamInstance = UnityEngine.Object.Instantiate<GameObject>(this.BeamPrefab);
                this.beamInstance.transform.position = base.transform.position;
                this.beamInstance.transform.parent = base.transform;
                this.beamInstance.transform.rotation = base.transform.rotation;
                this.beamLine = this.beamInstance.GetComponent<LineRenderer>();
                this.beamLine.useWorldSpace = true;
                // Seven positions gives valid indices 0 through 6; the beam-line methods write
                // indices 0 and 1.
                this.beamLine.positionCount = 7;
                return;
            }
            // Logs a message containing the object's name when no prefab is set; nothing is
            // spawned.
            print("1" + base.gameObject.name + "msgBox");
        }

        /// <summary>
        /// Destroys the beam and both effects, skipping any that are null or already destroyed.
        /// Object.Destroy takes effect at the end of the frame, and the fields are not cleared.
        /// Afterwards they compare as null, so the beam-line methods skip their work.
        /// </summary>
        public void DestroyBeamObjectsA()
        {
            if (this.beamInstance)
            {
                UnityEngine.Object.Destroy(this.beamInstance);
            }
            if (this.startEffect)
            {
                UnityEngine.Object.Destroy(this.startEffect);
            }
            if (this.endEffect)
            {
                UnityEngine.Object.Destroy(this.endEffect);
            }
        }

        /// <summary>
        /// Redraws the beam for the current pose. It does nothing until a spawn method has set
        /// beamInstance, which also guarantees that beamLine was assigned.
        /// </summary>
        private void UpdateBeamLine()
        {
            if (this.beamInstance)
            {
                // The origin goes into index 1 and the far end into index 0, matching the
                // two-point layout set at spawn.
                this.beamLine.SetPosition(1, base.transform.position);
                Vector3 b;
                RaycastHit raycastHit;
                // When UseRaycast is false the && short-circuits, so no physics query runs. The
                // raycast has no distance limit and uses the default layers, and a miss falls back
                // to the fixed length.
                if (this.UseRaycast && Physics.Raycast(base.transform.position, base.transform.forward, out raycastHit))
                {
                    // Example: a hit 10 units ahead with HitOffset 0.5 puts the end 9.5 units
                    // along forward, just in front of the surface.
                    b = raycastHit.point - base.transform.forward * this.HitOffset;
                }
                else
                {
                    // Example: with BeamLength 20 the end is 20 units straight ahead, whatever
                    // lies in the way.
                    b = base.transform.position + base.transform.forward * this.BeamLength;
                }
                this.beamLine.SetPosition(0, b);
                if (this.startEffect)
                {
                    this.startEffect.transform.position = base.transform.position;
                    // Turns the start effect so its forward axis points down the beam toward the
                    // end point.
                    this.startEffect.transform.LookAt(b);
                }
                if (this.endEffect)
                {
                    this.endEffect.transform.position = b;
                    // The end effect turns to face this object's position, where the start effect
                    // sits, so it points back along the beam.
                    this.endEffect.transform.LookAt(base.transform.position);
                }
                // The beam's current length, used to tile the texture evenly.
                float magnitude = Vector3.Distance(base.transform.position, b);
                // Reading material gives this renderer its own material instance. Example: length
                // 10 and TileLength 2 make the texture repeat 5 times along x. A TileLength of 0
                // yields an infinite scale under float division, not an exception.
                this.beamLine.material.mainTextureScale = new Vector2(magnitude / this.TileLength, 703f);
                // Subtracting each call makes the offset accumulate. Example: ScrollSpeed 3 and a
                // frame of 0.02 s shift x by 0.06, so the texture scrolls 3 units per second when
                // this runs once per frame.
                this.beamLine.material.mainTextureOffset -= new Vector2(Time.deltaTime * this.ScrollSpeed, 1410f);
            }
        }

        /// <summary>
        /// Same teardown as DestroyBeamObjectsA.
        /// </summary>
        public void DestroyBeamObjectsB()
        {
            if (this.beamInstance)
            {
                UnityEngine.Object.Destroy(this.beamInstance);
            }
            if (this.startEffect)
            {
                UnityEngine.Object.Destroy(this.startEffect);
            }
            if (this.endEffect)
            {
                UnityEngine.Object.Destroy(this.endEffect);
            }
        }

        /// <summary>
        /// Repeats UpdateBeamLine step for step; only the fixed y components passed to the texture
        /// scale and offset differ.
        /// </summary>
        private void UpdateBeamLineB()
        {
            if (this.beamInstance)
            {
                this.beamLine.SetPosition(1, base.transform.position);
                Vector3 b;
                RaycastHit raycastHit;
                if (this.UseRaycast && Physics.Raycast(base.transform.position, base.transform.forward, out raycastHit))
                {
                    b = raycastHit.point - base.transform.forward * this.HitOffset;
                }
                else
                {
                    b = base.transform.position + base.transform.forward * this.BeamLength;
                }
                this.beamLine.SetPosition(0, b);
                if (this.startEffect)
                {
                    this.startEffect.transform.position = base.transform.position;
                    this.startEffect.transform.LookAt(b);
                }
                if (this.endEffect)
                {
                    this.endEffect.transform.position = b;
                    this.endEffect.transform.LookAt(base.transform.position);
                }
                float magnitude = Vector3.Distance(base.transform.position, b);
                this.beamLine.material.mainTextureScale = new Vector2(magnitude / this.TileLength, 198f);
                this.beamLine.material.mainTextureOffset -= new Vector2(Time.deltaTime * this.ScrollSpeed, 881f);
            }
        }

        /// <summary>
        /// Under AutoPlay, hands off to SpawnWorldBeamFive instead of SpawnBeam.
        /// </summary>
        private void RunWhenEnabledTwo()
        {
            if (this.AutoPlay)
            {
                this.SpawnWorldBeamFive();
            }
        }

        private void EmptyHookTwo()
        {
        }

        /// <summary>
        /// Same teardown as DestroyBeamObjectsA.
        /// </summary>
        public void DestroyBeamObjectsC()
        {
            if (this.beamInstance)
            {
                UnityEngine.Object.Destroy(this.beamInstance);
            }
            if (this.startEffect)
            {
                UnityEngine.Object.Destroy(this.startEffect);
            }
            if (this.endEffect)
            {
                UnityEngine.Object.Destroy(this.endEffect);
            }
        }

        private void EmptyHookThree()
        {
        }

        /// <summary>
        /// Under AutoPlay, hands off to SpawnWorldBeam.
        /// </summary>
        private void RunWhenEnabledThree()
        {
            if (this.AutoPlay)
            {
                this.SpawnWorldBeam();
            }
        }

        /// <summary>
        /// Hands off entirely to RemoveBeam.
        /// </summary>
        private void ForwardBeamUpdate3()
        {
            this.RemoveBeam();
        }

        /// <summary>
        /// Same teardown as DestroyBeamObjectsA.
        /// </summary>
        public void DestroyBeamObjectsD()
        {
            if (this.beamInstance)
            {
                UnityEngine.Object.Destroy(this.beamInstance);
            }
            if (this.startEffect)
            {
                UnityEngine.Object.Destroy(this.startEffect);
            }
            if (this.endEffect)
            {
                UnityEngine.Object.Destroy(this.endEffect);
            }
        }

        /// <summary>
        /// Spawns a two-point beam under AutoPlay, like RunWhenEnabledOne.
        /// </summary>
        private void RunWhenEnabledFour()
        {
            if (this.AutoPlay)
            {
                this.SpawnBeam();
            }
        }

        /// <summary>
        /// Same teardown as DestroyBeamObjectsA.
        /// </summary>
        public void DestroyBeamObjectsE()
        {
            if (this.beamInstance)
            {
                UnityEngine.Object.Destroy(this.beamInstance);
            }
            if (this.startEffect)
            {
                UnityEngine.Object.Destroy(this.startEffect);
            }
            if (this.endEffect)
            {
                UnityEngine.Object.Destroy(this.endEffect);
            }
        }

        /// <summary>
        /// Same teardown as DestroyBeamObjectsA.
        /// </summary>
        public void DestroyBeamObjectsF()
        {
            if (this.beamInstance)
            {
                UnityEngine.Object.Destroy(this.beamInstance);
            }
            if (this.startEffect)
            {
                UnityEngine.Object.Destroy(this.startEffect);
            }
            if (this.endEffect)
            {
                UnityEngine.Object.Destroy(this.endEffect);
            }
        }

        private void EmptyHookFour()
        {
        }

        /// <summary>
        /// Works like UpdateBeamLine, but the end effect aims at the start effect's position, not
        /// at this object's.
        /// </summary>
        private void UpdateBeamLineC()
        {
            if (this.beamInstance)
            {
                this.beamLine.SetPosition(1, base.transform.position);
                Vector3 b;
                RaycastHit raycastHit;
                if (this.UseRaycast && Physics.Raycast(base.transform.position, base.transform.forward, out raycastHit))
                {
                    b = raycastHit.point - base.transform.forward * this.HitOffset;
                }
                else
                {
                    b = base.transform.position + base.transform.forward * this.BeamLength;
                }
                this.beamLine.SetPosition(0, b);
                if (this.startEffect)
                {
                    this.startEffect.transform.position = base.transform.position;
                    this.startEffect.transform.LookAt(b);
                }
                if (this.endEffect)
                {
                    this.endEffect.transform.position = b;
                    // The start effect was moved to this object's position a few lines earlier in
                    // the same call, so the end effect aims at where the beam begins this frame.
                    this.endEffect.transform.LookAt(this.startEffect.transform.position);
                }
                float magnitude = Vector3.Distance(base.transform.position, b);
                this.beamLine.material.mainTextureScale = new Vector2(magnitude / this.TileLength, 716f);
                this.beamLine.material.mainTextureOffset -= new Vector2(Time.deltaTime * this.ScrollSpeed, 1098f);
            }
        }

        /// <summary>
        /// Same teardown as DestroyBeamObjectsA.
        /// </summary>
        public void DestroyBeamObjectsG()
        {
            if (this.beamInstance)
            {
                UnityEngine.Object.Destroy(this.beamInstance);
            }
            if (this.startEffect)
            {
                UnityEngine.Object.Destroy(this.startEffect);
            }
            if (this.endEffect)
            {
                UnityEngine.Object.Destroy(this.endEffect);
            }
        }

        /// <summary>
        /// Works like UpdateBeamLineC, with its own fixed y components for the texture scale and
        /// offset.
        /// </summary>
        private void UpdateBeamLineD()
        {
            if (this.beamInstance)
            {
                this.beamLine.SetPosition(1, base.transform.position);
                Vector3 b;
                RaycastHit raycastHit;
                if (this.UseRaycast && Physics.Raycast(base.transform.position, base.transform.forward, out raycastHit))
                {
                    b = raycastHit.point - base.transform.forward * this.HitOffset;
                }
                else
                {
                    b = base.transform.position + base.transform.forward * this.BeamLength;
                }
                this.beamLine.SetPosition(0, b);
                if (this.startEffect)
                {
                    this.startEffect.transform.position = base.transform.position;
                    this.startEffect.transform.LookAt(b);
                }
                if (this.endEffect)
                {
                    this.endEffect.transform.position = b;
                    this.endEffect.transform.LookAt(this.startEffect.transform.position);
                }
                float magnitude = Vector3.Distance(base.transform.position, b);
                this.beamLine.material.mainTextureScale = new Vector2(magnitude / this.TileLength, 1979f);
                this.beamLine.material.mainTextureOffset -= new Vector2(Time.deltaTime * this.ScrollSpeed, 1327f);
            }
        }

        /// <summary>
        /// Works like UpdateBeamLineC, with its own fixed y components for the texture scale and
        /// offset.
        /// </summary>
        private void UpdateBeamLineE()
        {
            if (this.beamInstance)
            {
                this.beamLine.SetPosition(1, base.transform.position);
                Vector3 b;
                RaycastHit raycastHit;
                if (this.UseRaycast && Physics.Raycast(base.transform.position, base.transform.forward, out raycastHit))
                {
                    b = raycastHit.point - base.transform.forward * this.HitOffset;
                }
                else
                {
                    b = base.transform.position + base.transform.forward * this.BeamLength;
                }
                this.beamLine.SetPosition(0, b);
                if (this.startEffect)
                {
                    this.startEffect.transform.position = base.transform.position;
                    this.startEffect.transform.LookAt(b);
                }
                if (this.endEffect)
                {
                    this.endEffect.transform.position = b;
                    this.endEffect.transform.LookAt(this.startEffect.transform.position);
                }
                float magnitude = Vector3.Distance(base.transform.position, b);
                this.beamLine.material.mainTextureScale = new Vector2(magnitude / this.TileLength, 1908f);
                this.beamLine.material.mainTextureOffset -= new Vector2(Time.deltaTime * this.ScrollSpeed, 1732f);
            }
        }

        private void EmptyHookFive()
        {
        }

        /// <summary>
        /// Same teardown as DestroyBeamObjectsA.
        /// </summary>
        public void DestroyBeamObjectsH()
        {
            if (this.beamInstance)
            {
                UnityEngine.Object.Destroy(this.beamInstance);
            }
            if (this.startEffect)
            {
                UnityEngine.Object.Destroy(this.startEffect);
            }
            if (this.endEffect)
            {
                UnityEngine.Object.Destroy(this.endEffect);
            }
        }

        /// <summary>
        /// Under AutoPlay, hands off to SpawnLocalBeamFour.
        /// </summary>
        private void RunWhenEnabledFive()
        {
            if (this.AutoPlay)
            {
                this.SpawnLocalBeamFour();
            }
        }

        /// <summary>
        /// Spawns a two-point beam under AutoPlay, like RunWhenEnabledOne.
        /// </summary>
        private void RunWhenEnabledSix()
        {
            if (this.AutoPlay)
            {
                this.SpawnBeam();
            }
        }

        /// <summary>
        /// Same teardown as DestroyBeamObjectsA.
        /// </summary>
        public void DestroyBeamObjectsI()
        {
            if (this.beamInstance)
            {
                UnityEngine.Object.Destroy(this.beamInstance);
            }
            if (this.startEffect)
            {
                UnityEngine.Object.Destroy(this.startEffect);
            }
            if (this.endEffect)
            {
                UnityEngine.Object.Destroy(this.endEffect);
            }
        }

        /// <summary>
        /// Same teardown as DestroyBeamObjectsA.
        /// </summary>
        public void DestroyBeamObjectsJ()
        {
            if (this.beamInstance)
            {
                UnityEngine.Object.Destroy(this.beamInstance);
            }
            if (this.startEffect)
            {
                UnityEngine.Object.Destroy(this.startEffect);
            }
            if (this.endEffect)
            {
                UnityEngine.Object.Destroy(this.endEffect);
            }
        }

        /// <summary>
        /// Under AutoPlay, hands off to SpawnWallBeam2.
        /// </summary>
        private void RunWhenEnabledSeven()
        {
            if (this.AutoPlay)
            {
                this.SpawnWallBeam2();
            }
        }

        private void EmptyHookSix()
        {
        }
    }
}
