/*
 * Manages one line-rendered beam on this object. The spawn methods instantiate a beam prefab
 * parented to this transform and optional start and end effect objects, storing them in the shared
 * fields beamInstance, startEffect, endEffect and beamLine. While a beam exists, FixedUpdate runs
 * each physics step: it casts a ray along the object's forward axis, or uses a fixed length, to
 * find the end point, then places the line points and effects there and stretches and scrolls the
 * line texture. The other update helpers repeat that work but write to different line indices or
 * in reverse order. Every update is guarded by beamInstance, so all of them do nothing until a
 * spawn method has run, and the teardown methods destroy whatever beam objects are present.
 */
using UnityEngine;

namespace MagicArsenal
{
    public partial class MagicBeamStatic : MonoBehaviour
    {
        /// <summary>
        /// Unity's Destroy takes effect at the end of the current frame, and the fields keep their
        /// references. Once destruction completes, Unity's bool check on those references returns
        /// false, so later updates and teardown calls skip them.
        /// </summary>
        public void DestroyBeams()
        {
            if (beamInstance)
            {
                Destroy(beamInstance);
            }

            if (startEffect)
            {
                Destroy(startEffect);
            }

            if (endEffect)
            {
                Destroy(endEffect);
            }
        }

        /// <summary>
        /// Same teardown as DestroyBeams, step for step.
        /// </summary>
        public void ClearBeams()
        {
            if (beamInstance)
            {
                Destroy(beamInstance);
            }

            if (startEffect)
            {
                Destroy(startEffect);
            }

            if (endEffect)
            {
                Destroy(endEffect);
            }
        }

        /// <summary>
        /// Calls SpawnBeam only while AutoPlay is set; otherwise nothing happens.
        /// </summary>
        private void TickAutoUpdate()
        {
            if (AutoPlay)
            {
                SpawnBeam();
            }
        }

        /// <summary>
        /// Writes only line index 1: it is first set to the object's position and then overwritten
        /// with the end point. Index 0 keeps whatever it held before.
        /// </summary>
        private void UpdateBeamEnd2()
        {
            if (beamInstance)
            {
                beamLine.SetPosition(1, base.transform.position);
                Vector3 vector;
                RaycastHit hitInfo;
                // The ray has no distance limit and uses the default layer mask, so a hit farther
                // away than BeamLength still sets the end. BeamLength applies only when UseRaycast
                // is off or nothing is hit.
                if (UseRaycast && Physics.Raycast(base.transform.position, base.transform.forward, out hitInfo))
                {
                    // Pulls the end back toward the object by HitOffset, so it sits just off the
                    // surface. For example, a hit 10 units ahead with HitOffset 0.5 gives an end
                    // point 9.5 units ahead.
                    vector = hitInfo.point - base.transform.forward * HitOffset;
                }
                else
                {
                    vector = base.transform.position + base.transform.forward * BeamLength;
                }

                beamLine.SetPosition(1, vector);
                if (startEffect)
                {
                    startEffect.transform.position = base.transform.position;
                    startEffect.transform.LookAt(vector);
                }

                if (endEffect)
                {
                    endEffect.transform.position = vector;
                    endEffect.transform.LookAt(startEffect.transform.position);
                }

                // The texture repeats once per TileLength along the beam, so a 9.5-unit beam with
                // TileLength 2 tiles 4.75 times. Reading .material gives this renderer its own
                // material instance, so the tiling and scrolling leave the shared asset unchanged.
                float num = Vector3.Distance(base.transform.position, vector);
                beamLine.material.mainTextureScale = new Vector2(num / TileLength, 237f);
                // Subtracting on every call scrolls the texture steadily along the beam. The
                // offset is never wrapped, so its magnitude keeps growing.
                beamLine.material.mainTextureOffset -= new Vector2(Time.deltaTime * ScrollSpeed, 1567f);
            }
        }

        /// <summary>
        /// Same teardown as DestroyBeams, step for step.
        /// </summary>
        public void ResetBeams()
        {
            if (beamInstance)
            {
                Destroy(beamInstance);
            }

            if (startEffect)
            {
                Destroy(startEffect);
            }

            if (endEffect)
            {
                Destroy(endEffect);
            }
        }

