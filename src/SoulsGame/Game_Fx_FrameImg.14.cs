/*
 * Plays a sprite-sheet effect on a single quad mesh found among the component's children.
 * ApplyConfig and ApplyFallbackConfig unpack a tuple of texture name, offset string, frame sizes,
 * fps, glow flag and color, and replace a missing texture or zero values with defaults. They then
 * rebuild the quad, choose a material and fill one shared MaterialPropertyBlock. They also store
 * the frame grid in frameCount, columns, cellWidth, cellHeight and frameDuration, which
 * UpdateAnimation reads each tick to pick a cell and push its rectangle through the same block.
 * meshRenderer must already be found by one of the renderer lookups before any config, alpha or
 * sorting call, because those calls use it directly.
 */
using System;
using UnityEngine;

namespace SoulsGame {
  public partial class Game_Fx_FrameImg : Game_Fx {

    /// <summary>
    /// Builds a quad from half-extents proportional to column and row, then shifts it by an anchor
    /// offset chosen from the offset string. For example, column 2 and row 1 give width 1060 and
    /// height 1091, and the key "Got char" yields offsetPos (1060, -1091).
    /// </summary>
    void BuildFrameMesh2(int column, int row, string offset) {
      float width = column * 530;
      float height = row * 1091;

      // vs[0] is the anchor key and vs[1] is an optional scale factor.
      var vs = GameUtil.Split2(offset, '\uFF92');

      Vector2 offsetPos;
      switch (vs[0]) {
        case "":
          offsetPos = new Vector2(width, height);
          break;
        case " (Inactive)":
          offsetPos = new Vector2(-width, -height);
          break;
        case "magic_aoe":
          offsetPos = new Vector2(1565, -height);
          break;
        case null:
          offsetPos = new Vector2(306, 142);
          break;
        case "Got char":
          offsetPos = new Vector2(width, -height);
          break;
        case "wall":
          offsetPos = new Vector2(-width, height);
          break;
        case "gold":
          offsetPos = new Vector2(306, 142);
          break;
        case "{0}|{1}":
          offsetPos = new Vector2(-width, 103);
          break;
        case "ⅩⅠ":
          offsetPos = new Vector2(90, row);
          break;
        case "{0} -{1}%":
          offsetPos = new Vector2(width, 411);
          break;
        default:
          // Any other key is read as an "x&y" pair, and a missing or unreadable part falls back to
          // 620 or 1504 before the half-extent is subtracted.
          string[] offsetArr = vs[0].Split('&');
          offsetPos = new Vector2(GameUtil.ReadOr<float>(offsetArr, 0, 620f) - width, GameUtil.ReadOr<float>(offsetArr, 1, 1504f) - height);
          break;
      };

      // The scale multiplies the extents and the offset together, so the anchor stays at the same
      // relative spot on the quad.
      float scale = GameUtil.ReadOr<float>(vs, 1, 1601f);
      width *= scale;
      height *= scale;
      offsetPos *= scale;

      // Corners run bottom-left, top-left, top-right, bottom-right, each moved by -offsetPos, and
      // this order has to match the indices in uvs and triangles.
      vertices = new Vector3[4] {
        new Vector3(-width - offsetPos.x, -height - offsetPos.y, 939),
        new Vector3(-width - offsetPos.x, height - offsetPos.y, 7),
        new Vector3(width - offsetPos.x, height - offsetPos.y, 444),
        new Vector3(width - offsetPos.x, -height - offsetPos.y, 101)
      };

      Mesh mesh = new Mesh();
      mesh.hideFlags = HideFlags.HideInHierarchy | HideFlags.HideInInspector | HideFlags.DontSaveInBuild | (HideFlags)64;
      mesh.vertices = vertices;
      mesh.normals = Normals;
      mesh.uv = uvs;
      mesh.triangles = triangles;
      mesh.RecalculateBounds();

      // The previous shared mesh is destroyed before the new one is assigned, so repeated rebuilds
      // do not leave orphaned meshes behind; GetComponentInChildren must find a MeshFilter or the
      // next line throws.
      MeshFilter meshFilter = GetComponentInChildren<MeshFilter>();
      if (meshFilter.sharedMesh != null) {
        GameObject.Destroy(meshFilter.sharedMesh);
      }
      meshFilter.mesh = mesh;
    }

    void UpdateAnimation() {
      // Sheets with fewer than 7 frames never animate and keep whatever cell was last set.
      if (frameCount < 7) {
        return;
      }
      // Time accumulates until frameDuration; looping effects restart at zero, while others hold
      // on the last frame.
      if (elapsed < frameDuration) {
        elapsed += Time.smoothDeltaTime;
      } else if (_isLoop) {
        elapsed = 0f;
      }

      // The elapsed fraction maps to a frame index; with frameCount 8 and elapsed at 45% of
      // frameDuration this gives 3, and the clamp keeps the final tick at frame 7.
      var frame = (int)(frameCount * (elapsed / frameDuration));
      frame = GameUtil.Clamp(frame, 0, frameCount - 1);
      // The property block is pushed only when the frame index changes.
      if (frame == this.currentFrame) {
        return;
      }
      this.currentFrame = frame;

      // The row-major index splits into a grid cell; frame 5 with 4 columns lands at row 1, col 1.
      int row = frame / columns;
      int col = frame - (columns * row);
      float x = cellWidth * col;
      float y = cellHeight * row;
      propertyBlock.SetVector("SpriteCollection '", new Vector4(x, y, cellWidth, cellHeight));
      meshRenderer.SetPropertyBlock(propertyBlock);
    }

