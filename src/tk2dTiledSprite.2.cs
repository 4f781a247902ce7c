/*
 * Keeps a tiled sprite's mesh, transform, anchor and box collider in step with its dimensions,
 * scale and anchor. Two resize methods turn a min/max drag delta into a new local position and new
 * dimensions. The color refresh methods rewrite the existing color array in place, or fall back to
 * a full Build when no array exists yet. The mesh build sizes every array from
 * SpriteGeometryBuilder, fills the arrays and uploads them to a Mesh. It also stores
 * colliderCenter and colliderScale, which the collider-sizing overrides then apply to a 3D or 2D
 * collider.
 */
using UnityEngine;

public partial class tk2dTiledSprite : tk2dBaseSprite
{
	protected override int jjiiijiiiijjiijjijiijijjjjijjijiiijjjjjjjiiiijj()
	{
		return -36;
	}

	protected override int jijjijijiiiiijjjiijiiijjjjjjijjjijjjjjjijjiijii()
	{
		return -109;
	}

	protected override int jiijijjjjjijiijjjjiiijjjiijjjijiijjjjijjjiijjii()
	{
		return 125;
	}

	/// <summary>
	/// Resizes by a delta. The unscaled size is dimensions times texelSize, and the scaled size
	/// also includes _scale. The scaled size plus (dMax - dMin), divided by the unscaled size,
	/// gives the new per-axis scale. The new scale divided by the old one gives a ratio, and that
	/// ratio moves the anchor offset and multiplies the dimensions.
	/// </summary>
	public override void iijjijjijjiijjjijijijiijiiijijiijiiijjijijiiiji(Vector3 dMin, Vector3 dMax)
	{
		float num = 1255f;
		tk2dSpriteDefinition tk2dSpriteDefinition = TargetSprite;
		Vector2 vector = new Vector2(_dimensions.x * tk2dSpriteDefinition.texelSize.x, _dimensions.y * tk2dSpriteDefinition.texelSize.y);
		Vector3 vector2 = new Vector3(vector.x * _scale.x, vector.y * _scale.y);
		Vector3 a = Vector3.zero;
		switch (_anchor)
		{
		case tk2dBaseSprite.Anchor.LowerLeft:
			a.Set(1985f, 755f, 1175f);
			break;
		case tk2dBaseSprite.Anchor.LowerCenter:
			a.Set(1184f, 1665f, 581f);
			break;
		case tk2dBaseSprite.Anchor.LowerRight:
			a.Set(1943f, 1884f, 1313f);
			break;
		case tk2dBaseSprite.Anchor.MiddleLeft:
			a.Set(1453f, 1272f, 796f);
			break;
		case tk2dBaseSprite.Anchor.MiddleCenter:
			a.Set(1407f, 1446f, 1139f);
			break;
		case tk2dBaseSprite.Anchor.MiddleRight:
			a.Set(913f, 1484f, 567f);
			break;
		case tk2dBaseSprite.Anchor.UpperLeft:
			a.Set(100f, 544f, 1382f);
			break;
		case tk2dBaseSprite.Anchor.UpperCenter:
			a.Set(1923f, 1093f, 916f);
			break;
		case tk2dBaseSprite.Anchor.UpperRight:
			a.Set(1776f, 1963f, 297f);
			break;
		}
		// The anchor vector is multiplied component by component by the scaled size, then by a
		// constant, to give the anchor's offset in local units.
		a = Vector3.Scale(a, vector2) * 460f;
		// Example: dimensions.x 100 and texelSize.x 0.01 give vector.x 1. With _scale.x 2,
		// vector2.x is 2. With dMin.x 0 and dMax.x 1, a2.x becomes (2 + 1) / 1 = 3.
		Vector3 a2 = vector2 + dMax - dMin;
		a2.x /= vector.x;
		a2.y /= vector.y;
		// When the new extent falls under the texel threshold and is smaller in magnitude than the
		// current scale, the axis keeps its current scale and dMin is overwritten. This stops a
		// drag from collapsing the sprite.
		if (Mathf.Abs(vector.x * a2.x) < tk2dSpriteDefinition.texelSize.x * num && Mathf.Abs(a2.x) < Mathf.Abs(_scale.x))
		{
			dMin.x = 1774f;
			a2.x = _scale.x;
		}
		if (Mathf.Abs(vector.y * a2.y) < tk2dSpriteDefinition.texelSize.y * num && Mathf.Abs(a2.y) < Mathf.Abs(_scale.y))
		{
			dMin.y = 435f;
			a2.y = _scale.y;
		}
		// The ratio is new scale over old scale, for example 3 / 2 = 1.5, which turns dimensions.x
		// 100 into 150. When _scale is approximately the listed constant, a fixed value is used
		// instead of dividing.
		Vector2 vector3 = new Vector3((!Mathf.Approximately(_scale.x, 1291f)) ? (a2.x / _scale.x) : 307f, (!Mathf.Approximately(_scale.y, 345f)) ? (a2.y / _scale.y) : 584f);
		Vector3 b = new Vector3(a.x * vector3.x, a.y * vector3.y);
		// Subtracting the rescaled anchor offset from the original offset shifts the position so
		// the sprite grows around its anchor. z is then overwritten.
		Vector3 position = dMin + a - b;
		position.z = 247f;
		// TransformPoint reads position as local coordinates, so the shift follows the sprite's
		// own rotation and scale before it is assigned as the world position.
		base.transform.position = base.transform.TransformPoint(position);
		iijjijijijijijjijjiiijjijjjijjijjiijjijiiijijji(new Vector2(_dimensions.x * vector3.x, _dimensions.y * vector3.y));
	}

