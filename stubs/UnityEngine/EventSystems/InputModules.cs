// Stand-in for Unity's input modules and raycasters (UnityEngine.EventSystems; engine host, see README):
// the standalone module turns the stand-in mouse (UnityEngine.Input) into pointer enter/exit/down/up/
// click and drag events on the topmost object the raycasters hit, as Unity's StandaloneInputModule does.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public abstract class BaseRaycaster : UIBehaviour
    {
        internal static readonly List<BaseRaycaster> all = new List<BaseRaycaster>();

        public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);
        public abstract Camera eventCamera { get; }
        public virtual int sortOrderPriority => int.MinValue;
        public virtual int renderOrderPriority => int.MinValue;

        protected override void OnEnable()
        {
            base.OnEnable();
            all.Add(this);
        }

        protected override void OnDisable()
        {
            all.Remove(this);
            base.OnDisable();
        }
    }

    /// <summary>Hits the colliders under the pointer along the camera's ray (UnityEngine.Physics).</summary>
    public class PhysicsRaycaster : BaseRaycaster
    {
        public LayerMask eventMask = -1;
        public float maxRayDistance = 1000f;

        public override Camera eventCamera
        {
            get
            {
                var cam = GetComponent<Camera>();
                return cam != null ? cam : Camera.main;
            }
        }

        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            Camera cam = eventCamera;
            if (cam == null)
            {
                return;
            }
            Ray ray = cam.ScreenPointToRay(eventData.position);
            // Unity also masks with the camera's culling mask and bounds the ray length by the
            // camera's clip planes; this stub uses eventMask and maxRayDistance alone.
            RaycastHit[] hits = Physics.RaycastAll(ray, maxRayDistance, eventMask.value);
            System.Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));
            for (int i = 0; i < hits.Length; i++)
            {
                resultAppendList.Add(new RaycastResult
                {
                    gameObject = hits[i].collider.gameObject,
                    module = this,
                    distance = hits[i].distance,
                    worldPosition = hits[i].point,
                    screenPosition = eventData.position,
                    index = resultAppendList.Count,
                });
            }
        }
    }

    public abstract class BaseInputModule : UIBehaviour
    {
        private EventSystem system;
        private BaseEventData baseEventData;
        protected readonly List<RaycastResult> m_RaycastResultCache = new List<RaycastResult>();

        protected EventSystem eventSystem => system != null ? system : (system = GetComponent<EventSystem>());

        protected override void OnEnable()
        {
            base.OnEnable();
            system = GetComponent<EventSystem>();
        }

        public abstract void Process();
        public virtual bool ShouldActivateModule() => enabled && gameObject.activeInHierarchy;
        /// <summary>
        /// Empty here, and StandaloneInputModule keeps it; in Unity that module's ActivateModule
        /// selects firstSelectedGameObject when nothing is selected.
        /// </summary>
        public virtual void ActivateModule() { }
        public virtual void DeactivateModule() { }
        public virtual void UpdateModule() { }
        public virtual bool IsModuleSupported() => true;

        protected virtual BaseEventData GetBaseEventData()
        {
            baseEventData = baseEventData ?? new BaseEventData(eventSystem);
            baseEventData.Reset();
            return baseEventData;
        }

        protected static RaycastResult FindFirstRaycast(List<RaycastResult> candidates)
        {
            foreach (var r in candidates)
            {
                if (r.gameObject != null)
                {
                    return r;
                }
            }
            return new RaycastResult();
        }

        /// <summary>Exit events up from the old target to the common parent, then enter events down to the new one.</summary>
        protected void HandlePointerExitAndEnter(PointerEventData data, GameObject newEnterTarget)
        {
            if (newEnterTarget == null || data.pointerEnter == null)
            {
                foreach (var go in data.hovered.ToArray())
                {
                    ExecuteEvents.Execute(go, data, ExecuteEvents.pointerExitHandler);
                }
                data.hovered.Clear();
                if (newEnterTarget == null)
                {
                    data.pointerEnter = null;
                    return;
                }
            }
            if (data.pointerEnter == newEnterTarget && newEnterTarget != null)
            {
                return;
            }
            Transform common = null;
            for (Transform t = data.pointerEnter != null ? data.pointerEnter.transform : null; t != null && common == null; t = t.parent)
            {
                if (newEnterTarget.transform == t || newEnterTarget.transform.IsChildOf(t))
                {
                    common = t;
                }
            }
            for (Transform t = data.pointerEnter != null ? data.pointerEnter.transform : null; t != null && t != common; t = t.parent)
            {
                ExecuteEvents.Execute(t.gameObject, data, ExecuteEvents.pointerExitHandler);
                data.hovered.Remove(t.gameObject);
            }
            data.pointerEnter = newEnterTarget;
            for (Transform t = newEnterTarget.transform; t != null && t != common; t = t.parent)
            {
                ExecuteEvents.Execute(t.gameObject, data, ExecuteEvents.pointerEnterHandler);
                data.hovered.Add(t.gameObject);
            }
        }
    }

    public abstract class PointerInputModule : BaseInputModule
    {
        public const int kMouseLeftId = -1;
        protected readonly Dictionary<int, PointerEventData> m_PointerData = new Dictionary<int, PointerEventData>();

        /// <summary>What the mouse pointer pressed last (null once released); for the host's Click.</summary>
        public GameObject PressedObject => m_PointerData.TryGetValue(kMouseLeftId, out var d) ? d.pointerPress : null;

        protected bool GetPointerData(int id, out PointerEventData data, bool create)
        {
            if (!m_PointerData.TryGetValue(id, out data) && create)
            {
                data = new PointerEventData(eventSystem) { pointerId = id };
                m_PointerData.Add(id, data);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Unity's version also deselects the current selection; this stub keeps it.
        /// </summary>
        public override void DeactivateModule()
        {
            base.DeactivateModule();
            foreach (var d in m_PointerData.Values)
            {
                HandlePointerExitAndEnter(d, null);
            }
            m_PointerData.Clear();
        }
    }

    /// <summary>Mouse and keyboard module: Unity's standalone rules for press, release, click and drag.</summary>
    public class StandaloneInputModule : PointerInputModule
    {
        /// <summary>
        /// Only checks enabled and active; Unity's StandaloneInputModule also requires input this
        /// frame, such as mouse movement, a button press or a touch.
        /// </summary>
        public override bool ShouldActivateModule() => base.ShouldActivateModule();

        /// <summary>
        /// Sends only update-selected and left-mouse events in this stub; Unity's module also
        /// handles touches and sends move, submit and cancel events.
        /// </summary>
        public override void Process()
        {
            if (eventSystem.currentSelectedGameObject != null)
            {
                ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, GetBaseEventData(), ExecuteEvents.updateSelectedHandler);
            }
            ProcessMouseEvent();
        }

        protected void ProcessMouseEvent()
        {
            GetPointerData(kMouseLeftId, out var data, true);
            data.Reset();
            Vector2 pos = Input.mousePosition;
            data.delta = pos - data.position;
            data.position = pos;
            data.button = PointerEventData.InputButton.Left;
            eventSystem.RaycastAll(data, m_RaycastResultCache);
            data.pointerCurrentRaycast = FindFirstRaycast(m_RaycastResultCache);
            m_RaycastResultCache.Clear();
            GameObject over = data.pointerCurrentRaycast.gameObject;

            if (Input.GetMouseButtonDown(0))
            {
                Press(data, over);
            }
            if (Input.GetMouseButtonUp(0))
            {
                Release(data, over);
            }
            HandlePointerExitAndEnter(data, over);
            if (Input.GetMouseButton(0) && data.pointerDrag != null)
            {
                Drag(data);
            }
        }

        private void Press(PointerEventData data, GameObject over)
        {
            data.eligibleForClick = true;
            data.delta = Vector2.zero;
            data.dragging = false;
            data.useDragThreshold = true;
            data.pressPosition = data.position;
            data.pointerPressRaycast = data.pointerCurrentRaycast;
            if (ExecuteEvents.GetEventHandler<ISelectHandler>(over) != eventSystem.currentSelectedGameObject)
            {
                eventSystem.SetSelectedGameObject(null, data);
            }
            GameObject pressed = ExecuteEvents.ExecuteHierarchy(over, data, ExecuteEvents.pointerDownHandler);
            if (pressed == null)
            {
                pressed = ExecuteEvents.GetEventHandler<IPointerClickHandler>(over);
            }
            float time = Time.unscaledTime;
            data.clickCount = pressed == data.pointerPress && time - data.clickTime < 0.3f ? data.clickCount + 1 : 1;
            data.clickTime = time;
            data.pointerPress = pressed;
            data.rawPointerPress = over;
            data.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(over);
        }

        private void Release(PointerEventData data, GameObject over)
        {
            ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
            GameObject clickHandler = ExecuteEvents.GetEventHandler<IPointerClickHandler>(over);
            if (data.pointerPress != null && data.pointerPress == clickHandler && data.eligibleForClick)
            {
                ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerClickHandler);
            }
            if (data.pointerDrag != null && data.dragging)
            {
                ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.endDragHandler);
            }
            data.eligibleForClick = false;
            data.pointerPress = null;
            data.rawPointerPress = null;
            data.dragging = false;
            data.pointerDrag = null;
        }

        private void Drag(PointerEventData data)
        {
            if (!data.dragging)
            {
                float threshold = eventSystem.pixelDragThreshold;
                if (data.useDragThreshold && (data.pressPosition - data.position).sqrMagnitude < threshold * threshold)
                {
                    return;
                }
                ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.beginDragHandler);
                data.dragging = true;
            }
            if (data.pointerPress != data.pointerDrag)
            {
                ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
                data.eligibleForClick = false;
                data.pointerPress = null;
                data.rawPointerPress = null;
            }
            ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.dragHandler);
        }
    }
}