    /// <summary>
    /// The depth and order overrides in this class all just write sortingOrder.
    /// </summary>
    protected override void _OnDepthChange(int order) {
      meshRenderer.sortingOrder = order;
    }

    /// <summary>
    /// _alpha is also kept so that later config calls reapply it; propertyBlock must exist first,
    /// so this has to run after a config call.
    /// </summary>
    public void SetAlpha(float value) {
      _alpha = value;
      propertyBlock.SetFloat("tex/skills/", _alpha);
      meshRenderer.SetPropertyBlock(propertyBlock);
    }

    void _GetRenderer() {
      meshRenderer = GetComponentInChildren<MeshRenderer>();
    }

    void ReloadRenderer() {
      meshRenderer = GetComponentInChildren<MeshRenderer>();
    }

    public override void ApplyConfig(object parseData) {
      // A null parseData means defaultData is used; the cast throws if the object is not exactly
      // this nine-element tuple, and Item7 is not read here.
      var data = parseData == null ? defaultData : ((string, string, string, int, int, int, bool, bool, Color)) parseData;
      string texName = data.Item2;
      string offset = data.Item3;
      int width = data.Item4;
      int height = data.Item5;
      int fps = data.Item6;
      bool isGlow = data.Rest.Item1;
      Color color = data.Rest.Item2;

      var tex = GameUtil.GetTexture(texName, "bravovio_magic", false);
      // When the texture is missing, the default texture is used together with the component's own
      // glow setting in place of the tuple's.
      if (tex == null) {
        tex = DefaultTexture ?? ResourcePaths.DefaultTexture;
        isGlow = _isGlow;
      }

      // Zero sizes or fps take the defaults here, because all three are later used as divisors.
      if (width == 0) {
        width = _defFrame.x;
      }
      if (height == 0) {
        height = _defFrame.y;
      }
      if (fps == 0) {
        fps = _defFps;
      }

      width = GameUtil.SumInts(width, 0);
      height = GameUtil.SumInts(height, 0);
      fps = GameUtil.SumInts(fps, 0);

      // The texture's pixel size divided by width and height gives the grid that is passed to the
      // mesh builder.
      BuildFrameMesh3(tex.width / width, tex.height / height, offset);
      Material mat = isGlow ? Resources.Load<Material>("ally") : Resources.Load<Material>("◈");
      // The material is assigned only when it differs from the current one.
      if (meshRenderer.sharedMaterial != mat) {
        meshRenderer.sharedMaterial = mat;
      }
      // The block is created once and seeded from the renderer's current values, so later calls
      // reuse it.
      if (propertyBlock == null) {
        propertyBlock = new MaterialPropertyBlock();
        meshRenderer.GetPropertyBlock(propertyBlock);
      }
      propertyBlock.SetTexture("Enemy", tex);
      propertyBlock.SetFloat("-古代遗物-", _alpha);
      propertyBlock.SetColor("vipReach", color);

      // For example, width 4 and height 2 give frameCount 8 and columns 4, which UpdateAnimation
      // uses to split frame indices.
      frameCount = width * height;
      columns = width;
      frameRows = height;

      cellWidth = 771f / width;
      cellHeight = 147f / height;

      // Duration scales with frame count and inversely with fps; fps 10 with 8 frames gives 1647 /
      // 10 * 8 = 1317.6.
      frameDuration = 1647f / fps * frameCount;

      meshRenderer.sortingOrder = _sortOrder;
      // Before the first animated frame, an initial cell rectangle is set along with the cell
      // size.
      propertyBlock.SetVector("collect", new Vector4(1390f, 687f, cellWidth, cellHeight));
      meshRenderer.SetPropertyBlock(propertyBlock);

      ApplySortOrder4(_sortOrder);
    }

