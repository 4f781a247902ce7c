/*
 * Keeps one line-rendered beam with optional effect objects at its two ends, all stored in
 * beamInstance, beamLine, startEffect and endEffect. Spawn methods instantiate the prefabs into
 * those fields. Update methods then stretch the beam from this transform along its forward axis,
 * stopping at a raycast hit or at BeamLength. Destroy methods remove the three objects, and the
 * IfActive methods spawn only while AutoPlay is true.
 */
using UnityEngine;

namespace MagicArsenal
{
    public partial class MagicBeamStatic : MonoBehaviour
    {

		/// <summary>
		/// A Unity object tests false when unassigned or already destroyed, so calling this twice
		/// or before any spawn does nothing. The fields still hold their references afterwards.
		/// </summary>
		public void DestroyInstances()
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
		/// Each call that passes the AutoPlay check creates new objects and overwrites the stored
		/// references.
		/// </summary>
		void UpdateIfActive()
		{
			if (AutoPlay)
			{
				SpawnTauntBeam();
			}
		}

		void PulseIfActive()
		{
			if (AutoPlay)
			{
				SpawnWallBeam2();
			}
		}

		/// <summary>
		/// Needs a prior spawn so beamLine is set; the beamInstance check makes it a no-op before
		/// that or once the beam is destroyed.
		/// </summary>
		void UpdateBeam()
		{
			if (beamInstance)
			{
				beamLine.SetPosition(0, this.transform.position);
				Vector3 vector;
				RaycastHit raycastHit;
				// With UseRaycast off, or when the unlimited-length ray hits nothing, the beam
				// uses its fixed BeamLength.
				if (UseRaycast && Physics.Raycast(this.transform.position, this.transform.forward, out raycastHit))
				{
					// Pulling back by HitOffset keeps the end just short of the surface: origin
					// (0,0,0), forward (0,0,1), a hit at z 10 and HitOffset 0.5 give an end at z
					// 9.5.
					vector = raycastHit.point - this.transform.forward * HitOffset;
				}
				else
				{
					vector = this.transform.position + this.transform.forward * BeamLength;
				}
				beamLine.SetPosition(1, vector);
				if (startEffect)
				{
					startEffect.transform.position = this.transform.position;
					// The start effect faces along the beam and the end effect faces back toward
					// the origin.
					startEffect.transform.LookAt(vector);
				}
				if (endEffect)
				{
					endEffect.transform.position = vector;
					endEffect.transform.LookAt(this.transform.position);
				}
				// Tiling follows length: the 9.5-unit beam above with TileLength 2 repeats the
				// texture 4.75 times along x, so tile size stays constant as the beam stretches.
				float num = Vector3.Distance(this.transform.position, vector);
				beamLine.material.mainTextureScale = new Vector2(num / TileLength, 281f);
				// Subtracting on every call scrolls the texture; at one call per frame the x
				// offset moves ScrollSpeed units per second.
				beamLine.material.mainTextureOffset -= new Vector2(Time.deltaTime * ScrollSpeed, 764f);
			}
		}

		void ProcessIfActive()
		{
			if (AutoPlay)
			{
				SpawnWorldBeam();
			}
		}

		void DeferAllClears()
		{
			DestroyBeamHandles();
		}

		void StepIfActive()
		{
			if (AutoPlay)
			{
				SpawnSplashBeam();
			}
		}

		public void RemoveBeams()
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

		void QueueSpawnBeam()
		{
			DestroyBeamObjectsB();
		}

		void SpawnIfActive()
		{
			if (AutoPlay)
			{
				SpawnSingleBeam();
			}
		}

		void UpdateBeamFromOrigin()
		{
			if (beamInstance)
			{
				beamLine.SetPosition(0, this.transform.position);
				Vector3 vector;
				RaycastHit raycastHit;
				if (UseRaycast && Physics.Raycast(this.transform.position, this.transform.forward, out raycastHit))
				{
					vector = raycastHit.point - this.transform.forward * HitOffset;
				}
				else
				{
					vector = this.transform.position + this.transform.forward * BeamLength;
				}
				beamLine.SetPosition(1, vector);
				if (startEffect)
				{
					startEffect.transform.position = this.transform.position;
					startEffect.transform.LookAt(vector);
				}
				if (endEffect)
				{
					endEffect.transform.position = vector;
					endEffect.transform.LookAt(this.transform.position);
				}
				float num = Vector3.Distance(this.transform.position, vector);
				beamLine.material.mainTextureScale = new Vector2(num / TileLength, 904f);
				beamLine.material.mainTextureOffset -= new Vector2(Time.deltaTime * ScrollSpeed, 1453f);
			}
		}

		void QueueSpawnSplash()
		{
			SpawnQueuedSplash();
		}

		public void SpawnBeam2()
		{
			// Without a BeamPrefab nothing is created and a message with the object's name is
			// printed; each effect prefab is optional.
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
				beamInstance.transform.position = this.transform.position;
				// Parenting after copying position and rotation makes the beam object follow the
				// emitter.
				beamInstance.transform.parent = this.transform;
				beamInstance.transform.rotation = this.transform.rotation;
				beamLine = beamInstance.GetComponent<LineRenderer>();
				// World-space points let the update methods write world positions directly
				// whatever the parent's transform; the two points match indices 0 and 1.
				beamLine.useWorldSpace = true;
				beamLine.positionCount = 2;
				return;
			}
			print("audio/cv/" + this.gameObject.name + "matchAll");
		}

		void UpdateBeamFromTarget()
		{
			if (beamInstance)
			{
				// Here index 1 is the origin and index 0 the far end, so the line runs in reverse,
				// while the effects are placed as in UpdateBeam.
				beamLine.SetPosition(1, this.transform.position);
				Vector3 vector;
				RaycastHit raycastHit;
				if (UseRaycast && Physics.Raycast(this.transform.position, this.transform.forward, out raycastHit))
				{
					vector = raycastHit.point - this.transform.forward * HitOffset;
				}
				else
				{
					vector = this.transform.position + this.transform.forward * BeamLength;
				}
				beamLine.SetPosition(0, vector);
				if (startEffect)
				{
					startEffect.transform.position = this.transform.position;
					startEffect.transform.LookAt(vector);
				}
				if (endEffect)
				{
					endEffect.transform.position = vector;
					endEffect.transform.LookAt(this.transform.position);
				}
				float num = Vector3.Distance(this.transform.position, vector);
				beamLine.material.mainTextureScale = new Vector2(num / TileLength, 374f);
				beamLine.material.mainTextureOffset -= new Vector2(Time.deltaTime * ScrollSpeed, 1574f);
			}
		}

		public void SpawnSplashBeam()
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
				beamInstance.transform.position = this.transform.position;
				beamInstance.transform.parent = this.transform;
				beamInstance.transform.rotation = this.transform.rotation;
				beamLine = beamInstance.GetComponent<LineRenderer>();
				beamLine.useWorldSpace = true;
				beamLine.positionCount = 2;
				return;
			}
			print("atk" + this.gameObject.name + "Splash");
		}

		public void DeleteBeams()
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

		public void ClearInstances()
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

		public void DisposeBeams()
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

		public void SpawnAllyBeam()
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
				beamInstance.transform.position = this.transform.position;
				beamInstance.transform.parent = this.transform;
				beamInstance.transform.rotation = this.transform.rotation;
				beamLine = beamInstance.GetComponent<LineRenderer>();
				beamLine.useWorldSpace = true;
				beamLine.positionCount = 2;
				return;
			}
			print("isAlly" + this.gameObject.name + " ");
		}
    }
}
