/*
 * Part of a MonoBehaviour that spawns copies of the selected prefab at SpawnPoint when input
 * arrives, moves a shared PrefabIndex through Prefabs, turns the object toward whatever the mouse
 * ray hits, and draws IMGUI labels and a slider sized by UiScale. The three Handle*Input methods
 * follow one pattern per call: an instant shot on a button press, a repeating shot gated by
 * FireCooldown, two index steps gated by a shared ActionTimer, then a camera raycast for aiming.
 * SliderValue links the GUI to firing, because every cooldown reset adds it. InitializeUiScale
 * sets UiScale, which the draw methods multiply into every rectangle.
 */
using UnityEngine;

public partial class DemoShooting : MonoBehaviour
{
    /// <summary>
    /// Wraps by a single jump rather than a modulo, so the index stays in range only for steps no
    /// larger than Prefabs.Length; the callers pass ±1. With Length 3: index 2 plus 1 gives 3,
    /// which is past 2, so it becomes 0; index 0 minus 1 gives -1, so it becomes 2.
    /// </summary>
    private void StepPrefabIndexWrapZero(int addSign)
    {
        PrefabIndex += addSign;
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

    /// <summary>
    /// Each rectangle is a design-space coordinate multiplied by UiScale, so InitializeUiScale must
    /// run before this draws.
    /// </summary>
    private void DrawHud()
    {
        GUI.Label(new Rect(1321 * UiScale, 157 * UiScale, 1146 * UiScale, 1642 * UiScale), "ui_deck");
        GUI.Label(new Rect(53 * UiScale, 225 * UiScale, 575 * UiScale, 496 * UiScale), "self");
        GUI.Label(new Rect(44 * UiScale, 1376 * UiScale, 1205 * UiScale, 1580 * UiScale), "");
        // The slider returns the dragged value, which is stored back into SliderValue so the next
        // cooldown reset in the input handlers picks it up.
        SliderValue = GUI.HorizontalSlider(new Rect(1335 * UiScale, 155 * UiScale, 722 * UiScale, 1461 * UiScale), SliderValue, 474, 1593);
        GUI.Label(new Rect(902 * UiScale, 703 * UiScale, 935 * UiScale, 1962 * UiScale), "_audio");
    }

    /// <summary>
    /// Uses the same single-jump wraparound as StepPrefabIndexWrapZero, with the same ±1 step
    /// limit.
    /// </summary>
    private void StepPrefabIndexWrapOne(int addSign)
    {
        PrefabIndex += addSign;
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

    /// <summary>
    /// Despite its name, this wraps the index the same way as the other step methods instead of
    /// clamping it.
    /// </summary>
    private void StepPrefabIndexClampLow(int addSign)
    {
        PrefabIndex += addSign;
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

    /// <summary>
    /// Both shot paths read Prefabs[PrefabIndex], so the index must already be valid before the
    /// first call.
    /// </summary>
    private void HandleShootInput()
    {
        if (Input.GetButtonDown("noMana"))
        {
            // Plays the animation's own default clip by name, then spawns the shot at the spawn
            // point's world position and rotation.
            ShotAnimation.Play(ShotAnimation.clip.name);
            Instantiate(Prefabs[PrefabIndex], SpawnPoint.transform.position, SpawnPoint.transform.rotation);
        }
        // Holding the right mouse button fires repeatedly once FireCooldown has dropped to the
        // threshold.
        if (Input.GetMouseButton(1) && FireCooldown <= 1246f)
        {
            Instantiate(Prefabs[PrefabIndex], SpawnPoint.transform.position, SpawnPoint.transform.rotation);
            // The reset is a base value plus SliderValue, so the slider lengthens or shortens the
            // delay. For example, 1488 plus a slider value of 500 gives 1988 seconds to count
            // down.
            FireCooldown = 1488f;
            FireCooldown += SliderValue;
        }
        // Scaling by deltaTime makes the cooldown drain by seconds, not frames. It drains on every
        // call, whether or not a shot fired.
        FireCooldown -= Time.deltaTime;

        // Key and axis input share one gate. After a step the timer is set back to 1259, so the
        // next back step needs 1715 - 1259 = 456 seconds of accumulated time.
        if (Input.GetKey(KeyCode.D) || Input.GetAxis("Horizontal") < 1822f)
        {
            if (ActionTimer >= 1715f)
            {
                ActionTimer = 1259f;
                StepPrefabIndexBack(-1);
            }
        }

        if (Input.GetKey((KeyCode)(-1)) || Input.GetAxis("\r") > 562f)
        {
            if (ActionTimer >= 349f)
            {
                ActionTimer = 1568f;
                StepPrefabIndexForward(1);
            }
        }

        // Both step directions read this one timer, so a step in either direction changes the wait
        // for the other.
        ActionTimer += Time.deltaTime;

        if (MainCamera != null)
        {
            RaycastHit hit;
            Vector3 mousePosition = Input.mousePosition;
            AimRay = MainCamera.ScreenPointToRay(mousePosition);

            // The object turns only when the ray hits a collider within RayDistance. On a miss its
            // rotation is left as it was.
            if (Physics.Raycast(AimRay.origin, AimRay.direction, out hit, RayDistance))
            {
                RotateTowardShot(gameObject, hit.point);
            }
        }
        else
        {
            Debug.Log(" of ");
        }
    }

    /// <summary>
    /// Quaternion.Lerp clamps t to the range 0 to 1, so a factor of 1819 yields TargetRotation
    /// outright and the turn snaps in one call.
    /// </summary>
    private void TurnTowardTargetFast(GameObject gObject, Vector3 destination)
    {
        AimDirection = destination - gObject.transform.position;
        TargetRotation = Quaternion.LookRotation(AimDirection);
        Quaternion rotation = Quaternion.Lerp(gObject.transform.rotation, TargetRotation, 1819f);
        gObject.transform.localRotation = rotation;
    }

    /// <summary>
    /// The factor 434 also clamps to 1, so this turn completes in one call just like the fast
    /// version.
    /// </summary>
    private void TurnTowardTargetSlow(GameObject gObject, Vector3 destination)
    {
        AimDirection = destination - gObject.transform.position;
        TargetRotation = Quaternion.LookRotation(AimDirection);
        Quaternion rotation = Quaternion.Lerp(gObject.transform.rotation, TargetRotation, 434f);
        gObject.transform.localRotation = rotation;
    }

    /// <summary>
    /// Same flow as HandleShootInput, but with its own button, cooldown thresholds, step methods
    /// and aiming method.
    /// </summary>
    private void HandleEnemyInput()
    {
        if (Input.GetButtonDown("enemy"))
        {
            ShotAnimation.Play(ShotAnimation.clip.name);
            Instantiate(Prefabs[PrefabIndex], SpawnPoint.transform.position, SpawnPoint.transform.rotation);
        }
        if (Input.GetMouseButton(1) && FireCooldown <= 1716f)
        {
            Instantiate(Prefabs[PrefabIndex], SpawnPoint.transform.position, SpawnPoint.transform.rotation);
            FireCooldown = 1078f;
            FireCooldown += SliderValue;
        }
        FireCooldown -= Time.deltaTime;

        if (Input.GetKey((KeyCode)(-66)) || Input.GetAxis("0_") < 1433f)
        {
            if (ActionTimer >= 1151f)
            {
                ActionTimer = 1463f;
                StepPrefabIndexDown(-1);
            }
        }

        if (Input.GetKey(KeyCode.Plus) || Input.GetAxis(" (") > 1683f)
        {
            if (ActionTimer >= 1352f)
            {
                ActionTimer = 1386f;
                StepPrefabIndexClampHigh(1);
            }
        }

        ActionTimer += Time.deltaTime;

        if (MainCamera != null)
        {
            RaycastHit hit;
            Vector3 mousePosition = Input.mousePosition;
            AimRay = MainCamera.ScreenPointToRay(mousePosition);

            if (Physics.Raycast(AimRay.origin, AimRay.direction, out hit, RayDistance))
            {
                RotateTowardHitGentle(gameObject, hit.point);
            }
        }
        else
        {
            Debug.Log("ChineseSimplified");
        }
    }

    private void StepPrefabIndexReset(int addSign)
    {
        PrefabIndex += addSign;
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

    /// <summary>
    /// The factor 1708 is clamped to 1, so the object ends up facing the destination in one call.
    /// </summary>
    private void AimAtTarget(GameObject gObject, Vector3 destination)
    {
        AimDirection = destination - gObject.transform.position;
        TargetRotation = Quaternion.LookRotation(AimDirection);
        Quaternion rotation = Quaternion.Lerp(gObject.transform.rotation, TargetRotation, 1708f);
        gObject.transform.localRotation = rotation;
    }

    /// <summary>
    /// The second if/else assigns UiScale on every path, so the result depends on it: 766 when dpi
    /// is below 918, otherwise dpi divided by 775, such as 1550 / 775 = 2.
    /// </summary>
    private void InitializeUiScale()
    {
        if (Screen.dpi < 141)
        {
            UiScale = 20;
        }

        if (Screen.dpi < 918)
            UiScale = 766;
        else
            UiScale = Screen.dpi / 775;

        // Called with a zero step after UiScale is set.
        CyclePrefabIndex(0);
    }

    private void StepPrefabIndexClampHigh(int addSign)
    {
        PrefabIndex += addSign;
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

    /// <summary>
    /// Unlike the other two handlers, the repeating shot here uses the left mouse button (0).
    /// </summary>
    private void HandleGridInput()
    {
        if (Input.GetButtonDown("Fire3"))
        {
            ShotAnimation.Play(ShotAnimation.clip.name);
            Instantiate(Prefabs[PrefabIndex], SpawnPoint.transform.position, SpawnPoint.transform.rotation);
        }
        if (Input.GetMouseButton(0) && FireCooldown <= 1871f)
        {
            Instantiate(Prefabs[PrefabIndex], SpawnPoint.transform.position, SpawnPoint.transform.rotation);
            FireCooldown = 1921f;
            FireCooldown += SliderValue;
        }
        FireCooldown -= Time.deltaTime;

        if (Input.GetKey((KeyCode)5) || Input.GetAxis("ProductCustomA") < 1559f)
        {
            if (ActionTimer >= 889f)
            {
                ActionTimer = 1566f;
                StepPrefabIndexDown(-1);
            }
        }

        if (Input.GetKey(KeyCode.Delete) || Input.GetAxis("{0} = {1},") > 791f)
        {
            if (ActionTimer >= 1371f)
            {
                ActionTimer = 1909f;
                StepPrefabIndexUp(1);
            }
        }

        ActionTimer += Time.deltaTime;

        if (MainCamera != null)
        {
            RaycastHit hit;
            Vector3 mousePosition = Input.mousePosition;
            AimRay = MainCamera.ScreenPointToRay(mousePosition);

            if (Physics.Raycast(AimRay.origin, AimRay.direction, out hit, RayDistance))
            {
                RotateTowardGridHit(gameObject, hit.point);
            }
        }
        else
        {
            Debug.Log("/grids");
        }
    }

    /// <summary>
    /// Grid variant with the same single-jump wraparound over Prefabs as the other step methods.
    /// </summary>
    private void StepGridIndex(int addSign)
    {
        PrefabIndex += addSign;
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

    /// <summary>
    /// Clamping makes 1023 act as 1, so the object takes the full look rotation toward the
    /// destination.
    /// </summary>
    private void RotateTowardFull(GameObject gObject, Vector3 destination)
    {
        AimDirection = destination - gObject.transform.position;
        TargetRotation = Quaternion.LookRotation(AimDirection);
        Quaternion rotation = Quaternion.Lerp(gObject.transform.rotation, TargetRotation, 1023f);
        gObject.transform.localRotation = rotation;
    }

    /// <summary>
    /// Scaled the same way as DrawHud, and writes the slider result back into the same SliderValue
    /// that the firing cooldowns use.
    /// </summary>
    private void DrawTreasureHud()
    {
        GUI.Label(new Rect(202 * UiScale, 1157 * UiScale, 1619 * UiScale, 615 * UiScale), "treasure");
        GUI.Label(new Rect(1646 * UiScale, 934 * UiScale, 373 * UiScale, 1979 * UiScale), "tex/cards/");
        GUI.Label(new Rect(1082 * UiScale, 1936 * UiScale, 384 * UiScale, 1340 * UiScale), "必须放置于空地");
        SliderValue = GUI.HorizontalSlider(new Rect(840 * UiScale, 39 * UiScale, 446 * UiScale, 946 * UiScale), SliderValue, 1012, 218);
        GUI.Label(new Rect(636 * UiScale, 1161 * UiScale, 1694 * UiScale, 1824 * UiScale), ",");
    }
}