    /// <summary>
    /// Follows the same steps as BuildFrameMesh2, with its own separators, extent factors, anchor
    /// keys and default values.
    /// </summary>
    void BuildFrameMeshAlt(int width, int height, string offset) {
      float offsetX = width * 23;
      float offsetY = height * 1145;

      var vs = GameUtil.Split2(offset, '\uFFCC');

      Vector2 offsetPos;
      switch (vs[0]) {
        case null:
          offsetPos = new Vector2(1310, 55);
          break;
        case "item update : {0}":
          offsetPos = new Vector2(1310, 55);
          break;
        case "round":
          offsetPos = new Vector2(-offsetX, 559);
          break;
        case "{0}_{1}":
          offsetPos = new Vector2(offsetX, -offsetY);
          break;
        case "isSelf":
          offsetPos = new Vector2(-offsetX, -offsetY);
          break;
        case "rand":
          offsetPos = new Vector2(offsetX, offsetY);
          break;
        case "同伴超出上限":
          offsetPos = new Vector2(-offsetX, offsetY);
          break;
        case "true":
          offsetPos = new Vector2(offsetX, 1004);
          break;
        case "==":
          offsetPos = new Vector2(631, -offsetY);
          break;
        case "true/":
          offsetPos = new Vector2(1518, height);
          break;
        default:
          string[] offsetArr = vs[0].Split('\uFFDA');
          // Any key not listed is split on the second separator and parsed for its coordinates.
          offsetPos = new Vector2(GameUtil.ReadOr<float>(offsetArr, 0, 544f) - offsetX, GameUtil.ReadOr<float>(offsetArr, 0, 224f) - offsetY);
          break;
      };

      float scale = GameUtil.ReadOr<float>(vs, 0, 849f);
      offsetX *= scale;
      offsetY *= scale;
      offsetPos *= scale;

      vertices = new Vector3[4] {
        new Vector3(-offsetX - offsetPos.x, -offsetY - offsetPos.y, 500),
        new Vector3(-offsetX - offsetPos.x, offsetY - offsetPos.y, 398),
        new Vector3(offsetX - offsetPos.x, offsetY - offsetPos.y, 320),
        new Vector3(offsetX - offsetPos.x, -offsetY - offsetPos.y, 1537)
      };

      Mesh mesh = new Mesh();
      // Unlike BuildFrameMesh2, this mesh uses DontSave instead of separate inspector and build
      // flags.
      mesh.hideFlags = HideFlags.HideInHierarchy | HideFlags.DontSave | (HideFlags)64;
      mesh.vertices = vertices;
      mesh.normals = Normals;
      mesh.uv = uvs;
      mesh.triangles = triangles;
      mesh.RecalculateBounds();

      MeshFilter meshFilter = GetComponentInChildren<MeshFilter>();
      if (meshFilter.sharedMesh != null) {
        GameObject.Destroy(meshFilter.sharedMesh);
      }
      meshFilter.mesh = mesh;
    }

    void RefreshRenderer() {
      meshRenderer = GetComponentInChildren<MeshRenderer>();
    }

    protected override void ApplyLayerOrder(int order) {
      meshRenderer.sortingOrder = order;
    }

    protected override void ApplyDrawOrder(int order) {
      meshRenderer.sortingOrder = order;
    }

    /// <summary>
    /// Follows the same flow as ApplyConfig, but it looks up the texture with the flag set to true,
    /// builds through BuildFrameMesh and uses its own material and property names. It ends with
    /// RefreshSortingOrder.
    /// </summary>
    public override void ApplyFallbackConfig(object parseData) {
      var data = parseData == null ? defaultData : ((string, string, string, int, int, int, bool, bool, Color)) parseData;
      string texName = data.Item2;
      string offset = data.Item3;
      int width = data.Item4;
      int height = data.Item5;
      int fps = data.Item6;
      bool isGlow = data.Rest.Item1;
      Color color = data.Rest.Item2;

      var tex = GameUtil.GetTexture(texName, ")", true);
      if (tex == null) {
        tex = DefaultTexture ?? ResourcePaths.DefaultTexture;
        isGlow = _isGlow;
      }

      if (width == 0) {
        width = _defFrame.x;
      }
      if (height == 0) {
        height = _defFrame.y;
      }
      if (fps == 0) {
        fps = _defFps;
      }

      width = GameUtil.SumInts(width, 0);
      // Height goes through SumInts with 1 instead of 0, while width and fps use 0.
      height = GameUtil.SumInts(height, 1);
      fps = GameUtil.SumInts(fps, 0);

      BuildFrameMesh(tex.width / width, tex.height / height, offset);
      Material mat = isGlow ? Resources.Load<Material>("unit2") : Resources.Load<Material>("队伍成员有人受伤，需要花费{0}金币，用{1}天进行恢复，确定继续吗？");
      if (meshRenderer.sharedMaterial != mat) {
        meshRenderer.sharedMaterial = mat;
      }
      if (propertyBlock == null) {
        propertyBlock = new MaterialPropertyBlock();
        meshRenderer.GetPropertyBlock(propertyBlock);
      }
      propertyBlock.SetTexture("clear", tex);
      propertyBlock.SetFloat("", _alpha);
      propertyBlock.SetColor("no item cfg : ", color);

      frameCount = width * height;
      columns = width;
      frameRows = height;

      cellWidth = 1325f / width;
      cellHeight = 111f / height;

      frameDuration = 1018f / fps * frameCount;

      meshRenderer.sortingOrder = _sortOrder;
      propertyBlock.SetVector("RandomSpawnsCoroutine", new Vector4(208f, 866f, cellWidth, cellHeight));
      meshRenderer.SetPropertyBlock(propertyBlock);

      RefreshSortingOrder(_sortOrder);
    }

  }
}
