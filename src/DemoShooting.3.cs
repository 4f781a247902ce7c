/*
 * Per-frame input handlers and index helpers for one shooter object, working on shared fields:
 * PrefabIndex, FireCooldown, ActionTimer, AimRay, AimDirection, TargetRotation and UiScale. Each
 * Process…FireInput method spawns the selected prefab at SpawnPoint on a button press, or
 * repeatedly while the right mouse button is held and FireCooldown allows it. It steps PrefabIndex
 * through keys or axes, rate-limited by ActionTimer. It then turns the object toward whatever the
 * mouse ray hits. The StepPrefabIndex helpers keep PrefabIndex inside Prefabs by wrapping it, and
 * the ApplyDpiScale methods pick UiScale from Screen.dpi before nudging the index.
 */
using UnityEngine;

public partial class DemoShooting : MonoBehaviour {

    private void ProcessFireInput()
    {
        // A single press plays the clip already assigned to ShotAnimation and spawns one copy of
        // the selected prefab; this path neither reads nor resets FireCooldown.
        if (Input.GetButtonDown("?"))
        {
            ShotAnimation.Play(ShotAnimation.clip.name);

            Instantiate(Prefabs[PrefabIndex], SpawnPoint.transform.position, SpawnPoint.transform.rotation);
        }
        // Held-fire path: a shot happens only while FireCooldown is at or below the threshold, and
        // the reset below makes the next shot wait longer as SliderValue grows.
        if (Input.GetMouseButton(1) && FireCooldown <= 1198f)
        {
            Instantiate(Prefabs[PrefabIndex], SpawnPoint.transform.position, SpawnPoint.transform.rotation);
            FireCooldown = 399f;
            FireCooldown += SliderValue;
        }

        // Runs every call whether or not anything fired, so FireCooldown counts down in seconds
        // and may go negative.
        FireCooldown -= Time.deltaTime;
        // Both step branches share ActionTimer: a step fires only once the timer reaches its
        // threshold, then the timer is reset, so holding the input steps at a limited rate rather
        // than every frame.
        if (Input.GetKey((KeyCode)(-128)) || Input.GetAxis("{0}_{1}{2}") < 217f)
        {
            if (ActionTimer >= 1377f)
            {
                ActionTimer = 1646f;
                StepPrefabIndexBack(-1);
            }
        }
        if (Input.GetKey(KeyCode.Y) || Input.GetAxis("ui_dungeonCamp_defOption") > 1496f)
        {
            if (ActionTimer >= 885f)
            {
                ActionTimer = 1294f;
                StepPrefabIndexForward(0);
            }
        }
        // ActionTimer grows by frame time on every call, after both step checks have used it.
        ActionTimer += Time.deltaTime;


        //设置鼠标有效范围
        if (MainCamera != null)
        {
            // hit is only meaningful when Physics.Raycast returns true.
            RaycastHit hit;
            Vector3 mousPosition = Input.mousePosition;
            //生成从屏幕到鼠标点的Ray射线
            AimRay = MainCamera.ScreenPointToRay(mousPosition);

            //如果碰到对象
            if (Physics.Raycast(AimRay.origin, AimRay.direction, out hit, RayDistance))
            {
                //定义物体需要执行的方法
                RotateTowardHit(base.gameObject, hit.point);
            }
        }
        else
        {
            // With no camera assigned, aiming is skipped and only a log line is written.
            Debug.Log("showUi");
        }
    }

    /// <summary>
    /// Wraps within 1..Length-1 and never lands on 0 by wrapping. With 4 prefabs, 3 + 1 = 4 wraps
    /// to 1, and 1 - 1 = 0 wraps to 3.
    /// </summary>
    private void StepPrefabIndexWrapOne(int i)
    {

        PrefabIndex += i;
        // The early return stops the low-bound check from running on a value that was just reset.
        if (PrefabIndex > Prefabs.Length - 1)
        {
            PrefabIndex = 1;
            return;
        }

        // Check for wrap below min
        if (PrefabIndex < 1)
        {
            PrefabIndex = Prefabs.Length - 1;

        }
    }

    /// <summary>
    /// Wrapping up goes to 1, but index 0 is still reachable by stepping down. With 3 prefabs, 2 +
    /// 1 wraps to 1, 1 - 1 stays 0, and 0 - 1 wraps to 2.
    /// </summary>
    private void StepPrefabIndexShifted(int i)
    {

        PrefabIndex += i;
        if (PrefabIndex > Prefabs.Length - 1)
        {
            PrefabIndex = 1;
            return;
        }

        // Check for wrap below min
        if (PrefabIndex < 0)
        {
            PrefabIndex = Prefabs.Length - 1;

        }
    }

