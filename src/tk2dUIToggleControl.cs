/*
 * Extends the toggle button component with one text mesh field, and adds no behaviour of its own.
 */
using UnityEngine;

[AddComponentMenu("2D Toolkit/UI/tk2dUIToggleControl")]
public class tk2dUIToggleControl : tk2dUIToggleButton
{
    public tk2dTextMesh ToggleLabel;
}
