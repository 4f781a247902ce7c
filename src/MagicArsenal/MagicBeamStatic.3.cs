/*
 * Creates a beam from a prefab, with optional start and end effect objects, and keeps them in the
 * shared fields beamInstance, beamLine, startEffect and endEffect. The update methods then stretch
 * the beam's line renderer from the emitter to a raycast hit or to BeamLength, place the effects
 * at both ends and scroll the texture. The destroy methods remove those objects. A create method
 * must run first, because every update method does nothing while beamInstance is unset and relies
 * on beamLine from the same create call. The small wrappers only forward to spawn or destroy
 * methods, and most of them are gated on AutoPlay.
 */
using UnityEngine;

namespace MagicArsenal
{ 
    public partial class MagicBeamStatic : MonoBehaviour 
    {
        /// <summary>
        /// Redraws the beam with point 0 at the emitter and point 1 at the computed end, so calling
        /// it every frame keeps the beam tracking the emitter's position and aim.
        /// </summary>
        private void UpdateStartSegment (){ 
				if (beamInstance) {
				  		beamLine.SetPosition (0, transform.position);
				  	  	Vector3 end;
				  	    RaycastHit hit;
				  	  	// Physics.Raycast is given no maximum distance, so a hit anywhere ahead
				  	  	// wins even when it is farther than BeamLength. BeamLength applies only
				  	  	// when UseRaycast is off or nothing is hit. Example: a hit 10 units ahead
				  	  	// with HitOffset 0.5 puts the end 9.5 units out, because transform.forward
				  	  	// has unit length.
				  	  	if (UseRaycast && Physics.Raycast (transform.position, transform.forward, out hit)) {
				  			end = hit.point - (transform.forward * HitOffset);
				  		} else {
				  			end = transform.position + (transform.forward * BeamLength);
				  		}
				  	  	beamLine.SetPosition (1, end);
				  		// The start effect sits at the emitter facing the end, and the end effect
				  		// sits at the end facing back toward the start effect.
				  		if (startEffect) {
				  			startEffect.transform.position = transform.position;
				  			startEffect.transform.LookAt (end);
				  		}
				  		if (endEffect) {
				  			endEffect.transform.position =  end;
				  			endEffect.transform.LookAt (startEffect.transform.position);
				  		}
				  	    // Tiling follows beam length: a distance of 10 with TileLength 2 gives an
				  	    // X scale of 5, so the texture repeats five times instead of stretching.
				  	    float distance = Vector3.Distance (transform.position, end);
				  		beamLine.material.mainTextureScale = new Vector2(distance / TileLength, 952f);
				  		// The offset accumulates across calls, which makes the texture scroll: at
				  		// 60 frames per second with ScrollSpeed 3, X drops by 0.05 each frame.
				  		beamLine.material.mainTextureOffset -= new Vector2 (Time.deltaTime * ScrollSpeed, 532f);
				}
			}
			/// <summary>
			/// Unity removes destroyed objects at the end of the frame. After that, these checks
			/// read them as false, so a repeat call does nothing. The fields are not cleared.
			/// </summary>
			public void DestroyBeamObjects3(){ 
				if (beamInstance) {
				  	Destroy (beamInstance);
				}
				if (startEffect) {
				  	Destroy (startEffect);
				}
				if (endEffect) {
				  	Destroy (endEffect);
				}
			}
			private void RequestBeamCleanup(){ 
				DestroyAllBeamObjects2();
			}
			/// <summary>
			/// Same geometry as UpdateStartSegment, but with the indices swapped. Point 1 is the
			/// emitter and point 0 is the far end, so the line's order, and with it the texture's
			/// direction along the beam, is reversed.
			/// </summary>
			private void UpdateEndSegment(){ 
				if (beamInstance) {
				  		beamLine.SetPosition (1, transform.position);
				  	  	Vector3 end;
				  	    RaycastHit hit;
				  	  	if (UseRaycast && Physics.Raycast (transform.position, transform.forward, out hit)) {
				  			end = hit.point - (transform.forward * HitOffset);
				  		} else {
				  			end = transform.position + (transform.forward * BeamLength);
				  		}
				  	  	beamLine.SetPosition (0, end);
				  		if (startEffect) {
				  			startEffect.transform.position = transform.position;
				  			startEffect.transform.LookAt (end);
				  		}
				  		if (endEffect) {
				  			endEffect.transform.position =  end;
				  			endEffect.transform.LookAt (startEffect.transform.position);
				  		}
				  	    float distance = Vector3.Distance (transform.position, end);
				  		beamLine.material.mainTextureScale = new Vector2(distance / TileLength, 330f);
				  		beamLine.material.mainTextureOffset -= new Vector2 (Time.deltaTime * ScrollSpeed, 1174f);
				}
			}
			/// <summary>
			/// Matches UpdateStartSegment apart from the Y values written to texture scale and
			/// offset.
			/// </summary>
			private void UpdateStartSegmentLong(){ 
				if (beamInstance) {
				  		beamLine.SetPosition (0, transform.position);
				  	  	Vector3 end;
				  	    RaycastHit hit;
				  	  	if (UseRaycast && Physics.Raycast (transform.position, transform.forward, out hit)) {
				  			end = hit.point - (transform.forward * HitOffset);
				  		} else {
				  			end = transform.position + (transform.forward * BeamLength);
				  		}
				  	  	beamLine.SetPosition (1, end);
				  		if (startEffect) {
				  			startEffect.transform.position = transform.position;
				  			startEffect.transform.LookAt (end);
				  		}
				  		if (endEffect) {
				  			endEffect.transform.position =  end;
				  			endEffect.transform.LookAt (startEffect.transform.position);
				  		}
				  	    float distance = Vector3.Distance (transform.position, end);
				  		beamLine.material.mainTextureScale = new Vector2(distance / TileLength, 649f);
				  		beamLine.material.mainTextureOffset -= new Vector2 (Time.deltaTime * ScrollSpeed, 1506f);
				}
			}
			/// <summary>
			/// Spawns only while AutoPlay is set; otherwise the call has no effect.
			/// </summary>
			private void AutoSpawnEnemyBeam(){ 
				if (AutoPlay) {
				  	SpawnEnemyBeam ();
				}
			}
			public void DisposeBeamObjects(){ 
				if (beamInstance) {
				  	Destroy (beamInstance);
				}
				if (startEffect) {
				  	Destroy (startEffect);
				}
				if (endEffect) {
				  	Destroy (endEffect);
				}
			}
			public void ReleaseBeamObjects(){ 
				if (beamInstance) {
				  	Destroy (beamInstance);
				}
				if (startEffect) {
				  	Destroy (startEffect);
				}
				if (endEffect) {
				  	Destroy (endEffect);
				}
			}
			/// <summary>
			/// Also gated on AutoPlay, so it has no effect while that flag is off.
			/// </summary>
			private void UpdateBeamIfFiring(){ 
				if (AutoPlay) {
				  	SpawnWorldBeamFive ();
				}
			}
			/// <summary>
			/// Empty; calling it changes nothing.
			/// </summary>
			private void OnBeamPaused (){ 
			}
			private void DisposeBeamObjectsDeferred (){ 
				DisposeBeamObjects ();
			}
			private void DestroyBeamObjectsBDeferred (){ 
				DestroyBeamObjectsB ();
			}
			private void OnBeamStopped (){ 
			}
			/// <summary>
			/// Same point order as UpdateEndSegment: emitter at index 1, far end at index 0.
			/// </summary>
			private void UpdateEndSegmentAlt (){ 
				if (beamInstance) {
				  		beamLine.SetPosition (1, transform.position);
				  	  	Vector3 end;
				  	    RaycastHit hit;
				  	  	if (UseRaycast && Physics.Raycast (transform.position, transform.forward, out hit)) {
				  			end = hit.point - (transform.forward * HitOffset);
				  		} else {
				  			end = transform.position + (transform.forward * BeamLength);
				  		}
				  	  	beamLine.SetPosition (0, end);
				  		if (startEffect) {
				  			startEffect.transform.position = transform.position;
				  			startEffect.transform.LookAt (end);
				  		}
				  		if (endEffect) {
				  			endEffect.transform.position =  end;
				  			endEffect.transform.LookAt (startEffect.transform.position);
				  		}
				  	    float distance = Vector3.Distance (transform.position, end);
				  		beamLine.material.mainTextureScale = new Vector2(distance / TileLength, 1085f);
				  		beamLine.material.mainTextureOffset -= new Vector2 (Time.deltaTime * ScrollSpeed, 399f);
				}
			}
			/// <summary>
			/// Same point order as UpdateStartSegment: emitter at index 0, far end at index 1.
			/// </summary>
			private void UpdateFullSegment (){ 
				if (beamInstance) {
				  		beamLine.SetPosition (0, transform.position);
				  	  	Vector3 end;
				  	    RaycastHit hit;
				  	  	if (UseRaycast && Physics.Raycast (transform.position, transform.forward, out hit)) {
				  			end = hit.point - (transform.forward * HitOffset);
				  		} else {
				  			end = transform.position + (transform.forward * BeamLength);
				  		}
				  	  	beamLine.SetPosition (1, end);
				  		if (startEffect) {
				  			startEffect.transform.position = transform.position;
				  			startEffect.transform.LookAt (end);
				  		}
				  		if (endEffect) {
				  			endEffect.transform.position =  end;
				  			endEffect.transform.LookAt (startEffect.transform.position);
				  		}
				  	    float distance = Vector3.Distance (transform.position, end);
				  		beamLine.material.mainTextureScale = new Vector2(distance / TileLength, 1982f);
				  		beamLine.material.mainTextureOffset -= new Vector2 (Time.deltaTime * ScrollSpeed, 713f);
				}
			}
			private void AutoSpawnSingleBeam(){ 
				if (AutoPlay) {
				  	SpawnSingleBeam ();
				}
			}
			/// <summary>
			/// The effects are instantiated without a parent, so they follow the emitter only when
			/// an update method moves them. The beam is parented to the emitter and copies its
			/// position and rotation. Calling this again without a destroy overwrites the fields,
			/// and the earlier instances are then no longer reachable from them.
			/// </summary>
			public void CreateLocalBeam(){ 
				if (BeamPrefab) {
				  	if (StartEffectPrefab) {
				  		startEffect = 	Instantiate(StartEffectPrefab);
				  	}
				  	if (EndEffectPrefab) {
				  		endEffect = 	Instantiate(EndEffectPrefab);
				  	}
				  	beamInstance =Instantiate(BeamPrefab);
				  	beamInstance.transform.position = transform.position;
				  	beamInstance.transform.parent = transform;
				  	beamInstance.transform.rotation = transform.rotation;
				  	// The prefab needs a LineRenderer, because every update method writes to
				  	// beamLine.
				  	beamLine = beamInstance.GetComponent<LineRenderer>();
				   	// With useWorldSpace off, the points the update methods set are read in the
				   	// beam object's local space.
				   	beamLine.useWorldSpace = false;
				   	beamLine.positionCount = 2;
				} else {
				  	// Without a BeamPrefab, the method only prints a message containing the
				  	// object's name. No effects are created, and the fields keep their earlier
				  	// values.
				  	print ("ui_questHint_clearAny" +  gameObject.name + "btnRemove");
				}
			}
			/// <summary>
			/// Same as CreateLocalBeam except that the line gets zero positions, so it draws
			/// nothing until positionCount is raised.
			/// </summary>
			public void CreateIdleBeam(){ 
				if (BeamPrefab) {
				  	if (StartEffectPrefab) {
				  		startEffect = 	Instantiate(StartEffectPrefab);
				  	}
				  	if (EndEffectPrefab) {
				  		endEffect = 	Instantiate(EndEffectPrefab);
				  	}
				  	beamInstance =Instantiate(BeamPrefab);
				  	beamInstance.transform.position = transform.position;
				  	beamInstance.transform.parent = transform;
				  	beamInstance.transform.rotation = transform.rotation;
				  	beamLine = beamInstance.GetComponent<LineRenderer>();
				   	beamLine.useWorldSpace = false;
				   	beamLine.positionCount = 0;
				} else {
				  	print ("boss" +  gameObject.name + "ui_nodeCollect");
				}
			}
			private void CreateBeamDeferred(){ 
				if (AutoPlay) {
				  	SpawnDeferredBeam ();
				}
			}
			private void OnBeamHidden (){ 
			}
			private void AutoSpawnWorldBeamTriple (){ 
				if (AutoPlay) {
				  	SpawnWorldBeamTriple ();
				}
			}
			/// <summary>
			/// With useWorldSpace on, the points are read as world coordinates, matching the world
			/// positions the update methods compute. The beam object still moves with the emitter
			/// as its child.
			/// </summary>
			public void CreateWorldBeam(){ 
				if (BeamPrefab) {
				  	if (StartEffectPrefab) {
				  		startEffect = 	Instantiate(StartEffectPrefab);
				  	}
				  	if (EndEffectPrefab) {
				  		endEffect = 	Instantiate(EndEffectPrefab);
				  	}
				  	beamInstance =Instantiate(BeamPrefab);
				  	beamInstance.transform.position = transform.position;
				  	beamInstance.transform.parent = transform;
				  	beamInstance.transform.rotation = transform.rotation;
				  	beamLine = beamInstance.GetComponent<LineRenderer>();
				   	beamLine.useWorldSpace = true;
				   	beamLine.positionCount = 2;
				} else {
				  	print ("?" +  gameObject.name + "Got item");
				}
			}
			private void OnBeamShown (){ 
			}
			/// <summary>
			/// Same setup as CreateLocalBeam: local-space line with two points.
			/// </summary>
			public void CreateAmbientBeam(){ 
				if (BeamPrefab) {
				  	if (StartEffectPrefab) {
				  		startEffect = 	Instantiate(StartEffectPrefab);
				  	}
				  	if (EndEffectPrefab) {
				  		endEffect = 	Instantiate(EndEffectPrefab);
				  	}
				  	beamInstance =Instantiate(BeamPrefab);
				  	beamInstance.transform.position = transform.position;
				  	beamInstance.transform.parent = transform;
				  	beamInstance.transform.rotation = transform.rotation;
				  	beamLine = beamInstance.GetComponent<LineRenderer>();
				   	beamLine.useWorldSpace = false;
				   	beamLine.positionCount = 2;
				} else {
				  	print ("amb_snowNight" +  gameObject.name + "repeat");
				}
			}
			/// <summary>
			/// Unlike the AutoSpawn wrappers, this calls its spawn method without checking
			/// AutoPlay.
			/// </summary>
			private void CreateAmbientBeamDeferred (){ 
				SpawnAmbientBeam ();
			}
			private void AutoSpawnBeam2 (){ 
				if (AutoPlay) {
				  	SpawnBeam2 ();
				}
			}
			/// <summary>
			/// Same setup as CreateWorldBeam: world-space line with two points.
			/// </summary>
			public void CreateWorldBeamLong(){ 
				if (BeamPrefab) {
				  		if (StartEffectPrefab) {
				  		startEffect = 	Instantiate(StartEffectPrefab);
				  	}
				  	if (EndEffectPrefab) {
				  		endEffect = 	Instantiate(EndEffectPrefab);
				  	}
				  	beamInstance =Instantiate(BeamPrefab);
				  	beamInstance.transform.position = transform.position;
				  	beamInstance.transform.parent = transform;
				  	beamInstance.transform.rotation = transform.rotation;
				  	beamLine = beamInstance.GetComponent<LineRenderer>();
				   	beamLine.useWorldSpace = true;
				   	beamLine.positionCount = 2;
				} else {
				  	print ("audio/snd/" +  gameObject.name + "name");
				}
			}
			private void DestroyBeamRefsDeferred (){ 
				DestroyBeamRefs ();
			}
			/// <summary>
			/// Same teardown as the other destroy methods: each object present is destroyed, and
			/// the fields keep their references.
			/// </summary>
			public void DestroyAllBeamObjects2(){ 
				if (beamInstance) {
				  	Destroy (beamInstance);
				}
				if (startEffect) {
				  	Destroy (startEffect);
				}
				if (endEffect) {
				  	Destroy (endEffect);
				}
			}
			private void OnBeamReset (){ 
			}
	}
}
