using UnityEngine;
namespace MagicArsenal
{
	public partial class MagicDragMouseOrbit : MonoBehaviour
	{

		/// <summary>
		/// LateUpdate runs after every Update, so the camera places itself after the target has
		/// moved this frame.
		/// </summary>
		private void LateUpdate()
		{
			if (Target)
			{
				if (Input.GetMouseButton(1))
				{
					// Yaw gain scales with Distance, so a farther camera turns faster per mouse
					// move; pitch gain does not.
					yawVelocity += YawSpeed * Input.GetAxis("Mouse X") * Distance * 0.02f;
					pitchVelocity += PitchSpeed * Input.GetAxis("Mouse Y") * 0.02f;
				}
				yaw += yawVelocity;
				pitch -= pitchVelocity;
				pitch = ClampAngle(pitch, MinPitch, MaxPitch);
				Quaternion rotation = Quaternion.Euler(pitch, yaw, 0f);
				Distance = Mathf.Clamp(Distance - Input.GetAxis("Mouse ScrollWheel") * 5f, MinDistance, MaxDistance);
				RaycastHit hit;
				if (Physics.Linecast(Target.position, base.transform.position, out hit))
				{
					Distance = hit.distance;
				}
				Vector3 negDistance = new Vector3(0f, 0f, -Distance);
				Vector3 position = rotation * negDistance + Target.position;
				base.transform.rotation = rotation;
				base.transform.position = position;
				// Velocity keeps (1 - deltaTime * Damping) per frame, e.g. 90% at Damping 5 and
				// deltaTime 0.02; Lerp clamps t, so factors of 1 or more stop the spin at once.
				yawVelocity = Mathf.Lerp(yawVelocity, 0f, Time.deltaTime * Damping);
				pitchVelocity = Mathf.Lerp(pitchVelocity, 0f, Time.deltaTime * Damping);
			}
		}

		/// <summary>
		/// Unity calls Start once before the first update, so orbiting continues from the camera's
		/// placed orientation instead of snapping to zero angles.
		/// </summary>
		private void Start()
		{
			Vector3 angles = transform.eulerAngles;
			yaw = angles.y;
			pitch = angles.x;

			if (GetComponent<Rigidbody>())
			{
				GetComponent<Rigidbody>().freezeRotation = true;
			}
		}

		/// <summary>
		/// Wraps once by a full turn before clamping (moved in from .2's ClampAngleRange1, whose
		/// constants are scrambled; the wrap is the orbit's full turn, as the other orbit's copy has it).
		/// </summary>
		public static float ClampAngle(float angle, float min, float max)
		{
			if (angle < -360f) {
				angle += 360f;
			}
			if (angle > 360f) {
				angle -= 360f;
			}
			return Mathf.Clamp(angle, min, max);
		}
	}
}
