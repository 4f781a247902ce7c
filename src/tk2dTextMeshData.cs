/*
 * Holds a text mesh's serializable settings (font, text, two colors, anchor, scale, character
 * limit, spacing) as plain fields with no logic.
 */
using UnityEngine;

[System.Serializable]
public class tk2dTextMeshData
{
    public int version;

    public tk2dFontData font;

    public string text = "";

    public Color color = Color.white;

    public Color color2 = Color.white;

    public bool useGradient;

    public int textureGradient;

    public int renderLayer;

    public TextAnchor anchor = TextAnchor.LowerLeft;

    public Vector3 scale = Vector3.one;

    /// <summary>
    /// Defaults to 16; nothing in this class checks text against it.
    /// </summary>
    public int maxChars = 16;

    public bool kerning;

    public bool inlineStyling;

    public bool formatting;

    public int wordWrapWidth;

    public float spacing;

    public float lineSpacing;
}
