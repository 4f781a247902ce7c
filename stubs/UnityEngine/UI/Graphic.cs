// Stand-ins for UnityEngine.UI's graphics: Graphic, Image, RawImage, Text. Nothing is drawn:
// each keeps its colour, sprite or text and gives it back.
using System;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] Material m_Material;
        [SerializeField] bool m_RaycastTarget = true;
        public virtual Color color { get => m_Color; set => m_Color = value; }
        public virtual Material material { get => m_Material ?? defaultMaterial; set => m_Material = value; }
        public virtual Material materialForRendering => material;
        public static Material defaultGraphicMaterial { get; } = new Material(Shader.Find("UI/Default"));
        public virtual Material defaultMaterial => defaultGraphicMaterial;
        public virtual Texture mainTexture => null;
        public virtual bool raycastTarget { get => m_RaycastTarget; set => m_RaycastTarget = value; }
        public RectTransform rectTransform => transform as RectTransform;
        public Canvas canvas => GetComponentInParent<Canvas>();
        public CanvasRenderer canvasRenderer => GetComponent<CanvasRenderer>() ?? gameObject.AddComponent<CanvasRenderer>();
        public int depth => transform.GetSiblingIndex();
        /// <summary>
        /// None of the dirty calls do anything here, so no rebuild follows, while Unity queues the
        /// graphic for a layout or graphic rebuild.
        /// </summary>
        public virtual void SetAllDirty() { }
        public virtual void SetLayoutDirty() { }
        public virtual void SetVerticesDirty() { }
        public virtual void SetMaterialDirty() { }
        public virtual void SetNativeSize() { }
        /// <summary>
        /// Gives only isActiveAndEnabled here, while Unity's also asks each CanvasGroup's
        /// blocksRaycasts and any raycast filters on the way up.
        /// </summary>
        public virtual bool Raycast(Vector2 sp, Camera eventCamera) => isActiveAndEnabled;
        /// <summary>
        /// Sets color at once and ignores duration and ignoreTimeScale, while Unity tweens the
        /// CanvasRenderer's colour over the duration and leaves color as it is.
        /// </summary>
        public void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha) => color = useAlpha ? targetColor : new Color(targetColor.r, targetColor.g, targetColor.b, color.a);
        public void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha, bool useRGB) => CrossFadeColor(targetColor, duration, ignoreTimeScale, useAlpha);
        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) { var c = color; c.a = alpha; color = c; }
        protected virtual void OnPopulateMesh(VertexHelper vh) { }
    }

    public abstract class MaskableGraphic : Graphic
    {
        public bool maskable { get; set; } = true;
        public bool isMaskingGraphic { get; set; }
    }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }
        public enum OriginHorizontal { Left, Right }
        public enum OriginVertical { Bottom, Top }
        public enum Origin90 { BottomLeft, TopLeft, TopRight, BottomRight }
        public enum Origin180 { Bottom, Left, Top, Right }
        public enum Origin360 { Bottom, Right, Top, Left }

        [SerializeField] Sprite m_Sprite;
        [SerializeField] float m_FillAmount = 1f;
        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
        public Sprite overrideSprite { get => m_Override ?? m_Sprite; set => m_Override = value; }
        Sprite m_Override;
        public Type type { get; set; }
        public bool preserveAspect { get; set; }
        public bool fillCenter { get; set; } = true;
        public FillMethod fillMethod { get; set; } = FillMethod.Radial360;
        public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }
        public bool fillClockwise { get; set; } = true;
        public int fillOrigin { get; set; }
        public float alphaHitTestMinimumThreshold { get; set; }
        public bool useSpriteMesh { get; set; }
        public float pixelsPerUnitMultiplier { get; set; } = 1f;
        /// <summary>
        /// Always divides by 100 here and ignores pixelsPerUnitMultiplier, while Unity divides by
        /// the canvas's referencePixelsPerUnit.
        /// </summary>
        public float pixelsPerUnit => sprite != null ? sprite.pixelsPerUnit / 100f : 1f;
        public bool hasBorder => sprite != null && sprite.border.sqrMagnitude > 0;
        public override Texture mainTexture => sprite != null ? sprite.texture : null;
        /// <summary>
        /// Takes the sprite's pixel size as it is, while Unity divides it by pixelsPerUnit first.
        /// </summary>
        public override void SetNativeSize() { if (sprite != null) rectTransform.sizeDelta = sprite.rect.size; }
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField] Texture m_Texture;
        public Texture texture { get => m_Texture; set => m_Texture = value; }
        public Rect uvRect { get; set; } = new Rect(0, 0, 1, 1);
        public override Texture mainTexture => m_Texture;
        public override void SetNativeSize() { if (m_Texture != null) rectTransform.sizeDelta = new Vector2(m_Texture.width, m_Texture.height); }
    }

    public enum HorizontalWrapMode { Wrap, Overflow }
    public enum VerticalWrapMode { Truncate, Overflow }

    public class Text : MaskableGraphic, ILayoutElement
    {
        [SerializeField] string m_Text = "";
        [SerializeField] Font m_Font;
        [SerializeField] int m_FontSize = 14;
        public virtual string text { get => m_Text; set => m_Text = value ?? ""; }
        public Font font { get => m_Font; set => m_Font = value; }
        public int fontSize { get => m_FontSize; set => m_FontSize = value; }
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public bool alignByGeometry { get; set; }
        public bool supportRichText { get; set; } = true;
        public bool resizeTextForBestFit { get; set; }
        public int resizeTextMinSize { get; set; } = 10;
        public int resizeTextMaxSize { get; set; } = 40;
        public float lineSpacing { get; set; } = 1f;
        public HorizontalWrapMode horizontalOverflow { get; set; }
        public VerticalWrapMode verticalOverflow { get; set; }
        // Layout size: a fixed advance per character, as no font is rasterised.
        public float preferredWidth => (m_Text ?? "").Length * m_FontSize * 0.6f;
        public float preferredHeight => m_FontSize * 1.2f * (1 + (m_Text ?? "").Split('\n').Length - 1);
        public float flexibleWidth => -1;
        public float flexibleHeight => -1;
        public float minWidth => 0;
        public float minHeight => 0;
        public float pixelsPerUnit => 1f;
        public TextGenerator cachedTextGenerator { get; } = new TextGenerator();
        public TextGenerator cachedTextGeneratorForLayout { get; } = new TextGenerator();
        public override Texture mainTexture => m_Font?.material?.mainTexture;
        public void FontTextureChanged() { }
    }

    public class VertexHelper : IDisposable
    {
        /// <summary>
        /// Every member is empty and the counts stay zero, so whatever OnPopulateMesh adds is lost,
        /// unlike Unity's helper, which keeps it.
        /// </summary>
        public int currentVertCount => 0;
        public int currentIndexCount => 0;
        public void Clear() { }
        public void AddVert(Vector3 position, Color32 color, Vector2 uv0) { }
        public void AddVert(UIVertex v) { }
        public void AddTriangle(int idx0, int idx1, int idx2) { }
        public void AddUIVertexQuad(UIVertex[] verts) { }
        public void PopulateUIVertex(ref UIVertex vertex, int i) { }
        public void SetUIVertex(UIVertex vertex, int i) { }
        public void FillMesh(Mesh mesh) { }
        public void Dispose() { }
    }
}

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public struct UIVertex
    {
        public Vector3 position, normal;
        public Vector4 tangent;
        public Color32 color;
        public Vector2 uv0, uv1, uv2, uv3;
        public static UIVertex simpleVert => new UIVertex { color = new Color32(255, 255, 255, 255), normal = Vector3.back, tangent = new Vector4(1, 0, 0, -1) };
    }

    public sealed class TextGenerator
    {
        public int characterCount => 0;
        public int lineCount => 1;
        public UIVertex[] GetVerticesArray() => new UIVertex[0];
        public float GetPreferredWidth(string str, TextGenerationSettings settings) => (str ?? "").Length * settings.fontSize * 0.6f;
        /// <summary>
        /// Always one line tall here, whatever the text holds, and lineCount is fixed at 1.
        /// </summary>
        public float GetPreferredHeight(string str, TextGenerationSettings settings) => settings.fontSize * 1.2f;
    }

    public struct TextGenerationSettings
    {
        public Font font; public Color color; public int fontSize; public float lineSpacing; public bool richText; public float scaleFactor;
        public FontStyle fontStyle; public TextAnchor textAnchor; public bool alignByGeometry; public bool resizeTextForBestFit;
        public int resizeTextMinSize, resizeTextMaxSize; public bool updateBounds; public Vector2 generationExtents, pivot; public bool generateOutOfBounds;
    }
}
