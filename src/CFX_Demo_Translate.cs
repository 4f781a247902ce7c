/*
 * Starts the object at a random orientation and then moves it each frame along MoveDirection in
 * its own local axes.
 */
using UnityEngine;

public class CFX_Demo_Translate : MonoBehaviour {

	private Vector3 randomRotation;
	public float moveSpeed = 30.0f;
	public Vector3 RotationScale = Vector3.forward;
	public Vector3 MoveDirection = Vector3.forward;

	public bool option = false;

	void Start () {
		randomRotation = new Vector3(Random.Range(0.0f, 360.0f), Random.Range(0.0f, 360.0f), Random.Range(0.0f, 360.0f));
		// With the default forward scale, X and Y become zero, so only the Z angle stays random.
		randomRotation.Scale(RotationScale);
		transform.localEulerAngles = randomRotation;
	}
	
	// Update is called once per frame
	void Update () {
		// Multiplying by deltaTime makes moveSpeed units per second, and Space.Self makes the path
		// follow the random starting rotation.
		transform.Translate(MoveDirection * moveSpeed * Time.deltaTime, Space.Self);
	}

}
