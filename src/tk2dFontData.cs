/*
 * Serializable records holding each glyph's position and UV bounds, flip flag, gradient UVs,
 * advance and channel, plus kerning amounts for character pairs.
 */
using System;
using UnityEngine;

[Serializable]
public class tk2dFontChar
{
	public Vector3 PositionMin;
	public Vector3 PositionMax;

	public Vector3 UvMin;
	public Vector3 UvMax;

	public bool flipped;

	public Vector2[] gradientUv;

	public float advance = 0.0f;
	public int channel = 0;
}

[Serializable]
public class tk2dFontKerning
{
	public int FirstChar, SecondChar;
	public float amount;
}
