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
		// Euler y is yaw, x is pitch.
		yaw = angles.y;
		pitch = angles.x;
		if (GetComponent<Rigidbody>())
		{
			// Physics must not rotate the camera; only orbit angles should.
			GetComponent<Rigidbody>().freezeRotation = true;
		}
	}
}

}
