// Stand-in for Unity's Canvas, CanvasGroup, RectTransformUtility (UnityEngine) and CanvasScaler,
// GraphicRaycaster (UnityEngine.UI; engine host, see README). A root canvas in a screen-space mode is
// sized to the Screen so that its world corners are screen pixels; the raycaster hits the canvas's
// graphics whose rectangles hold the pointer.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, WorldSpace = 2 }

    /// <summary>A MonoBehaviour here (a Behaviour in Unity) so that it can follow the screen size each frame.</summary>
    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : MonoBehaviour
    {
        [SerializeField] private int m_SortingOrder;

        public RenderMode renderMode = RenderMode.ScreenSpaceOverlay;
        public Camera worldCamera;
        public bool overrideSorting;
        public float scaleFactor = 1f;

        public bool isRootCanvas => ParentCanvas == null;
        public Canvas rootCanvas => ParentCanvas != null ? ParentCanvas.rootCanvas : this;
        public int sortingOrder
        {
            get => isRootCanvas || overrideSorting ? m_SortingOrder : ParentCanvas.sortingOrder;
            set => m_SortingOrder = value;
        }

        private Canvas ParentCanvas
        {
            get
            {
                for (Transform t = transform.parent; t != null; t = t.parent)
                {
                    var c = t.GetComponent<Canvas>();
                    if (c != null && c.enabled)
                    {
                        return c;
                    }
                }
                return null;
            }
        }

        /// <summary>True when positions under this canvas are screen pixels (no camera in between).</summary>
        internal bool InScreenSpace => rootCanvas.renderMode != RenderMode.WorldSpace;

        internal void FitScreen()
        {
            if (!isRootCanvas || renderMode == RenderMode.WorldSpace || !(transform is RectTransform rt))
            {
                return;
            }
            float sf = scaleFactor > 0f ? scaleFactor : 1f;
            var size = new Vector2(Screen.width / sf, Screen.height / sf);
            var centre = new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);
            if (rt.sizeDelta != size || rt.pivot != new Vector2(0.5f, 0.5f))
            {
                rt.pivot = new Vector2(0.5f, 0.5f);
                rt.sizeDelta = size;
            }
            if (rt.anchoredPosition != centre || rt.localScale != new Vector3(sf, sf, sf) || rt.localRotation != Quaternion.identity)
            {
                rt.anchoredPosition = centre;
                rt.localScale = new Vector3(sf, sf, sf);
                rt.localRotation = Quaternion.identity;
            }
        }

        private void OnEnable() => FitScreen();

        private void Update() => FitScreen();
    }

    public sealed class CanvasGroup : Behaviour
    {
        [SerializeField] private float m_Alpha = 1f;

        public float alpha { get => m_Alpha; set => m_Alpha = Mathf.Clamp01(value); }
        public bool interactable = true;
        public bool blocksRaycasts = true;
        public bool ignoreParentGroups;
    }

    /// <summary>Screen points to rectangles and back, through the camera when there is one.</summary>
    public static class RectTransformUtility
    {
        public static Ray ScreenPointToRay(Camera cam, Vector2 screenPos) =>
            cam != null ? cam.ScreenPointToRay(screenPos) : new Ray(new Vector3(screenPos.x, screenPos.y, -100f), Vector3.forward);

        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            worldPoint = Vector3.zero;
            Ray ray = ScreenPointToRay(cam, screenPoint);
            Vector3 normal = rect.rotation * Vector3.back;
            float denom = Vector3.Dot(normal, ray.direction);
            if (Mathf.Abs(denom) < 1e-6f)
            {
                return false;
            }
            float t = Vector3.Dot(normal, rect.position - ray.origin) / denom;
            if (t < 0f)
            {
                return false;
            }
            worldPoint = ray.GetPoint(t);
            return true;
        }

        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) =>
            cam == null ? new Vector2(worldPoint.x, worldPoint.y) : (Vector2)cam.WorldToScreenPoint(worldPoint);
    }
}

namespace UnityEngine.UI
{
    public class CanvasScaler : UIBehaviour
    {
        public Vector2 referenceResolution = new Vector2(800f, 600f);
        public float referencePixelsPerUnit = 100f;
        public float dynamicPixelsPerUnit = 1f;
    }

    /// <summary>Hits the raycast-target graphics of its canvas under the pointer, with their drawing depth.</summary>
    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : BaseRaycaster
    {
        public bool ignoreReversedGraphics = true;

        private Canvas canvas => GetComponent<Canvas>();

        public override Camera eventCamera
        {
            get
            {
                Canvas c = canvas;
                if (c == null || c.InScreenSpace)
                {
                    return null;
                }
                return c.rootCanvas.worldCamera != null ? c.rootCanvas.worldCamera : Camera.main;
            }
        }

        public override int sortOrderPriority =>
            canvas != null && canvas.rootCanvas.renderMode == RenderMode.ScreenSpaceOverlay ? canvas.sortingOrder : base.sortOrderPriority;

        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            Canvas c = canvas;
            if (c == null || !c.enabled)
            {
                return;
            }
            c.rootCanvas.FitScreen();
            Camera cam = eventCamera;
            if (!c.InScreenSpace && cam == null)
            {
                return;
            }
            int depth = 0;
            foreach (Graphic g in c.rootCanvas.GetComponentsInChildren<Graphic>())
            {
                depth++;
                if (!g.raycastTarget || !g.isActiveAndEnabled || g.canvas != c || g.rectTransform == null)
                {
                    continue;
                }
                if (!RectTransformUtility.ScreenPointToWorldPointInRectangle(g.rectTransform, eventData.position, cam, out Vector3 world)
                    || !g.rectTransform.rect.Contains((Vector2)g.rectTransform.InverseTransformPoint(world)))
                {
                    continue;
                }
                if (cam != null && ignoreReversedGraphics && Vector3.Dot(cam.transform.forward, g.transform.rotation * Vector3.forward) <= 0f)
                {
                    continue;
                }
                if (!g.Raycast(eventData.position, cam))
                {
                    continue;
                }
                resultAppendList.Add(new RaycastResult
                {
                    gameObject = g.gameObject,
                    module = this,
                    distance = cam != null ? Vector3.Distance(cam.transform.position, world) : 0f,
                    worldPosition = world,
                    screenPosition = eventData.position,
                    depth = depth,
                    sortingOrder = c.sortingOrder,
                    index = resultAppendList.Count,
                });
            }
        }
    }
}
