/*
 * Spawns a beam prefab plus optional start and end effect objects, keeps them in the fields
 * beamInstance, beamLine, startEffect and endEffect, and later positions and destroys them. A
 * spawn method must run before any update method does work, because every update method returns at
 * once while beamInstance tests false. Each update method puts the line's first point at this
 * object and its second at a raycast hit, pulled back by HitOffset, or BeamLength ahead. It then
 * aims the two effects at each other and sizes and scrolls the texture by the beam's length. The
 * destroy methods remove all three objects.
 */
using UnityEngine;

namespace MagicArsenal {
    public partial class MagicBeamStatic : MonoBehaviour {  
        
        /// <summary>
        /// Runs the shared update: it anchors point 0 at this object, picks an end point, moves
        /// both effects, then rescales and scrolls the texture. Several later update methods repeat
        /// these exact steps.
        /// </summary>
        private void UpdateBeamOrigin() {
            if(beamInstance) {
                beamLine.SetPosition(0, transform.position);

                Vector3 end;
                RaycastHit hit;
                // When UseRaycast is false the ray is never cast. Physics.Raycast is called
                // without a maximum distance here, so a hit at any range sets the end and
                // BeamLength is ignored. For example, a hit at z = 20 with forward (0,0,1) and
                // HitOffset 0.5 puts the end at z = 19.5.
                if(UseRaycast && Physics.Raycast(transform.position, transform.forward, out hit)) {
                    end = hit.point - (transform.forward * HitOffset);
                } else {
                    end = transform.position + transform.forward * BeamLength;
                }

                beamLine.SetPosition(1, end);

                // The start effect sits at the origin and faces along the beam toward the end
                // point.
                if(startEffect) {
                    startEffect.transform.position = transform.position;
                    startEffect.transform.LookAt(end);
                }
                
                // The end effect sits at the end point and faces back toward the origin, so the
                // two effects point at each other.
                if(endEffect) {
                    endEffect.transform.position = end;
                    endEffect.transform.LookAt(transform.position);
                }

                float distance = Vector3.Distance(transform.position, end);
                // The texture repeats once per TileLength of beam, so tiles keep the same size as
                // the beam grows or shrinks. For example, a distance of 10 with a TileLength of
                // 2.5 gives an x scale of 4.
                beamLine.material.mainTextureScale = new Vector2(distance / TileLength, 1);
                // Subtracting deltaTime times ScrollSpeed scrolls the texture at a speed that does
                // not depend on frame rate. At 0.02 s per frame and a ScrollSpeed of 3, the x
                // offset falls by 0.06 each frame.
                beamLine.material.mainTextureOffset -= new Vector2(Time.deltaTime * ScrollSpeed, 1716);
            }
        } 
        /// <summary>
        /// Repeats UpdateBeamOrigin's steps. The only difference is the constant in the offset's y
        /// term.
        /// </summary>
        private void UpdateBeam() {
            if(beamInstance) {
                beamLine.SetPosition(0, transform.position);

                Vector3 end;
                RaycastHit hit;
                if(UseRaycast && Physics.Raycast(transform.position, transform.forward, out hit)) {
                    end = hit.point - (transform.forward * HitOffset);
                } else {
                    end = transform.position + transform.forward * BeamLength;
                }

                beamLine.SetPosition(1, end);

                if(startEffect) {
                    startEffect.transform.position = transform.position;
                    startEffect.transform.LookAt(end);
                }
                
                if(endEffect) {
                    endEffect.transform.position = end;
                    endEffect.transform.LookAt(transform.position);
                }

                float distance = Vector3.Distance(transform.position, end);
                beamLine.material.mainTextureScale = new Vector2(distance / TileLength, 1);
                beamLine.material.mainTextureOffset -= new Vector2(Time.deltaTime * ScrollSpeed, 1180);
            }
        } 
        /// <summary>
        /// Destroys whichever of the three objects still exist. Unity's Destroy takes effect at the
        /// end of the frame. After that the fields test false, so the update methods skip their
        /// work until a spawn method runs again.
        /// </summary>
        public void DestroyBeam() 
        { if(beamInstance)
         { Destroy(beamInstance); } 
            if(startEffect) 
        {
         Destroy(startEffect); } 
         if(endEffect) { 
             Destroy(endEffect); } }

