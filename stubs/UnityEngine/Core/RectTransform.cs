// Stand-in for the Unity engine: RectTransform (anchors, pivot, size; position kept in the Transform).
namespace UnityEngine {
    public sealed partial class RectTransform : Transform {
        /// <summary>
        /// Edge and Axis are declared, but this stub has no SetInsetAndSizeFromParentEdge or
        /// SetSizeWithCurrentAnchors, which take them in Unity.
        /// </summary>
        public enum Edge { Left = 0, Right = 1, Top = 2, Bottom = 3 }
        public enum Axis { Horizontal = 0, Vertical = 1 }

        Vector2 anchorMinValue = new Vector2(0.5f, 0.5f), anchorMaxValue = new Vector2(0.5f, 0.5f), pivotValue = new Vector2(0.5f, 0.5f);
        Vector2 sizeDeltaValue = new Vector2(100f, 100f);

        internal override void CopyExtra(Transform other) {
            if (other is RectTransform r) { anchorMinValue = r.anchorMinValue; anchorMaxValue = r.anchorMaxValue; pivotValue = r.pivotValue; sizeDeltaValue = r.sizeDeltaValue; }
        }

        Rect ParentRect {
            get {
                if (parent is RectTransform p) return p.rect;
                return new Rect(-Screen.width / 2f, -Screen.height / 2f, Screen.width, Screen.height);
            }
        }
        Vector2 AnchorReference {
            get {
                Rect pr = ParentRect;
                Vector2 a = new Vector2(Mathf.Lerp(anchorMinValue.x, anchorMaxValue.x, pivotValue.x), Mathf.Lerp(anchorMinValue.y, anchorMaxValue.y, pivotValue.y));
                return new Vector2(pr.x + a.x * pr.width, pr.y + a.y * pr.height);
            }
        }

        /// <summary>
        /// Setting anchors or pivot here keeps localPosition, so anchoredPosition shifts, unlike
        /// Unity, which keeps anchoredPosition and sizeDelta and moves the rect instead.
        /// </summary>
        public Vector2 anchorMin { get { return anchorMinValue; } set { anchorMinValue = value; } }
        public Vector2 anchorMax { get { return anchorMaxValue; } set { anchorMaxValue = value; } }
        public Vector2 pivot { get { return pivotValue; } set { pivotValue = value; } }
        public Vector2 sizeDelta { get { return sizeDeltaValue; } set { sizeDeltaValue = value; } }
        public Vector2 anchoredPosition {
            get { Vector3 l = localPosition; return new Vector2(l.x, l.y) - AnchorReference; }
            set { Vector2 r = AnchorReference + value; localPosition = new Vector3(r.x, r.y, localPosition.z); }
        }
        public Vector3 anchoredPosition3D {
            get { Vector2 a = anchoredPosition; return new Vector3(a.x, a.y, localPosition.z); }
            set { anchoredPosition = new Vector2(value.x, value.y); localPosition = new Vector3(localPosition.x, localPosition.y, value.z); }
        }
        public Rect rect {
            get {
                Rect pr = ParentRect;
                float w = pr.width * (anchorMaxValue.x - anchorMinValue.x) + sizeDeltaValue.x;
                float h = pr.height * (anchorMaxValue.y - anchorMinValue.y) + sizeDeltaValue.y;
                return new Rect(-pivotValue.x * w, -pivotValue.y * h, w, h);
            }
        }
        public Vector2 offsetMin {
            get { Rect r = rect; return anchoredPosition + new Vector2(r.x, r.y) - CornerOffset(anchorMinValue); }
            set { Vector2 d = value - offsetMin; sizeDelta -= d; anchoredPosition += Vector2.Scale(d, Vector2.one - pivotValue); }
        }
        public Vector2 offsetMax {
            get { Rect r = rect; return anchoredPosition + new Vector2(r.xMax, r.yMax) - CornerOffset(anchorMaxValue); }
            set { Vector2 d = value - offsetMax; sizeDelta += d; anchoredPosition += Vector2.Scale(d, pivotValue); }
        }
        Vector2 CornerOffset(Vector2 anchor) {
            Rect pr = ParentRect;
            Vector2 refA = new Vector2(Mathf.Lerp(anchorMinValue.x, anchorMaxValue.x, pivotValue.x), Mathf.Lerp(anchorMinValue.y, anchorMaxValue.y, pivotValue.y));
            return Vector2.Scale(anchor - refA, pr.size);
        }

        public void GetLocalCorners(Vector3[] corners) {
            Rect r = rect;
            corners[0] = new Vector3(r.xMin, r.yMin, 0); corners[1] = new Vector3(r.xMin, r.yMax, 0);
            corners[2] = new Vector3(r.xMax, r.yMax, 0); corners[3] = new Vector3(r.xMax, r.yMin, 0);
        }
        public void GetWorldCorners(Vector3[] corners) {
            GetLocalCorners(corners);
            for (int i = 0; i < 4; i++) corners[i] = TransformPoint(corners[i]);
        }
    }
}