        /// <summary>
        /// Has an empty body, so calling it has no effect.
        /// </summary>
        private void OnBeamIdle2()
        {
        }

        /// <summary>
        /// Calls SpawnWorldBeamFive only while AutoPlay is set.
        /// </summary>
        private void RouteAutoUpdate()
        {
            if (AutoPlay)
            {
                SpawnWorldBeamFive();
            }
        }

        /// <summary>
        /// Writes only line index 0, which ends up holding the end point after first being set to
        /// the object's position. Index 1 is left untouched.
        /// </summary>
        private void UpdateBeamStart()
        {
            if (beamInstance)
            {
                beamLine.SetPosition(0, base.transform.position);
                Vector3 vector;
                RaycastHit hitInfo;
                if (UseRaycast && Physics.Raycast(base.transform.position, base.transform.forward, out hitInfo))
                {
                    vector = hitInfo.point - base.transform.forward * HitOffset;
                }
                else
                {
                    vector = base.transform.position + base.transform.forward * BeamLength;
                }

                beamLine.SetPosition(0, vector);
                if (startEffect)
                {
                    startEffect.transform.position = base.transform.position;
                    startEffect.transform.LookAt(vector);
                }

                if (endEffect)
                {
                    endEffect.transform.position = vector;
                    endEffect.transform.LookAt(startEffect.transform.position);
                }

                float num = Vector3.Distance(base.transform.position, vector);
                beamLine.material.mainTextureScale = new Vector2(num / TileLength, 388f);
                beamLine.material.mainTextureOffset -= new Vector2(Time.deltaTime * ScrollSpeed, 807f);
            }
        }

        /// <summary>
        /// Same teardown as DestroyBeams, step for step.
        /// </summary>
        public void ClearAllBeams()
        {
            if (beamInstance)
            {
                Destroy(beamInstance);
            }

            if (startEffect)
            {
                Destroy(startEffect);
            }

            if (endEffect)
            {
                Destroy(endEffect);
            }
        }

        /// <summary>
        /// Creates a two-point world-space beam. The effects get no parent and no position here, so
        /// only the update methods place them. Existing objects in the fields are overwritten, not
        /// destroyed. Without BeamPrefab nothing is created and a message containing the object's
        /// name is printed.
        /// </summary>
        public void SpawnBeamWithoutPoints()
        {
            if (BeamPrefab)
            {
                if (StartEffectPrefab)
                {
                    startEffect = Instantiate(StartEffectPrefab);
                }

                if (EndEffectPrefab)
                {
                    endEffect = Instantiate(EndEffectPrefab);
                }

                beamInstance = Instantiate(BeamPrefab);
                beamInstance.transform.position = base.transform.position;
                // Assigning the parent keeps the world position and rotation just set, so the beam
                // starts at this object and then moves with it.
                beamInstance.transform.parent = base.transform;
                beamInstance.transform.rotation = base.transform.rotation;
                beamLine = beamInstance.GetComponent<LineRenderer>();
                // World space makes the points set by the update methods world coordinates,
                // matching base.transform.position.
                beamLine.useWorldSpace = true;
                // Two points match FixedUpdate, which writes the origin to index 0 and the end
                // point to index 1.
                beamLine.positionCount = 2;
            }
            else
            {
                print("num" + base.gameObject.name + "dropCard");
            }
        }