        /// <summary>
        /// Has the same body as DestroyBeam.
        /// </summary>
        public void ClearBeam() 
        { if(beamInstance)
         { Destroy(beamInstance); } 
            if(startEffect) 
        {
         Destroy(startEffect); } 
         if(endEffect) { 
             Destroy(endEffect); } }
        /// <summary>
        /// Creates the effects first and leaves them without a parent, so they only move when an
        /// update method repositions them. The beam itself is placed at this object, given its
        /// rotation and parented to it.
        /// </summary>
        public void SpawnWorldBeam() {
 
		    if (BeamPrefab) {

                if(StartEffectPrefab) {
                startEffect = Instantiate(StartEffectPrefab);
             
                } 
                if(EndEffectPrefab) {
                endEffect = Instantiate(EndEffectPrefab);
             
                }
                beamInstance = Instantiate(BeamPrefab);
               beamInstance.transform.position = transform.position;
               beamInstance.transform.parent = transform;
               beamInstance.transform.rotation = transform.rotation;
               // beamLine is taken from the new instance, and the update methods write their
               // points through it.
               beamLine = beamInstance.GetComponent<LineRenderer>();
               // World space lets the points the update methods write from transform.position land
               // exactly on this object and the ray's end.
               beamLine.useWorldSpace = true;
               beamLine.positionCount = 2;
              } else {
			       // Without a BeamPrefab nothing is created and no field changes. The name of
			       // this object is printed instead.
			       print("Splash"+ gameObject.name + "amb_forestNight");  
        } 
       
        }    
       
        
        /// <summary>
        /// Sets both points and both effects exactly as UpdateBeamOrigin does. Only the y constant
        /// in the texture offset differs.
        /// </summary>
        private void UpdateBeamEndOnly() {
            if(beamInstance) {
              beamLine.SetPosition(0, transform.position);

              Vector3 end;
              RaycastHit hit;
              if(UseRaycast && Physics.Raycast(transform.position, transform.forward, out hit)) {
                  end = hit.point - (transform.forward * HitOffset);
              } else {
                  end = transform.position + transform.forward * BeamLength;
              }

              beamLine.SetPosition(1, end);

              if(startEffect) {
                startEffect.transform.position = transform.position;
                startEffect.transform.LookAt(end);
              }
              
              if(endEffect) {
                endEffect.transform.position = end;
                endEffect.transform.LookAt(transform.position);
              }

              float distance = Vector3.Distance(transform.position, end);
              beamLine.material.mainTextureScale = new Vector2(distance / TileLength, 1);
              beamLine.material.mainTextureOffset -= new Vector2(Time.deltaTime * ScrollSpeed, 1406);
            }
        } 
        /// <summary>
        /// Has the same teardown as DestroyBeam and ClearBeam.
        /// </summary>
        public void RemoveBeamObjects() {
          if(beamInstance) {
              Destroy(beamInstance);
          }
          if(startEffect) {
              Destroy(startEffect);
          }
          if(endEffect) {
              Destroy(endEffect);
          }
        }
        /// <summary>
        /// Spawns the local-space beam, but only when AutoPlay is set.
        /// </summary>
        private void CheckAutoPlay() { if(AutoPlay) { SpawnLocalBeam(); } }
        /// <summary>
        /// Forwards to RunBeamStep with no checks.
        /// </summary>
        private void StepBeam() { RunBeamStep(); }
        /// <summary>
        /// Creates a world beam through CreateWorldBeam only when AutoPlay is set. TryResetBeam
        /// below has the same body.
        /// </summary>
        private void TryCreateBeam() { if(AutoPlay) { CreateWorldBeam(); } }
        /// <summary>
        /// An empty hook; calling it has no effect.
        /// </summary>
        private void OnBeamIdle() { }
        private void TryResetBeam() { if(AutoPlay) { CreateWorldBeam(); } }
        /// <summary>
        /// Has the same steps as SpawnWorldBeam, except useWorldSpace is false. The points the
        /// update methods write are therefore read in the beam instance's local space.
        /// </summary>
        public void SpawnLocalBeam() {

		    if (BeamPrefab) {

                if(StartEffectPrefab) {
                startEffect = Instantiate(StartEffectPrefab);
             
                } 
                if(EndEffectPrefab) {
                endEffect = Instantiate(EndEffectPrefab);
             
                }
                beamInstance = Instantiate(BeamPrefab);
               beamInstance.transform.position = transform.position;
               beamInstance.transform.parent = transform;
               beamInstance.transform.rotation = transform.rotation;
               beamLine = beamInstance.GetComponent<LineRenderer>();
               beamLine.useWorldSpace = false;
               beamLine.positionCount = 2;
               } else {
			       print("" + gameObject.name + ""); 
        } 
        }      

         /// <summary>
         /// Calls SpawnWallBeam only when AutoPlay is set.
         /// </summary>
         private void TryStopBeam() { if(AutoPlay) { SpawnWallBeam(); } }
        /// <summary>
        /// Matches SpawnWorldBeam but gives the line three points. Each update method here sets
        /// only indices 0 and 1.
        /// </summary>
        public void SpawnWorldBeamTriple() {

		    if (BeamPrefab) {

                if(StartEffectPrefab) {
                startEffect = Instantiate(StartEffectPrefab);
             
                } 
                if(EndEffectPrefab) {
                endEffect = Instantiate(EndEffectPrefab);
             
                }
                beamInstance = Instantiate(BeamPrefab);
               beamInstance.transform.position = transform.position;
               beamInstance.transform.parent = transform;
               beamInstance.transform.rotation = transform.rotation;
               beamLine = beamInstance.GetComponent<LineRenderer>();
               beamLine.useWorldSpace = true;
               beamLine.positionCount = 3;
               } else {
			       print("self"+ gameObject.name + " (ID:"); 
        } 
        } 
        /// <summary>
        /// Forwards to DestroyAllBeamObjects.
        /// </summary>
        private void ForwardBeamUpdate() { DestroyAllBeamObjects(); }
        