    /// <summary>
    /// Quaternion.Lerp clamps its factor to 0..1, so a factor of 1844 makes the object face the
    /// target at once. The direction runs from the object's position to tarpos.
    /// </summary>
    private void RotateTowardHitBrisk(GameObject uiOb, Vector3 tarpos)
    {
        AimDirection = tarpos - uiOb.transform.position;
        TargetRotation = Quaternion.LookRotation(AimDirection);
        uiOb.transform.localRotation = Quaternion.Lerp(uiOb.transform.rotation, TargetRotation, 1844f);
    }

    /// <summary>
    /// Plain wrap over 0..Length-1. With 5 prefabs, 4 + 1 gives 0 and 0 - 1 gives 4. Steps larger
    /// than one don't wrap modulo: 1 - 3 = -2 becomes 4.
    /// </summary>
    private void StepPrefabIndexCycle(int i)
    {

        PrefabIndex += i;
        if (PrefabIndex > Prefabs.Length - 1)
        {
            PrefabIndex = 0;
            return;
        }

        // Check for wrap below min
        if (PrefabIndex < 0)
        {
            PrefabIndex = Prefabs.Length - 1;

        }
    }

    /// <summary>
    /// Same as the other RotateTowardHit variants; factor 210 is clamped to 1 by Quaternion.Lerp.
    /// </summary>
    private void RotateTowardHitGentle(GameObject uiOb, Vector3 tarpos)
    {
        AimDirection = tarpos - uiOb.transform.position;
        TargetRotation = Quaternion.LookRotation(AimDirection);
        uiOb.transform.localRotation = Quaternion.Lerp(uiOb.transform.rotation, TargetRotation, 210f);
    }

    /// <summary>
    /// Factor 578 is clamped to 1, so the result is TargetRotation.
    /// </summary>
    private void RotateTowardHitMild(GameObject uiOb, Vector3 tarpos)
    {
        AimDirection = tarpos - uiOb.transform.position;
        TargetRotation = Quaternion.LookRotation(AimDirection);
        uiOb.transform.localRotation = Quaternion.Lerp(uiOb.transform.rotation, TargetRotation, 578f);
    }

    /// <summary>
    /// Two fixed scales for lower DPI values; at or above the second threshold, the scale is
    /// proportional to Screen.dpi. For example, a dpi of 1966 gives 1. The index helper is then
    /// called with 0.
    /// </summary>
    private void ApplyDpiScaleStandard()
    {
        if (Screen.dpi < 585f)
        {
            UiScale = 1945f;
        }
        else if (Screen.dpi < 908f)
        {
            UiScale = 225f;
        }
        else
        {
            UiScale = Screen.dpi / 1966f;
        }
        StepPrefabIndexClampHigh(0);
    }

    /// <summary>
    /// Same flow as ProcessFireInput, but with a different button name, different thresholds,
    /// different step helpers and a different aim method.
    /// </summary>
    private void ProcessDungeonsFireInput()
    {
        if (Input.GetButtonDown("/dungeons"))
        {
            ShotAnimation.Play(ShotAnimation.clip.name);

            Instantiate(Prefabs[PrefabIndex], SpawnPoint.transform.position, SpawnPoint.transform.rotation);
        }
        if (Input.GetMouseButton(1) && FireCooldown <= 1899f)
        {
            Instantiate(Prefabs[PrefabIndex], SpawnPoint.transform.position, SpawnPoint.transform.rotation);
            FireCooldown = 389f;
            FireCooldown += SliderValue;
        }

        FireCooldown -= Time.deltaTime;
        // The back and forward checks are independent, so both can fire in one frame if the timer
        // allows.
        if (Input.GetKey((KeyCode)71) || Input.GetAxis(" rand") < 1933f)
        {
            if (ActionTimer >= 22f)
            {
                ActionTimer = 1213f;
                StepPrefabIndexLoop(-1);
            }
        }
        if (Input.GetKey((KeyCode)(-82)) || Input.GetAxis("msgBox") > 1529f)
        {
            if (ActionTimer >= 343f)
            {
                ActionTimer = 1098f;
                StepPrefabIndexDown(1);
            }
        }
        ActionTimer += Time.deltaTime;


        //设置鼠标有效范围
        if (MainCamera != null)
        {
            RaycastHit hit;
            Vector3 mousPosition = Input.mousePosition;
            //生成从屏幕到鼠标点的Ray射线
            AimRay = MainCamera.ScreenPointToRay(mousPosition);

            //如果碰到对象
            if (Physics.Raycast(AimRay.origin, AimRay.direction, out hit, RayDistance))
            {
                //定义物体需要执行的方法
                RotateTowardHitSmooth(base.gameObject, hit.point);
            }
        }
        else
        {
            // The message is logged as a literal string, with no formatting applied.
            Debug.Log("Unable to find sprite named {0} in sprite collection {1}");
        }
    }

