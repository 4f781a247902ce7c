/*
 * Extension helpers that turn a layer enum into a layer index or bit mask, scale a screen position
 * into a rect's size, and send string UI names to the Ui_Generic registry to look up, refresh,
 * destroy or message a UI.
 */
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

using DG.Tweening;
using Sirenix.OdinInspector;
using UnityEngine.EventSystems;
using SoulsGame;

public static class LayerUtil
{
    public static int ToLayerIndex(this LayerKind layer) => (int)layer;
    /// <summary>
    /// Shifts 1 left by the layer value, so layer 8 gives mask 256.
    /// </summary>
    public static int ToLayerMask(this LayerKind layer) => 1 << (int)layer;

    /// <summary>
    /// Screen position over camera pixels gives a fraction that scales sizeDelta: x 480 of 960 with
    /// width 200 gives 100.
    /// </summary>
    public static Vector2 ScreenToRectSize(this Vector2 screenPosition, Camera camera, RectTransform rectTransform)
    {
        float width = camera.pixelWidth;
        float height = camera.pixelHeight;
        float x = screenPosition.x / width;
        float y = screenPosition.y / height;
        
        Vector2 size = rectTransform.sizeDelta;
        float w = size.x * x;
        float h = size.y * y;
        
        return new Vector2(w, h);
    }

    public static Ui_Generic GetUi(this string uiName) => Ui_Generic.getUi(uiName);
    public static void RefreshUi(this string uiName)
    {
        // An empty name refreshes every registered UI whose own object is active.
        if (UnityExtensions.IsEmpty(uiName))
        {
            foreach (var entry in Ui_Generic.UiByName)
            {
                if (entry.Value.gameObject.activeSelf)
                {
                    entry.Value.refresh();
                }
            }
        }
        else
        {
            Ui_Generic.getUi(uiName)?.refresh();
        }
    }

    public static void DestroyUi(this string uiName) => Ui_Generic.getUi(uiName)?.ui_destroy();

    public static void SendUiMessage(this string uiName, string msg, object data) => Ui_Generic.getUi(uiName)?.onMsg(msg, data);

    public static void ShowMessage(this string tipText, Color color = default, bool animated = true)
    {
        // Default Color has alpha 0, so it and any mostly transparent color become white.
        if (color.a < 0.5f) color = Color.white;
        Ui_Tip.Instance.showTip(tipText, color, animated);
    }
}
