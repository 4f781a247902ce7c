// Stand-in for UnityEngine.EventSystems: the UI event interfaces and data, the current
// EventSystem (selection) and ExecuteEvents, which calls a handler on an object as the input
// module would. No pointer device is read: a run or a test sends the events.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IInitializePotentialDragHandler : IEventSystemHandler { void OnInitializePotentialDrag(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
    public interface IDropHandler : IEventSystemHandler { void OnDrop(PointerEventData eventData); }
    public interface IScrollHandler : IEventSystemHandler { void OnScroll(PointerEventData eventData); }
    public interface IUpdateSelectedHandler : IEventSystemHandler { void OnUpdateSelected(BaseEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }
    public interface IMoveHandler : IEventSystemHandler { void OnMove(AxisEventData eventData); }
    public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }
    public interface ICancelHandler : IEventSystemHandler { void OnCancel(BaseEventData eventData); }

    public enum MoveDirection { Left, Up, Right, Down, None }
    public enum EventTriggerType { PointerEnter, PointerExit, PointerDown, PointerUp, PointerClick, Drag, Drop, Scroll, UpdateSelected, Select, Deselect, Move, InitializePotentialDrag, BeginDrag, EndDrag, Submit, Cancel }

    public abstract class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() => isActiveAndEnabled;
        public bool IsDestroyed() => this == null;
        protected virtual void Awake() { }
        protected virtual void OnRectTransformDimensionsChange() { }
        internal void DimensionsChanged() => OnRectTransformDimensionsChange();
    }

    public class AbstractEventData
    {
        protected bool m_Used;
        public virtual bool used => m_Used;
        public virtual void Use() => m_Used = true;
        public virtual void Reset() => m_Used = false;
    }

    public class BaseEventData : AbstractEventData
    {
        /// <summary>
        /// currentInputModule is always null here, while Unity's event data returns the event
        /// system's current input module.
        /// </summary>
        public BaseEventData(EventSystem eventSystem) { currentInputModule = null; m_EventSystem = eventSystem; }
        readonly EventSystem m_EventSystem;
        public BaseInputModule currentInputModule { get; }
        public GameObject selectedObject { get => m_EventSystem?.currentSelectedGameObject; set => m_EventSystem?.SetSelectedGameObject(value); }
    }

    public class AxisEventData : BaseEventData
    {
        public AxisEventData(EventSystem eventSystem) : base(eventSystem) { }
        public Vector2 moveVector { get; set; }
        public MoveDirection moveDir { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
        public BaseRaycaster module { get; set; }
        public float distance, index;
        public int depth, sortingLayer, sortingOrder;
        public Vector3 worldPosition, worldNormal;
        public Vector2 screenPosition;
        public bool isValid => gameObject != null;
        public void Clear() { this = default; }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left, Right, Middle }
        public enum FramePressState { Pressed, Released, PressedAndReleased, NotChanged }
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public GameObject pointerEnter { get; set; }
        public GameObject lastPress { get; set; }
        public GameObject rawPointerPress { get; set; }
        public GameObject pointerDrag { get; set; }
        public GameObject pointerPress { get; set; }
        public GameObject pointerClick { get; set; }
        public RaycastResult pointerCurrentRaycast { get; set; }
        public RaycastResult pointerPressRaycast { get; set; }
        public List<GameObject> hovered { get; } = new List<GameObject>();
        public bool eligibleForClick { get; set; }
        public int pointerId { get; set; } = -1;
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public Vector2 pressPosition { get; set; }
        public float clickTime { get; set; }
        public int clickCount { get; set; }
        public Vector2 scrollDelta { get; set; }
        public bool useDragThreshold { get; set; } = true;
        public bool dragging { get; set; }
        public InputButton button { get; set; }
        public Camera enterEventCamera => pointerCurrentRaycast.module?.eventCamera;
        public Camera pressEventCamera => pointerPressRaycast.module?.eventCamera;
        public bool IsPointerMoving() => delta.sqrMagnitude > 0;
        public bool IsScrolling() => scrollDelta.sqrMagnitude > 0;
    }

    public abstract class BaseRaycaster : UIBehaviour
    {
        public abstract Camera eventCamera { get; }
        public virtual int sortOrderPriority => int.MinValue;
        public virtual int renderOrderPriority => int.MinValue;
        public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);
    }

    public class PhysicsRaycaster : BaseRaycaster
    {
        public override Camera eventCamera => GetComponent<Camera>() ?? Camera.main;
        public LayerMask eventMask { get; set; } = -1;
        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            var cam = eventCamera; if (cam == null) return;
            foreach (var h in Physics.RaycastAll(cam.ScreenPointToRay(eventData.position), cam.farClipPlane, eventMask))
                resultAppendList.Add(new RaycastResult { gameObject = h.collider.gameObject, module = this, distance = h.distance, worldPosition = h.point, worldNormal = h.normal, screenPosition = eventData.position });
        }
    }

    public class Physics2DRaycaster : PhysicsRaycaster
    {
        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            var cam = eventCamera; if (cam == null) return;
            foreach (var h in Physics2D.GetRayIntersectionAll(cam.ScreenPointToRay(eventData.position), cam.farClipPlane, eventMask))
                resultAppendList.Add(new RaycastResult { gameObject = h.collider.gameObject, module = this, distance = h.distance, worldPosition = h.point, screenPosition = eventData.position });
        }
    }

    public abstract class BaseInputModule : UIBehaviour
    {
        public virtual void Process() { }
        public virtual bool IsPointerOverGameObject(int pointerId) => false;
    }
    /// <summary>The pointer as a run or a test moves it (no device is read and no ray is cast: the
    /// object the pointer is over is given). The events go as the engine's pointer module sends them:
    /// down up the hierarchy of the object under the pointer, begin drag and drag to the object that
    /// handles drags, then up to the pressed object, a click where it is released over it, else a drop
    /// on the object under the pointer, and end drag; a move over another object, exit to the objects
    /// it leaves and enter to those it reaches (up their hierarchies, short of the ones they share).</summary>
    public class PointerInputModule : BaseInputModule
    {
        PointerEventData m_Pointer;
        GameObject m_Hovered;

        public void PointerHover(GameObject over, Vector2 position)
        {
            // The hovered list of the event data stays empty, while Unity's pointer module fills
            // it with the objects the pointer has entered.
            var p = new PointerEventData(GetComponent<EventSystem>()) { position = position, pointerEnter = over };
            var was = m_Hovered;
            m_Hovered = over;
            for (var t = was != null ? was.transform : null; t != null && (over == null || !over.transform.IsChildOf(t)); t = t.parent) ExecuteEvents.Execute(t.gameObject, p, ExecuteEvents.pointerExitHandler);
            for (var t = over != null ? over.transform : null; t != null && (was == null || !was.transform.IsChildOf(t)); t = t.parent) ExecuteEvents.Execute(t.gameObject, p, ExecuteEvents.pointerEnterHandler);
        }

        public void PointerDown(GameObject over, Vector2 position)
        {
            // clickCount and clickTime are never set and the selection is not changed on press,
            // unlike Unity's pointer module, which counts repeated clicks and selects or deselects
            // on press.
            var p = m_Pointer = new PointerEventData(GetComponent<EventSystem>()) { position = position, pressPosition = position, pointerEnter = over, rawPointerPress = over, eligibleForClick = true };
            p.pointerPress = ExecuteEvents.ExecuteHierarchy(over, p, ExecuteEvents.pointerDownHandler) ?? ExecuteEvents.GetEventHandler<IPointerClickHandler>(over);
            p.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(over);
            if (p.pointerDrag != null) ExecuteEvents.Execute(p.pointerDrag, p, ExecuteEvents.initializePotentialDrag);
        }

        /// <summary>A move of the pressed pointer: the first one begins the drag.</summary>
        public void PointerMove(GameObject over, Vector2 position)
        {
            var p = m_Pointer;
            if (p == null) return;
            p.delta = position - p.position;
            p.position = position;
            p.pointerEnter = over;
            if (p.pointerDrag == null) return;
            // Any call begins the drag, even one that moves the pointer by zero pixels, while
            // Unity begins it only once the pointer has moved past the event system's
            // pixelDragThreshold when useDragThreshold is set.
            if (!p.dragging)
            {
                ExecuteEvents.Execute(p.pointerDrag, p, ExecuteEvents.beginDragHandler);
                p.dragging = true;
                if (p.pointerPress != p.pointerDrag)
                {
                    ExecuteEvents.Execute(p.pointerPress, p, ExecuteEvents.pointerUpHandler);
                    p.eligibleForClick = false;
                    p.pointerPress = null;
                }
            }
            ExecuteEvents.Execute(p.pointerDrag, p, ExecuteEvents.dragHandler);
        }

        public void PointerUp(GameObject over, Vector2 position)
        {
            var p = m_Pointer;
            if (p == null) return;
            m_Pointer = null;
            p.position = position;
            p.pointerEnter = over;
            ExecuteEvents.Execute(p.pointerPress, p, ExecuteEvents.pointerUpHandler);
            var click = ExecuteEvents.GetEventHandler<IPointerClickHandler>(over);
            if (p.pointerPress != null && p.pointerPress == click && p.eligibleForClick) ExecuteEvents.Execute(click, p, ExecuteEvents.pointerClickHandler);
            else if (p.dragging) ExecuteEvents.ExecuteHierarchy(over, p, ExecuteEvents.dropHandler);
            if (p.dragging) ExecuteEvents.Execute(p.pointerDrag, p, ExecuteEvents.endDragHandler);
            p.dragging = false;
        }
    }
    /// <summary>
    /// Nothing here reads the axes or buttons named below, so no move, submit or cancel events are
    /// sent, while Unity's module reads them in each Process call.
    /// </summary>
    public class StandaloneInputModule : PointerInputModule
    {
        public string horizontalAxis { get; set; } = "Horizontal";
        public string verticalAxis { get; set; } = "Vertical";
        public string submitButton { get; set; } = "Submit";
        public string cancelButton { get; set; } = "Cancel";
    }
    public class TouchInputModule : PointerInputModule { }

    public class EventSystem : UIBehaviour
    {
        static EventSystem s_Current;
        /// <summary>
        /// When no system is current, the getter searches the scene for one, while Unity returns
        /// the first enabled system it has on record, or null.
        /// </summary>
        public static EventSystem current { get => s_Current != null ? s_Current : (s_Current = FindObjectOfType<EventSystem>()); set => s_Current = value; }
        GameObject m_Selected;
        public GameObject currentSelectedGameObject => m_Selected;
        public GameObject firstSelectedGameObject { get; set; }
        public bool sendNavigationEvents { get; set; } = true;
        public int pixelDragThreshold { get; set; } = 10;
        public bool alreadySelecting { get; private set; }
        public BaseInputModule currentInputModule => GetComponent<BaseInputModule>();
        /// <summary>What the pointer is over, as a run or a test sets it.</summary>
        public GameObject PointerOver { get; set; }
        /// <summary>
        /// Both overloads go only by PointerOver, which a run or a test sets, and ignore pointerId,
        /// while Unity asks the current input module.
        /// </summary>
        public bool IsPointerOverGameObject() => PointerOver != null;
        public bool IsPointerOverGameObject(int pointerId) => PointerOver != null;
        public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, new BaseEventData(this));
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            // Re-entrant calls are not refused here, while Unity logs an error and returns when a
            // selection is set while another is already under way.
            if (m_Selected == selected) return;
            alreadySelecting = true;
            if (m_Selected != null) ExecuteEvents.Execute(m_Selected, pointer, ExecuteEvents.deselectHandler);
            m_Selected = selected;
            if (m_Selected != null) ExecuteEvents.Execute(m_Selected, pointer, ExecuteEvents.selectHandler);
            alreadySelecting = false;
        }
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            foreach (var r in FindObjectsOfType<BaseRaycaster>()) r.Raycast(eventData, raycastResults);
            // Hits are ordered by distance alone, unlike Unity, which first compares the
            // raycasters' priorities, sorting layers, sorting orders and depths.
            raycastResults.Sort((a, b) => a.distance.CompareTo(b.distance));
        }
        /// <summary>
        /// Does nothing here, while Unity rebuilds the event system's list of input modules.
        /// </summary>
        public void UpdateModules() { }
        protected virtual void OnEnable() { if (s_Current == null) s_Current = this; }
        protected virtual void OnDisable() { if (s_Current == this) s_Current = null; }
    }

    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);
        public static T ValidateEventData<T>(BaseEventData data) where T : class => data as T;
        public static EventFunction<IPointerEnterHandler> pointerEnterHandler { get; } = (h, d) => h.OnPointerEnter(d as PointerEventData);
        public static EventFunction<IPointerExitHandler> pointerExitHandler { get; } = (h, d) => h.OnPointerExit(d as PointerEventData);
        public static EventFunction<IPointerDownHandler> pointerDownHandler { get; } = (h, d) => h.OnPointerDown(d as PointerEventData);
        public static EventFunction<IPointerUpHandler> pointerUpHandler { get; } = (h, d) => h.OnPointerUp(d as PointerEventData);
        public static EventFunction<IPointerClickHandler> pointerClickHandler { get; } = (h, d) => h.OnPointerClick(d as PointerEventData);
        public static EventFunction<IInitializePotentialDragHandler> initializePotentialDrag { get; } = (h, d) => h.OnInitializePotentialDrag(d as PointerEventData);
        public static EventFunction<IBeginDragHandler> beginDragHandler { get; } = (h, d) => h.OnBeginDrag(d as PointerEventData);
        public static EventFunction<IDragHandler> dragHandler { get; } = (h, d) => h.OnDrag(d as PointerEventData);
        public static EventFunction<IEndDragHandler> endDragHandler { get; } = (h, d) => h.OnEndDrag(d as PointerEventData);
        public static EventFunction<IDropHandler> dropHandler { get; } = (h, d) => h.OnDrop(d as PointerEventData);
        public static EventFunction<IScrollHandler> scrollHandler { get; } = (h, d) => h.OnScroll(d as PointerEventData);
        public static EventFunction<IUpdateSelectedHandler> updateSelectedHandler { get; } = (h, d) => h.OnUpdateSelected(d);
        public static EventFunction<ISelectHandler> selectHandler { get; } = (h, d) => h.OnSelect(d);
        public static EventFunction<IDeselectHandler> deselectHandler { get; } = (h, d) => h.OnDeselect(d);
        public static EventFunction<IMoveHandler> moveHandler { get; } = (h, d) => h.OnMove(d as AxisEventData);
        public static EventFunction<ISubmitHandler> submitHandler { get; } = (h, d) => h.OnSubmit(d);
        public static EventFunction<ICancelHandler> cancelHandler { get; } = (h, d) => h.OnCancel(d);

        /// <summary>Calls the handler on every active, enabled component of the object that has it.</summary>
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            if (target == null) return false;
            var handlers = target.GetComponents<Component>().OfType<T>().Where(h => !(h is Behaviour b) || b.isActiveAndEnabled).ToList();
            foreach (var h in handlers)
            {
                try { functor(h, eventData); } catch (Exception e) { Debug.LogException(e); }
            }
            return handlers.Count > 0;
        }
        public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction) where T : IEventSystemHandler
        {
            for (var t = root != null ? root.transform : null; t != null; t = t.parent)
                if (Execute(t.gameObject, eventData, callbackFunction)) return t.gameObject;
            return null;
        }
        /// <summary>
        /// Disabled or inactive components count as handlers here, while Unity counts only active
        /// and enabled ones, so GetEventHandler can return an object whose handler Execute then
        /// skips.
        /// </summary>
        public static bool CanHandleEvent<T>(GameObject go) where T : IEventSystemHandler => go != null && go.GetComponents<Component>().OfType<T>().Any();
        public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
        {
            for (var t = root != null ? root.transform : null; t != null; t = t.parent) if (CanHandleEvent<T>(t.gameObject)) return t.gameObject;
            return null;
        }
    }
}