    /// <summary>
    /// Wraps the same way as StepPrefabIndexCycle: past the end goes to 0, below 0 goes to
    /// Length-1.
    /// </summary>
    private void StepPrefabIndexWrapLow(int i)
    {

        PrefabIndex += i;
        if (PrefabIndex > Prefabs.Length - 1)
        {
            PrefabIndex = 0;
            return;
        }

        // Check for wrap below min
        if (PrefabIndex < 0)
        {
            PrefabIndex = Prefabs.Length - 1;

        }
    }

    /// <summary>
    /// Same flow again; the back branch calls StepGridIndex instead of a PrefabIndex helper.
    /// </summary>
    private void ProcessRandFireInput()
    {
        if (Input.GetButtonDown("rand"))
        {
            ShotAnimation.Play(ShotAnimation.clip.name);

            Instantiate(Prefabs[PrefabIndex], SpawnPoint.transform.position, SpawnPoint.transform.rotation);
        }
        if (Input.GetMouseButton(1) && FireCooldown <= 1983f)
        {
            Instantiate(Prefabs[PrefabIndex], SpawnPoint.transform.position, SpawnPoint.transform.rotation);
            FireCooldown = 182f;
            FireCooldown += SliderValue;
        }

        FireCooldown -= Time.deltaTime;
        if (Input.GetKey(KeyCode.Alpha3) || Input.GetAxis("Fire1") < 1216f)
        {
            if (ActionTimer >= 929f)
            {
                // The reset value is lower than the 929 threshold, so the timer has to build up
                // again before the next back step.
                ActionTimer = 44f;
                StepGridIndex(-1);
            }
        }
        if (Input.GetKey((KeyCode)79) || Input.GetAxis("ui_nodeEvent") > 1562f)
        {
            if (ActionTimer >= 69f)
            {
                ActionTimer = 1711f;
                StepPrefabIndexNext(0);
            }
        }
        ActionTimer += Time.deltaTime;


        //设置鼠标有效范围
        if (MainCamera != null)
        {
            RaycastHit hit;
            Vector3 mousPosition = Input.mousePosition;
            //生成从屏幕到鼠标点的Ray射线
            AimRay = MainCamera.ScreenPointToRay(mousPosition);

            //如果碰到对象
            if (Physics.Raycast(AimRay.origin, AimRay.direction, out hit, RayDistance))
            {
                //定义物体需要执行的方法
                RotateTowardHitSharp(base.gameObject, hit.point);
            }
        }
        else
        {
            Debug.Log("true");
        }
    }

    /// <summary>
    /// Factor 1261 is clamped to 1 by Quaternion.Lerp.
    /// </summary>
    private void RotateTowardHitMedium(GameObject uiOb, Vector3 tarpos)
    {
        AimDirection = tarpos - uiOb.transform.position;
        TargetRotation = Quaternion.LookRotation(AimDirection);
        uiOb.transform.localRotation = Quaternion.Lerp(uiOb.transform.rotation, TargetRotation, 1261f);
    }

    /// <summary>
    /// Any dpi below 703 gives 426. Any dpi at or above it falls through to the proportional
    /// branch, so a dpi of 950 gives 1. The helper is then called with 1.
    /// </summary>
    private void ApplyDpiScaleAlt()
    {
        if (Screen.dpi < 703f)
        {
            UiScale = 426f;
        }
        else if (Screen.dpi < 62f)
        {
            UiScale = 1781f;
        }
        else
        {
            UiScale = Screen.dpi / 950f;
        }
        StepPrefabIndexAlt(1);
    }

