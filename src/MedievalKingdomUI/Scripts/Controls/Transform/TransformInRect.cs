/*
 * Keeps a target transform's scale tied to this component's rect size, recalculating on awake and
 * whenever the rect's dimensions change, in edit mode as well. With pixel adjust on, the rect size
 * divided by referenceResolution becomes the target's x/y scale, and its position moves by the
 * same ratio; otherwise referenceResolution is re-derived from the target's current scale.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace MedievalKingdomUI.Scripts.Controls.Transform
{
    //this script needs to run in the edit mode, *sigh* Unity!
    [ExecuteAlways]
    public class TransformInRect : UIBehaviour
    {
        /// <summary>
        /// Rect size per unit of target scale; read when pixel adjust is on, overwritten when it is
        /// off.
        /// </summary>
        public Vector2 referenceResolution = Vector2.one;
        public bool useCanvasPixelAdjust;
        public UnityEngine.Transform targetTransform;
        public Canvas targetCanvas;

        protected override void Awake()
        {
            ApplyTransform();
        }

        private void ApplyTransform()
        {
            if (targetTransform == null) { return; }

            var rt = GetComponent<RectTransform>();

            if (useCanvasPixelAdjust)
            {
                var prevScale = targetTransform.localScale;
                var scale = prevScale;
                // Taken before PixelAdjustRect, so it uses the unadjusted size; e.g. rect 200x100
                // over reference 100x100 gives scale (2, 1).
                var invScale = rt.rect.size / referenceResolution;

                RectTransformUtility.PixelAdjustRect(rt, targetCanvas);
                //reset the scale with the preserved aspect ration
                scale = new Vector3(invScale.x, invScale.y, prevScale.z);
                targetTransform.localScale = scale;
                //unscale the transform to keep position in the original pixel space
                var pos = targetTransform.localPosition;
                // Each axis is multiplied by new over old scale; z keeps its scale, so its ratio
                // is one.
                var modifiedPos = new Vector3(scale.x * pos.x / prevScale.x, scale.y * pos.y / prevScale.y, scale.z * pos.z / prevScale.z);
                targetTransform.localPosition = modifiedPos;
            }
            else
            {
                var scale = targetTransform.localScale;
                // E.g. a 200x100 rect with scale (2, 1) stores (100, 100).
                referenceResolution = rt.rect.size / new Vector2(scale.x, scale.y);
            }
        }

        protected override void OnRectTransformDimensionsChange()
        {
            base.OnRectTransformDimensionsChange();

            ApplyTransform();
        }
    }
}
