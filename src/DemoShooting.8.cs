/*
 * Runs per-frame shooting input and draws on-screen GUI for a component that spawns the prefab
 * chosen by PrefabIndex at SpawnPoint. The three input handlers share one shape. A button press
 * plays ShotAnimation and spawns. A held mouse button spawns once FireCooldown falls to a
 * threshold. Keys or axes, gated by ActionTimer, call index-changing methods. A mouse raycast then
 * turns this object toward the hit point. The GUI methods write SliderValue, which each held-fire
 * branch adds to the reset cooldown.
 */
using System;
using UnityEngine;

public partial class DemoShooting : MonoBehaviour
{
	private void HandleShootInput2()
	{
		if (Input.GetButtonDown(" "))
		{
			this.ShotAnimation.Play(this.ShotAnimation.clip.name);
			UnityEngine.Object.Instantiate<GameObject>(this.Prefabs[this.PrefabIndex], this.SpawnPoint.transform.position, this.SpawnPoint.transform.rotation);
		}
		// With SliderValue 200 the reset gives 2011, so the next held shot waits until summed
		// deltaTime brings it down by 1867 to 144.
		if (Input.GetMouseButton(1) && this.FireCooldown <= 144f)
		{
			UnityEngine.Object.Instantiate<GameObject>(this.Prefabs[this.PrefabIndex], this.SpawnPoint.transform.position, this.SpawnPoint.transform.rotation);
			this.FireCooldown = 1811f;
			this.FireCooldown += this.SliderValue;
		}
		// Runs on every call, firing or not, so the cooldown keeps counting down between presses.
		this.FireCooldown -= Time.deltaTime;
		if (Input.GetKey((KeyCode)(-123)) || Input.GetAxis("icon") < 1637f)
		{
			// ActionTimer is shared by both branches. Starting at 1300 with both inputs held, this
			// branch sets 924 and steps by -1. The next branch then sees 924 ≥ 71, sets 1257 and
			// steps by +1 in the same call.
			if (this.ActionTimer >= 1244f)
			{
				this.ActionTimer = 924f;
				this.iijijjjijjijjijjjjjjijiijiijjjijiijjiijjjjjjiji(-1);
			}
		}
		if (Input.GetKey(KeyCode.BackQuote) || Input.GetAxis("CanvasTips") > 1055f)
		{
			if (this.ActionTimer >= 71f)
			{
				this.ActionTimer = 1257f;
				this.jjiijiijjijiijjijjjiijiijjjijjiiiijijiiijjjiiji(1);
			}
		}
		// Growth comes after both checks, so a freshly reset value is first compared on the next
		// call.
		this.ActionTimer += Time.deltaTime;
		if (this.MainCamera != null)
		{
			RaycastHit raycastHit;
			Vector3 mousePosition = Input.mousePosition;
			this.AimRay = this.MainCamera.ScreenPointToRay(mousePosition);
			// Hits beyond RayDistance are ignored, leaving the rotation unchanged.
			if (Physics.Raycast(this.AimRay.origin, this.AimRay.direction, out raycastHit, this.RayDistance))
			{
				this.ijjjiijjjjjijiijijjijjiiijiiijiiijjiijjijiiiiii(base.gameObject, raycastHit.point);
			}
		}
		else
		{
			// Without a camera no ray is built, so AimRay keeps its last value.
			Debug.Log("objHint");
		}
	}

	/// <summary>
	/// Stores AimDirection and TargetRotation in fields before rotating the shooter.
	/// </summary>
	private void TurnTowardTarget(GameObject shooter, Vector3 targetPoint)
	{
		this.AimDirection = targetPoint - shooter.transform.position;
		this.TargetRotation = Quaternion.LookRotation(this.AimDirection);
		// Quaternion.Lerp clamps its factor to 0..1, so 598 applies TargetRotation outright rather
		// than turning gradually.
		shooter.transform.localRotation = Quaternion.Lerp(shooter.transform.rotation, this.TargetRotation, 598f);
	}

	/// <summary>
	/// Same shape as HandleShootInput2 with a "wall" button and the left mouse button. FireCooldown
	/// and ActionTimer are the shared fields, so this handler continues counts left by the others.
	/// </summary>
	private void HandleWallInput()
	{
		if (Input.GetButtonDown("wall"))
		{
			this.ShotAnimation.Play(this.ShotAnimation.clip.name);
			UnityEngine.Object.Instantiate<GameObject>(this.Prefabs[this.PrefabIndex], this.SpawnPoint.transform.position, this.SpawnPoint.transform.rotation);
		}
		if (Input.GetMouseButton(0) && this.FireCooldown <= 433f)
		{
			UnityEngine.Object.Instantiate<GameObject>(this.Prefabs[this.PrefabIndex], this.SpawnPoint.transform.position, this.SpawnPoint.transform.rotation);
			// The reset is 44 plus SliderValue, so any SliderValue up to 389 lets the next call
			// fire again.
			this.FireCooldown = 44f;
			this.FireCooldown += this.SliderValue;
		}
		this.FireCooldown -= Time.deltaTime;
		if (Input.GetKey(KeyCode.X) || Input.GetAxis("==") < 1993f)
		{
			if (this.ActionTimer >= 216f)
			{
				this.ActionTimer = 1858f;
				this.StepPrefabIndexWrapOne(-1);
			}
		}
		if (Input.GetKey(KeyCode.Tilde) || Input.GetAxis("end") > 426f)
		{
			if (this.ActionTimer >= 1396f)
			{
				this.ActionTimer = 1124f;
				this.ijjjjjjiiiijjjjiijjjjjijijjjjjiiijiijiijijiiiii(0);
			}
		}
		this.ActionTimer += Time.deltaTime;
		if (this.MainCamera != null)
		{
			RaycastHit raycastHit;
			Vector3 mousePosition = Input.mousePosition;
			this.AimRay = this.MainCamera.ScreenPointToRay(mousePosition);
			if (Physics.Raycast(this.AimRay.origin, this.AimRay.direction, out raycastHit, this.RayDistance))
			{
				this.TurnTowardTargetSlow(base.gameObject, raycastHit.point);
			}
		}
		else
		{
			Debug.Log("onClickNode");
		}
	}