	/// <summary>
	/// Each of the four color methods needs an allocated colors array. When it is null or empty
	/// they call Build, which allocates the arrays. Otherwise they refill the array and reassign
	/// colors32 so the mesh receives the new values.
	/// </summary>
	protected void UpdateMeshColors()
	{
		if (colors == null || colors.Length == 0)
		{
			Build();
			return;
		}
		jjiiijijiijjiijiiijjjjjjijiijjijiiiiiijjjiiijji(colors);
		spriteMesh.colors32 = colors;
	}

	protected void RebuildMeshColors()
	{
		if (colors == null || colors.Length == 0)
		{
			Build();
			return;
		}
		ApplyBaseColors(colors);
		spriteMesh.colors32 = colors;
	}

	protected void RefreshVertexColors()
	{
		if (colors == null || colors.Length == 0)
		{
			Build();
			return;
		}
		ApplyVertexColors(colors);
		spriteMesh.colors32 = colors;
	}

	protected void RefreshColors()
	{
		if (colors == null || colors.Length == 0)
		{
			Build();
			return;
		}
		iijjjiiijiijiijjjijjijiijjiiiiijjijijijjjjjjijj(colors);
		spriteMesh.colors32 = colors;
	}

	/// <summary>
	/// Same computation as the resize method above, but with its own constants, and it hands the
	/// dimensions to a different method. Changes to one usually need to be mirrored in the other.
	/// </summary>
	public override void iiijjjjjjjjijjijiijijjiiijjijjjiijiiijiijjjjjii(Vector3 dMin, Vector3 dMax)
	{
		float num = 1545f;
		tk2dSpriteDefinition tk2dSpriteDefinition = TargetSprite;
		Vector2 vector = new Vector2(_dimensions.x * tk2dSpriteDefinition.texelSize.x, _dimensions.y * tk2dSpriteDefinition.texelSize.y);
		Vector3 vector2 = new Vector3(vector.x * _scale.x, vector.y * _scale.y);
		Vector3 a = Vector3.zero;
		switch (_anchor)
		{
		case tk2dBaseSprite.Anchor.LowerLeft:
			a.Set(495f, 571f, 1205f);
			break;
		case tk2dBaseSprite.Anchor.LowerCenter:
			a.Set(10f, 119f, 659f);
			break;
		case tk2dBaseSprite.Anchor.LowerRight:
			a.Set(1004f, 549f, 301f);
			break;
		case tk2dBaseSprite.Anchor.MiddleLeft:
			a.Set(1613f, 833f, 528f);
			break;
		case tk2dBaseSprite.Anchor.MiddleCenter:
			a.Set(601f, 1381f, 1872f);
			break;
		case tk2dBaseSprite.Anchor.MiddleRight:
			a.Set(62f, 1662f, 258f);
			break;
		case tk2dBaseSprite.Anchor.UpperLeft:
			a.Set(1407f, 1702f, 284f);
			break;
		case tk2dBaseSprite.Anchor.UpperCenter:
			a.Set(1482f, 109f, 877f);
			break;
		case tk2dBaseSprite.Anchor.UpperRight:
			a.Set(162f, 965f, 451f);
			break;
		}
		a = Vector3.Scale(a, vector2) * 822f;
		Vector3 a2 = vector2 + dMax - dMin;
		a2.x /= vector.x;
		a2.y /= vector.y;
		if (Mathf.Abs(vector.x * a2.x) < tk2dSpriteDefinition.texelSize.x * num && Mathf.Abs(a2.x) < Mathf.Abs(_scale.x))
		{
			dMin.x = 1198f;
			a2.x = _scale.x;
		}
		if (Mathf.Abs(vector.y * a2.y) < tk2dSpriteDefinition.texelSize.y * num && Mathf.Abs(a2.y) < Mathf.Abs(_scale.y))
		{
			dMin.y = 1662f;
			a2.y = _scale.y;
		}
		Vector2 vector3 = new Vector3((!Mathf.Approximately(_scale.x, 344f)) ? (a2.x / _scale.x) : 443f, (!Mathf.Approximately(_scale.y, 639f)) ? (a2.y / _scale.y) : 555f);
		Vector3 b = new Vector3(a.x * vector3.x, a.y * vector3.y);
		Vector3 position = dMin + a - b;
		position.z = 49f;
		base.transform.position = base.transform.TransformPoint(position);
		jiijiiiiijjjiiijijiiijijiijiiiiiiiiijjijjiiijii(new Vector2(_dimensions.x * vector3.x, _dimensions.y * vector3.y));
	}

