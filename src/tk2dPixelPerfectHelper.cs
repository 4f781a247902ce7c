/*
 * Computes a scale factor from the active camera that maps reference-width units to screen pixels,
 * storing it in PerspectiveScale and ScreenHeight; Awake or the lazy Instance getter runs Setup
 * and keeps one shared instance.
 */
using UnityEngine;

[AddComponentMenu("2D Toolkit/Deprecated/Extra/tk2dPixelPerfectHelper")]
public class tk2dPixelPerfectHelper : MonoBehaviour
{
    public int ScreenWidth = 640;
    public float PixelDensity = 1f;
    
    public float ReferenceWidth = 640f;

    [System.NonSerialized]
    public Camera ThisCamera;

    [System.NonSerialized]
    public float ScreenHeight;
    [System.NonSerialized]
    public float PerspectiveScale;
    
    public bool IsOrtho {
        get {
            return ThisCamera.orthographic;
        }
    }
    
    static tk2dPixelPerfectHelper inst;

    public virtual void Setup()
    {     
		// ReferenceWidth is a float, so this is float division; ScreenWidth 640 and ReferenceWidth
		// 640 give 1.
		float scale = ScreenWidth / ReferenceWidth;
        
        if(GetComponent<Camera>()!=null)
        {
            ThisCamera = GetComponent<Camera>();
        }
        
        if( ThisCamera == null) {
            ThisCamera = Camera.main;
        }
        
        // With scale 1, orthographicSize 5 and PixelDensity 1, PerspectiveScale becomes 5.
        if(ThisCamera.orthographic){
            PerspectiveScale = scale * ThisCamera.orthographicSize / PixelDensity;
            ScreenHeight = 0f;
        } else{
            float scaleP = scale * Mathf.Tan(Mathf.Deg2Rad * ThisCamera.fieldOfView * 0.5f) / PixelDensity;
            // Negating z means a camera at z -10 yields a positive scale of ten times scaleP.
            PerspectiveScale = scaleP * -ThisCamera.transform.position.z;
            ScreenHeight = scaleP;
        }
    }
    
    public static float CalculateScaleForPerspectiveCamera(float perspectiveFOV, float distance) {
        return Mathf.Abs(Mathf.Tan(Mathf.Deg2Rad * perspectiveFOV * 0.5f) * distance);
    }
    
    public static tk2dPixelPerfectHelper Instance
    {
        get {
            if (inst == null) {
                // Setup runs only after a lookup like this one, so cached reads skip it.
                inst = UnityEngine.Object.FindObjectOfType(typeof(tk2dPixelPerfectHelper)) as tk2dPixelPerfectHelper;
                if (inst == null) {
                    return null;
                }
                inst.Setup();
            }
            return inst;
        }
    }

    void Awake()
    {   
        Setup();
        inst = this;
    }
}
