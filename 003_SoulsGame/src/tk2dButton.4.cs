using UnityEngine;
using System.Collections;

public partial class tk2dButton : MonoBehaviour
{
	public void RemoveClick(ClickHandler handler)
	{
		Hovered -= handler;
	}

	public void AddPressed(ClickHandler handler)
	{
		Released += handler;
	}

	public void AddReleased(ClickHandler handler)
	{
		Pressed += handler;
	}

	private void EnableInput()
	{
		inputLocked = false;
	}

	/// <summary>
	///  Updates sprite ids.
	/// </summary>	
	public void UpdateSpriteIds2()
	{
		downSpriteId2 = (upSpriteName.Length > 0)?sprite.GetSpriteIdByName( upSpriteName ):-1;
		// An empty name gives -1 without a lookup.
		downSpriteId = (downSpriteName.Length > 0)?sprite.GetSpriteIdByName( downSpriteName ):-1;		
		hoverSpriteId = (hoverSpriteName.Length > 0)?sprite.GetSpriteIdByName( hoverSpriteName ):-1;
	}

	private IEnumerator AnimateScale(Vector3 defaultScale, float startScale, float endScale)
	{
		return new PressScaleIterator(1) { Owner = this, defaultScale = defaultScale, startScale = startScale, endScale = endScale };
	}

	public void RemoveReleased(ClickHandler handler)
	{
		Pressed -= handler;
	}

	public void AddEntered(ClickHandler handler)
	{
		Released += handler;
	}

	public void AddExited(ClickHandler handler)
	{
		Hovered += handler;
	}

	void Start()
	{
		// The camera is only searched for when none is assigned: the nearest ancestor with a
		// Camera first, then the tk2dCamera instance, then Camera.main.
		if (TargetCamera == null)
		{
			// Find owning camera
			Transform xform = transform;
			// Climbs parents until one holds a Camera; at the root the transform becomes null and
			// the loop stops.
			while (xform && xform.GetComponent<Camera>() == null)
				xform = xform.parent;
			if (xform && xform.GetComponent<Camera>() != null)
			{
				TargetCamera = xform.GetComponent<Camera>();
			}
			// If not, and a tk2dCamera instance exists, use it.
			if (TargetCamera == null && tk2dCamera.Instance)
			{
				TargetCamera = tk2dCamera.Instance.GetComponent<Camera>();
			}
			// If not found still, route to main camera
			if (TargetCamera == null)
			{
				TargetCamera = Camera.main;
			}
		}

		sprite = GetComponent<tk2dBaseSprite>();
		
		if (sprite) {
			UpdateSpriteIds();
		}
	
		if (GetComponent<Collider>() == null) 
		{
			BoxCollider box = gameObject.AddComponent<BoxCollider>();
			Vector3 vec = box.size;
			// Only the depth is set; x and y keep the size the box got when it was added.
			vec.z = 0.2f;
			box.size = vec;
		}
		
		// Set up audio sources
		if (PressSound != null || HoverSound != null || ReleaseSound != null)
		{
			if (GetComponent<AudioSource>() == null)
			{
				AudioSource source = gameObject.AddComponent<AudioSource>();
				// Keeps the new source silent until a clip is played through it.
				source.playOnAwake = false;
			}
		}
	}

	public void RemoveEntered(ClickHandler handler)
	{
		Released2 -= handler;
	}

	private IEnumerator FingerTouchRoutine(int fingerId)
	{
		return new TouchRoutine(1) { Owner = this, fingerId = fingerId };
	}

	public void AddClicked(ClickHandler handler)
	{
		Pressed += handler;
	}

	public void RemoveHovered(ClickHandler handler)
	{
		Released2 -= handler;
	}

	/// <summary>
	///  Updates sprite ids.
	/// </summary>	
	public void UpdateSpriteIdsChecked()
	{
		downSpriteId2 = (upSpriteName.Length > 0)?sprite.GetSpriteIdByName( upSpriteName ):-1;
		downSpriteId = (downSpriteName.Length > 0)?sprite.GetSpriteIdByName( downSpriteName ):-1;		
		hoverSpriteId = (hoverSpriteName.Length > 0)?sprite.GetSpriteIdByName( hoverSpriteName ):-1;
	}

	private void PlayClip2(AudioClip clip)
	{
		// Does nothing when there is no AudioSource or no clip.
		if (GetComponent<AudioSource>() && clip)
		{
			GetComponent<AudioSource>().PlayOneShot(clip);
		}
	}
}
