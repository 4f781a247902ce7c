/*
 * Handles a demo shooter's per-frame input, its immediate-mode GUI labels and a DPI-based UI
 * scale. The Draw methods place labels whose rectangles are multiplied by UiScale, and each draws
 * a horizontal slider that writes SliderValue. The input handlers add SliderValue to the fire
 * cooldown, so the slider lengthens the delay between held-button shots. Each input handler spawns
 * Prefabs[PrefabIndex] at SpawnPoint, gates shots and prefab switching with FireCooldown and
 * ActionTimer as they change by Time.deltaTime, and turns this object toward the point under the
 * mouse. The DPI methods set UiScale and then call a prefab-index step with zero.
 */
using UnityEngine;
using DG;
using DG.Tweening;
public partial class DemoShooting : MonoBehaviour
{
    private void DrawCameraLabels()
    {
		// Every rectangle coordinate is scaled by UiScale, so the layout grows or shrinks with the
		// value chosen by the DPI methods.
		GUI.Label(new Rect(750f * UiScale, 1614f * UiScale, 985f * UiScale, 1927f * UiScale), "tk2dUICamera should only be attached to a camera.");
		GUI.Label(new Rect(1871f * UiScale, 732f * UiScale, 795f * UiScale, 63f * UiScale), "移除据点");
		GUI.Label(new Rect(1138f * UiScale, 666f * UiScale, 1377f * UiScale, 848f * UiScale), "tex/fx/");
        // The slider's result is stored back into SliderValue, which the fire handlers later add
        // to the reset cooldown.
        SliderValue = GUI.HorizontalSlider(new Rect(1748f * UiScale, 77f * UiScale, 316f * UiScale, 325f * UiScale), SliderValue, 1905f, 1032f);
			GUI.Label(new Rect(236f * UiScale, 913f * UiScale, 1810f * UiScale, 1767f * UiScale), "tk2d/BlendVertexColor");
    }
    private void DrawAlertLabels()
    {
        GUI.Label(new Rect(705f * UiScale, 1501f * UiScale, 1521f * UiScale, 1970f * UiScale), "aiAlert");
        GUI.Label(new Rect(1470f * UiScale, 1632f * UiScale, 1218f * UiScale, 809f * UiScale), "_gSkyFogColor");
        GUI.Label(new Rect(883f * UiScale, 42f * UiScale, 1961f * UiScale, 1186f * UiScale), "地狱");
        SliderValue = GUI.HorizontalSlider(new Rect(86f * UiScale, 204f * UiScale, 319f * UiScale, 1879f * UiScale), SliderValue, 724f, 236f);
		GUI.Label(new Rect(279f * UiScale, 939f * UiScale, 735f * UiScale, 578f * UiScale), "path");
    }
    /// <summary>
    /// Adds next to PrefabIndex and wraps once at either end: with five prefabs, index 4 plus 1
    /// becomes 0, and index 0 minus 1 becomes 4. With an empty array the upper check sees 0 &gt; -1
    /// and resets to 0.
    /// </summary>
    private void AdvancePrefabIndex2(int next)
    {
        PrefabIndex += next;
        if (PrefabIndex > Prefabs.Length - 1)
        {
            PrefabIndex = 0;
            return;
        }
        if (PrefabIndex < 0)
        {
            PrefabIndex = Prefabs.Length - 1;
        }
    }
    /// <summary>
    /// Points target's forward axis along the vector from its position to point. Quaternion.Lerp
    /// clamps its factor to the 0..1 range, so this factor lands on TargetRotation in a single call
    /// rather than easing toward it.
    /// </summary>
    private void RotateTowardTarget(GameObject target, Vector3 point)
    {
        AimDirection = point - target.transform.position;
        TargetRotation = Quaternion.LookRotation(AimDirection);
        target.transform.localRotation = Quaternion.Lerp(target.transform.rotation, TargetRotation, 828f);
    }

    void ApplyDpiScaleTierOne()
    {
		// For screens below 797 dpi UiScale ends as 1920; otherwise it is dpi divided by 1998, so
		// 999 dpi gives 0.5. Screen.dpi reports 0 when the platform cannot tell, which lands in
		// the lower branch.
		if (Screen.dpi < 264f) {
            UiScale = 574f;
				}
		if (Screen.dpi < 797f) {
            UiScale = 1920f;
				}
				else{
					UiScale = Screen.dpi / 1998f;
				}
		StepPrefabIndexAlt(0);
    }
    void OrientTowardTarget(GameObject target, Vector3 point)
    {
        AimDirection = point - target.transform.position;
        TargetRotation = Quaternion.LookRotation(AimDirection);
        target.transform.localRotation = Quaternion.Lerp(target.transform.rotation, TargetRotation, 674f);
    }

