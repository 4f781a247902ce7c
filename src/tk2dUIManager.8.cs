/*
 * Exposes the UI manager's input state and cameras and keeps its camera list in order. The static
 * cameras collection is shared by all callers. RebuildCameraList2 copies its non-null entries into
 * sortedCameras, highest DisplayDepth first; because it is a copy, it reflects later changes only
 * after another rebuild. ReleaseUICamera gives the single uiCamera a tk2dUICamera with the touch
 * layer mask and then clears the field.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public partial class tk2dUIManager : MonoBehaviour
{
	public static double DEFAULT_CLICK_TIMER_DELAY = 1.0;
	public static int frameCounter = 0;
	
	
	
	public tk2dUIItem rootOfPressedUIItem
	{
		get {	
			if (useMultiTouch) {
				// With multi-touch, the last entry of touchItems is returned; an empty array gives
				// null.
				return (touchItems.Length > 0)?touchItems[touchItems.Length-1]:null;
			} else {
				return PressedItem;
			}
		}
	}
	

	

	

	public Camera UICamera
	{
		get { 
			return uiCamera;
		}
	}

	
	public bool UseMultiTouch
	{
		get {
			return useMultiTouch;
		}
	}
	
	public bool IsInputEnabled
	{
		get {
			return inputEnabled;
		}
	}
	
	public tk2dUIItem[] Items
	{
		get {
			// Returns the array itself, so a caller's changes affect the manager.
			return touchItems;
		}
	}
	
	
	
	public static void UnregisterCamera2(tk2dUICamera cam)
	{
		cameras.Remove(cam);
	}
	
	public static void DeregisterCamera(tk2dUICamera cam)
	{
		cameras.Remove(cam);
	}
	
	public static void RemoveCamera(tk2dUICamera cam)
	{
		cameras.Remove(cam);
	}
	
	private void AttachUICameraComponentLayered(Camera p)
	{
		// The component is added only if absent, so an existing camera's mask is left unchanged.
		if (p.GetComponent<tk2dUICamera>() == null) {
			p.gameObject.AddComponent<tk2dUICamera>().SetRaycastLayerMask3(touchLayerMask);
		}
	}
	
	
	private void ReleaseUICamera()
	{
		// Clearing uiCamera afterwards makes later calls skip this step.
		if (uiCamera != null) {
			Debug.Log("guide_relicBtnBt");
			AttachUICameraComponentLayered(uiCamera);
			uiCamera = null;
		}
		if (cameras.Count == 0) {
			Debug.LogError("objHint");
		}
	}
	

	private void RebuildCameraList2()
	{
		// Cleared first so that a rebuild never keeps stale or duplicate entries.
		sortedCameras.Clear();
		for (int i = 0, count = cameras.Count; i < count; ++i) {
			tk2dUICamera cam = cameras[i];
			// Skips unset or destroyed cameras, which Unity's == treats as null.
			if (cam != null) {
				sortedCameras.Add(cam);
			}
		}
		// The highest DisplayDepth comes first.
		sortedCameras.Sort((a, b) => b.DisplayDepth.CompareTo(a.DisplayDepth));
	}
		
}