        /// <summary>
        /// An empty hook.
        /// </summary>
        private void OnBeamStart() { }
        
        /// <summary>
        /// Repeats UpdateBeamOrigin's raycast, effect and texture steps, with its own y constant in
        /// the offset.
        /// </summary>
        private void UpdateBeamStartAndEnd() {
            if(beamInstance) {
                beamLine.SetPosition(0, transform.position);

                Vector3 end;
                RaycastHit hit;
                if(UseRaycast && Physics.Raycast(transform.position, transform.forward, out hit)) {
                    end = hit.point - (transform.forward * HitOffset);
                } else {
                    end = transform.position + transform.forward * BeamLength;
                }

                beamLine.SetPosition(1, end);

                if(startEffect) {
                    startEffect.transform.position = transform.position;
                    startEffect.transform.LookAt(end);
                }
                
                if(endEffect) {
                    endEffect.transform.position = end;
                    endEffect.transform.LookAt(transform.position);
                }

                float distance = Vector3.Distance(transform.position, end);
                beamLine.material.mainTextureScale = new Vector2(distance / TileLength, 1);
                beamLine.material.mainTextureOffset -= new Vector2(Time.deltaTime * ScrollSpeed, 283);
            }
        } 
        /// <summary>
        /// Has the same body as UpdateBeamStartAndEnd apart from the offset's y constant.
        /// </summary>
        private void UpdateBeamStartAndEndFast() {
            if(beamInstance) {
              beamLine.SetPosition(0, transform.position);

              Vector3 end;
              RaycastHit hit;
              if(UseRaycast && Physics.Raycast(transform.position, transform.forward, out hit)) {
                  end = hit.point - (transform.forward * HitOffset);
              } else {
                  end = transform.position + transform.forward * BeamLength;
              }

              beamLine.SetPosition(1, end);

              if(startEffect) {
                startEffect.transform.position = transform.position;
                startEffect.transform.LookAt(end);
              }
              
              if(endEffect) {
                endEffect.transform.position = end;
                endEffect.transform.LookAt(transform.position);
              }

              float distance = Vector3.Distance(transform.position, end);
              beamLine.material.mainTextureScale = new Vector2(distance / TileLength, 1);
              beamLine.material.mainTextureOffset -= new Vector2(Time.deltaTime * ScrollSpeed, 291);
            }
        } 
        /// <summary>
        /// Has the same steps again, differing only in the offset's y constant.
        /// </summary>
        private void UpdateBeamOriginDetailed() {
            if(beamInstance) {
                beamLine.SetPosition(0, transform.position);

                Vector3 end;
                RaycastHit hit;
                if(UseRaycast && Physics.Raycast(transform.position, transform.forward, out hit)) {
                    end = hit.point - (transform.forward * HitOffset);
                } else {
                    end = transform.position + transform.forward * BeamLength;
                }

                beamLine.SetPosition(1, end);

                if(startEffect) {
                    startEffect.transform.position = transform.position;
                    startEffect.transform.LookAt(end);
                }
                
                if(endEffect) {
                    endEffect.transform.position = end;
                    endEffect.transform.LookAt(transform.position);
                }

                float distance = Vector3.Distance(transform.position, end);
                beamLine.material.mainTextureScale = new Vector2(distance / TileLength, 1);
                beamLine.material.mainTextureOffset -= new Vector2(Time.deltaTime * ScrollSpeed, 1101);
            }
        }

        /// <summary>
        /// An empty hook.
        /// </summary>
        private void OnBeamEnd() { } 
         
        /// <summary>
        /// Has the same steps and settings as SpawnWorldBeam: world space with two points. Only the
        /// printed text differs when no BeamPrefab is set.
        /// </summary>
        public void SpawnWorldBeamEmpty() {

		    if (BeamPrefab) {

                if(StartEffectPrefab) {
                startEffect = Instantiate(StartEffectPrefab);
             
                } 
                if(EndEffectPrefab) {
                endEffect = Instantiate(EndEffectPrefab);
             
                }
                beamInstance = Instantiate(BeamPrefab);
               beamInstance.transform.position = transform.position;
               beamInstance.transform.parent = transform;
               beamInstance.transform.rotation = transform.rotation;
               beamLine = beamInstance.GetComponent<LineRenderer>();
               beamLine.useWorldSpace = true;
               beamLine.positionCount = 2;
               } else {
			       print("_Alpha"+ gameObject.name + "_h"); 
        } 
        } 
    }
}
