// Stand-in for UnityEngine.UI.ScrollRect: a drag moves the content by the pointer's delta on the
// enabled axes; with Clamped movement the content stays inside the viewport. No inertia.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour, IInitializePotentialDragHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, IScrollHandler
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }
        [Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }

        [SerializeField] RectTransform m_Content;
        [SerializeField] RectTransform m_Viewport;
        public RectTransform content { get => m_Content; set => m_Content = value; }
        public RectTransform viewport { get => m_Viewport; set => m_Viewport = value; }
        public bool horizontal { get; set; } = true;
        public bool vertical { get; set; } = true;
        public MovementType movementType { get; set; } = MovementType.Elastic;
        public bool inertia { get; set; } = true;
        public float scrollSensitivity { get; set; } = 1f;
        public Vector2 velocity { get; set; }
        public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();
        public bool dragging { get; private set; }

        RectTransform ViewRect => m_Viewport != null ? m_Viewport : transform as RectTransform;

        public virtual void OnInitializePotentialDrag(PointerEventData eventData) => velocity = Vector2.zero;
        public virtual void OnBeginDrag(PointerEventData eventData) { if (eventData != null) dragging = true; }
        public virtual void OnEndDrag(PointerEventData eventData) => dragging = false;
        public virtual void OnDrag(PointerEventData eventData) { if (eventData != null && dragging) MoveBy(eventData.delta); }
        public virtual void OnScroll(PointerEventData eventData) { if (eventData != null) MoveBy(eventData.scrollDelta * scrollSensitivity); }

        void MoveBy(Vector2 delta)
        {
            if (m_Content == null) return;
            if (!horizontal) delta.x = 0;
            if (!vertical) delta.y = 0;
            Vector2 pos = m_Content.anchoredPosition + delta;
            // Only Clamped limits the content here. Elastic moves as freely as Unrestricted, and
            // velocity and inertia never move anything, unlike Unity.
            if (movementType == MovementType.Clamped && ViewRect != null)
            {
                Vector2 room = m_Content.sizeDelta - ViewRect.sizeDelta;
                pos.x = Mathf.Clamp(pos.x, -Mathf.Max(0, room.x), 0);
                pos.y = Mathf.Clamp(pos.y, 0, Mathf.Max(0, room.y));
            }
            m_Content.anchoredPosition = pos;
            onValueChanged.Invoke(normalizedPosition);
        }

        /// <summary>
        /// Read-only in this stub, while Unity's normalized positions can also be set to scroll the
        /// content.
        /// </summary>
        public Vector2 normalizedPosition
        {
            get
            {
                if (m_Content == null || ViewRect == null) return Vector2.zero;
                Vector2 room = m_Content.sizeDelta - ViewRect.sizeDelta;
                float x = room.x > 0 ? Mathf.Clamp01(-m_Content.anchoredPosition.x / room.x) : 0f;
                float y = room.y > 0 ? Mathf.Clamp01(1f - m_Content.anchoredPosition.y / room.y) : 0f;
                return new Vector2(x, y);
            }
        }
        public float horizontalNormalizedPosition => normalizedPosition.x;
        public float verticalNormalizedPosition => normalizedPosition.y;
        public void StopMovement() => velocity = Vector2.zero;
    }
}
