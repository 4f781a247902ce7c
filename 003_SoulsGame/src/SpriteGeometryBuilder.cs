using UnityEngine;

/// <summary>
/// Fills the vertex, uv, colour and index buffers of the sprite renderers.
/// A plain sprite's four positions are lower-left, lower-right, upper-left, upper-right.
/// </summary>
public static class SpriteGeometryBuilder
{
	/// <summary>The colour of count vertices from offset; with premultiplied alpha, rgb is multiplied by a.</summary>
	public static void SetSpriteColors(Color32[] dest, int offset, int count, Color color, bool premultipliedAlpha)
	{
		Color c = color;
		if (premultipliedAlpha)
		{
			c.r *= c.a;
			c.g *= c.a;
			c.b *= c.a;
		}
		Color32 c32 = c;
		for (int i = 0; i < count; i++)
		{
			dest[offset + i] = c32;
		}
	}

	/// <summary>
	/// The anchor point of a width x height pixel area, from its top-left corner with y down (the
	/// form SpriteCollectionBuilder takes).
	/// </summary>
	public static Vector2 GetAnchorOffset(tk2dBaseSprite.Anchor anchor, float width, float height)
	{
		Vector2 offset = Vector2.zero;
		switch (anchor)
		{
			case tk2dBaseSprite.Anchor.LowerLeft:
			case tk2dBaseSprite.Anchor.MiddleLeft:
			case tk2dBaseSprite.Anchor.UpperLeft:
				break;
			case tk2dBaseSprite.Anchor.LowerCenter:
			case tk2dBaseSprite.Anchor.MiddleCenter:
			case tk2dBaseSprite.Anchor.UpperCenter:
				offset.x = Mathf.Round(width / 2f);
				break;
			case tk2dBaseSprite.Anchor.LowerRight:
			case tk2dBaseSprite.Anchor.MiddleRight:
			case tk2dBaseSprite.Anchor.UpperRight:
				offset.x = width;
				break;
		}
		switch (anchor)
		{
			case tk2dBaseSprite.Anchor.UpperLeft:
			case tk2dBaseSprite.Anchor.UpperCenter:
			case tk2dBaseSprite.Anchor.UpperRight:
				break;
			case tk2dBaseSprite.Anchor.MiddleLeft:
			case tk2dBaseSprite.Anchor.MiddleCenter:
			case tk2dBaseSprite.Anchor.MiddleRight:
				offset.y = Mathf.Round(height / 2f);
				break;
			case tk2dBaseSprite.Anchor.LowerLeft:
			case tk2dBaseSprite.Anchor.LowerCenter:
			case tk2dBaseSprite.Anchor.LowerRight:
				offset.y = height;
				break;
		}
		return offset;
	}

	/// <summary>Fraction (0..1) of a rectangle's width and height at which its anchor sits, from the lower left.</summary>
	public static Vector2 GetAnchorFraction(tk2dBaseSprite.Anchor anchor)
	{
		int i = (int)anchor;
		return new Vector2((i % 3) * 0.5f, (i / 3) * 0.5f);
	}

