// Stand-in for Unity UI's automatic layout (UnityEngine.UI HorizontalLayoutGroup, VerticalLayoutGroup,
// GridLayoutGroup, LayoutElement, ContentSizeFitter, LayoutRebuilder; engine host, see README): the groups
// really place their active children (padding, spacing, cell size, constraint, alignment) every frame and
// on demand.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    [Serializable]
    public class RectOffset
    {
        public int left, right, top, bottom;
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom)
        {
            this.left = left;
            this.right = right;
            this.top = top;
            this.bottom = bottom;
        }
        public int horizontal => left + right;
        public int vertical => top + bottom;
    }
}

namespace UnityEngine.UI
{
    public class LayoutElement : UIBehaviour
    {
        public bool ignoreLayout;
        public float preferredWidth = -1f;
        public float preferredHeight = -1f;
    }

    public abstract class LayoutGroup : UIBehaviour
    {
        public RectOffset padding = new RectOffset();
        public TextAnchor childAlignment = TextAnchor.UpperLeft;

        protected RectTransform rectTransform => transform as RectTransform;

        /// <summary>The size the children take, padding included.</summary>
        internal Vector2 PreferredSize { get; set; }

        protected List<RectTransform> Children()
        {
            var list = new List<RectTransform>();
            for (int i = 0; i < transform.childCount; i++)
            {
                if (transform.GetChild(i) is RectTransform rt && rt.gameObject.activeInHierarchy)
                {
                    var le = rt.GetComponent<LayoutElement>();
                    if (le == null || !le.enabled || !le.ignoreLayout)
                    {
                        list.Add(rt);
                    }
                }
            }
            return list;
        }

        protected static float Preferred(RectTransform rt, int axis)
        {
            var le = rt.GetComponent<LayoutElement>();
            float p = le == null || !le.enabled ? -1f : axis == 0 ? le.preferredWidth : le.preferredHeight;
            return p >= 0f ? p : rt.rect.size[axis];
        }

        /// <summary>Share of the free space that goes before the children on an axis (alignment).</summary>
        protected float AlignmentShare(int axis) =>
            axis == 0 ? (int)childAlignment % 3 * 0.5f : (int)childAlignment / 3 * 0.5f;

        /// <summary>Anchors a child to this rect's left (or top) edge at an inset, with a size, on one axis.</summary>
        protected static void Place(RectTransform child, int axis, float pos, float size)
        {
            Vector2 min = child.anchorMin, max = child.anchorMax, sd = child.sizeDelta, ap = child.anchoredPosition;
            min[axis] = max[axis] = axis == 0 ? 0f : 1f;
            sd[axis] = size;
            ap[axis] = axis == 0 ? pos + size * child.pivot.x : -pos - size * (1f - child.pivot.y);
            if (min != child.anchorMin || max != child.anchorMax)
            {
                child.anchorMin = min;
                child.anchorMax = max;
            }
            if (sd != child.sizeDelta)
            {
                child.sizeDelta = sd;
            }
            child.anchoredPosition = ap;
        }

        public abstract void SetLayout();

        protected override void OnEnable() => SetLayout();

        protected virtual void LateUpdate() => SetLayout();
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing;
        public bool childForceExpandWidth = true;
        public bool childForceExpandHeight = true;
        public bool childControlWidth;
        public bool childControlHeight;