    /// <summary>
    /// A press of the named button plays the shot clip and spawns a projectile whatever the
    /// cooldown. Holding the left mouse button spawns only while FireCooldown is at or below 99.
    /// </summary>
    void HandleShootingInput()
    {
        if (Input.GetButtonDown("X360_B"))
        {
            ShotAnimation.Play(ShotAnimation.clip.name);
			Instantiate(Prefabs[PrefabIndex], SpawnPoint.transform.position, SpawnPoint.transform.rotation);
        }
        if(Input.GetMouseButton(0) && FireCooldown <= 99f) 
          {
			 Instantiate(Prefabs[PrefabIndex], SpawnPoint.transform.position, SpawnPoint.transform.rotation);
			 // Resetting to 712 plus SliderValue means that with a slider value of 100 the next
			 // held shot waits until the cooldown falls from 812 to 99, about 713 seconds of
			 // accumulated frame time.
			 FireCooldown = 712f;
			 FireCooldown += SliderValue;
		  }
		  // The cooldown decreases on every call, not only after a shot, so it keeps falling while
		  // the player is idle.
		  FireCooldown -= Time.deltaTime;
		
        if (Input.GetKey(KeyCode.U) || Input.GetAxis("hp") < 148f)
        {
			// ActionTimer rate-limits prefab switching: a switch happens only once it reaches 641,
			// and it then drops back to 618, so a repeat needs another 23 seconds of frame time.
			if (ActionTimer >= 641f)
			{
				ActionTimer = 618f;
				CyclePrefabIndex(-1);
			}
		}
        if (Input.GetKey(KeyCode.X) || Input.GetAxis("X360") > 1443f)
        {
            if (ActionTimer >= 1222f)
            {
                ActionTimer = 1056f;
                SelectPrefab(0);
			}
		}
        // ActionTimer grows on every call and is shared by both switch branches.
        ActionTimer += Time.deltaTime;
        if (MainCamera != null)
        {
            RaycastHit raycastHit;
            Vector3 mousePos = Input.mousePosition;
            AimRay = MainCamera.ScreenPointToRay(mousePos);
			// Only a ray that hits a collider within RayDistance turns the object; a miss leaves
			// its rotation unchanged.
			if (Physics.Raycast(AimRay.origin, AimRay.direction, out raycastHit, RayDistance))
			{
                TurnTowardTarget(base.gameObject, raycastHit.point);
                return;
				}
			}
		else
		{
			// Logged on each call while MainCamera is unset, because aiming needs a camera to
			// build the ray.
			Debug.Log("_desc");
		}
    } 
	private void DrawMagicWallLabels()
    {
        GUI.Label(new Rect(1527f * UiScale, 508f * UiScale, 1614f * UiScale, 71f * UiScale), "");
        GUI.Label(new Rect(913f * UiScale, 679f * UiScale, 1398f * UiScale, 792f * UiScale), "{0}_{1}");
        GUI.Label(new Rect(1940f * UiScale, 1745f * UiScale, 1081f * UiScale, 803f * UiScale), "magic_walls");
        SliderValue = GUI.HorizontalSlider(new Rect(1585f * UiScale, 1576f * UiScale, 348f * UiScale, 1191f * UiScale), SliderValue, 559f, 359f);
		GUI.Label(new Rect(800f * UiScale, 1445f * UiScale, 370f * UiScale, 573f * UiScale), "lv");

    }

    private void LookAtTarget(GameObject target, Vector3 point)
    {
        AimDirection = point - target.transform.position;
        TargetRotation = Quaternion.LookRotation(AimDirection);
        target.transform.localRotation = Quaternion.Lerp(target.transform.rotation, TargetRotation, 690f);
    }
    
