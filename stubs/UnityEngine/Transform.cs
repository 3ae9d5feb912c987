// Stand-in for Unity's Transform and RectTransform: a parent/child hierarchy with local and world
// position, rotation and scale. Plain C# written from the game's calls.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform parentRef;
        internal readonly List<Transform> children = new List<Transform>();
        [SerializeField] internal Vector3 m_LocalPosition;
        [SerializeField] internal Quaternion m_LocalRotation = Quaternion.identity;
        [SerializeField] internal Vector3 m_LocalScale = Vector3.one;
        public bool hasChanged { get; set; }

        public Vector3 localPosition { get => m_LocalPosition; set { m_LocalPosition = value; hasChanged = true; } }
        public Quaternion localRotation { get => m_LocalRotation; set { m_LocalRotation = value; hasChanged = true; } }
        public Vector3 localScale { get => m_LocalScale; set { m_LocalScale = value; hasChanged = true; } }
        public Vector3 localEulerAngles { get => m_LocalRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }

        public Vector3 position
        {
            get => parentRef == null ? m_LocalPosition : parentRef.TransformPoint(m_LocalPosition);
            set => localPosition = parentRef == null ? value : parentRef.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => parentRef == null ? m_LocalRotation : parentRef.rotation * m_LocalRotation;
            set => localRotation = parentRef == null ? value : Quaternion.Inverse(parentRef.rotation) * value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 lossyScale => parentRef == null ? m_LocalScale : Vector3.Scale(parentRef.lossyScale, m_LocalScale);

        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Vector3 right { get => rotation * Vector3.right; set => rotation = Quaternion.FromToRotation(Vector3.right, value); }
        public Vector3 up { get => rotation * Vector3.up; set => rotation = Quaternion.FromToRotation(Vector3.up, value); }

        public Transform parent { get => parentRef; set => SetParent(value, true); }
        public Transform root { get { Transform t = this; while (t.parentRef != null) t = t.parentRef; return t; } }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        /// <summary>
        /// For a transform with no parent this stub always returns 0, while Unity returns the
        /// object's index among its scene's root objects.
        /// </summary>
        public int GetSiblingIndex() => parentRef != null ? parentRef.children.IndexOf(this) : 0;
        public void SetSiblingIndex(int index)
        {
            // On a root transform this stub does nothing, whereas Unity reorders the scene's root
            // objects.
            if (parentRef == null) return;
            parentRef.children.Remove(this);
            parentRef.children.Insert(Mathf.Clamp(index, 0, parentRef.children.Count), this);
        }
        public bool IsChildOf(Transform p) { for (Transform t = this; t != null; t = t.parentRef) if (t == p) return true; return false; }
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == parentRef || (p != null && p.IsChildOf(this))) return;
            Vector3 pos = position; Quaternion rot = rotation; Vector3 scale = lossyScale;
            if (parentRef != null) parentRef.children.Remove(this);
            else SceneRegistry.RemoveRoot(go);
            parentRef = p;
            if (p != null) p.children.Add(this);
            else SceneRegistry.AddRoot(go, go.sceneData ?? SceneRegistry.active);
            if (worldPositionStays)
            {
                position = pos; rotation = rot;
                Vector3 ps = p == null ? Vector3.one : p.lossyScale;
                localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            Engine.RefreshActive(go);
        }
        static float Div(float a, float b) => b == 0 ? 0 : a / b;

        public Transform Find(string path)
        {
            Transform t = this;
            foreach (string part in path.Split('/'))
            {
                if (part == "") continue;
                Transform next = null;
                foreach (Transform c in t.children) if (c.go.name == part) { next = c; break; }
                if (next == null) return null;
                t = next;
            }
            return t;
        }

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 local = m_LocalPosition + m_LocalRotation * Vector3.Scale(m_LocalScale, p);
            return parentRef == null ? local : parentRef.TransformPoint(local);
        }
        public Vector3 TransformPoint(float x, float y, float z) => TransformPoint(new Vector3(x, y, z));
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            if (parentRef != null) p = parentRef.InverseTransformPoint(p);
            Vector3 d = Quaternion.Inverse(m_LocalRotation) * (p - m_LocalPosition);
            return new Vector3(Div(d.x, m_LocalScale.x), Div(d.y, m_LocalScale.y), Div(d.z, m_LocalScale.z));
        }
        public Vector3 TransformDirection(Vector3 d) => rotation * d;
        public Vector3 TransformDirection(float x, float y, float z) => rotation * new Vector3(x, y, z);
        public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;
        public Vector3 InverseTransformVector(Vector3 v) => InverseTransformPoint(v) - InverseTransformPoint(Vector3.zero);

        public void LookAt(Transform target) => LookAt(target.position, Vector3.up);
        public void LookAt(Transform target, Vector3 worldUp) => LookAt(target.position, worldUp);
        public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);
        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            Vector3 d = worldPosition - position;
            if (d.sqrMagnitude > 1e-10f) rotation = Quaternion.LookRotation(d, worldUp);
        }
        public void Rotate(Vector3 eulers) => Rotate(eulers, Space.Self);
        public void Rotate(Vector3 eulers, Space relativeTo)
        {
            Quaternion q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self) localRotation = m_LocalRotation * q;
            else rotation = q * rotation;
        }
        public void Rotate(float x, float y, float z) => Rotate(new Vector3(x, y, z), Space.Self);
        public void Rotate(float x, float y, float z, Space relativeTo) => Rotate(new Vector3(x, y, z), relativeTo);
        public void Rotate(Vector3 axis, float angle) => Rotate(axis, angle, Space.Self);
        public void Rotate(Vector3 axis, float angle, Space relativeTo)
        {
            if (relativeTo == Space.Self) localRotation = m_LocalRotation * Quaternion.AngleAxis(angle, axis);
            else rotation = Quaternion.AngleAxis(angle, axis) * rotation;
        }
        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }
        public void Translate(Vector3 t) => Translate(t, Space.Self);
        public void Translate(Vector3 t, Space relativeTo) => position += relativeTo == Space.Self ? TransformDirection(t) : t;
        public void Translate(float x, float y, float z) => Translate(new Vector3(x, y, z));
        public void Translate(Vector3 t, Transform relativeTo) => position += relativeTo ? relativeTo.TransformDirection(t) : t;
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f), anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 offsetMin, offsetMax, pivot = new Vector2(0.5f, 0.5f);
        public Rect rect
        {
            get
            {
                Vector2 ps = parentRef is RectTransform p ? p.rect.size : new Vector2(Screen.width, Screen.height);
                float w = ps.x * (anchorMax.x - anchorMin.x) + offsetMax.x - offsetMin.x;
                float h = ps.y * (anchorMax.y - anchorMin.y) + offsetMax.y - offsetMin.y;
                return new Rect(-pivot.x * w, -pivot.y * h, w, h);
            }
        }
        public void GetWorldCorners(Vector3[] corners)
        {
            Rect r = rect;
            corners[0] = TransformPoint(new Vector3(r.x, r.y, 0));
            corners[1] = TransformPoint(new Vector3(r.x, r.yMax, 0));
            corners[2] = TransformPoint(new Vector3(r.xMax, r.yMax, 0));
            corners[3] = TransformPoint(new Vector3(r.xMax, r.y, 0));
        }
    }
}
