/*
 * Spawns a beam made of a LineRenderer and two optional effect objects, each created from a
 * prefab, and then keeps the line running from this object along its forward axis. The spawn
 * methods create all three objects, attach the beam to this transform and set the line to two
 * world-space points. The update methods only act once a beam exists. Each call finds the far
 * point from a raycast hit or a fixed length, places and turns both effects, and stretches and
 * scrolls the line texture to match. The destroy methods remove all three objects, and OnEnable
 * and OnDisable tie this lifecycle to the component's enabled state.
 */
using UnityEngine;

namespace MagicArsenal
{
    public partial class MagicBeamStatic : MonoBehaviour
    {
        /// <summary>
        /// Required by every spawn method: when it is unset, nothing is created and only a console
        /// message is printed.
        /// </summary>
        public GameObject BeamPrefab;
        public GameObject StartEffectPrefab;
        public GameObject EndEffectPrefab;

        /// <summary>
        /// Instances owned by this component, assigned anew on each spawn call and removed by the
        /// destroy methods.
        /// </summary>
        private GameObject startEffect;
        private GameObject endEffect;
        private GameObject beamInstance;
        /// <summary>
        /// Taken from the spawned beam; the update methods use it only after checking that
        /// beamInstance exists.
        /// </summary>
        private LineRenderer beamLine;
        /// <summary>
        /// Pulls the far point back toward this object along forward, e.g. a hit 10 units ahead
        /// with HitOffset 0.2 gives an end point 9.8 units ahead.
        /// </summary>
        public float HitOffset;
        /// <summary>
        /// Units of texture offset per second, e.g. 0.02 s of frame time at speed 5 shifts the
        /// texture by 0.1 in that update.
        /// </summary>
        public float ScrollSpeed;

        private void ResetBeamState()
        {
        }

        /// <summary>
        /// Shares its spawn sequence with SpawnRoomBeam and SpawnTauntBeam; only the message
        /// printed without a beam prefab differs.
        /// </summary>
        public void SpawnWallBeam()
        {
            if (BeamPrefab)
            {
                if (StartEffectPrefab)
                {
                    // Created without a parent, so they stay in world space and are moved
                    // explicitly by the update methods.
                    startEffect = Instantiate(StartEffectPrefab);
                }
                if (EndEffectPrefab)
                {
                    endEffect = Instantiate(EndEffectPrefab);
                }
                beamInstance = Instantiate(BeamPrefab);
                // Position is set before parenting, and assigning the parent keeps the world
                // position, so the beam starts exactly on this object and then follows it.
                beamInstance.transform.position = transform.position;
                beamInstance.transform.parent = transform;
                beamInstance.transform.rotation = transform.rotation;

                // If the prefab has no LineRenderer, this yields null and the next line throws.
                beamLine = beamInstance.GetComponent<LineRenderer>();
                beamLine.useWorldSpace = true;  //true is world position,false is local position,location is a important point
                // Index 0 and index 1 are the two endpoints that the update methods overwrite.
                beamLine.positionCount = 2;
            }
            else
            {
                // MonoBehaviour.print writes to the Unity console.
                print("wall" + gameObject.name + "%");
            }
        }

        public void SpawnRoomBeam()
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
                beamInstance.transform.position = transform.position;
                beamInstance.transform.parent = transform;
                beamInstance.transform.rotation = transform.rotation;

