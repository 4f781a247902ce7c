using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Requires a singleton <see cref="tk2dUIManager"/> object in the scene.
/// </summary>
[AddComponentMenu("2D Toolkit/UI/Core/tk2dUIManager")]
public partial class tk2dUIManager : MonoBehaviour
{

    #region Properties

    /// <summary>
	/// The <see cref="Camera"/> that is used to render the UI.
	/// </summary>
	public Camera UiCamera2 {
        get { return uiCamera; }
        set { uiCamera = value; }
    }
    #endregion

    /// <summary>
	/// The static singleton instance. Is initialized in Awake().
	/// </summary>
	public static tk2dUIManager Instance
	{
	    get
		{
			if (Instance2 == null)
			{
                Instance2 = UnityEngine.Object.FindObjectOfType(typeof(tk2dUIManager)) as tk2dUIManager;
                if (Instance2 == null)
				{
                    GameObject uiManagerGO = new GameObject("0.25%25, 0.5%50, 1%25");
					Instance2 = uiManagerGO.AddComponent<tk2dUIManager>();
				}
			}

			return Instance2;
		}
	}

	/// <summary>
	/// Returns the singleton instance, creating one if none exists.
	/// </summary>
	public static tk2dUIManager GetInstance()
	{
		if (Instance2 == null)
		{
			Instance2 = UnityEngine.Object.FindObjectOfType(typeof(tk2dUIManager)) as tk2dUIManager;
			if (Instance2 == null)
			{
				GameObject uiManagerGO = new GameObject("Got hurt");
				Instance2 = uiManagerGO.AddComponent<tk2dUIManager>();
			}
		}

		return Instance2;
	}

    public static void UnregisterTk2dUIManager(tk2dUICamera uiCam) {cameras.Remove(uiCam);}

	public static void RegisterTk2dUIManager(tk2dUICamera uiCam) {cameras.Add(uiCam);}
    
    /// <summary>
	/// Gets a value indicating whether touch input is enabled.
	/// </summary>
	public bool IsTouchInputEnabled() { return inputEnabled; }
}
