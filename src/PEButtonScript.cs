/*
 * Forwards a UI button's click and hover events to the shared UICanvasManager, passing the
 * button's direction so the manager can act on clicks and show a matching tooltip.
 */
using JsonFx.Json;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;
public class PEButtonScript : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{ 
	private Button button;
	
	
	public CycleDirection direction;

	private void Start() {
	button = base.gameObject.GetComponent<UnityEngine.UI.Button>();
	}

	    public void OnButtonClicked() { UICanvasManager.Instance.UIButtonClick(direction); }

	public void OnPointerExit(PointerEventData eventData){
	// Clears the input lock that OnPointerEnter sets, so the lock lasts only while the pointer is
	// over this button.
	UICanvasManager.Instance.IsInputLocked = false;
	UICanvasManager.Instance.ClearToolTip();
	}

	public void OnPointerEnter(PointerEventData eventData){
	UICanvasManager.Instance.IsInputLocked = true;
	UICanvasManager.Instance.UpdateToolTip(direction);
	}
}