        /// <summary>
        /// Unity calls this every physics step. Inside it, Time.deltaTime returns the fixed
        /// timestep, so the scroll rate per second does not depend on frame rate.
        /// </summary>
        private void FixedUpdate()
        {
            if (beamInstance)
            {
                // The start point is rewritten every step because world-space points do not follow
                // the parent transform on their own.
                beamLine.SetPosition(0, base.transform.position);
                Vector3 endPoint;
                RaycastHit hitInfo;
                if (UseRaycast && Physics.Raycast(base.transform.position, base.transform.forward, out hitInfo))
                {
                    endPoint = hitInfo.point - base.transform.forward * HitOffset;
                }
                else
                {
                    endPoint = base.transform.position + base.transform.forward * BeamLength;
                }

                beamLine.SetPosition(1, endPoint);
                if (startEffect)
                {
                    startEffect.transform.position = base.transform.position;
                    startEffect.transform.LookAt(endPoint);
                }

                if (endEffect)
                {
                    endEffect.transform.position = endPoint;
                    // Turns the end effect back toward the object's position, where the start
                    // effect, if any, was just placed.
                    endEffect.transform.LookAt(base.transform.position);
                }

                // The tiling uses the distance to the offset end point, not the raw hit distance.
                float length = Vector3.Distance(base.transform.position, endPoint);
                beamLine.material.mainTextureScale = new Vector2(length / TileLength, 1f);
                beamLine.material.mainTextureOffset -= new Vector2(Time.deltaTime * ScrollSpeed, 0f);
            }
        }

        /// <summary>
        /// Same placement as UpdateBeamEnd2, writing only index 1; the two methods differ only in
        /// the constant texture components.
        /// </summary>
        private void UpdateBeamEndSecondary()
        {
            if (beamInstance)
            {
                beamLine.SetPosition(1, base.transform.position);
                Vector3 vector;
                RaycastHit hitInfo;
                if (UseRaycast && Physics.Raycast(base.transform.position, base.transform.forward, out hitInfo))
                {
                    vector = hitInfo.point - base.transform.forward * HitOffset;
                }
                else
                {
                    vector = base.transform.position + base.transform.forward * BeamLength;
                }

                beamLine.SetPosition(1, vector);
                if (startEffect)
                {
                    startEffect.transform.position = base.transform.position;
                    startEffect.transform.LookAt(vector);
                }

                if (endEffect)
                {
                    endEffect.transform.position = vector;
                    endEffect.transform.LookAt(startEffect.transform.position);
                }

                float num = Vector3.Distance(base.transform.position, vector);
                beamLine.material.mainTextureScale = new Vector2(num / TileLength, 874f);
                beamLine.material.mainTextureOffset -= new Vector2(Time.deltaTime * ScrollSpeed, 392f);
            }
        }

        /// <summary>
        /// Same setup as SpawnBeamWithoutPoints but with five points. The update methods only ever
        /// write indices 0 and 1.
        /// </summary>
        public void SpawnEnemyBeam()
        {
            if (BeamPrefab)
            {
                if (StartEffectPrefab)
                {
                    startEffect = Instantiate(StartEffectPrefab);
                }

                if (EndEffectPrefab)
                {
                    endEffect = Instantiate(EndEffectPrefab);
                }

                beamInstance = Instantiate(BeamPrefab);
                beamInstance.transform.position = base.transform.position;
                beamInstance.transform.parent = base.transform;
                beamInstance.transform.rotation = base.transform.rotation;
                beamLine = beamInstance.GetComponent<LineRenderer>();
                beamLine.useWorldSpace = true;
                beamLine.positionCount = 5;
            }
            else
            {
                print("" + base.gameObject.name + "Enemy");
            }
        }

        /// <summary>
        /// Hands the call straight to RemoveBeam.
        /// </summary>
        private void ForwardBeamUpdate2()
        {
            RemoveBeam();
        }

        /// <summary>
        /// Has an empty body, so calling it has no effect.
        /// </summary>
        private void OnBeamReady()
        {
        }

        /// <summary>
        /// Local space makes the points relative to the beam's own transform, which is parented to
        /// this object. The update methods, however, write world positions taken from
        /// base.transform.position. The line is given four points.
        /// </summary>
        public void SpawnLocalBeam2()
        {
            if (BeamPrefab)
            {
                if (StartEffectPrefab)
                {
                    startEffect = Instantiate(StartEffectPrefab);
                }

                if (EndEffectPrefab)
                {
                    endEffect = Instantiate(EndEffectPrefab);
                }

                beamInstance = Instantiate(BeamPrefab);
                beamInstance.transform.position = base.transform.position;
                beamInstance.transform.parent = base.transform;
                beamInstance.transform.rotation = base.transform.rotation;
                beamLine = beamInstance.GetComponent<LineRenderer>();
                beamLine.useWorldSpace = false;
                beamLine.positionCount = 4;
            }
            else
            {
                print("警告：主线任务将无法中途放弃" + base.gameObject.name + "audio/cv/");
            }
        }

