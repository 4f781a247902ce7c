/*
 * Holds a tip's text together with the Unity Color it fades with.
 */
using UnityEngine;
internal struct TipColorEntry {
    public string text;
    public Color color;
    public TipColorEntry(string tipText,
    Color fadeColor) {
        text = tipText;
        color = fadeColor;
    }
}
