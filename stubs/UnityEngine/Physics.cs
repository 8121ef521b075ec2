// Stand-in for Unity's physics components (Rigidbody, colliders, Collision, ForceMode, LayerMask); no physics engine: bodies move by their velocities, contacts come from the host.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode
    {
        Force = 0,
        Acceleration = 5,
        Impulse = 1,
        VelocityChange = 2,
    }

    /// <summary>
    /// Inertia is one about each axis; velocity changes wait for the next physics step, as in Unity.
    /// </summary>
    public class Rigidbody : Component
    {
        [SerializeField] float m_Mass = 1f;
        [SerializeField] float m_Drag;
        [SerializeField] float m_AngularDrag = 0.05f;
        [SerializeField] bool m_IsKinematic;
        [SerializeField] bool m_UseGravity = true;

        Vector3 m_Velocity, m_AngularVelocity, m_DeltaV, m_DeltaW;
        Vector3? m_MovePos;
        Quaternion? m_MoveRot;

        public float mass { get { return m_Mass; } set { m_Mass = value; } }
        public float drag { get { return m_Drag; } set { m_Drag = value; } }
        public float angularDrag { get { return m_AngularDrag; } set { m_AngularDrag = value; } }
        public bool isKinematic { get { return m_IsKinematic; } set { m_IsKinematic = value; } }
        public bool useGravity { get { return m_UseGravity; } set { m_UseGravity = value; } }
        public Vector3 velocity { get { return m_Velocity; } set { m_Velocity = value; } }
        public Vector3 angularVelocity { get { return m_AngularVelocity; } set { m_AngularVelocity = value; } }
        public Vector3 position { get { return transform.position; } set { transform.position = value; } }
        public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }

        static Vector3 _Change(Vector3 v, ForceMode mode, float m)
        {
            switch (mode)
            {
                case ForceMode.Force: return v * (Time.fixedDeltaTime / m);
                case ForceMode.Acceleration: return v * Time.fixedDeltaTime;
                case ForceMode.Impulse: return v / m;
                default: return v;
            }
        }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) { m_DeltaV += _Change(force, mode, m_Mass); }
        public void AddRelativeForce(Vector3 force, ForceMode mode = ForceMode.Force) { AddForce(rotation * force, mode); }
        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force) { m_DeltaW += _Change(torque, mode, 1f); }
        public void AddRelativeTorque(Vector3 torque, ForceMode mode = ForceMode.Force) { AddTorque(rotation * torque, mode); }

        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
        {
            AddForce(force, mode);
            AddTorque(Vector3.Cross(position - this.position, force), mode);
        }

        public void MovePosition(Vector3 position) { m_MovePos = position; }
        public void MoveRotation(Quaternion rot) { m_MoveRot = rot; }

        internal void Step(float dt)
        {
            if (m_MovePos.HasValue) position = m_MovePos.Value;
            if (m_MoveRot.HasValue) rotation = m_MoveRot.Value;
            // useGravity is stored, but nothing here adds gravity, so a body moves only by its
            // velocity and the changes queued for it. Unity accelerates a non-kinematic body with
            // useGravity set by Physics.gravity on each step.
            if (!m_IsKinematic)
            {
                m_Velocity = (m_Velocity + m_DeltaV) * Mathf.Clamp01(1f - m_Drag * dt);
                m_AngularVelocity = (m_AngularVelocity + m_DeltaW) * Mathf.Clamp01(1f - m_AngularDrag * dt);
                if (!m_MovePos.HasValue && m_Velocity != Vector3.zero) position += m_Velocity * dt;
                if (!m_MoveRot.HasValue && m_AngularVelocity != Vector3.zero)
                    rotation = Quaternion.AngleAxis(m_AngularVelocity.magnitude * dt * Mathf.Rad2Deg, m_AngularVelocity) * rotation;
            }
            m_DeltaV = m_DeltaW = Vector3.zero;
            m_MovePos = null;
            m_MoveRot = null;
        }
    }

    /// <summary>
    /// A Component, not a Behaviour; a disabled collider reports no contacts.
    /// </summary>
    public class Collider : Component
    {
        [SerializeField] bool m_Enabled = true;
        [SerializeField] bool m_IsTrigger;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public bool isTrigger { get { return m_IsTrigger; } set { m_IsTrigger = value; } }
        public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }
    }

    public class BoxCollider : Collider
    {
        [SerializeField] Vector3 m_Center;

        public Vector3 center { get { return m_Center; } set { m_Center = value; } }
    }

    public class SphereCollider : Collider { }

    public struct ContactPoint
    {
        public Vector3 point { get; internal set; }
    }

    /// <summary>
    /// Describes the other side of a contact to the object that receives it.
    /// </summary>
    public class Collision
    {
        internal Collision(Collider self, Collider other, Vector3? point)
        {
            collider = other;
            rigidbody = other.attachedRigidbody;
            var mine = self.attachedRigidbody;
            relativeVelocity = (rigidbody != null ? rigidbody.velocity : Vector3.zero) - (mine != null ? mine.velocity : Vector3.zero);
            contacts = point.HasValue
                ? new[] { new ContactPoint { point = point.Value } }
                : new ContactPoint[0];
        }

        public Collider collider { get; private set; }
        public Rigidbody rigidbody { get; private set; }
        public GameObject gameObject { get { return collider.gameObject; } }
        public Vector3 relativeVelocity { get; private set; }
        public ContactPoint[] contacts { get; private set; }
    }

    public struct LayerMask
    {
        static readonly Dictionary<string, int> s_builtin = new Dictionary<string, int>
        {
            { "Default", 0 }, { "TransparentFX", 1 }, { "Ignore Raycast", 2 }, { "Water", 4 }, { "UI", 5 },
        };
        internal static readonly Dictionary<string, int> s_user = new Dictionary<string, int>();

        /// <summary>
        /// -1 for a name that is neither built in nor named by the host.
        /// </summary>
        public static int NameToLayer(string layerName)
        {
            int idx;
            if (s_builtin.TryGetValue(layerName, out idx) || s_user.TryGetValue(layerName, out idx)) return idx;
            return -1;
        }
    }
}
