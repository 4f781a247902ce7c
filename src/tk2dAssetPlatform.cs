/*
 * Serializable pair of a platform name and a scale factor, defaulting to 1.
 */
using UnityEngine;

[System.Serializable]
public class tk2dAssetPlatform
{
	public tk2dAssetPlatform(string name, float scale)
	{
		this.name = name;
		this.scale = scale;
	}
	public string name = "";
	public float scale = 1.0f;
}
