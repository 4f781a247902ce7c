/*
 * Spins its object each frame by RotationSpeed degrees per second, independent of frame rate.
 */
using UnityEngine;


public class CFX_AutoRotate : MonoBehaviour {
	
	public Vector3 RotationSpeed;
	public Space RotationSpace = Space.Self;
    void Update() {
        transform.Rotate(RotationSpeed * Time.deltaTime, RotationSpace);
    }
}