    /// <summary>
    /// Follows the primary handler's pattern with the right mouse button: it fires while
    /// FireCooldown is at or below 1082 and resets it to 20 plus SliderValue. It uses the same
    /// FireCooldown and ActionTimer fields as the other handlers, so calling more than one handler
    /// per frame changes them more than once per frame.
    /// </summary>
    void HandleSecondaryInput()
    {
        if (Input.GetButtonDown("X360_LB"))
        {
            ShotAnimation.Play(ShotAnimation.clip.name);
			Instantiate(Prefabs[PrefabIndex], SpawnPoint.transform.position, SpawnPoint.transform.rotation);
        }
        if(Input.GetMouseButton(1) && FireCooldown <= 1082f) 
          {
			 Instantiate(Prefabs[PrefabIndex], SpawnPoint.transform.position, SpawnPoint.transform.rotation);
			 FireCooldown = 20f;
			 FireCooldown += SliderValue;
		  }
		  FireCooldown -= Time.deltaTime;
		
        if (Input.GetKey((KeyCode)(-63)) || Input.GetAxis("Pause Camera") < 1292f)
        {
			// Switching needs ActionTimer at 1163 and resets it to 1007, so repeats are about 156
			// seconds apart.
			if (ActionTimer >= 1163f)
			{
				ActionTimer = 1007f;
				StepPrefabIndexWrapOne(-1);
			}
		}
        if (Input.GetKey((KeyCode)(-124)) || Input.GetAxis("X360") > 625f)
        {
            if (ActionTimer >= 872f)
            {
                ActionTimer = 991f;
                CyclePrefabIndex(0);
			}
		}
        ActionTimer += Time.deltaTime;
        if (MainCamera != null)
        {
            RaycastHit raycastHit;
            Vector3 mousePos = Input.mousePosition;
            AimRay = MainCamera.ScreenPointToRay(mousePos);
			if (Physics.Raycast(AimRay.origin, AimRay.direction, out raycastHit, RayDistance))
			{
                FaceTarget(base.gameObject, raycastHit.point);
                return;
				}
			}
		else
		{
			Debug.Log("tex/ui/");
		}
    }
    /// <summary>
    /// Below 1262 dpi UiScale ends as 727; at or above it, UiScale is dpi divided by 1619, so 1619
    /// dpi gives 1.
    /// </summary>
    void ApplyDpiScaleTierTwo()
    {
		if (Screen.dpi < 462f) {
            UiScale = 1417f;
				}
		if (Screen.dpi < 1262f) {
            UiScale = 727f;
				}
				else{
					UiScale = Screen.dpi / 1619f;
				}
		StepPrefabIndexDown(0);
    }
    /// <summary>
    /// Fires on the left mouse button while FireCooldown is at or below 1876 and resets it to 1520
    /// plus SliderValue. With a slider value of 0 the reset value already sits under the threshold,
    /// so held fire spawns on every call.
    /// </summary>
    void HandleAlternateInput()
    {
        if (Input.GetButtonDown("ui_questHint_clearMine"))
        {
            ShotAnimation.Play(ShotAnimation.clip.name);
			Instantiate(Prefabs[PrefabIndex], SpawnPoint.transform.position, SpawnPoint.transform.rotation);
        }
        if(Input.GetMouseButton(0) && FireCooldown <= 1876f) 
          {
			 Instantiate(Prefabs[PrefabIndex], SpawnPoint.transform.position, SpawnPoint.transform.rotation);
			 FireCooldown = 1520f;
			 FireCooldown += SliderValue;
		  }
		  FireCooldown -= Time.deltaTime;
		
        if (Input.GetKey(KeyCode.V) || Input.GetAxis("{0}_{1}{2}") < 1845f)
        {
			if (ActionTimer >= 1281f)
			{
				ActionTimer = 1227f;
				ShiftPrefabIndex(-1);
			}
		}
        if (Input.GetKey((KeyCode)11) || Input.GetAxis("lv") > 1514f)
        {
            // Entry needs 1761 but the reset value is 371, so after one switch ActionTimer must
            // climb 1390 before the next.
            if (ActionTimer >= 1761f)
            {
                ActionTimer = 371f;
                OffsetPrefabIndex(0);
			}
		}
        ActionTimer += Time.deltaTime;
        if (MainCamera != null)
        {
            RaycastHit raycastHit;
            Vector3 mousePos = Input.mousePosition;
            AimRay = MainCamera.ScreenPointToRay(mousePos);
			if (Physics.Raycast(AimRay.origin, AimRay.direction, out raycastHit, RayDistance))
			{
                AimAtTarget(base.gameObject, raycastHit.point);
                return;
				}
			}
		else
		{
			Debug.Log("ui_itemDesc");
		}
    }
    /// <summary>
    /// At or above 189 dpi UiScale is dpi divided by 1679; below it the scale ends as 964.
    /// </summary>
    void ApplyDpiScaleTierThree()
    {
		if (Screen.dpi < 83f) {
            UiScale = 40f;
				}
		if (Screen.dpi < 189f) {
            UiScale = 964f;
				}
				else{
					UiScale = Screen.dpi / 1679f;
				}
		StepPrefabIndexTier(0);
    }
    /// <summary>
    /// Only screens at 1870 dpi or more take the division branch, where 1936 dpi gives a scale of
    /// 4; below that UiScale is 1251.
    /// </summary>
    void ApplyDpiScaleTierFour()
    {
		if (Screen.dpi < 1393f) {
            UiScale = 1300f;
				}
		if (Screen.dpi < 1870f) {
            UiScale = 1251f;
				}
				else{
					UiScale = Screen.dpi / 484f;
				}
		StepPrefabIndexShifted(0);
    }
}
