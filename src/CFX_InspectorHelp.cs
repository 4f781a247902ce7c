/*
 * Unity component storing a visibility flag, title, body text and index; no behavior.
 */
using UnityEngine;

public class CFX_InspectorHelp : MonoBehaviour {
	
	public bool IsHelpVisible;
	
	public string HelpTitle;
	
	public string HelpBody;
	
	public int HelpIndex;
}