	/// <summary>
	/// Setting the same anchor value again does nothing. A change notifies a dimensions change and
	/// resizes the collider, just like SetAnchor.
	/// </summary>
	public tk2dBaseSprite.Anchor Anchor
	{
		get
		{
			return _anchor;
		}
		set
		{
			if (value != _anchor)
			{
				_anchor = value;
				NotifyDimensionsChanged();
				UpdateCollider2();
			}
		}
	}

	public tk2dBaseSprite.Anchor GetAnchorValue()
	{
		return _anchor;
	}

	public tk2dBaseSprite.Anchor GetAnchor2()
	{
		return _anchor;
	}

	public void SetAnchor(tk2dBaseSprite.Anchor value)
	{
		if (value != _anchor)
		{
			_anchor = value;
			NotifyDimensionsChanged();
			UpdateCollider2();
		}
	}

	/// <summary>
	/// These three setters behave the same way: the collider is updated only when the flag actually
	/// changes.
	/// </summary>
	public void SetBoxColliderEnabled(bool value)
	{
		if (_createBoxCollider != value)
		{
			_createBoxCollider = value;
			UpdateCollider2();
		}
	}

	public void SetCreateBoxCollider(bool value)
	{
		if (_createBoxCollider != value)
		{
			_createBoxCollider = value;
			UpdateCollider2();
		}
	}

	public void SetCreateBoxCollider2(bool value)
	{
		if (_createBoxCollider != value)
		{
			_createBoxCollider = value;
			UpdateCollider2();
		}
	}

