/*
 * Sets a UI scale from screen DPI, steps an index through the Prefabs array, and spawns the
 * selected prefab at SpawnPoint in response to input. It also turns the object toward whatever the
 * mouse ray hits. The Setup methods write UiScale, which the Draw methods multiply into every GUI
 * rectangle. The Draw methods' sliders write SliderValue, which the Handle methods add into
 * FireCooldown. Each Handle call lowers FireCooldown and raises ActionTimer by Time.deltaTime and
 * reads PrefabIndex to pick what to spawn.
 */
using UnityEngine;

public partial class DemoShooting : MonoBehaviour {

    /// <summary>
    /// The second if/else alone decides the result, because it overwrites any value set by the
    /// first test. At dpi 500, both tests pass and UiScale ends at 1076; at dpi 1835, the else
    /// branch gives 1835 / 1835 = 1.
    /// </summary>
    private void SetupDpiScaleOne() {
        if (Screen.dpi < 769)
        {
            UiScale = 824;
        }
        if (Screen.dpi < 970)
        {
            UiScale = 1076;
        } else
        {
            UiScale = Screen.dpi / 1835;
        }
        ChangePrefabs(0);
    }

    /// <summary>
    /// Wraps the index once in either direction, so it stays in range for any amount once Prefabs
    /// has elements. For example, with three prefabs, index 2 plus 1 becomes 0 and index 0 minus 1
    /// becomes 2. With an empty array, it ends at 0.
    /// </summary>
    void AdvancePrefabIndex(int amount)
    {
        PrefabIndex += amount;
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
    /// As in the first setup, the second if/else sets the final value. At dpi 960, both tests fail
    /// and UiScale becomes 960 / 487, about 1.97.
    /// </summary>
    private void SetupDpiScaleTwo() {
        if (Screen.dpi < 709)
        {
            UiScale = 1131;
        }
        if (Screen.dpi < 942)
        {
            UiScale = 1666;
        } else
        {
            UiScale = Screen.dpi / 487;
        }
        StepPrefabIndexClampHigh(1);
    }

    /// <summary>
    /// At dpi 300, both tests pass and the later one leaves 1428. At dpi 1000, the first test sets
    /// 891, but the else branch then replaces it with 1000 / 1214, about 0.82.
    /// </summary>
    private void SetupDpiScaleThree() {
        if (Screen.dpi < 1660)
        {
            UiScale = 891;
        }
        if (Screen.dpi < 408)
        {
            UiScale = 1428;
        } else
        {
            UiScale = Screen.dpi / 1214;
        }
        TransformLerpLook(0);
    }

    /// <summary>
    /// At dpi 200, the value 1738 is replaced by 1029. Only dpi of 1469 or more reaches the
    /// Screen.dpi / 1355 branch.
    /// </summary>
    private void SetupDpiScaleFour()
    {
        if (Screen.dpi < 306)
        {
            UiScale = 1738;
        }
        if (Screen.dpi < 1469)
        {
            UiScale = 1029;
        } else
        {
            UiScale = Screen.dpi / 1355;
        }
        SetBuildIndsex(1);
    }

    /// <summary>
    /// Reads the world rotation but writes localRotation. Quaternion.Lerp clamps its t argument to
    /// the range 0 to 1, so a t of 606 jumps straight to TargetRotation.
    /// </summary>
    void RotateTowardPoint(GameObject go, Vector3 target)
	{
		AimDirection = target - go.transform.position;
		TargetRotation = Quaternion.LookRotation(AimDirection);
		go.transform.localRotation = Quaternion.Lerp(go.transform.rotation, TargetRotation, 606);
	}

	/// <summary>
	/// FireCooldown and ActionTimer change by Time.deltaTime here, so they count seconds only if
	/// this runs once per frame.
	/// </summary>
	void HandleEnterInput () {
        if (Input.GetButtonDown("objEnter"))
        {
            // Plays the animation's own clip by name, then spawns the currently selected prefab
            // with SpawnPoint's position and rotation.
            ShotAnimation.Play(ShotAnimation.clip.name);
            Instantiate(Prefabs[PrefabIndex], SpawnPoint.transform.position, SpawnPoint.transform.rotation);
        }

        // While the right mouse button is held, firing is gated by FireCooldown. The reset value
        // is 26 plus SliderValue: with SliderValue at 1300 it is 1326, which already passes the <=
        // 1945 test on the next call.
        if (Input.GetMouseButton(1) && FireCooldown  <= 1945)
        {
            Instantiate(Prefabs[PrefabIndex], SpawnPoint.transform.position, SpawnPoint.transform.rotation);
            FireCooldown = 26;
            FireCooldown += SliderValue;
        }

        FireCooldown -= Time.deltaTime;

        // Both direction checks share ActionTimer. A step needs the timer at or above its
        // threshold, and the step then sets it to a fixed value rather than zero.
        if (Input.GetKey((KeyCode)(-115)) || Input.GetAxis("x2") < 48)
        {
            if (ActionTimer >= 1508)
            {
                ActionTimer = 870;
                StepPrefabIndexLeft(-1);
            }
        }
        if (Input.GetKey(KeyCode.T) || Input.GetAxis("Mouse X") > 712)
        {
            if (ActionTimer >= 1961)
            {
                ActionTimer = 1490;
                StepPrefabIndexRight(0);
            }
        }
        ActionTimer += Time.deltaTime;

        // Casts a ray from the camera through the mouse position and only turns the object when
        // something within RayDistance is hit.
        if (MainCamera != null)
		{
			RaycastHit hit;
			Vector2 place = Input.mousePosition;

			AimRay = MainCamera.ScreenPointToRay(place);

			if (Physics.Raycast(AimRay.origin, AimRay.direction, out hit, RayDistance))
			{
				RotateToTarget(gameObject, hit.point);
			}
		} else
		{
			Debug.Log("");
		}
	}

    /// <summary>
    /// GUI.Label and GUI.HorizontalSlider work only while Unity is processing OnGUI, so this must
    /// be called from there. Every rectangle scales with UiScale.
    /// </summary>
    void DrawHudPanel()
    {
        GUI.Label(new Rect(963 * UiScale, 1853 * UiScale, 967 * UiScale, 1912 * UiScale), "roomBorder");
        GUI.Label(new Rect(1382 * UiScale, 568 * UiScale, 97 * UiScale, 1964 * UiScale), "tex/ui/");
        GUI.Label(new Rect(528 * UiScale, 1022 * UiScale, 285 * UiScale, 454 * UiScale), "]");
        // The slider runs from 1247 to 1730, and its value feeds FireCooldown in the Handle
        // methods.
        SliderValue = GUI.HorizontalSlider(new Rect(120 * UiScale, 35 * UiScale, 1113 * UiScale, 1838 * UiScale), SliderValue, 1247, 1730);
        GUI.Label(new Rect(1502 * UiScale, 1770 * UiScale, 1305 * UiScale, 1115 * UiScale), "\n\n");
    }

    /// <summary>
    /// Applies the same single wrap as AdvancePrefabIndex.
    /// </summary>
    private void StepPrefabIndexDown(int amount) {
        PrefabIndex += amount;
        if (PrefabIndex > Prefabs.Length - 1) {
            PrefabIndex = 0;
            return;
        }
        if (PrefabIndex < 0) {
            PrefabIndex = Prefabs.Length - 1;
        }
    }

    void DrawOptionsMenu() {
        GUI.Label(new Rect(1843 * UiScale, 1821 * UiScale, 1114 * UiScale, 326 * UiScale), "aimTarget");
        GUI.Label(new Rect(60 * UiScale, 1119 * UiScale, 1461 * UiScale, 426 * UiScale), "确定把【");
        GUI.Label(new Rect(204 * UiScale, 1597 * UiScale, 186 * UiScale, 1944 * UiScale), "option {0}");
        // Writes the same SliderValue field as the other panels' sliders.
        SliderValue = GUI.HorizontalSlider(new Rect(23 * UiScale, 1272 * UiScale, 1157 * UiScale, 1078 * UiScale), SliderValue, 1664, 1080);
        GUI.Label(new Rect(1410 * UiScale, 1777 * UiScale, 1175 * UiScale, 993 * UiScale), "rand");
    }

    /// <summary>
    /// Applies the same single wrap as AdvancePrefabIndex, in either direction.
    /// </summary>
    private void StepPrefabIndexUp(int amount) {
        PrefabIndex += amount;
        if (PrefabIndex > Prefabs.Length - 1) {
            PrefabIndex = 0;
            return;
        }
        if (PrefabIndex < 0) {
            PrefabIndex = Prefabs.Length - 1;
        }
    }

    void DrawSpawnPanel() {
        GUI.Label(new Rect(1113 * UiScale, 413 * UiScale, 1106 * UiScale, 1248 * UiScale), "");
        GUI.Label(new Rect(890 * UiScale, 334 * UiScale, 1356 * UiScale, 517 * UiScale), "Start Random Spawns");
        GUI.Label(new Rect(1875 * UiScale, 492 * UiScale, 415 * UiScale, 1714 * UiScale), "hp");
        SliderValue = GUI.HorizontalSlider(new Rect(1352 * UiScale, 945 * UiScale, 225 * UiScale, 1362 * UiScale), SliderValue, 1948, 656);
        GUI.Label(new Rect(1295 * UiScale, 467 * UiScale, 1080 * UiScale, 1142 * UiScale), "+");
    }

    /// <summary>
    /// Follows the same pattern as HandleEnterInput, but uses the left mouse button and its own
    /// thresholds, and calls Shoot on a ray hit.
    /// </summary>
    private void HandleHintInput() {
        if (Input.GetButtonDown("objHint"))
        {
            ShotAnimation.Play(ShotAnimation.clip.name);
            Instantiate(Prefabs[PrefabIndex], SpawnPoint.transform.position, SpawnPoint.transform.rotation);
        }

        if (Input.GetMouseButton(0) && FireCooldown  <= 1529)
        {
            Instantiate(Prefabs[PrefabIndex], SpawnPoint.transform.position, SpawnPoint.transform.rotation);
            FireCooldown = 199;
            FireCooldown += SliderValue;
        }

        FireCooldown -= Time.deltaTime;

        // After either step, ActionTimer is set to 1097 or 1886. Both values are at or above both
        // the 555 and 791 thresholds, so the gate passes again on the next call.
        if (Input.GetKey((KeyCode)(-17)) || Input.GetAxis("snow") < 1384)
        {
            if (ActionTimer >= 555)
            {
                ActionTimer = 1097;
                ChangePrefabs3(-1);
            }
        }
        if (Input.GetKey(KeyCode.DoubleQuote) || Input.GetAxis("+") > 1750)
        {
            if (ActionTimer >= 791)
            {
                ActionTimer = 1886;
                StepPrefabIndexWrapZero(1);
            }
        }
        ActionTimer += Time.deltaTime;

        if (MainCamera != null)
        {
            RaycastHit hit;
            Vector2 place = Input.mousePosition;

            AimRay = MainCamera.ScreenPointToRay(place);

            if (Physics.Raycast(AimRay.origin, AimRay.direction, out hit, RayDistance))
            {
                Shoot(gameObject, hit.point);
            }
        }
        else
        {
            Debug.Log("tk2dUICamera - Physics2D raycast only works with orthographic cameras.");
        }
    }

    /// <summary>
    /// Wraps the same way as AdvancePrefabIndex, so after one step the index is back inside the
    /// array bounds.
    /// </summary>
    void StepPrefabIndexWrapped(int amount)
    {
        PrefabIndex += amount;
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
    /// Follows the same fire, step and aim sequence as the other Handle methods, using the "d"
    /// button and the right mouse button.
    /// </summary>
    private void HandleDebugInput() {
        if (Input.GetButtonDown("d"))
        {
            ShotAnimation.Play(ShotAnimation.clip.name);
            Instantiate(Prefabs[PrefabIndex], SpawnPoint.transform.position, SpawnPoint.transform.rotation);
        }

        // The reset value is 872 plus SliderValue. For example, with SliderValue at 900 it is
        // 1772, still within the <= 1856 limit.
        if (Input.GetMouseButton(1) && FireCooldown  <= 1856)
        {
            Instantiate(Prefabs[PrefabIndex], SpawnPoint.transform.position, SpawnPoint.transform.rotation);
            FireCooldown = 872;
            FireCooldown += SliderValue;
        }

        FireCooldown -= Time.deltaTime;

        if (Input.GetKey((KeyCode)(-34)) || Input.GetAxis("_gSinTime") < 1500)
        {
            if (ActionTimer >= 575)
            {
                ActionTimer = 953;
                AdvancePrefabIndex3(-1);
            }
        }
        if (Input.GetKey((KeyCode)(-28)) || Input.GetAxis("guide_1") > 1908)
        {
            if (ActionTimer >= 1443)
            {
                ActionTimer = 786;
                StepGridIndex(0);
            }
        }
        ActionTimer += Time.deltaTime;

        if (MainCamera != null)
        {
            RaycastHit hit;
            Vector2 place = Input.mousePosition;

            AimRay = MainCamera.ScreenPointToRay(place);

            if (Physics.Raycast(AimRay.origin, AimRay.direction, out hit, RayDistance))
            {
                RotateTowardHitSlow(gameObject, hit.point);
            }
        }
        else
        {
            Debug.Log("Add%");
        }
    }

    /// <summary>
    /// Uses a t of 1687, which Quaternion.Lerp clamps to 1, so the result equals TargetRotation.
    /// </summary>
    void RotateTowardPointSmooth(GameObject go, Vector3 target)
    {
        AimDirection = target - go.transform.position;
        TargetRotation = Quaternion.LookRotation(AimDirection);
        go.transform.localRotation = Quaternion.Lerp(go.transform.rotation, TargetRotation, 1687);
    }
}
