/*
 * Makes a camera a UI raycast source. On enable it checks for a Camera, and for an orthographic
 * one if Physics2D is chosen, then registers with tk2dUIManager; disabling unregisters it.
 */
using UnityEngine;

[AddComponentMenu("2D Toolkit/UI/Core/tk2dUICamera")]
public class tk2dUICamera : MonoBehaviour
{
	public enum PhysicsType
	{
		Physics3D,
		Physics2D
	}

	[SerializeField]
	private PhysicsType raycastType;

	[SerializeField]
	private LayerMask raycastLayerMask = -1;

	public PhysicsType RaycastType
	{
		get
		{
			return raycastType;
		}
	}

	public Camera CameraComponent
	{
		get
		{
			return GetComponent<Camera>();
		}
	}

	public LayerMask FilteredMask
	{
		get
		{
			// Bitwise AND keeps only layers that are both in the raycast mask and drawn by the
			// camera. The default -1 sets every bit, so the culling mask alone decides.
			return raycastLayerMask & GetComponent<Camera>().cullingMask;
		}
	}

	private void OnEnable()
	{
		if (GetComponent<Camera>() == null)
		{
			Debug.LogError((object)"tk2dUICamera should only be attached to a camera.");
			base.enabled = false;
		}
		else if (!GetComponent<Camera>().orthographic && raycastType == PhysicsType.Physics2D)
		{
			Debug.LogError((object)"tk2dUICamera - Physics2D raycast only works with orthographic cameras.");
			base.enabled = false;
		}
		else
		{
			tk2dUIManager.RegisterCamera(this);
		}
	}

	public void AssignRaycastLayerMask(LayerMask mask)
	{
		raycastLayerMask = mask;
	}

	private void OnDisable()
	{
		tk2dUIManager.UnregisterCamera(this);
	}
}