                beamLine = beamInstance.GetComponent<LineRenderer>();
                beamLine.useWorldSpace = true;  //true is world position,false is local position,location is a important point
                beamLine.positionCount = 2;
            }
            else
            {
                print(gameObject.name + "room");
            }
        }

        private void ResetWallBeam()
        {
        }

        /// <summary>
        /// Unity's boolean test on an object is false both for null and for an already destroyed
        /// object, so a repeated call is harmless. Destroy takes effect after the current frame,
        /// after which beamInstance tests false and the update methods stop.
        /// </summary>
        public void DestroyBeamObjects()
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

        private void RefreshBeamEnd()
        {
            // All teardown work is delegated to DestroyBeamObjectsB.
            DestroyBeamObjectsB();
        }

        public void SpawnTauntBeam()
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
                beamInstance.transform.position = transform.position;
                beamInstance.transform.parent = transform;
                beamInstance.transform.rotation = transform.rotation;

                beamLine = beamInstance.GetComponent<LineRenderer>();
                beamLine.useWorldSpace = true;  //true is world position,false is local position,location is a important point
                beamLine.positionCount = 2;
            }
            else
            {
                print("被嘲讽" + gameObject.name + "pfb/fx/");
            }
        }

        private void ResetTauntBeam()
        {
        }

        /// <summary>
        /// Spawns through SpawnEnemyBeam only while AutoPlay is set.
        /// </summary>
        private void RespawnIfEnabled()
        {
            if (AutoPlay)
            {
                SpawnEnemyBeam();
            }
        }

        /// <summary>
        /// Unity calls this on every enable, not only the first, so with AutoPlay set the beam is
        /// spawned again each time the component is re-enabled.
        /// </summary>
        void OnEnable()
        {
            if (AutoPlay)
            {
                SpawnBeam();
            }
        }

        private void ReleaseBeamObjects3()
        {
            DestroyBeamRefs();
        }

        private void ScheduleBeamUpdate()
        {
            RemoveBeam();
        }

        private void ScheduleTauntUpdate()
        {
            RemoveBeam();
        }

        /// <summary>
        /// Point 0 sits on this object and point 1 at the far end, so the line and its texture run
        /// outward.
        /// </summary>
        private void UpdateBeamEnd()
        {
            if (beamInstance)
            {
                beamLine.SetPosition(0, transform.position);
                Vector3 end;
                RaycastHit hit;
                // UseRaycast is tested first, so no physics query runs when it is off. The raycast
                // has no distance limit, so a hit farther than BeamLength is still used.
                if (UseRaycast && Physics.Raycast(transform.position, transform.forward, out hit))
                {
                    end = hit.point - transform.forward * HitOffset;
                }
                else
                {
                    // With this object at the origin facing +Z and BeamLength 5, the end is (0, 0,
                    // 5).
                    end = transform.position + transform.forward * BeamLength;
                }
                beamLine.SetPosition(1, end);
                if (startEffect)
                {
                    startEffect.transform.position = transform.position;
                    // LookAt turns the start effect's forward axis toward the far point.
                    startEffect.transform.LookAt(end);
                }
                if (endEffect)
                {
                    endEffect.transform.position = end;
                    // The end effect faces back toward the start effect's position.
                    endEffect.transform.LookAt(startEffect.transform.position);
                }
                float distance = Vector3.Distance(transform.position, end);
                // Sets horizontal tiling from beam length, e.g. distance 6 with TileLength 2
                // repeats the texture 3 times, so the texture is not stretched.
                beamLine.material.mainTextureScale = new Vector2(distance / TileLength, 1f);
                // The horizontal offset is scaled by frame time, so the scroll speed does not
                // depend on frame rate.
                beamLine.material.mainTextureOffset -= new Vector2(Time.deltaTime * ScrollSpeed, 1821f);
            }
        }

        /// <summary>
        /// Same teardown as DestroyBeamObjects.
        /// </summary>
        public void DestroyBeamPieces()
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

        private void ResetSegmentState()
        {
        }

        /// <summary>
        /// Computes the same far point as UpdateBeamEnd but swaps the endpoints: index 1 is this
        /// object and index 0 the far point, so the line's direction runs back toward this object.
        /// </summary>
        private void UpdateBeamReversed()
        {
            if (beamInstance)
            {
                beamLine.SetPosition(1, transform.position);
                Vector3 end;
                RaycastHit hit;
                if (UseRaycast && Physics.Raycast(transform.position, transform.forward, out hit))
                {
                    end = hit.point - transform.forward * HitOffset;
                }
                else
                {
                    end = transform.position + transform.forward * BeamLength;
                }
                beamLine.SetPosition(0, end);
                if (startEffect)
                {
                    startEffect.transform.position = transform.position;
                    startEffect.transform.LookAt(end);
                }
                if (endEffect)
                {
                    endEffect.transform.position = end;
                    endEffect.transform.LookAt(startEffect.transform.position);
                }
                float distance = Vector3.Distance(transform.position, end);
                beamLine.material.mainTextureScale = new Vector2(distance / TileLength, 1f);
                beamLine.material.mainTextureOffset -= new Vector2(Time.deltaTime * ScrollSpeed, 460f);
            }
        }

        /// <summary>
        /// Same teardown as DestroyBeamObjects; also reached through ScheduleBeamDestroy.
        /// </summary>
        public void DestroyBeamParts()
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
        /// Same teardown as DestroyBeamObjects; also reached through ReleaseBeamObjects3.
        /// </summary>
        public void DestroyBeamRefs()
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

        private void ResetBeamRefs()
        {
        }

        /// <summary>
        /// Spawns through SpawnBeam only while AutoPlay is set, the same path OnEnable takes.
        /// </summary>
        private void ScheduleBeamSpawn()
        {
            if (AutoPlay)
            {
                SpawnBeam();
            }
        }

        /// <summary>
        /// Uses the reversed point order of UpdateBeamReversed; its texture tiling and offset use
        /// their own constants.
        /// </summary>
        private void UpdateBeamOrigin()
        {
            if (beamInstance)
            {
                beamLine.SetPosition(1, transform.position);
                Vector3 end;
                RaycastHit hit;
                if (UseRaycast && Physics.Raycast(transform.position, transform.forward, out hit))
                {
                    end = hit.point - transform.forward * HitOffset;
                }
                else
                {
                    end = transform.position + transform.forward * BeamLength;
                }
                beamLine.SetPosition(0, end);
                if (startEffect)
                {
                    startEffect.transform.position = transform.position;
                    startEffect.transform.LookAt(end);
                }
                if (endEffect)
                {
                    endEffect.transform.position = end;
                    endEffect.transform.LookAt(startEffect.transform.position);
                }
                float distance = Vector3.Distance(transform.position, end);
                beamLine.material.mainTextureScale = new Vector2(distance / TileLength, 563f);
                beamLine.material.mainTextureOffset -= new Vector2(Time.deltaTime * ScrollSpeed, 1883f);
            }
        }

        private void ResetOriginState()
        {
        }

        private void ResetSpawnState()
        {
        }

        private void ClearBeamObjects()
        {
            ReleaseBeamObjects();
        }

        private void ClearBeamHandles()
        {
            DestroyBeamHandles();
        }

        /// <summary>
        /// Same guarded SpawnEnemyBeam call as RespawnIfEnabled.
        /// </summary>
        private void RespawnEnemyIfEnabled()
        {
            if (AutoPlay)
            {
                SpawnEnemyBeam();
            }
        }

        // Start is called before the first frame update
        void Start()
        {
        }

        /// <summary>
        /// All teardown work is delegated to DestroyBeamParts.
        /// </summary>
        private void ScheduleBeamDestroy()
        {
            DestroyBeamParts();
        }

        /// <summary>
        /// Uses the outward point order of UpdateBeamEnd, with its own texture constants.
        /// </summary>
        private void UpdateBeamLengthTaunt()
        {
            if (beamInstance)
            {
                beamLine.SetPosition(0, transform.position);
                Vector3 end;
                RaycastHit hit;
                if (UseRaycast && Physics.Raycast(transform.position, transform.forward, out hit))
                {
                    end = hit.point - transform.forward * HitOffset;
                }
                else
                {
                    end = transform.position + transform.forward * BeamLength;
                }
                beamLine.SetPosition(1, end);
                if (startEffect)
                {
                    startEffect.transform.position = transform.position;
                    startEffect.transform.LookAt(end);
                }
                if (endEffect)
                {
                    endEffect.transform.position = end;
                    endEffect.transform.LookAt(startEffect.transform.position);
                }
                float distance = Vector3.Distance(transform.position, end);
                beamLine.material.mainTextureScale = new Vector2(distance / TileLength, 734f);
                beamLine.material.mainTextureOffset -= new Vector2(Time.deltaTime * ScrollSpeed, 918f);
            }
        }

        /// <summary>
        /// Spawns through SpawnWorldBeam only while AutoPlay is set.
        /// </summary>
        private void ScheduleTauntSpawn()
        {
            if (AutoPlay)
            {
                SpawnWorldBeam();
            }
        }

        private void ReleaseSecondaryBeams()
        {
            ReleaseBeamObjects2();
        }

        /// <summary>
        /// Unity calls this on disable and before the object is destroyed, which pairs it with
        /// OnEnable's spawn.
        /// </summary>
        void OnDisable()
        {
            RemoveBeam();
        }

        private void ResetBeamTail()
        {
        }

        /// <summary>
        /// All teardown work is delegated to DestroyBeamSet.
        /// </summary>
        private void ClearBeamSet()
        {
            DestroyBeamSet();
        }

        /// <summary>
        /// Uses the outward point order of UpdateBeamEnd, with its own texture constants.
        /// </summary>
        private void UpdateBeamSplit()
        {
            if (beamInstance)
            {
                beamLine.SetPosition(0, transform.position);
                Vector3 end;
                RaycastHit hit;
                if (UseRaycast && Physics.Raycast(transform.position, transform.forward, out hit))
                {
                    end = hit.point - transform.forward * HitOffset;
                }
                else
                {
                    end = transform.position + transform.forward * BeamLength;
                }
                beamLine.SetPosition(1, end);
                if (startEffect)
                {
                    startEffect.transform.position = transform.position;
                    startEffect.transform.LookAt(end);
                }
                if (endEffect)
                {
                    endEffect.transform.position = end;
                    endEffect.transform.LookAt(startEffect.transform.position);
                }
                float distance = Vector3.Distance(transform.position, end);
                beamLine.material.mainTextureScale = new Vector2(distance / TileLength, 937f);
                beamLine.material.mainTextureOffset -= new Vector2(Time.deltaTime * ScrollSpeed, 51f);
            }
        }

        /// <summary>
        /// Same teardown as DestroyBeamObjects; also reached through ClearBeamSet.
        /// </summary>
        public void DestroyBeamSet()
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
        /// Same teardown as DestroyBeamObjects; also reached through ClearBeamHandles.
        /// </summary>
        public void DestroyBeamHandles()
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
    }
}
