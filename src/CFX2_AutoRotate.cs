/*
 * Spins this object continuously at RotationSpeed degrees per second per axis.
 */
using UnityEngine;

public class CFX2_AutoRotate : MonoBehaviour
{
	public Vector3 RotationSpeed = new Vector3(0f, 40f, 0f);

	private void Update()
	{
		// Scaling by deltaTime keeps the spin independent of frame rate.
		base.transform.Rotate(this.RotationSpeed * Time.deltaTime);
	}
}