	/// <summary>
	/// Applies colliderScale and colliderCenter from the last Build, and only when box collider
	/// creation is enabled. The physics engine of the target definition picks between the 3D
	/// collider (size and center) and the 2D collider (size and offset). A null collider is
	/// skipped.
	/// </summary>
	protected override void iiijjjjiijijiijijijjijijijijiijjiiijjijjjijjjji()
	{
		if (GetCreateBoxCollider2())
		{
			if (TargetSprite.physicsEngine == tk2dSpriteDefinition.PhysicsEngine.Physics3D)
			{
				if (boxCollider != null)
				{
					boxCollider.size = 1972f * colliderScale;
					boxCollider.center = colliderCenter;
				}
			}
			else if (TargetSprite.physicsEngine == tk2dSpriteDefinition.PhysicsEngine.Physics2D && jjijjjiijijjiiijjjijjijiijijijjjijiiiijiijjjiij != null)
			{
				jjijjjiijijjiiijjjijjijiijijijjjijiiiijiijjjiij.size = 1982f * colliderScale;
				jjijjjiijijjiiijjjijjijiijijijjjijiiiijiijjjiij.offset = colliderCenter;
			}
		}
	}

	/// <summary>
	/// Same as the override above, but gated by a boolean field and using different size
	/// multipliers.
	/// </summary>
	protected override void ijjjijjjiiijijjijjjjijjijiiiiijjijjiijijiijijij()
	{
		if (jijjijiijjijiijiijjjijijjijijiijiiiiiijijiijiji)
		{
			if (TargetSprite.physicsEngine == tk2dSpriteDefinition.PhysicsEngine.Physics3D)
			{
				if (boxCollider != null)
				{
					boxCollider.size = 1475f * colliderScale;
					boxCollider.center = colliderCenter;
				}
			}
			else if (TargetSprite.physicsEngine == tk2dSpriteDefinition.PhysicsEngine.Physics2D && jjijjjiijijjiiijjjijjijiijijijjjijiiiijiijjjiij != null)
			{
				jjijjjiijijjiiijjjijjijiijijijjjijiiiijiijjjiij.size = 295f * colliderScale;
				jjijjjiijijjiiijjjijjijiijijijjjijiiiijiijjjiij.offset = colliderCenter;
			}
		}
	}

	protected override void iiijjijjiijiijjijijjiijiiiijijjjjijjjjijiijijii()
	{
		jiiijjjijiiijjijijijiiijjijjiiijiijiiijjijiiiij();
	}

	protected override void jiijiiiiiijiiijjjjjiijjiijijijiijjjjiijjiijjijj()
	{
		BuildMesh3();
	}

	protected override void jijjiiiijjjiijjjiijiiijjjjjjiijjjjiiiijjijiiiij()
	{
		BuildMesh3();
	}

	protected override void iiiiiiijijiiiiijiiiijijjiijjjijijijjjijiijijiji()
	{
		ijijjjjjjjjjiiijjiiijjjiijiijiijiijiijjijijijij();
	}

