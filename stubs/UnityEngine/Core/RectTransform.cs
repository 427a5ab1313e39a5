// Stand-in for Unity's UnityEngine.RectTransform (engine host; see README): anchors, pivot and rect from the parent's rect.
namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        public enum Axis { Horizontal = 0, Vertical = 1 }

        private Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f), m_AnchorMax = new Vector2(0.5f, 0.5f);
        private Vector2 m_Pivot = new Vector2(0.5f, 0.5f), m_SizeDelta = new Vector2(100f, 100f), m_AnchoredPosition;
        private float m_Z;

        private RectTransform() { }

        // The parent's rect in the parent's local space (zero when the parent is not a RectTransform).
        private Rect ParentRect => m_Parent is RectTransform p ? p.rect : new Rect(0, 0, 0, 0);

        // Anchor reference point: the point of the anchor rectangle at this pivot.
        private Vector2 AnchorRef(Rect pr) => new Vector2(
            pr.x + pr.width * (m_AnchorMin.x + (m_AnchorMax.x - m_AnchorMin.x) * m_Pivot.x),
            pr.y + pr.height * (m_AnchorMin.y + (m_AnchorMax.y - m_AnchorMin.y) * m_Pivot.y));

        internal override Vector3 LocalPos
        {
            get { var r = AnchorRef(ParentRect); return new Vector3(r.x + m_AnchoredPosition.x, r.y + m_AnchoredPosition.y, m_Z); }
            set { var r = AnchorRef(ParentRect); m_AnchoredPosition = new Vector2(value.x - r.x, value.y - r.y); m_Z = value.z; }
        }

        public Rect rect
        {
            get
            {
                var pr = ParentRect;
                float w = pr.width * (m_AnchorMax.x - m_AnchorMin.x) + m_SizeDelta.x;
                float h = pr.height * (m_AnchorMax.y - m_AnchorMin.y) + m_SizeDelta.y;
                return new Rect(-m_Pivot.x * w, -m_Pivot.y * h, w, h);
            }
        }

        public Vector2 anchorMin { get => m_AnchorMin; set { m_AnchorMin = value; Changed(); } }
        public Vector2 anchorMax { get => m_AnchorMax; set { m_AnchorMax = value; Changed(); } }
        public Vector2 pivot { get => m_Pivot; set { m_Pivot = value; Changed(); } }
        public Vector2 sizeDelta { get => m_SizeDelta; set { m_SizeDelta = value; Changed(); } }
        public Vector2 anchoredPosition { get => m_AnchoredPosition; set => m_AnchoredPosition = value; }
        public Vector3 anchoredPosition3D
        {
            get => new Vector3(m_AnchoredPosition.x, m_AnchoredPosition.y, m_Z);
            set { m_AnchoredPosition = new Vector2(value.x, value.y); m_Z = value.z; }
        }
        public Vector2 offsetMin
        {
            get => m_AnchoredPosition - Vector2.Scale(m_SizeDelta, m_Pivot);
            set
            {
                var d = value - offsetMin;
                m_SizeDelta -= d;
                m_AnchoredPosition += Vector2.Scale(d, Vector2.one - m_Pivot);
                Changed();
            }
        }
        public Vector2 offsetMax
        {
            get => m_AnchoredPosition + Vector2.Scale(m_SizeDelta, Vector2.one - m_Pivot);
            set
            {
                var d = value - offsetMax;
                m_SizeDelta += d;
                m_AnchoredPosition += Vector2.Scale(d, m_Pivot);
                Changed();
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            var pr = ParentRect;
            var s = m_SizeDelta;
            if (axis == Axis.Horizontal) s.x = size - pr.width * (m_AnchorMax.x - m_AnchorMin.x);
            else s.y = size - pr.height * (m_AnchorMax.y - m_AnchorMin.y);
            sizeDelta = s;
        }

        public void GetLocalCorners(Vector3[] corners)
        {
            // Nothing checks the array here, so a null array or one shorter than four throws.
            // Unity logs an error and returns.
            var r = rect;
            corners[0] = new Vector3(r.xMin, r.yMin, 0);
            corners[1] = new Vector3(r.xMin, r.yMax, 0);
            corners[2] = new Vector3(r.xMax, r.yMax, 0);
            corners[3] = new Vector3(r.xMax, r.yMin, 0);
        }
        public void GetWorldCorners(Vector3[] corners)
        {
            GetLocalCorners(corners);
            for (int i = 0; i < 4; i++) corners[i] = TransformPoint(corners[i]);
        }

        internal void CopyFrom(RectTransform o)
        {
            m_AnchorMin = o.m_AnchorMin; m_AnchorMax = o.m_AnchorMax; m_Pivot = o.m_Pivot;
            m_SizeDelta = o.m_SizeDelta; m_AnchoredPosition = o.m_AnchoredPosition; m_Z = o.m_Z;
        }

        private void Changed() => Runtime.RectChanged(this);
    }
}
