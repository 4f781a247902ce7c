using UnityEngine;

/// <summary>
/// Text drawn with a bitmap font (tk2dFontData): one quad per character, laid out by
/// TextMeshUtility. Changes are queued and committed once (tk2dUpdateManager), or at once with
/// Commit / ForceBuild.
/// </summary>
[ExecuteInEditMode]
[RequireComponent(typeof(MeshRenderer), typeof(MeshFilter))]
[AddComponentMenu("2D Toolkit/Text/tk2dTextMesh")]
public class tk2dTextMesh : MonoBehaviour
{
	[SerializeField]
	private tk2dTextMeshData data = new tk2dTextMeshData();

	private tk2dFontData _fontInst;

	private Mesh mesh;

	private Vector3[] vertices;
	private Vector2[] uvs;
	private Vector2[] uv2;
	private Color32[] colors;
	private int[] triangles;

	private bool queued;

	/// <summary>Number of characters drawn by the last build.</summary>
	public int DrawnCharacters { get; private set; }

	public tk2dFontData font
	{
		get { return data.font; }
		set
		{
			data.font = value;
			_fontInst = null;
			ForceBuild();
		}
	}

	public string text
	{
		get { return data.text; }
		set
		{
			data.text = value ?? "";
			SetNeedUpdate();
		}
	}

	public Color color
	{
		get { return data.color; }
		set
		{
			data.color = value;
			SetNeedUpdate();
		}
	}

	public Vector3 scale
	{
		get { return data.scale; }
		set
		{
			data.scale = value;
			SetNeedUpdate();
		}
	}

	public TextAnchor anchor
	{
		get { return data.anchor; }
		set
		{
			data.anchor = value;
			SetNeedUpdate();
		}
	}

	/// <summary>Characters the mesh has room for; text past it isn't drawn.</summary>
	public int maxChars
	{
		get { return data.maxChars; }
		set
		{
			data.maxChars = Mathf.Max(1, value);
			ForceBuild();
		}
	}

	public tk2dFontData GetFont()
	{
		return data.font;
	}

	public void SetText(string newText)
	{
		text = newText;
	}

	/// <summary>Builds now whatever changes are waiting.</summary>
	public void Commit()
	{
		DoNotUse__CommitInternal();
	}

	/// <summary>Size of the text as the current font and settings lay it out.</summary>
	public Vector2 GetMeshDimensionsForString(string str)
	{
		FontInst();
		return TextMeshUtility.GetMeshDimensionsForString(str, TextMeshUtility.SetupContext(data, _fontInst, str));
	}

	private tk2dFontData FontInst()
	{
		if (_fontInst == null && data.font != null)
		{
			_fontInst = data.font.inst;
			_fontInst.RebuildCharDictionaryFromZero();
		}
		return _fontInst;
	}

	private void Awake()
	{
		if (data.font != null)
		{
			ForceBuild();
		}
	}

	private void OnDestroy()
	{
		if (mesh != null)
		{
			Destroy(mesh);
		}
	}

	private void SetNeedUpdate()
	{
		if (!queued)
		{
			queued = true;
			tk2dUpdateManager.QueueCommit(this);
		}
	}

	/// <summary>Called by tk2dUpdateManager for a queued text mesh.</summary>
	public void DoNotUse__CommitInternal()
	{
		queued = false;
		if (data.font == null)
		{
			return;
		}
		if (mesh == null || vertices == null || vertices.Length != data.maxChars * 4)
		{
			ForceBuild();
			return;
		}
		FillMesh();
		mesh.vertices = vertices;
		mesh.uv = uvs;
		mesh.uv2 = uv2;
		mesh.colors32 = colors;
		mesh.RecalculateBounds();
	}

	/// <summary>Makes the mesh anew (buffers sized for maxChars) and fills it.</summary>
	public void ForceBuild()
	{
		queued = false;
		if (FontInst() == null)
		{
			return;
		}
		int numVertices;
		int numIndices;
		TextMeshUtility.TextMeshContext context = TextMeshUtility.SetupContext(data, _fontInst, data.text);
		TextMeshUtility.GetBufferSizes(out numVertices, out numIndices, context);
		vertices = new Vector3[numVertices];
		uvs = new Vector2[numVertices];
		uv2 = new Vector2[numVertices];
		colors = new Color32[numVertices];
		triangles = new int[numIndices];
		TextMeshUtility.SetTextMeshIndices(triangles, 0, 0, context, data.maxChars);
		FillMesh();
		if (mesh == null)
		{
			mesh = new Mesh();
			mesh.MarkDynamic();
			mesh.hideFlags = HideFlags.DontSave;
			GetComponent<MeshFilter>().mesh = mesh;
		}
		else
		{
			mesh.Clear();
		}
		mesh.vertices = vertices;
		mesh.uv = uvs;
		mesh.uv2 = uv2;
		mesh.colors32 = colors;
		mesh.triangles = triangles;
		mesh.RecalculateBounds();
		Renderer ren = GetComponent<Renderer>();
		if (ren != null && _fontInst.InstanceMaterial != null)
		{
			ren.material = _fontInst.InstanceMaterial;
		}
	}

	/// <summary>Lays the text out into the buffers and tints it (color, or color to color2 downwards).</summary>
	private void FillMesh()
	{
		TextMeshUtility.TextMeshContext context = TextMeshUtility.SetupContext(data, _fontInst, data.text);
		DrawnCharacters = TextMeshUtility.SetTextMeshGeom(vertices, uvs, uv2, colors, 0, context);
		Color32 top = data.color;
		Color32 bottom = data.useGradient ? data.color2 : data.color;
		for (int i = 0; i < DrawnCharacters; i++)
		{
			for (int v = 0; v < 4; v++)
			{
				colors[i * 4 + v] = Tint(colors[i * 4 + v], v < 2 ? top : bottom);
			}
		}
		// Quads past the text collapse to a point so they draw nothing.
		for (int i = DrawnCharacters * 4; i < vertices.Length; i++)
		{
			vertices[i] = Vector3.zero;
		}
	}

	private static Color32 Tint(Color32 a, Color32 b)
	{
		return new Color32((byte)(a.r * b.r / 255), (byte)(a.g * b.g / 255), (byte)(a.b * b.b / 255), (byte)(a.a * b.a / 255));
	}
}
