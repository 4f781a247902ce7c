/*
 * Edit-mode component whose static sprite-collection register and unregister calls have empty
 * bodies and do nothing.
 */
using UnityEngine;

[ExecuteInEditMode]
public class tk2dEditorSpriteDataUnloader : MonoBehaviour
{
	public static void Register(tk2dSpriteCollectionData spriteCollection)
	{
	}

	public static void Unregister(tk2dSpriteCollectionData spriteCollection)
	{
	}
}
