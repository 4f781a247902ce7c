/*
 * Orbits this object around Target's position about the world up axis each frame while the shared
 * static flag is true.
 */
using UnityEngine;

public class CFX_Demo_RotateCamera : MonoBehaviour
{
	public Transform Target;

	public float RotationSpeed = 30f;

	private void Update()
	{
		if (RotationEnabled)
		{
			// Scaling by deltaTime makes RotationSpeed degrees per second, so 30 completes one
			// orbit in 12 seconds.
			base.transform.RotateAround(Target.position, Vector3.up, RotationSpeed * Time.deltaTime);
		}
	}

	/// <summary>
	/// Static, so one assignment pauses or resumes every instance at once.
	/// </summary>
	public static bool RotationEnabled = true;
}
