/*
 * Moves the object each frame along a direction chosen once at start, with optional gravity drift.
 */
using UnityEngine;

public class CFX_Demo_RandomDirectionTranslate : MonoBehaviour {
	public float Speed = 30;
	public bool UseGravity = false;
	public Vector3 DirectionOffset = Vector3.zero;
	public Vector3 AxisScale = Vector3.forward;

	Vector3 moveVector;
	
	void Start () {
		// All components are non-negative, so the direction stays in the positive octant; the
		// default AxisScale keeps only z.
		moveVector = new Vector3(Random.Range(0f, 360f), Random.Range(0f, 360f), Random.Range(0f, 360f)).normalized;
		moveVector.Scale(AxisScale);
		moveVector += DirectionOffset;
	}
	
	void Update () {
		transform.Translate(moveVector * Speed * Time.deltaTime);
		
		// Gravity is a fixed shift per frame, not accumulated acceleration.
		if (UseGravity)
			transform.Translate(Physics.gravity * Time.deltaTime);
	}
}
