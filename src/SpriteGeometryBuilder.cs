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

	/// <summary>
	/// The four corners of a clipped sprite: the part of its quad between clipMin and clipMax
	/// (fractions 0..1 of the untrimmed sprite, from the lower left), uvs cut to match. Puts out
	/// the clipped box's centre and half size for the collider.
	/// </summary>
	public static void SetClippedSpriteGeometry(Vector3[] pos, Vector2[] uv, int offset, out Vector3 boundsCenter, out Vector3 boundsExtents, tk2dSpriteDefinition spriteDef, Vector3 scale, Vector2 clipMin, Vector2 clipMax, float colliderOffsetZ, float colliderExtentZ)
	{
		Vector3 umin = spriteDef.untrimmedBoundsData[0] - spriteDef.untrimmedBoundsData[1] * 0.5f;
		Vector3 usize = spriteDef.untrimmedBoundsData[1];
		Vector3 lo = spriteDef.positions[0];
		Vector3 hi = spriteDef.positions[3];
		// The clip box in sprite space, kept inside the drawn (trimmed) quad.
		float x0 = Mathf.Clamp(umin.x + usize.x * clipMin.x, lo.x, hi.x);
		float x1 = Mathf.Clamp(umin.x + usize.x * clipMax.x, lo.x, hi.x);
		float y0 = Mathf.Clamp(umin.y + usize.y * clipMin.y, lo.y, hi.y);
		float y1 = Mathf.Clamp(umin.y + usize.y * clipMax.y, lo.y, hi.y);
		float fx0 = hi.x == lo.x ? 0f : (x0 - lo.x) / (hi.x - lo.x);
		float fx1 = hi.x == lo.x ? 0f : (x1 - lo.x) / (hi.x - lo.x);
		float fy0 = hi.y == lo.y ? 0f : (y0 - lo.y) / (hi.y - lo.y);
		float fy1 = hi.y == lo.y ? 0f : (y1 - lo.y) / (hi.y - lo.y);

		pos[offset + 0] = Vector3.Scale(new Vector3(x0, y0, 0f), scale);
		pos[offset + 1] = Vector3.Scale(new Vector3(x1, y0, 0f), scale);
		pos[offset + 2] = Vector3.Scale(new Vector3(x0, y1, 0f), scale);
		pos[offset + 3] = Vector3.Scale(new Vector3(x1, y1, 0f), scale);

		Vector2[] src = spriteDef.uvs;
		uv[offset + 0] = UvAt(src, fx0, fy0);
		uv[offset + 1] = UvAt(src, fx1, fy0);
		uv[offset + 2] = UvAt(src, fx0, fy1);
		uv[offset + 3] = UvAt(src, fx1, fy1);

		Vector3 a = pos[offset + 0];
		Vector3 b = pos[offset + 3];
		boundsCenter = new Vector3((a.x + b.x) / 2f, (a.y + b.y) / 2f, colliderOffsetZ);
		boundsExtents = new Vector3(Mathf.Abs(b.x - a.x) / 2f, Mathf.Abs(b.y - a.y) / 2f, colliderExtentZ);
	}

	/// <summary>The uv at fractions fx, fy across a quad's four uvs (rotated packing included).</summary>
	private static Vector2 UvAt(Vector2[] quadUvs, float fx, float fy)
	{
		Vector2 bottom = Vector2.Lerp(quadUvs[0], quadUvs[1], fx);
		Vector2 top = Vector2.Lerp(quadUvs[2], quadUvs[3], fx);
		return Vector2.Lerp(bottom, top, fy);
	}

	/// <summary>The definition's indices, moved to start at vertex vStart, written from offset.</summary>
	public static void SetIndices(int[] indices, int offset, int vStart, tk2dSpriteDefinition spriteDef)
	{
		int[] src = spriteDef.indices;
		int n = Mathf.Min(src.Length, indices.Length - offset);
		for (int i = 0; i < n; i++)
		{
			indices[offset + i] = vStart + src[i];
		}
	}

	/// <summary>
	/// Tiles of a tiled sprite: how many whole or cut copies of the sprite cover dimensions
	/// (pixels) across and up.
	/// </summary>
	private static void TileCounts(tk2dSpriteDefinition spriteDef, Vector2 dimensions, out int across, out int up, out Vector2 tilePixels)
	{
		Vector3 size = spriteDef.untrimmedBoundsData[1];
		tilePixels = new Vector2(size.x / spriteDef.texelSize.x, size.y / spriteDef.texelSize.y);
		across = Mathf.Max(0, Mathf.CeilToInt(dimensions.x / tilePixels.x - 0.0001f));
		up = Mathf.Max(0, Mathf.CeilToInt(dimensions.y / tilePixels.y - 0.0001f));
	}

	/// <summary>Four vertices and six indices per tile.</summary>
	public static void GetTiledSpriteGeomDesc(out int numVertices, out int numIndices, tk2dSpriteDefinition spriteDef, Vector2 dimensions)
	{
		int across;
		int up;
		Vector2 tilePixels;
		TileCounts(spriteDef, dimensions, out across, out up, out tilePixels);
		numVertices = across * up * 4;
		numIndices = across * up * 6;
	}

	/// <summary>
	/// The sprite repeated over dimensions (pixels), from the lower left, the last row and
	/// column cut short (uvs cut to match); placed by anchor. Puts out the collider box.
	/// </summary>
	public static void SetTiledSpriteGeom(Vector3[] pos, Vector2[] uv, int offset, out Vector3 boundsCenter, out Vector3 boundsExtents, tk2dSpriteDefinition spriteDef, Vector3 scale, Vector2 dimensions, tk2dBaseSprite.Anchor anchor, float colliderOffsetZ, float colliderExtentZ)
	{
		int across;
		int up;
		Vector2 tilePixels;
		TileCounts(spriteDef, dimensions, out across, out up, out tilePixels);
		Vector2 texel = spriteDef.texelSize;
		float width = dimensions.x * texel.x * scale.x;
		float height = dimensions.y * texel.y * scale.y;
		Vector2 frac = GetAnchorFraction(anchor);
		float x0 = -frac.x * width;
		float y0 = -frac.y * height;
		int v = offset;
		for (int ty = 0; ty < up; ty++)
		{
			float py0 = ty * tilePixels.y;
			float py1 = Mathf.Min(dimensions.y, py0 + tilePixels.y);
			float fy = (py1 - py0) / tilePixels.y;
			for (int tx = 0; tx < across; tx++)
			{
				float px0 = tx * tilePixels.x;
				float px1 = Mathf.Min(dimensions.x, px0 + tilePixels.x);
				float fx = (px1 - px0) / tilePixels.x;
				float ax = x0 + px0 * texel.x * scale.x;
				float bx = x0 + px1 * texel.x * scale.x;
				float ay = y0 + py0 * texel.y * scale.y;
				float by = y0 + py1 * texel.y * scale.y;
				pos[v + 0] = new Vector3(ax, ay, 0f);
				pos[v + 1] = new Vector3(bx, ay, 0f);
				pos[v + 2] = new Vector3(ax, by, 0f);
				pos[v + 3] = new Vector3(bx, by, 0f);
				uv[v + 0] = UvAt(spriteDef.uvs, 0f, 0f);
				uv[v + 1] = UvAt(spriteDef.uvs, fx, 0f);
				uv[v + 2] = UvAt(spriteDef.uvs, 0f, fy);
				uv[v + 3] = UvAt(spriteDef.uvs, fx, fy);
				v += 4;
			}
		}
		boundsCenter = new Vector3(x0 + width / 2f, y0 + height / 2f, colliderOffsetZ);
		boundsExtents = new Vector3(Mathf.Abs(width / 2f), Mathf.Abs(height / 2f), colliderExtentZ);
	}

	/// <summary>The sprite's quad indices once per tile.</summary>
	public static void SetTiledSpriteIndices(int[] indices, int offset, int vStart, tk2dSpriteDefinition spriteDef, Vector2 dimensions)
	{
		int across;
		int up;
		Vector2 tilePixels;
		TileCounts(spriteDef, dimensions, out across, out up, out tilePixels);
		int n = offset;
		for (int t = 0; t < across * up; t++)
		{
			for (int i = 0; i < 6; i++)
			{
				indices[n++] = vStart + t * 4 + spriteDef.indices[i];
			}
		}
	}
}