	/// <summary>
	/// The 4x4 grid of a nine-sliced sprite (vertex y * 4 + x). dimensions are in pixels (texels
	/// of the sprite); borderBottomRight = (bottom, right) and borderTopLeft = (top, left) are
	/// fractions of the sprite's source size. Puts out the box collider centre and half size.
	/// </summary>
	public static void SetSlicedSpriteGeometry(Vector3[] pos, Vector2[] uv, int offset, out Vector3 boundsCenter, out Vector3 boundsExtents, tk2dSpriteDefinition spriteDef, Vector3 scale, Vector2 dimensions, Vector2 borderBottomRight, Vector2 borderTopLeft, tk2dBaseSprite.Anchor anchor, float colliderOffsetZ, float colliderExtentZ)
	{
		float width = dimensions.x * spriteDef.texelSize.x * scale.x;
		float height = dimensions.y * spriteDef.texelSize.y * scale.y;
		Vector2 srcSize = spriteDef.untrimmedBoundsData[1];
		float left = borderTopLeft.y * srcSize.x * scale.x;
		float right = borderBottomRight.y * srcSize.x * scale.x;
		float bottom = borderBottomRight.x * srcSize.y * scale.y;
		float top = borderTopLeft.x * srcSize.y * scale.y;

		Vector2 frac = GetAnchorFraction(anchor);
		float x0 = -frac.x * width;
		float y0 = -frac.y * height;
		float[] xs = { x0, x0 + left, x0 + width - right, x0 + width };
		float[] ys = { y0, y0 + bottom, y0 + height - top, y0 + height };

		Vector2 uvMin = spriteDef.uvs[0];
		Vector2 uvMax = spriteDef.uvs[3];
		float[] us = { uvMin.x, Mathf.Lerp(uvMin.x, uvMax.x, borderTopLeft.y), Mathf.Lerp(uvMin.x, uvMax.x, 1f - borderBottomRight.y), uvMax.x };
		float[] vs = { uvMin.y, Mathf.Lerp(uvMin.y, uvMax.y, borderBottomRight.x), Mathf.Lerp(uvMin.y, uvMax.y, 1f - borderTopLeft.x), uvMax.y };

		for (int y = 0; y < 4; y++)
		{
			for (int x = 0; x < 4; x++)
			{
				pos[offset + y * 4 + x] = new Vector3(xs[x], ys[y], 0f);
				uv[offset + y * 4 + x] = new Vector2(us[x], vs[y]);
			}
		}

		boundsCenter = new Vector3(x0 + width / 2f, y0 + height / 2f, colliderOffsetZ);
		boundsExtents = new Vector3(Mathf.Abs(width / 2f), Mathf.Abs(height / 2f), colliderExtentZ);
	}

	/// <summary>Indices of the 4x4 grid: nine quads, or the eight around the middle when borderOnly.</summary>
	public static void SetSlicedSpriteIndices(int[] indices, int offset, int vStart, tk2dSpriteDefinition spriteDef, bool borderOnly)
	{
		int n = offset;
		for (int y = 0; y < 3; y++)
		{
			for (int x = 0; x < 3; x++)
			{
				if (borderOnly && x == 1 && y == 1)
				{
					continue;
				}
				n = SetQuadIndices(indices, n, vStart + y * 4 + x, 4);
			}
		}
	}

	/// <summary>Two clockwise triangles of the quad whose lower-left vertex is v, rows stride apart.</summary>
	public static int SetQuadIndices(int[] indices, int n, int v, int stride)
	{
		indices[n++] = v;
		indices[n++] = v + stride;
		indices[n++] = v + stride + 1;
		indices[n++] = v;
		indices[n++] = v + stride + 1;
		indices[n++] = v + 1;
		return n;
	}

	/// <summary>
	/// Normals and tangents for generated vertices: each takes those of the definition's corner
	/// nearest to it within the box min..max.
	/// </summary>
	public static void SetSpriteVertexNormals(Vector3[] pos, Vector3 pMin, Vector3 pMax, Vector3[] spriteDefNormals, Vector4[] spriteDefTangents, Vector3[] normals, Vector4[] tangents)
	{
		Vector3 size = pMax - pMin;
		for (int i = 0; i < pos.Length; i++)
		{
			float fx = size.x == 0f ? 0f : (pos[i].x - pMin.x) / size.x;
			float fy = size.y == 0f ? 0f : (pos[i].y - pMin.y) / size.y;
			int corner = (fy >= 0.5f ? 2 : 0) + (fx >= 0.5f ? 1 : 0);
			if (normals.Length > i && spriteDefNormals != null && spriteDefNormals.Length > corner)
			{
				normals[i] = spriteDefNormals[corner];
			}
			if (tangents.Length > i && spriteDefTangents != null && spriteDefTangents.Length > corner)
			{
				tangents[i] = spriteDefTangents[corner];
			}
		}
	}
}
