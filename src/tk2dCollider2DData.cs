using System;
using UnityEngine;

/// <summary>
/// Serializable so Unity saves points with the sprite's data.
/// </summary>
[Serializable]
public class tk2dCollider2DData
{
	/// <summary>
	/// A list of points defining polygons for this collider
	/// </summary>
	public Vector2[] points = new Vector2[0];

	/// <summary>
	/// Leaves points as an empty array, never null.
	/// </summary>
	public tk2dCollider2DData()
	{
	}
}
