/*
 * Plays a sprite-sheet effect on a single quad. Init reads a packed tuple of texture name, anchor,
 * grid size, fps, glow flag and tint, and fills any gaps from inspector defaults. It then builds a
 * quad one cell in size and pushes texture, alpha, colour and a cell UV window to the renderer
 * through one MaterialPropertyBlock. Awake must run before Init, because Init relies on the
 * renderer that Awake finds. Init must run before any alpha change, because Init creates the
 * property block.
 */
using CommonCode;
using UnityEngine;

namespace SoulsGame {
	public partial class Game_Fx_FrameImg : Game_Fx {
        [SerializeField]
        private Texture2D DefaultTexture;
        [SerializeField]
        private Vector2I _defFrame;
        [SerializeField]
        private bool _isLoop;
        [SerializeField]
        private bool _isGlow;

        MeshRenderer meshRenderer;
        MaterialPropertyBlock propertyBlock;
        /// <summary>
        /// Corner positions of the last quad, replaced whenever BuildAnchoredQuad runs.
        /// </summary>
        Vector3[] vertices;

        int frameCount;
        int columns;
        int frameRows;
        float cellWidth;
        float cellHeight;
        float elapsed;
        float frameDuration;

        /// <summary> Init(null) falls back to this: no texture (so DefaultTexture), centre anchor, the inspector frame counts and fps, white. </summary>
        static readonly (string, string, string, int, int, int, bool, bool, Color) defaultData = ("", "", "O", 0, 0, 0, false, false, Color.white);

        /// <summary> Quad corners run bottom-left, top-left, top-right, bottom-right (see BuildAnchoredQuad). </summary>
        static readonly Vector3[] Normals = { Vector3.back, Vector3.back, Vector3.back, Vector3.back };
        /// <summary>
        /// These UVs span the whole texture; Init narrows sampling to one cell by passing the cell
        /// window separately as _UvOff.
        /// </summary>
        static readonly Vector2[] uvs = { new Vector2(0f, 0f), new Vector2(0f, 1f), new Vector2(1f, 1f), new Vector2(1f, 0f) };
        /// <summary>
        /// Two triangles, 0-1-2 and 2-3-0, split the quad along its bottom-left to top-right
        /// diagonal.
        /// </summary>
        static readonly int[] triangles = { 0, 1, 2, 2, 3, 0 };

		public float GetAlpha() {
			return _alpha;
		}

		public void SetAlpha(float value) {
			_alpha = value;
			// Setting the float alone is not enough; the block must be reapplied to the renderer
			// to take effect.
			propertyBlock.SetFloat("_Alpha", _alpha);
			meshRenderer.SetPropertyBlock(propertyBlock);
		}

		public override void Init(object args) {
			// A null argument takes defaultData; any other value must be exactly this nine-item
			// tuple type, or the cast throws.
			var ss = args == null ? defaultData : ((string, string, string, int, int, int, bool, bool, Color))args;
			var text = ss.Item2;
			var text2 = ss.Item3;
			var num = ss.Item4;
			var num2 = ss.Item5;
			var num3 = ss.Item6;
			var flag = ss.Item8;
			var color = ss.Item9;
			Texture2D texture2D = UnityExtensions.GetTexture(text, "tex/fx/", false);
			// Without a loadable texture, the glow choice also comes from the inspector,
			// overriding whatever the caller passed.
			if (texture2D == null) {
				texture2D = (DefaultTexture ?? ResourcePaths.WhiteTexture);
				flag = _isGlow;
			}
			// Zero in a grid count or fps means "use the inspector value"; the clamps below then
			// keep each at least 1, so the divisions never hit zero.
			if (num == 0) {
				num = _defFrame.x;
			}
			if (num2 == 0) {
				num2 = _defFrame.y;
			}
			if (num3 == 0) {
				num3 = _defFps;
			}
			num = UnityExtensions.Max(num, 1);
			num2 = UnityExtensions.Max(num2, 1);
			num3 = UnityExtensions.Max(num3, 1);
			// The quad is one cell in pixels, using integer division: a 512×256 sheet in a 4×2
			// grid gives 128×128, and leftover pixels are dropped.
			BuildAnchoredQuad(texture2D.width / num, texture2D.height / num2, text2);
			// Glow picks the "Gfx" material and otherwise "Fx"; the renderer is only reassigned
			// when the material differs.
			Material material = flag ? Resources.Load<Material>("Gfx") : Resources.Load<Material>("Fx");
			if (meshRenderer.sharedMaterial != material) {
				meshRenderer.sharedMaterial = material;
			}
			// The block is created once and seeded from the renderer, so later Init calls reuse
			// it.
			if (propertyBlock == null) {
				propertyBlock = new MaterialPropertyBlock();
				meshRenderer.GetPropertyBlock(propertyBlock);
			}
			propertyBlock.SetTexture("_MainTex", texture2D);
			propertyBlock.SetFloat("_Alpha", _alpha);
			propertyBlock.SetColor("_Color", color);
			frameCount = num * num2;
			columns = num;
			frameRows = num2;
			cellWidth = 1f / num;
			cellHeight = 1f / num2;
			// This is the time for one full pass through every frame, not per frame: at 24 fps
			// with 8 frames it is 1/24 × 8 ≈ 0.333 s.
			frameDuration = 1f / num3 * frameCount;
			meshRenderer.sortingOrder = _sortOrder;
			// xy is the UV offset, starting at the origin, and zw is the size of one cell: 4
			// columns give 0.25.
			propertyBlock.SetVector("_UvOff", new Vector4(0f, 0f, cellWidth, cellHeight));
			meshRenderer.SetPropertyBlock(propertyBlock);
			SetSortingOrder(_sortOrder);
		}

