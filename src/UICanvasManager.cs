using UnityEngine;
using UnityEngine.UI;

public class UICanvasManager : MonoBehaviour
{
	//made a singleton for ease of use
	//can call it like this UICanvasManager.Instance.method();
	public static UICanvasManager Instance;

	public bool IsInputLocked;

	//Get these from the inspector
	public Text EffectNameText;
	public Text ToolTipText;

	/// <summary>
	/// This one RaycastHit is reused and overwritten by every click.
	/// </summary>
	RaycastHit hit = new RaycastHit();

	private void Awake()
	{
		// If a second instance wakes, it replaces this reference.
		Instance = this;
	}

	private void Start()
	{
		// This runs in Start rather than Awake so every object's Awake has already run before the
		// library is asked for the name.
		if(EffectNameText != null)
		{
            EffectNameText.text = ParticleEffectsLibrary.Instance.GetCurrentPENameString();
        }
	}

	private void Update()
	{
		//left click spawns the current effect, unless input is locked
		if (!IsInputLocked && Input.GetMouseButtonUp(0))
		{
			SpawnCurrentParticleEffect();
		}

		// Input locking only blocks click spawning, so the A and D keys still step through effects
		// while IsInputLocked is true.
		if (Input.GetKeyUp(KeyCode.A))
		{
			OnPreviousPEButtonClick();
		}

		if (Input.GetKeyUp(KeyCode.D))
		{
			OnNextPEButtonClick();
		}
	}

	//==========================================
	// UI Tool Tips
	//=========================================
	public void UpdateToolTip(CycleDirection direction)
	{
        //checks if the textbox we want to update has been assigned
        if (ToolTipText != null)
        {
            //then based off what type of tool tip is has been passed in, we then update the text to dispaly the correct thing
            if (direction == CycleDirection.Previous)
            {
                ToolTipText.text = "Select Previous Particle Effect";
                return;
            }
            // Any other direction value leaves the previous tooltip text in place.
            if (direction == CycleDirection.Next)
            {
                ToolTipText.text = "Select Next Particle Effect";
                return;
            }

        }
    }

	public void ClearToolTip()
	{
		if (ToolTipText != null)
		{
			ToolTipText.text = "";
		}
	}

//==================================
// Navigation Buttons
//===================================


/// <summary>
/// This mothod is an onClick event for the Next Button
/// calls the ParticleEffectsLibrary class, where is calls the NextParticleEffect() method
/// to move to the next particle appartus in the list.
/// Aftrwards, if the textbox has been assigned, we then update the text to be the name of the object
/// </summary>

private void OnNextPEButtonClick()
	{
		ParticleEffectsLibrary.Instance.NextParticleEffect();
		// The name is read after stepping, so the label shows the newly selected effect.
		if(EffectNameText != null)
		{
			EffectNameText.text = ParticleEffectsLibrary.Instance.GetCurrentPENameString();
		}

	}

	/// <summary>
	/// This mothod is an onClick event for the Previous Button
	/// calls the ParticleEffectsLibrary class, where is calls the PreviousParticleEffect() method
	/// to move to the previous particle appartus in the list.
	/// Aftrwards, if the textbox has been assigned, we then update the text to be the name of the object
	/// </summary>
	private void OnPreviousPEButtonClick()
	{
		ParticleEffectsLibrary.Instance.PreviousParticleEffect();
		if(EffectNameText != null)
		{
			EffectNameText.text = ParticleEffectsLibrary.Instance.GetCurrentPENameString();
		}

	}

	//casts a ray from the mouse position and spawns the current effect where it hits
	private void SpawnCurrentParticleEffect()
	{
		// Nothing spawns when the ray hits no collider. Camera.main needs a camera tagged
		// MainCamera.
		if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit))
		{
			ParticleEffectsLibrary.Instance.SpawnParticleEffect(hit.point);
		}
	}

    public void UIButtonClick(CycleDirection direction)
	{
		if(direction == CycleDirection.Next)
		{
			OnNextPEButtonClick();
		}
		else if (direction == CycleDirection.Previous)
		{
			OnPreviousPEButtonClick();
		}
	}

}