	/// <summary>
	/// Every rectangle is multiplied by UiScale, so labels and the slider scale together.
	/// </summary>
	private void DrawDebugGui()
	{
		GUI.Label(new Rect(464f * this.UiScale, 1356f * this.UiScale, 1131f * this.UiScale, 484f * this.UiScale), "temp");
		GUI.Label(new Rect(281f * this.UiScale, 1137f * this.UiScale, 700f * this.UiScale, 1173f * this.UiScale), "tn");
		GUI.Label(new Rect(1630f * this.UiScale, 144f * this.UiScale, 1686f * this.UiScale, 1862f * this.UiScale), "saveCardData");
		// The slider's return replaces SliderValue on each call, kept within 168 to 992.
		this.SliderValue = GUI.HorizontalSlider(new Rect(169f * this.UiScale, 369f * this.UiScale, 274f * this.UiScale, 510f * this.UiScale), this.SliderValue, 168f, 992f);
		GUI.Label(new Rect(1379f * this.UiScale, 561f * this.UiScale, 1381f * this.UiScale, 166f * this.UiScale), "[CFX_SpawnSystem.GetNextObject()] There are no active instances available in the pool for \"");
	}

	/// <summary>
	/// Wraps only one step past either end. With four prefabs, 3 + 1 becomes 0 and 0 - 1 becomes 3,
	/// and 0 - 5 also lands on 3.
	/// </summary>
	private void StepPrefabIndex(int step)
	{
		this.PrefabIndex += step;
		if (this.PrefabIndex > this.Prefabs.Length - 1)
		{
			this.PrefabIndex = 0;
		}
		else if (this.PrefabIndex < 0)
		{
			this.PrefabIndex = this.Prefabs.Length - 1;
		}
	}

	private void DrawModeGui()
	{
		GUI.Label(new Rect(122f * this.UiScale, 1278f * this.UiScale, 995f * this.UiScale, 807f * this.UiScale), "!=");
		GUI.Label(new Rect(103f * this.UiScale, 1497f * this.UiScale, 300f * this.UiScale, 777f * this.UiScale), "wall");
		GUI.Label(new Rect(1527f * this.UiScale, 262f * this.UiScale, 1920f * this.UiScale, 1273f * this.UiScale), "wall");
		// Writes the same SliderValue field as DrawDebugGui, with bounds 294 and 104.
		this.SliderValue = GUI.HorizontalSlider(new Rect(1480f * this.UiScale, 692f * this.UiScale, 1951f * this.UiScale, 1095f * this.UiScale), this.SliderValue, 294f, 104f);
		GUI.Label(new Rect(1733f * this.UiScale, 1756f * this.UiScale, 1496f * this.UiScale, 1228f * this.UiScale), "boss");
	}

	/// <summary>
	/// Third variant, using a "target" button and the right mouse button.
	/// </summary>
	private void HandleTargetInput()
	{
		if (Input.GetButtonDown("target"))
		{
			this.ShotAnimation.Play(this.ShotAnimation.clip.name);
			UnityEngine.Object.Instantiate<GameObject>(this.Prefabs[this.PrefabIndex], this.SpawnPoint.transform.position, this.SpawnPoint.transform.rotation);
		}
		if (Input.GetMouseButton(1) && this.FireCooldown <= 546f)
		{
			UnityEngine.Object.Instantiate<GameObject>(this.Prefabs[this.PrefabIndex], this.SpawnPoint.transform.position, this.SpawnPoint.transform.rotation);
			// Resets to 147 plus SliderValue, checked against 546 for the next held shot.
			this.FireCooldown = 147f;
			this.FireCooldown += this.SliderValue;
		}
		this.FireCooldown -= Time.deltaTime;
		if (Input.GetKey((KeyCode)14) || Input.GetAxis("\u3164\u3164") < 419f)
		{
			if (this.ActionTimer >= 1341f)
			{
				this.ActionTimer = 1047f;
				this.ijiiiijjjjiiijjjjjiijijjiijjjjjiiiiijjjjijjjiji(-1);
			}
		}
		if (Input.GetKey(KeyCode.F) || Input.GetAxis("{0}{1}") > 1118f)
		{
			if (this.ActionTimer >= 1772f)
			{
				this.ActionTimer = 463f;
				this.StepPrefabIndexWrapZero(1);
			}
		}
		this.ActionTimer += Time.deltaTime;
		if (this.MainCamera != null)
		{
			RaycastHit raycastHit;
			Vector3 mousePosition = Input.mousePosition;
			this.AimRay = this.MainCamera.ScreenPointToRay(mousePosition);
			if (Physics.Raycast(this.AimRay.origin, this.AimRay.direction, out raycastHit, this.RayDistance))
			{
				this.iiijiiijijijjjiiiijiijiijiijijjiijjjjijiijjiiii(base.gameObject, raycastHit.point);
			}
		}
		else
		{
			Debug.Log("onClickAttri");
		}
	}
}