        [Range(0.0f, 1.0f), SerializeField]
        private float _alpha = 1.0f;

        private int currentFrame = -1;

        [SerializeField]
        private int _defFps = 24;

        public float Alpha {
            get { return _alpha; }
            set {
                _alpha = value;
                propertyBlock.SetFloat("_Alpha", _alpha);
                meshRenderer.SetPropertyBlock(propertyBlock);
            }
        }

        /// <summary>
        /// Builds a width×height quad whose chosen anchor point sits at the local origin. The
        /// anchor string is a code, optionally followed by 'x' and a scale. A named code picks a
        /// corner, edge midpoint or centre; any other text is read as "x/y" pixels from the quad's
        /// bottom-left.
        /// </summary>
        private void BuildAnchoredQuad(int width, int height, string anchor)
        {
            float halfWidth = width * 0.5f;
            float halfHeight = height * 0.5f;
            Vector2 offset;
            string[] parts = UnityExtensions.SplitTrimmed(anchor, 'x');
            switch (parts[0])
            {
                case "TL":
                    offset = new Vector2(-halfWidth, halfHeight);
                    break;
                case "T":
                    offset = new Vector2(0f, halfHeight);
                    break;
                case "TR":
                    offset = new Vector2(halfWidth, halfHeight);
                    break;
                case "L":
                    offset = new Vector2(-halfWidth, 0f);
                    break;
                case null:
                case "O":
                    offset = new Vector2(0f, 0f);
                    break;
                case "R":
                    offset = new Vector2(halfWidth, 0f);
                    break;
                case "BL":
                    offset = new Vector2(-halfWidth, -halfHeight);
                    break;
                case "B":
                    offset = new Vector2(0f, -halfHeight);
                    break;
                case "BR":
                    offset = new Vector2(halfWidth, -halfHeight);
                    break;
                default:
                    // On a 128×128 quad, "10/20" gives offset (-54,-44), so x spans -10..118 and y
                    // spans -20..108, which puts that point at the origin.
                    string[] coords = parts[0].Split('/');
                    float x = UnityExtensions.ReadOr<float>(coords, 0, 0f);
                    float y = UnityExtensions.ReadOr<float>(coords, 1, 0f);
                    offset = new Vector2(x - halfWidth, y - halfHeight);
                    break;
            }
            // Scale multiplies size and offset alike, so the anchor stays put: "TLx2" doubles the
            // quad while its top-left corner remains at (0,0).
            float scale = UnityExtensions.ReadOr<float>(parts, 1, 1f);
            halfWidth *= scale;
            halfHeight *= scale;
            offset *= scale;
            // Subtracting the offset moves the anchor point to the origin; for "TL", x runs
            // 0..width and y runs -height..0.
            vertices = new Vector3[]
            {
                new Vector3(-halfWidth - offset.x, -halfHeight - offset.y, 0f),
                new Vector3(-halfWidth - offset.x, halfHeight - offset.y, 0f),
                new Vector3(halfWidth - offset.x, halfHeight - offset.y, 0f),
                new Vector3(halfWidth - offset.x, -halfHeight - offset.y, 0f)
            };
            // A fresh mesh is built on each call. DontSave keeps it out of saved scenes, and
            // destroying the previous shared mesh stops repeated Init calls from piling up meshes.
            Mesh mesh = new Mesh();
            mesh.hideFlags = HideFlags.DontSave;
            mesh.vertices = vertices;
            mesh.normals = Normals;
            mesh.uv = uvs;
            mesh.triangles = triangles;
            mesh.RecalculateBounds();
            MeshFilter meshFilter = GetComponentInChildren<MeshFilter>();
            if (meshFilter.sharedMesh != null)
            {
                Destroy(meshFilter.sharedMesh);
            }
            meshFilter.mesh = mesh;
        }

        /// <summary>
        /// Changes only the renderer's sorting order; Init calls this with _sortOrder.
        /// </summary>
        protected override void SetSortingOrder(int order)
        {
            meshRenderer.sortingOrder = order;
        }

		private void Awake()
		{
			// Takes the first MeshRenderer on this object or its children; Init and the alpha
			// setters write to it.
			this.meshRenderer = base.GetComponentInChildren<MeshRenderer>();
		}
	}
}