        /// <summary>
        /// Hands the call straight to DestroyBeamPieces.
        /// </summary>
        private void RouteBeamUpdate()
        {
            DestroyBeamPieces();
        }

        /// <summary>
        /// Has an empty body, so calling it has no effect.
        /// </summary>
        private void OnBeamCleanup()
        {
        }

        /// <summary>
        /// Same setup as SpawnBeamWithoutPoints, in world space, but with seven points.
        /// </summary>
        public void SpawnWallBeam2()
        {
            if (BeamPrefab)
            {
                if (StartEffectPrefab)
                {
                    startEffect = Instantiate(StartEffectPrefab);
                }

                if (EndEffectPrefab)
                {
                    endEffect = Instantiate(EndEffectPrefab);
                }

                beamInstance = Instantiate(BeamPrefab);
                beamInstance.transform.position = base.transform.position;
                beamInstance.transform.parent = base.transform;
                beamInstance.transform.rotation = base.transform.rotation;
                beamLine = beamInstance.GetComponent<LineRenderer>();
                beamLine.useWorldSpace = true;
                beamLine.positionCount = 7;
            }
            else
            {
                print("wall" + base.gameObject.name + "tex/fx/");
            }
        }

        /// <summary>
        /// Puts the end point at index 0 and the object's position at index 1, so the line runs
        /// from the end back to the origin, the reverse of FixedUpdate's order.
        /// </summary>
        private void UpdateBeamMixed()
        {
            if (beamInstance)
            {
                beamLine.SetPosition(1, base.transform.position);
                Vector3 vector;
                RaycastHit hitInfo;
                if (UseRaycast && Physics.Raycast(base.transform.position, base.transform.forward, out hitInfo))
                {
                    vector = hitInfo.point - base.transform.forward * HitOffset;
                }
                else
                {
                    vector = base.transform.position + base.transform.forward * BeamLength;
                }

                beamLine.SetPosition(0, vector);
                if (startEffect)
                {
                    startEffect.transform.position = base.transform.position;
                    startEffect.transform.LookAt(vector);
                }

                if (endEffect)
                {
                    endEffect.transform.position = vector;
                    endEffect.transform.LookAt(startEffect.transform.position);
                }

                float num = Vector3.Distance(base.transform.position, vector);
                beamLine.material.mainTextureScale = new Vector2(num / TileLength, 1667f);
                beamLine.material.mainTextureOffset -= new Vector2(Time.deltaTime * ScrollSpeed, 1291f);
            }
        }

        /// <summary>
        /// Same placement as UpdateBeamMixed, end point at index 0 and origin at index 1; only the
        /// constant texture components differ.
        /// </summary>
        private void UpdateBeamMixedSecondary()
        {
            if (beamInstance)
            {
                beamLine.SetPosition(1, base.transform.position);
                Vector3 vector;
                RaycastHit hitInfo;
                if (UseRaycast && Physics.Raycast(base.transform.position, base.transform.forward, out hitInfo))
                {
                    vector = hitInfo.point - base.transform.forward * HitOffset;
                }
                else
                {
                    vector = base.transform.position + base.transform.forward * BeamLength;
                }

                beamLine.SetPosition(0, vector);
                if (startEffect)
                {
                    startEffect.transform.position = base.transform.position;
                    startEffect.transform.LookAt(vector);
                }

                if (endEffect)
                {
                    endEffect.transform.position = vector;
                    endEffect.transform.LookAt(startEffect.transform.position);
                }

                float num = Vector3.Distance(base.transform.position, vector);
                beamLine.material.mainTextureScale = new Vector2(num / TileLength, 1634f);
                beamLine.material.mainTextureOffset -= new Vector2(Time.deltaTime * ScrollSpeed, 1110f);
            }
        }
    }
}
