using UnityEngine;

/// <summary>
/// The base of the UI widgets: the tk2dUIItem whose press, click and hover events drive the
/// widget, and helpers to switch state objects and send the widget's messages.
/// </summary>
public class tk2dUIBaseItemControl : MonoBehaviour
{
	public tk2dUIItem uiItem;

	public tk2dUIItem Item
	{
		get { return uiItem; }
	}

	/// <summary>The object the widget's messages go to (its item's message target).</summary>
	public GameObject SendMessageTarget
	{
		get { return uiItem != null ? uiItem.MessageTarget : null; }
		set
		{
			if (uiItem != null)
			{
				uiItem.MessageTarget = value;
			}
		}
	}

	public static void ChangeGameObjectActiveState(GameObject go, bool isActive)
	{
		if (go.activeSelf != isActive)
		{
			go.SetActive(isActive);
		}
	}

	public static void ChangeGameObjectActiveStateWithNullCheck(GameObject go, bool isActive)
	{
		if (go != null)
		{
			ChangeGameObjectActiveState(go, isActive);
		}
	}

	/// <summary>Sends methodName (when set) with param to the item's message target.</summary>
	protected void ForwardMessageToItem(string methodName, object param)
	{
		GameObject target = SendMessageTarget;
		if (target != null && methodName != null && methodName.Length > 0)
		{
			target.SendMessage(methodName, param, SendMessageOptions.RequireReceiver);
		}
	}
}
