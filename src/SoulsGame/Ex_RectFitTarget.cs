/*
 * Each frame after Update, and in the editor as well, sets a RectTransform's size to the preferred
 * width and/or height of a layout element on a target, plus a fixed extra amount. Awake fills any
 * unassigned reference with this object's own RectTransform.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SoulsGame
{
    [ExecuteInEditMode]
    public class Ex_RectFitTarget : MonoBehaviour
    {
        [SerializeField] RectTransform _recttrans;



        [SerializeField] Component _target;



        [SerializeField] bool _fitWidth;



        [SerializeField] bool _fitHeight;



        [SerializeField] float _exWidth;



        [SerializeField] float _exHeight;



        void Awake()

        {

            if (_recttrans == null)

                _recttrans = transform as RectTransform;

            if (_target == null)

                _target = GetComponent<RectTransform>();

        }


        void LateUpdate()

        {

            if (_recttrans == null || _target == null)

                return;

            // The layout element is found on the target's GameObject; without one, nothing is
            // resized.
            ILayoutElement layoutElement = _target.GetComponent<ILayoutElement>();

            if (layoutElement == null)

                return;

            Vector2 size = _recttrans.sizeDelta;

            // Axes that are not fitted keep their current sizeDelta; for example, preferred width
            // 120 with _exWidth 10 gives 130.
            _recttrans.sizeDelta = new Vector2(

                _fitWidth ? layoutElement.preferredWidth + _exWidth : size.x,

                _fitHeight ? layoutElement.preferredHeight + _exHeight : size.y);

        }

    }

}
