using UnityEngine;

/// <summary>
/// Makes sprite collections at run time from a texture: one sprite definition per region.
/// Regions are in texture pixels with y counted down from the top; an anchor is the pixel point
/// of its region (from the region's top-left, y down) that becomes the sprite's origin.
/// </summary>
public static class SpriteCollectionBuilder
{
	public static tk2dSpriteCollectionData CreateFromTexture(Texture texture, tk2dSpriteCollectionSize size, Rect region, Vector2 anchor)
	{
		return CreateFromTexture(texture, size, new string[] { "Unnamed" }, new Rect[] { region }, new Vector2[] { anchor });
	}

	public static tk2dSpriteCollectionData CreateFromTexture(Texture texture, tk2dSpriteCollectionSize size, string[] names, Rect[] regions, Vector2[] anchors)
	{
		return CreateFromTexture(null, texture, size, new Vector2(texture.width, texture.height), names, regions, null, anchors, null);
	}

	/// <summary>
	/// The collection component is put on a new object under parentObject (or on parentObject
	/// itself when it has none yet). trimRects and rotated may be null.
	/// </summary>
	public static tk2dSpriteCollectionData CreateFromTexture(GameObject parentObject, Texture texture, tk2dSpriteCollectionSize size, Vector2 textureDimensions, string[] names, Rect[] regions, Rect[] trimRects, Vector2[] anchors, bool[] rotated)
	{
		GameObject go = parentObject;
		if (go == null || go.GetComponent<tk2dSpriteCollectionData>() != null)
		{
			go = new GameObject("SpriteCollection");
			if (parentObject != null)
			{
				go.transform.parent = parentObject.transform;
			}
		}
		tk2dSpriteCollectionData data = go.AddComponent<tk2dSpriteCollectionData>();
		data.version = tk2dSpriteCollectionData.CurrentVersion;
		data.materialIds = new int[] { 0 };
		data.textures = new Texture[] { texture };

		Material material = new Material(Shader.Find("tk2d/BlendVertexColor"));
		material.mainTexture = texture;
		data.BuildMaterials = new Material[] { material };

		float unitsPerPixel = 2f * size.OrthoSize / size.TargetHeight;
		data.spriteDefinitions = new tk2dSpriteDefinition[regions.Length];
		for (int i = 0; i < regions.Length; i++)
		{
			Rect trim = (trimRects != null && i < trimRects.Length) ? trimRects[i] : new Rect(0, 0, regions[i].width, regions[i].height);
			Vector2 anchor = (anchors != null && i < anchors.Length) ? anchors[i] : Vector2.zero;
			bool rot = rotated != null && i < rotated.Length && rotated[i];
			data.spriteDefinitions[i] = CreateDefinition(names[i], material, textureDimensions, regions[i], trim, anchor, rot, unitsPerPixel);
		}
		return data;
	}

	/// <summary>A collection of whole-texture sprites, one per texture, anchored at their centres.</summary>
	public static tk2dSpriteCollectionData CreateSimpleSpriteCollection(Texture texture, tk2dSpriteCollectionSize size, string name)
	{
		Rect region = new Rect(0, 0, texture.width, texture.height);
		return CreateFromTexture(null, texture, size, new Vector2(texture.width, texture.height), new string[] { name }, new Rect[] { region }, null, new Vector2[] { new Vector2(texture.width / 2f, texture.height / 2f) }, null);
	}