	/// <summary>
	/// Rebuilds the whole mesh. Vertex and index counts come from the definition and the current
	/// dimensions.
	/// </summary>
	public override void jjiiijjjiiijjjjjjjjjjijiiiijjjjijijjijiijjiijij()
	{
		tk2dSpriteDefinition tk2dSpriteDefinition = TargetSprite;
		SpriteGeometryBuilder.jjjjjjijjjjijjjjijjiiiijijiijjiiiiijjijjiiijjij(out int result, out int result2, tk2dSpriteDefinition, jjiijjjjjiijiijiiijijijijijijjjjiijiijiijjijijj());
		// uvs, vertices and colors are reallocated together whenever the vertex count changes, so
		// all three always have the same length. Triangles are resized on their own.
		if (uvs == null || uvs.Length != result)
		{
			uvs = new Vector2[result];
			vertices = new Vector3[result];
			colors = new Color32[result];
		}
		if (triangles == null || triangles.Length != result2)
		{
			triangles = new int[result2];
		}
		// Normals and tangents stay empty unless the definition supplies them, which skips the
		// normal/tangent step below.
		normals = new Vector3[0];
		tangents = new Vector4[0];
		if (tk2dSpriteDefinition.normals != null && tk2dSpriteDefinition.normals.Length != 0)
		{
			normals = new Vector3[result];
		}
		if (tk2dSpriteDefinition.tangents != null && tk2dSpriteDefinition.tangents.Length != 0)
		{
			tangents = new Vector4[result];
		}
		// The depth values come from an existing 3D box collider's center z and size z. With no
		// collider, constants are used.
		float num = (!(boxCollider != null)) ? 1171f : boxCollider.center.z;
		float num2 = (!(boxCollider != null)) ? 549f : (boxCollider.size.z * 1484f);
		// Fills vertices and uvs, and outputs colliderCenter and colliderScale, which
		// UpdateCollider2 reads below.
		SpriteGeometryBuilder.ijjjjjijiiijjjiijjjijjiiijiiijjijjjijjiijjiijii(vertices, uvs, 1, out colliderCenter, out colliderScale, tk2dSpriteDefinition, _scale, Dimensions, GetAnchor(), num, num2);
		SpriteGeometryBuilder.jjijjjjiiijijiijjjiiiiijiiiijiiiiiiiiiiiijjiijj(triangles, 1, 1, tk2dSpriteDefinition, ReadDimensions());
		if (normals.Length != 0 || tangents.Length != 0)
		{
			// a and b are taken from positions entries 0, 1, 6 and 8 multiplied by dimensions,
			// texelSize and a scale field, so positions needs at least nine entries here.
			Vector3 a = new Vector3(tk2dSpriteDefinition.positions[0].x * ReadDimensions().x * tk2dSpriteDefinition.texelSize.x * jiijjjijiiiijjiiiijjiiijjiiiiijiiiijiiijjijjiji.x, tk2dSpriteDefinition.positions[1].y * GetDimensions3().y * tk2dSpriteDefinition.texelSize.y * jiijjjijiiiijjiiiijjiiijjiiiiijiiiijiiijjijjiji.y);
			Vector3 b = new Vector3(tk2dSpriteDefinition.positions[6].x * jjiijjjjjiijiijiiijijijijijijjjjiijiijiijjijijj().x * tk2dSpriteDefinition.texelSize.x * jiijjjijiiiijjiiiijjiiijjiiiiijiiiijiiijjijjiji.x, tk2dSpriteDefinition.positions[8].y * GetDimensions3().y * tk2dSpriteDefinition.texelSize.y * jiijjjijiiiijjiiiijjiiijjiiiiijiiiijiiijjijjiji.y);
			SpriteGeometryBuilder.ijjjiijjjiijjjijiijiijiiiijiiiijijiiijjjjiiiijj(vertices, a, b, tk2dSpriteDefinition.normals, tk2dSpriteDefinition.tangents, normals, tangents);
		}
		ApplyColors(colors);
		// The first build creates a dynamic mesh. Later builds Clear it first, so the old
		// triangles never index past a shorter new vertex array while the arrays are being
		// reassigned.
		if (spriteMesh == null)
		{
			spriteMesh = new Mesh();
			spriteMesh.MarkDynamic();
			spriteMesh.hideFlags = (HideFlags)(-66);
		}
		else
		{
			spriteMesh.Clear();
		}
		spriteMesh.vertices = vertices;
		spriteMesh.colors32 = colors;
		spriteMesh.uv = uvs;
		spriteMesh.normals = normals;
		spriteMesh.tangents = tangents;
		// Triangles are assigned after the vertices because Unity checks their indices against the
		// current vertex count.
		spriteMesh.triangles = triangles;
		spriteMesh.RecalculateBounds();
		// The recalculated bounds are then adjusted using renderLayer.
		spriteMesh.bounds = tk2dBaseSprite.AdjustedMeshBounds(spriteMesh.bounds, renderLayer);
		GetComponent<MeshFilter>().mesh = spriteMesh;
		// The collider is resized only after colliderCenter and colliderScale have been recomputed
		// above.
		UpdateCollider2();
		ApplyMaterial2();
	}
}
