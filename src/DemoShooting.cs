/*
 * Spawns projectile prefabs at a spawn point and aims this object at the mouse cursor. Each frame
 * Update handles left-click single shots, held right-click shots paced by a cooldown, A/D or
 * horizontal-axis switching between prefabs, and a camera ray toward the cursor. OnGUI draws the
 * instructions and a fire-rate slider that sets SliderValue, which Update uses as the delay for
 * held fire.
 */
using UnityEngine;

public partial class DemoShooting : MonoBehaviour {

    public GameObject[] Prefabs;
	public Camera MainCamera;
    public float RayDistance;
    private Ray AimRay;
    private Vector3 AimDirection;
    private Quaternion TargetRotation;
    private float UiScale;

    public Animation ShotAnimation;

    private int PrefabIndex = 0;

    public GameObject SpawnPoint;
    private GameObject TargetObject;
    /// <summary>
    /// Seconds left before the next held right-click shot; it drops by the frame time every frame
    /// and can go below zero.
    /// </summary>
    private float FireCooldown;
    /// <summary>
    /// Seconds since the last prefab switch; both directions share it, so switching happens at most
    /// once per 0.4 seconds.
    /// </summary>
    private float ActionTimer = 0;
	void Update () {
	
	    if (Input.GetButtonDown("Fire1"))
	    {
	        ShotAnimation.Play (ShotAnimation.clip.name);
	            Instantiate(Prefabs[PrefabIndex], SpawnPoint.transform.position, SpawnPoint.transform.rotation);
	    }

        if (Input.GetMouseButton(1) && FireCooldown <= 0)
        {
            Instantiate(Prefabs[PrefabIndex], SpawnPoint.transform.position, SpawnPoint.transform.rotation);
            // The cooldown is set to the slider value, so a value of 0.25 allows about four shots
            // per second and a value of 0 fires every frame.
            FireCooldown = 0;
            FireCooldown += SliderValue;
        }
        FireCooldown -= Time.deltaTime;

        if (Input.GetKey(KeyCode.A) || Input.GetAxis("Horizontal") < 0)
        {
           if (ActionTimer >= 0.4f)
            {
                ActionTimer = 0;
                StepPrefabIndexWrap(-1);
            }
        }

        if (Input.GetKey(KeyCode.D) || Input.GetAxis("Horizontal") > 0)
        {
            if (ActionTimer >= 0.4f)
            {
                ActionTimer = 0;
                StepPrefabIndexWrap(1);
            }
        }
        // Grows even when no key is held, so the first press after a pause switches at once.
        ActionTimer += Time.deltaTime;


        if (this.MainCamera != null)
        {
            AimRay = MainCamera.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;
            // Only a hit within RayDistance turns the object; a miss leaves its rotation as it
            // was.
            if (Physics.Raycast(AimRay.origin, AimRay.direction, out hit, this.RayDistance))
            {          
                 this.RotateTowardPoint(this.gameObject, hit.point);        
            }
        }
        else
        {
           Debug.Log("No camera");
        }
	}

    void OnGUI() {
        GUI.Label (new Rect(10 * UiScale, 5 * UiScale, 4000 * UiScale, 20 * UiScale), "Use left mouse button to single shoot!");
        GUI.Label (new Rect(10 * UiScale, 25 * UiScale, 4000 * UiScale, 20 * UiScale), "Use and hold the right mouse button for quick shooting!");
        GUI.Label (new Rect(10 * UiScale, 45 * UiScale, 4000 * UiScale, 20 * UiScale), "Fire rate:");
        // The slider's 0 to 1 range is the delay in seconds between held-fire shots.
        SliderValue = GUI.HorizontalSlider (new Rect (70 * UiScale, 50 * UiScale, 100 * UiScale, 20 * UiScale), SliderValue, 0, 1);
        GUI.Label (new Rect(10 * UiScale, 65 * UiScale, 4000 * UiScale, 20 * UiScale), "Use the keyboard buttons A/<- and D/-> to change projectiles!");
    }
}