	/// <summary>
	/// Reads TexturePacker's plain export: lines "~s name", "~r x y w h" (region),
	/// "~q x y w h" (trim), "~o anchorX anchorY", "~R" (rotated), sprite by sprite.
	/// </summary>
	public static tk2dSpriteCollectionData CreateFromTexturePacker(tk2dSpriteCollectionSize size, string texturePackerData, Texture texture)
	{
		var names = new System.Collections.Generic.List<string>();
		var regions = new System.Collections.Generic.List<Rect>();
		var trims = new System.Collections.Generic.List<Rect>();
		var anchors = new System.Collections.Generic.List<Vector2>();
		var rotated = new System.Collections.Generic.List<bool>();
		int w = texture.width;
		int h = texture.height;
		foreach (string raw in texturePackerData.Split('\n'))
		{
			string line = raw.Trim();
			if (line.Length < 2 || line[0] != '~')
			{
				continue;
			}
			string[] parts = line.Length > 2 ? line.Substring(2).Trim().Split(' ') : new string[0];
			switch (line[1])
			{
				case 'i': w = int.Parse(parts[0]); h = int.Parse(parts[1]); break;
				case 's': names.Add(string.Join(" ", parts)); regions.Add(new Rect()); trims.Add(new Rect()); anchors.Add(Vector2.zero); rotated.Add(false); break;
				case 'r': regions[regions.Count - 1] = ParseRect(parts); break;
				case 'q': trims[trims.Count - 1] = ParseRect(parts); break;
				case 'o': anchors[anchors.Count - 1] = new Vector2(float.Parse(parts[0]), float.Parse(parts[1])); break;
				case 'R': rotated[rotated.Count - 1] = true; break;
			}
		}
		for (int i = 0; i < trims.Count; i++)
		{
			if (trims[i].width == 0)
			{
				trims[i] = new Rect(0, 0, regions[i].width, regions[i].height);
			}
		}
		return CreateFromTexture(null, texture, size, new Vector2(w, h), names.ToArray(), regions.ToArray(), trims.ToArray(), anchors.ToArray(), rotated.ToArray());
	}

	private static Rect ParseRect(string[] p)
	{
		return new Rect(float.Parse(p[0]), float.Parse(p[1]), float.Parse(p[2]), float.Parse(p[3]));
	}

	private static tk2dSpriteDefinition CreateDefinition(string name, Material material, Vector2 texSize, Rect region, Rect trim, Vector2 anchor, bool rotated, float unitsPerPixel)
	{
		tk2dSpriteDefinition def = new tk2dSpriteDefinition();
		def.name = name;
		def.material = material;
		def.materialInst = material;
		def.materialId = 0;

		// Drawn quad: the trimmed part of the full (untrimmed) source rectangle, y up, anchor at 0.
		float x0 = (trim.x - anchor.x) * unitsPerPixel;
		float x1 = (trim.x + trim.width - anchor.x) * unitsPerPixel;
		float y1 = (anchor.y - trim.y) * unitsPerPixel;
		float y0 = (anchor.y - trim.y - trim.height) * unitsPerPixel;
		def.positions = new Vector3[]
		{
			new Vector3(x0, y0, 0), new Vector3(x1, y0, 0), new Vector3(x0, y1, 0), new Vector3(x1, y1, 0)
		};

		// The region is the trimmed pixels as packed in the texture (width and height swapped
		// when packed rotated).
		float u0 = region.x / texSize.x;
		float u1 = (region.x + region.width) / texSize.x;
		float v1 = 1f - region.y / texSize.y;
		float v0 = 1f - (region.y + region.height) / texSize.y;
		if (rotated)
		{
			def.uvs = new Vector2[] { new Vector2(u0, v1), new Vector2(u0, v0), new Vector2(u1, v1), new Vector2(u1, v0) };
		}
		else
		{
			def.uvs = new Vector2[] { new Vector2(u0, v0), new Vector2(u1, v0), new Vector2(u0, v1), new Vector2(u1, v1) };
		}
		def.normalizedUvs = (Vector2[])def.uvs.Clone();
		def.normals = new Vector3[0];
		def.tangents = new Vector4[0];
		def.indices = new int[] { 0, 3, 1, 2, 3, 0 };

		Vector3 min = def.positions[0];
		Vector3 max = def.positions[3];
		def.boundsData = new Vector3[] { (min + max) / 2f, max - min };
		float fullW = Mathf.Max(region.width, trim.x + trim.width);
		float fullH = Mathf.Max(region.height, trim.y + trim.height);
		Vector3 umin = new Vector3(-anchor.x, anchor.y - fullH, 0) * unitsPerPixel;
		Vector3 umax = new Vector3(fullW - anchor.x, anchor.y, 0) * unitsPerPixel;
		def.untrimmedBoundsData = new Vector3[] { (umin + umax) / 2f, umax - umin };
		def.texelSize = new Vector2(unitsPerPixel, unitsPerPixel);
		return def;
	}
}
