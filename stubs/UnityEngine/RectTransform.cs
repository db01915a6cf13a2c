// Stand-in for Unity's RectTransform: anchors, pivot and size held as numbers; rect and corners computed from them as the engine does.
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class RectTransform : Transform
    {
        private Vector2 min = new Vector2(0.5f, 0.5f), max = new Vector2(0.5f, 0.5f), pivotValue = new Vector2(0.5f, 0.5f);
        private Vector2 size = new Vector2(100f, 100f);

        private RectTransform ParentRect => parent as RectTransform;

        /// <summary>The point in the parent's space that anchoredPosition is measured from.</summary>
        private Vector2 AnchorReference
        {
            get
            {
                RectTransform p = ParentRect;
                if (p == null) return Vector2.zero;
                Rect pr = p.rect;
                Vector2 anchorAtPivot = min + Vector2.Scale(max - min, pivotValue);
                return pr.min + Vector2.Scale(pr.size, anchorAtPivot);
            }
        }

        /// <summary>The pivot's position relative to the anchors; it is kept in localPosition, as the engine does.</summary>
        public Vector2 anchoredPosition
        {
            get { Vector3 lp = localPosition; return new Vector2(lp.x, lp.y) - AnchorReference; }
            set { Vector2 r = AnchorReference; localPosition = new Vector3(r.x + value.x, r.y + value.y, localPosition.z); }
        }

        public Vector2 anchorMin { get => min; set => Change(() => min = value); }
        public Vector2 anchorMax { get => max; set => Change(() => max = value); }
        public Vector2 pivot { get => pivotValue; set => Change(() => pivotValue = value); }
        public Vector2 sizeDelta { get => size; set => Change(() => size = value); }

        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(size, pivotValue);
            set
            {
                Vector2 offset = value - offsetMin;
                Vector2 pos = anchoredPosition;
                Change(() => size -= offset);
                anchoredPosition = pos + Vector2.Scale(offset, Vector2.one - pivotValue);
            }
        }

        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(size, Vector2.one - pivotValue);
            set
            {
                Vector2 offset = value - offsetMax;
                Vector2 pos = anchoredPosition;
                Change(() => size += offset);
                anchoredPosition = pos + Vector2.Scale(offset, pivotValue);
            }
        }

        /// <summary>The rectangle in local space: sizeDelta plus the anchored share of the parent's size, placed around the pivot.</summary>
        public Rect rect
        {
            get
            {
                Vector2 s = size;
                RectTransform p = ParentRect;
                if (p != null) s += Vector2.Scale(p.rect.size, max - min);
                return new Rect(-pivotValue.x * s.x, -pivotValue.y * s.y, s.x, s.y);
            }
        }

        /// <summary>Corners in local space: bottom-left, top-left, top-right, bottom-right.</summary>
        private void GetLocalCorners(Vector3[] fourCornersArray)
        {
            Rect r = rect;
            fourCornersArray[0] = new Vector3(r.xMin, r.yMin, 0f);
            fourCornersArray[1] = new Vector3(r.xMin, r.yMax, 0f);
            fourCornersArray[2] = new Vector3(r.xMax, r.yMax, 0f);
            fourCornersArray[3] = new Vector3(r.xMax, r.yMin, 0f);
        }

        /// <summary>Corners in world space: bottom-left, top-left, top-right, bottom-right.</summary>
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            GetLocalCorners(fourCornersArray);
            for (int i = 0; i < 4; i++) fourCornersArray[i] = TransformPoint(fourCornersArray[i]);
        }

        /// <summary>
        /// Applies a change of this rect's numbers. The engine keeps every anchoredPosition when a size,
        /// anchor or pivot changes, so this one's and those of all RectTransforms below are kept.
        /// </summary>
        private void Change(System.Action apply)
        {
            var kept = new List<(RectTransform rt, Vector2 pos)>();
            Collect(this, kept);
            apply();
            foreach (var (rt, pos) in kept) rt.anchoredPosition = pos;
        }

        private static void Collect(RectTransform rt, List<(RectTransform, Vector2)> kept)
        {
            kept.Add((rt, rt.anchoredPosition));
            for (int i = 0; i < rt.childCount; i++)
                if (rt.GetChild(i) is RectTransform child) Collect(child, kept);
        }
    }
}
