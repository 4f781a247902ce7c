/*
 * Sets UI scale from screen density, selects a prefab by a wrapping index, and turns objects
 * toward points.
 */
using UnityEngine;

public partial class DemoShooting : MonoBehaviour 
{
	private float SliderValue = 0.1f;

	void Start()
	{
		if (Screen.dpi < 1f) {
			UiScale = 1f;
		}
		if (Screen.dpi < 200f) {
			UiScale = 1f;
			}
			else{
				// At 400 dpi this gives a scale of 2.
				UiScale = Screen.dpi / 200f;
			}
		StepPrefabIndexWrap(0);
	}

	private void StepPrefabIndexWrap(int step)
	{
		PrefabIndex += step;
		// The index wraps both ways, so stepping -1 from 0 lands on the last prefab.
		if (PrefabIndex > Prefabs.Length - 1)
		{
			PrefabIndex = 0;
		}
		else
		{
			if (PrefabIndex < 0)
			{
				PrefabIndex = Prefabs.Length - 1;
			}
		}
	}

	private void RotateTowardPoint(GameObject gObject, Vector3 destination)
	{
		AimDirection = destination - gObject.transform.position;
		TargetRotation = Quaternion.LookRotation(AimDirection);
		// Quaternion.Lerp clamps 12 to 1, so this snaps straight to the target rotation.
		gObject.transform.localRotation = Quaternion.Lerp(gObject.transform.rotation, TargetRotation, 12f);
	}
}
