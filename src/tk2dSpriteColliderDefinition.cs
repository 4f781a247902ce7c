/*
 * Serializable description of one sprite collider, a box or circle with origin and angle, storing
 * shape-specific dimensions in generic arrays that Radius and Size read by shape.
 */
using System;
using UnityEngine;

[Serializable]
public class tk2dSpriteColliderDefinition
{
	public enum ColliderShape
	{
		Box = 0,
		Circle = 1
	}

	public ColliderShape type;

	public Vector3 origin;

	public float angle;

	public string name = "";

	public Vector3[] vectors = new Vector3[0];

	public float[] floats = new float[0];

	public float Radius
	{
		get
		{
			// Non-circles give 0; circles need at least one entry in floats.
			if (type != ColliderShape.Circle)
			{
				return 0f;
			}
			return floats[0];
		}
	}

	public Vector3 Size
	{
		get
		{
			// Non-boxes give Vector3.zero; boxes need at least one entry in vectors.
			if (type != ColliderShape.Box)
			{
				return Vector3.zero;
			}
			return vectors[0];
		}
	}

	public tk2dSpriteColliderDefinition(ColliderShape type, Vector3 origin, float angle)
	{
        this.type = type;
        this.origin = origin;
        this.angle = angle;
    }
}