        protected void Lay(int axis)
        {
            var kids = Children();
            Vector2 inner = rectTransform.rect.size - new Vector2(padding.horizontal, padding.vertical);
            int other = 1 - axis;
            float total = 0f;
            var sizes = new float[kids.Count];
            for (int i = 0; i < kids.Count; i++)
            {
                sizes[i] = Preferred(kids[i], axis);
                total += sizes[i] + (i > 0 ? spacing : 0f);
            }
            bool expand = axis == 0 ? childForceExpandWidth && childControlWidth : childForceExpandHeight && childControlHeight;
            float free = inner[axis] - total;
            if (expand && free > 0f && kids.Count > 0)
            {
                for (int i = 0; i < sizes.Length; i++)
                {
                    sizes[i] += free / kids.Count;
                }
                free = 0f;
            }
            float pos = (axis == 0 ? padding.left : padding.top) + Math.Max(0f, free) * (axis == 0 ? AlignmentShare(0) : AlignmentShare(1));
            float cross = 0f;
            for (int i = 0; i < kids.Count; i++)
            {
                Place(kids[i], axis, pos, sizes[i]);
                pos += sizes[i] + spacing;
                bool fill = other == 0 ? childControlWidth && childForceExpandWidth : childControlHeight && childForceExpandHeight;
                float c = fill ? inner[other] : Preferred(kids[i], other);
                cross = Math.Max(cross, c);
                Place(kids[i], other, (other == 0 ? padding.left : padding.top) + (inner[other] - c) * AlignmentShare(other), c);
            }
            var pref = new Vector2();
            pref[axis] = total + (axis == 0 ? padding.horizontal : padding.vertical);
            pref[other] = cross + (other == 0 ? padding.horizontal : padding.vertical);
            PreferredSize = pref;
        }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        public override void SetLayout() => Lay(0);
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        public override void SetLayout() => Lay(1);
    }

    /// <summary>Fixed-size cells filled row by row from the top left.</summary>
    public class GridLayoutGroup : LayoutGroup
    {
        public enum Constraint { Flexible, FixedColumnCount, FixedRowCount }

        public Vector2 cellSize = new Vector2(100f, 100f);
        public Vector2 spacing;
        public Constraint constraint;
        public int constraintCount = 2;

        public override void SetLayout()
        {
            var kids = Children();
            Vector2 inner = rectTransform.rect.size - new Vector2(padding.horizontal, padding.vertical);
            int n = kids.Count, cols;
            if (constraint == Constraint.FixedColumnCount)
            {
                cols = Math.Max(1, constraintCount);
            }
            else if (constraint == Constraint.FixedRowCount)
            {
                cols = Math.Max(1, (n + constraintCount - 1) / Math.Max(1, constraintCount));
            }
            else
            {
                cols = Math.Max(1, (int)Math.Floor((inner.x + spacing.x + 0.001f) / (cellSize.x + spacing.x)));
            }
            int usedCols = Math.Min(cols, Math.Max(1, n)), rows = (n + cols - 1) / cols;
            var used = new Vector2(usedCols * cellSize.x + (usedCols - 1) * spacing.x, rows * cellSize.y + Math.Max(0, rows - 1) * spacing.y);
            float x0 = padding.left + (inner.x - used.x) * AlignmentShare(0), y0 = padding.top + (inner.y - used.y) * AlignmentShare(1);
            for (int i = 0; i < n; i++)
            {
                Place(kids[i], 0, x0 + i % cols * (cellSize.x + spacing.x), cellSize.x);
                Place(kids[i], 1, y0 + i / cols * (cellSize.y + spacing.y), cellSize.y);
            }
            PreferredSize = used + new Vector2(padding.horizontal, padding.vertical);
        }
    }

    /// <summary>Sizes its rect to the preferred size of the layout group on it.</summary>
    public class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }

        public FitMode horizontalFit;
        public FitMode verticalFit;

        internal void Fit()
        {
            var group = GetComponent<LayoutGroup>();
            var rt = transform as RectTransform;
            if (group == null || rt == null)
            {
                return;
            }
            group.SetLayout();
            if (horizontalFit != FitMode.Unconstrained)
            {
                rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, group.PreferredSize.x);
            }
            if (verticalFit != FitMode.Unconstrained)
            {
                rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, group.PreferredSize.y);
            }
            group.SetLayout();
        }

        protected virtual void LateUpdate() => Fit();
    }

    public static class LayoutRebuilder
    {
        /// <summary>Lays out the rect and everything below it now, children first.</summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            if (layoutRoot == null)
            {
                return;
            }
            for (int i = 0; i < layoutRoot.childCount; i++)
            {
                if (layoutRoot.GetChild(i) is RectTransform child)
                {
                    ForceRebuildLayoutImmediate(child);
                }
            }
            var fitter = layoutRoot.GetComponent<ContentSizeFitter>();
            if (fitter != null)
            {
                fitter.Fit();
            }
            else
            {
                layoutRoot.GetComponent<LayoutGroup>()?.SetLayout();
            }
        }

        public static void MarkLayoutForRebuild(RectTransform rect) => ForceRebuildLayoutImmediate(rect);
    }
}
