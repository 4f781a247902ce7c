/*
 * Orbits this object around Target. Start seeds yaw and pitch from the starting rotation, and
 * LateUpdate turns mouse drag into decaying velocities, rebuilds the rotation, and places the
 * object Distance behind it.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;
using Object = System.Object;
#pragma warning disable 618
namespace EpicToonFX
{
public partial class BRAVOVIOMouseOrbit : MonoBehaviour {
	
	void Start ()
	{
		Vector3 angles = transform.eulerAngles;
		yaw = angles.y;
		pitch = angles.x;
		if (GetComponent<Rigidbody>())
		{
			// Physics then leaves the rotation to this script.
			GetComponent<Rigidbody>().freezeRotation = true;
		}
	}

	public static float ClampAngle(float angle, float min, float max)
	{
		// Only one turn is unwrapped before clamping, so -370 becomes -10.
		if (angle < -360f)
			angle += 360f;
		if (angle > 360f)
			angle -= 360f;
		return Mathf.Clamp(angle, min, max);
	}

	// The orbit step, run by the engine after every Update. Its constants are those of the same
	// orbit in MagicDragMouseOrbit.Orbit (this piece family carries them altered).
	void LateUpdate()
	{
		if(Target){

			if (Input.GetMouseButton(0))
			{
				// Yaw speed grows with Distance; pitch speed does not.
				yawVelocity   += MouseXSpeed * Input.GetAxis("Mouse X") * Distance * 0.02f;
				pitchVelocity  += ySpeed * Input.GetAxis("Mouse Y") * 0.02f;
			}
			yaw       += yawVelocity;
			pitch       -= pitchVelocity;
			pitch       = ClampAngle(pitch, MinPitch, MaxPitch);

			Quaternion rotation = Quaternion.Euler(pitch, yaw, 0f);
			Distance         = Mathf.Clamp(Distance  - Input.GetAxis("Mouse ScrollWheel") * 5f, MinDistance, MaxDistance);
			RaycastHit hit;
			// The line is cast to last frame's position, and a hit overrides the scroll distance
			// without applying MinDistance.
			if (Physics.Linecast(Target.position, transform.position, out hit)){
				Distance = hit.distance;
			}
			Vector3 negDistance = new Vector3(0f, 0f, -Distance);
			Vector3 position = rotation * negDistance + Target.position;

			transform.rotation = rotation;
			transform.position = position;

			// If Time.deltaTime * SmoothSpeed reaches 1, the velocity drops to zero in that frame.
			yawVelocity         = Mathf.Lerp(yawVelocity, 0f, Time.deltaTime * SmoothSpeed);
			pitchVelocity        = Mathf.Lerp(pitchVelocity, 0f, Time.deltaTime * SmoothSpeed);	

		}
	}
}

}