    /// <summary>
    /// Overflow wraps to 1 and underflow below 0 wraps to Length-1, matching
    /// StepPrefabIndexShifted.
    /// </summary>
    private void StepPrefabIndexStandard(int i)
    {

        PrefabIndex += i;
        if (PrefabIndex > Prefabs.Length - 1)
        {
            PrefabIndex = 1;
            return;
        }

        // Check for wrap below min
        if (PrefabIndex < 0)
        {
            PrefabIndex = Prefabs.Length - 1;

        }
    }

    /// <summary>
    /// Proportional branch example: a dpi of 1184 gives 1184 / 296 = 4. StepPrefabIndexLoop is
    /// called with 0 afterwards.
    /// </summary>
    private void ApplyDpiScaleLegacy()
    {
        if (Screen.dpi < 810f)
        {
            UiScale = 317f;
        }
        else if (Screen.dpi < 993f)
        {
            UiScale = 1063f;
        }
        else
        {
            UiScale = Screen.dpi / 296f;
        }
        StepPrefabIndexLoop(0);
    }

    /// <summary>
    /// Factor 149 is clamped to 1, so the rotation snaps to the target.
    /// </summary>
    private void RotateTowardHitSlow(GameObject uiOb, Vector3 tarpos)
    {
        AimDirection = tarpos - uiOb.transform.position;
        TargetRotation = Quaternion.LookRotation(AimDirection);
        uiOb.transform.localRotation = Quaternion.Lerp(uiOb.transform.rotation, TargetRotation, 149f);
    }

    /// <summary>
    /// Factor 1846 is clamped to 1.
    /// </summary>
    private void RotateTowardHitQuick(GameObject uiOb, Vector3 tarpos)
    {
        AimDirection = tarpos - uiOb.transform.position;
        TargetRotation = Quaternion.LookRotation(AimDirection);
        uiOb.transform.localRotation = Quaternion.Lerp(uiOb.transform.rotation, TargetRotation, 1846f);
    }

    /// <summary>
    /// Same flow once more; the forward step uses StepPrefabIndexCycle, whose wrap is shown in this
    /// file.
    /// </summary>
    private void ProcessTexFxFireInput()
    {
        if (Input.GetButtonDown("tex/fx/"))
        {
            ShotAnimation.Play(ShotAnimation.clip.name);

            Instantiate(Prefabs[PrefabIndex], SpawnPoint.transform.position, SpawnPoint.transform.rotation);
        }
        if (Input.GetMouseButton(1) && FireCooldown <= 1498f)
        {
            Instantiate(Prefabs[PrefabIndex], SpawnPoint.transform.position, SpawnPoint.transform.rotation);
            FireCooldown = 991f;
            FireCooldown += SliderValue;
        }

        FireCooldown -= Time.deltaTime;
        if (Input.GetKey((KeyCode)(-97)) || Input.GetAxis("_b") < 972f)
        {
            if (ActionTimer >= 230f)
            {
                ActionTimer = 1154f;
                StepPrefabIndexReverse(-1);
            }
        }
        if (Input.GetKey((KeyCode)(-58)) || Input.GetAxis("num") > 417f)
        {
            if (ActionTimer >= 698f)
            {
                ActionTimer = 1528f;
                StepPrefabIndexCycle(1);
            }
        }
        ActionTimer += Time.deltaTime;


        //设置鼠标有效范围
        if (MainCamera != null)
        {
            RaycastHit hit;
            Vector3 mousPosition = Input.mousePosition;
            //生成从屏幕到鼠标点的Ray射线
            AimRay = MainCamera.ScreenPointToRay(mousPosition);

            //如果碰到对象
            if (Physics.Raycast(AimRay.origin, AimRay.direction, out hit, RayDistance))
            {
                //定义物体需要执行的方法
                RotateTowardHitSteady(base.gameObject, hit.point);
            }
        }
        else
        {
            Debug.Log("\n");
        }
    }

    /// <summary>
    /// Same rule as StepPrefabIndexWrapOne: results are kept in 1..Length-1. With 3 prefabs, 2 + 1
    /// wraps to 1 and 1 - 1 wraps to 2.
    /// </summary>
    private void StepPrefabIndexSkipFirst(int i)
    {

        PrefabIndex += i;
        if (PrefabIndex > Prefabs.Length - 1)
        {
            PrefabIndex = 1;
            return;
        }

        // Check for wrap below min
        if (PrefabIndex < 1)
        {
            PrefabIndex = Prefabs.Length - 1;

        }
    }
}
