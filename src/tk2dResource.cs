/*
 * ScriptableObject asset that holds one reference to another Unity object.
 */
using UnityEngine;

public class tk2dResource : ScriptableObject 
{
	public Object objectReference;
}
