// Stand-in for UnityEngine.Transform: the hierarchy and local/world poses kept consistent through the parents.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        Vector3 m_localPos = Vector3.zero;
        Quaternion m_localRot = Quaternion.identity;
        Vector3 m_localScale = Vector3.one;
        Transform m_parent;
        internal readonly List<Transform> m_children = new List<Transform>();

        public bool hasChanged { get; set; } = true;

        public Transform parent { get { return m_parent; } set { SetParent(value, true); } }
        public Transform root { get { return m_parent == null ? this : m_parent.root; } }
        public int childCount { get { return m_children.Count; } }
        public Transform GetChild(int index) { return m_children[index]; }

        public void SetParent(Transform p) { SetParent(p, true); }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            if (m_parent != null) m_parent.m_children.Remove(this);
            m_parent = p;
            if (p != null) p.m_children.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                Vector3 ps = p == null ? Vector3.one : p.lossyScale;
                localScale = new Vector3(scale.x / ps.x, scale.y / ps.y, scale.z / ps.z);
            }
            _Changed();
            EngineLoop.Refresh(m_go);
        }

        internal void DetachFromParent()
        {
            if (m_parent != null) m_parent.m_children.Remove(this);
            m_parent = null;
        }

        /// <summary>
        /// Path of child names separated by '/'; "" gives this transform.
        /// </summary>
        public Transform Find(string path)
        {
            Transform cur = this;
            if (path.Length == 0) return cur;
            foreach (var part in path.Split('/'))
            {
                Transform next = null;
                foreach (var c in cur.m_children) if (c.name == part) { next = c; break; }
                if (next == null) return null;
                cur = next;
            }
            return cur;
        }

        public Vector3 localPosition { get { return m_localPos; } set { m_localPos = value; _Changed(); } }
        public Quaternion localRotation { get { return m_localRot; } set { m_localRot = value.normalized; _Changed(); } }
        public Vector3 localScale { get { return m_localScale; } set { m_localScale = value; _Changed(); } }

        public Vector3 position
        {
            get { return m_parent == null ? m_localPos : m_parent.TransformPoint(m_localPos); }
            set { localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return m_parent == null ? m_localRot : m_parent.rotation * m_localRot; }
            set { localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value; }
        }

        public Vector3 lossyScale
        {
            // Multiplies scales axis by axis and ignores parent rotation, so under a rotated
            // parent with unequal scale this can differ from Unity, which derives lossyScale from
            // the world matrix.
            get { return m_parent == null ? m_localScale : Vector3.Scale(m_parent.lossyScale, m_localScale); }
        }


        public Vector3 forward { get { return rotation * Vector3.forward; } }
        public Vector3 right { get { return rotation * Vector3.right; } }
        public Vector3 up { get { return rotation * Vector3.up; } }

        public Vector3 TransformPoint(Vector3 p)
        {
            var local = m_localPos + m_localRot * Vector3.Scale(m_localScale, p);
            return m_parent == null ? local : m_parent.TransformPoint(local);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var inParent = m_parent == null ? p : m_parent.InverseTransformPoint(p);
            var v = Quaternion.Inverse(m_localRot) * (inParent - m_localPos);
            return new Vector3(v.x / m_localScale.x, v.y / m_localScale.y, v.z / m_localScale.z);
        }

        public Vector3 TransformDirection(Vector3 d) { return rotation * d; }

        /// <summary>
        /// Turns about axis given in local space, as Unity's default Space.Self.
        /// </summary>
        public void Rotate(Vector3 axis, float angle) { localRotation = m_localRot * Quaternion.AngleAxis(angle, axis); }

        void _Changed()
        {
            hasChanged = true;
            foreach (var c in m_children) c._Changed();
        }
    }
}
