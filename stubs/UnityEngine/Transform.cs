// Stand-in for the Unity engine, written from this plug-in's calls.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        private Transform m_parent;
        internal readonly List<Transform> m_children = new List<Transform>();

        public Vector3 localPosition { get; set; }

        public Quaternion localRotation { get; set; } = Quaternion.identity;

        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent
        {
            get { return m_parent; }
            set { SetParent(value, true); }
        }

        public Transform root
        {
            get { return m_parent == null ? this : m_parent.root; }
        }

        public int childCount
        {
            get { return m_children.Count; }
        }

        public Vector3 position
        {
            get { return m_parent == null ? localPosition : m_parent.TransformPoint(localPosition); }
            set { localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return m_parent == null ? localRotation : m_parent.rotation * localRotation; }
            set { localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value; }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        public Vector3 localEulerAngles
        {
            get { return localRotation.eulerAngles; }
            set { localRotation = Quaternion.Euler(value); }
        }

        public Vector3 lossyScale
        {
            get { return m_parent == null ? localScale : Vector3.Scale(m_parent.lossyScale, localScale); }
        }

        public Vector3 forward
        {
            get { return rotation * Vector3.forward; }
            set { rotation = Quaternion.LookRotation(value); }
        }

        public Vector3 up
        {
            get { return rotation * Vector3.up; }
        }

        public Vector3 right
        {
            get { return rotation * Vector3.right; }
        }

        public Vector3 TransformPoint(Vector3 point)
        {
            // The point is scaled by lossyScale before it is rotated, so the result differs from
            // Unity's transform matrix when an ancestor with a non-uniform scale has a rotated
            // transform between it and this one.
            Vector3 world = position + rotation * Vector3.Scale(lossyScale, point);
            return world;
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 local = Quaternion.Inverse(rotation) * (point - position);
            Vector3 scale = lossyScale;
            return new Vector3(
                scale.x != 0f ? local.x / scale.x : 0f,
                scale.y != 0f ? local.y / scale.y : 0f,
                scale.z != 0f ? local.z / scale.z : 0f);
        }

        public Vector3 InverseTransformVector(Vector3 vector)
        {
            Vector3 local = Quaternion.Inverse(rotation) * vector;
            Vector3 scale = lossyScale;
            return new Vector3(
                scale.x != 0f ? local.x / scale.x : 0f,
                scale.y != 0f ? local.y / scale.y : 0f,
                scale.z != 0f ? local.z / scale.z : 0f);
        }

        public void SetParent(Transform parent)
        {
            SetParent(parent, true);
        }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (parent == m_parent)
            {
                return;
            }
            Dictionary<GameObject, bool> before = GameObject.ActiveStates(this);
            SetParentSilently(parent, worldPositionStays);
            GameObject.ApplyActivation(before);
        }

        internal void SetParentSilently(Transform parent, bool worldPositionStays)
        {
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            if (m_parent != null)
            {
                m_parent.m_children.Remove(this);
            }
            m_parent = Object.IsNull(parent) ? null : parent;
            if (m_parent != null)
            {
                m_parent.m_children.Add(this);
            }
            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
            }
        }

        internal void CopyValuesFrom(Transform other)
        {
            localPosition = other.localPosition;
            localRotation = other.localRotation;
            localScale = other.localScale;
            RectTransform mine = this as RectTransform;
            RectTransform theirs = other as RectTransform;
            if (mine != null && theirs != null)
            {
                mine.CopyRectFrom(theirs);
            }
        }

        // Hands this transform's place in the hierarchy to a replacement (when a RectTransform is added).
        internal void MoveTo(Transform replacement)
        {
            replacement.CopyValuesFrom(this);
            replacement.m_parent = m_parent;
            if (m_parent != null)
            {
                int index = m_parent.m_children.IndexOf(this);
                m_parent.m_children[index] = replacement;
            }
            foreach (Transform child in m_children)
            {
                child.m_parent = replacement;
                replacement.m_children.Add(child);
            }
            m_children.Clear();
            m_parent = null;
        }

        internal IEnumerable<Transform> SelfAndDescendants()
        {
            yield return this;
            foreach (Transform child in m_children.ToArray())
            {
                foreach (Transform t in child.SelfAndDescendants())
                {
                    yield return t;
                }
            }
        }

        public Transform GetChild(int index)
        {
            return m_children[index];
        }

        // Finds a child by name, or by a path of names separated by '/'.
        public Transform Find(string n)
        {
            Transform current = this;
            foreach (string part in n.Split('/'))
            {
                if (part.Length == 0)
                {
                    continue;
                }
                Transform next = null;
                foreach (Transform child in current.m_children)
                {
                    if (child.name == part)
                    {
                        next = child;
                        break;
                    }
                }
                if (next == null)
                {
                    return null;
                }
                current = next;
            }
            return current;
        }

        public bool IsChildOf(Transform parent)
        {
            for (Transform t = this; t != null; t = t.m_parent)
            {
                if (t == parent)
                {
                    return true;
                }
            }
            return false;
        }

        public int GetSiblingIndex()
        {
            return m_parent == null ? 0 : m_parent.m_children.IndexOf(this);
        }

        public void SetSiblingIndex(int index)
        {
            if (m_parent == null)
            {
                return;
            }
            m_parent.m_children.Remove(this);
            index = System.Math.Max(0, System.Math.Min(index, m_parent.m_children.Count));
            m_parent.m_children.Insert(index, this);
        }

        public void SetAsLastSibling()
        {
            SetSiblingIndex(int.MaxValue);
        }

        public IEnumerator GetEnumerator()
        {
            return m_children.ToArray().GetEnumerator();
        }
    }

    public class RectTransform : Transform
    {
        public enum Axis
        {
            Horizontal,
            Vertical
        }

        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);

        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);

        public Vector2 anchoredPosition { get; set; }

        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);

        // The size of the parent's rectangle, for stretched anchors.
        private Vector2 ParentSize()
        {
            RectTransform p = parent as RectTransform;
            return p != null ? p.rect.size : Vector2.zero;
        }

        public Rect rect
        {
            get
            {
                Vector2 parentSize = ParentSize();
                Vector2 size = new Vector2(
                    sizeDelta.x + (anchorMax.x - anchorMin.x) * parentSize.x,
                    sizeDelta.y + (anchorMax.y - anchorMin.y) * parentSize.y);
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }

        public Vector2 offsetMin
        {
            get { return anchoredPosition - Vector2.Scale(sizeDelta, pivot); }
            set
            {
                Vector2 offset = value - (anchoredPosition - Vector2.Scale(sizeDelta, pivot));
                sizeDelta -= offset;
                anchoredPosition += Vector2.Scale(offset, Vector2.one - pivot);
            }
        }

        public Vector2 offsetMax
        {
            get { return anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot); }
            set
            {
                Vector2 offset = value - (anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot));
                sizeDelta += offset;
                anchoredPosition += Vector2.Scale(offset, pivot);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            Vector2 parentSize = ParentSize();
            Vector2 delta = sizeDelta;
            int i = (int)axis;
            float anchorSpan = (i == 0 ? anchorMax.x - anchorMin.x : anchorMax.y - anchorMin.y) * (i == 0 ? parentSize.x : parentSize.y);
            if (i == 0)
            {
                delta.x = size - anchorSpan;
            }
            else
            {
                delta.y = size - anchorSpan;
            }
            sizeDelta = delta;
        }

        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            Rect r = rect;
            Vector3[] local =
            {
                new Vector3(r.xMin, r.yMin, 0f),
                new Vector3(r.xMin, r.yMax, 0f),
                new Vector3(r.xMax, r.yMax, 0f),
                new Vector3(r.xMax, r.yMin, 0f)
            };
            // An array shorter than four gets only its first corners filled, and a null array
            // throws here; Unity instead logs an error and fills no corners in either case.
            for (int i = 0; i < 4 && i < fourCornersArray.Length; i++)
            {
                fourCornersArray[i] = TransformPoint(local[i]);
            }
        }

        internal void CopyRectFrom(RectTransform other)
        {
            anchorMin = other.anchorMin;
            anchorMax = other.anchorMax;
            anchoredPosition = other.anchoredPosition;
            sizeDelta = other.sizeDelta;
            pivot = other.pivot;
        }
    }
}
