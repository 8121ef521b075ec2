using UnityEngine;

using ExtMethods;

#region joints
namespace OBDEZA
{
    namespace Physx
    {
        /// <summary>
        /// Spring that acts only while the anchors are farther apart than m_maxDistance, pushing
        /// both bodies with equal and opposite forces.
        /// </summary>
        public class MaxDistanceJoint : MonoBehaviour
        {
            /// <summary>
            /// spring constant
            /// </summary>
            [Tooltip("spring constant")]
            public float m_spring = 10000f;
            /// <summary>
            /// friction constant
            /// </summary>
            [Tooltip("friction constant")]
            public float m_friction = 100f;
            /// <summary>
            /// angular friction constant
            /// </summary>
            [Tooltip("angular friction constant")]
            public float m_angularFriction;
                
            /// <summary>
            /// Must be &gt;= 0; this is asserted in Awake.
            /// </summary>
            public float m_maxDistance = 1;

            /// <summary>
            /// if left null, will be this transform
            /// </summary>
            [Tooltip("if left null, will be this transform")]
            public Transform m_anchor;
            public  Rigidbody m_other;
            /// <summary>
            /// if left null, will be other's transform
            /// </summary>
            [Tooltip("if left null, will be other's transform")]
            public Transform m_otherAnchor;

            /// <summary>
            /// when true, will use AddForceAtPosition instead of AddForce
            /// </summary>
            [Tooltip("if true, will use AddForceAtPosition instead of AddForce")]
            public bool m_addForceAtPosition;

            /// <summary>
            /// even not exceed maxdistance, will also apply friction for a short amount time
            /// </summary>
            [Tooltip("even not exceed maxdistance, will also apply friction for a short amount time")]
            public float m_extraFrictionTime;

            /// <summary>
            /// when true, when exceed max-distance, will remove the velocity component 
            /// along the direction between anchor & otherAnchor
            /// 
            /// Could effectively eliminate jitter around max-distance points
            /// 
            /// Only need to check this if jitter is a huge experience ruiner, in other cases just use friction
            /// </summary>
            [Tooltip("if true, when exceed max-distance, will remove the velocity component along the direction between anchor & otherAnchor\n\n" +
            "Could effectively eliminate jitter around max-distance points\n\nOnly need to check this if jitter is a huge experience ruiner, in other cases just use friction")]
            public bool m_reduceJitter;
            
            Rigidbody m_rb;

            float m_leftFrictionTime;

            #region private message
            void Awake()
            {
                m_rb = this.AssertGetComponent<Rigidbody>();

                // m_otherAnchor defaults to m_other's transform, so m_other must be assigned
                // before Awake.
                if (null == m_anchor)
                    m_anchor = transform;
                Dbg.Assert(m_other != null, "MaxDistanceJoint.Awake: not set m_other rigidbody");
                if (null == m_otherAnchor)
                    m_otherAnchor = m_other.transform;

                Dbg.Assert(m_maxDistance >= 0f, "MaxDistanceJoint.Awake: max distance must be >= 0");
            }

            void Start()
            {

            }

            void FixedUpdate()
            {
                Vector3 thisPos = m_anchor.position;
                Vector3 otherPos = m_otherAnchor.position;

                Vector3 thisToOther = otherPos - thisPos;
                float dist = Vector3.Distance(thisPos, otherPos);
                // A distance of 0 gives a NaN direction, but it is used only when dist >
                // m_maxDistance >= 0, where dist is above zero.
                Vector3 thisToOtherDir = thisToOther / dist;
                Vector3 otherToThisDir = -thisToOtherDir;
                if (dist > m_maxDistance)
                {
                    // The force grows linearly with the overshoot. Example: spring 10000,
                    // overshoot 0.1, fixedDeltaTime 0.02 gives 10000 * 0.02 * 0.1 = 20 along
                    // thisToOther.
                    Vector3 forceApplied = thisToOtherDir * (dist - m_maxDistance) * (m_spring * Time.fixedDeltaTime);
                    if (m_addForceAtPosition)
                    {
                        m_rb.AddForceAtPosition(forceApplied, thisPos);
                        // The opposite force on the other body leaves the pair's total momentum
                        // unchanged.
                        m_other.AddForceAtPosition(-forceApplied, otherPos);
                    }
                    else
                    {
                        m_rb.AddForce(forceApplied);
                        m_other.AddForce(-forceApplied);
                    }

                    _ApplyFriction();

                    // Refreshed on every stretched step, so damping goes on for
                    // m_extraFrictionTime after the pair is back in range.
                    m_leftFrictionTime = m_extraFrictionTime;
                    
                    // Keeps only the part of this body's velocity across the anchor line;
                    // m_other's velocity is untouched.
                    if (m_reduceJitter)
                        m_rb.velocity = Vector3.ProjectOnPlane(m_rb.velocity, otherToThisDir);
                }
                else
                {
                    if (m_leftFrictionTime > 0f)
                    {
                        _ApplyFriction();
                        m_leftFrictionTime -= Time.fixedDeltaTime;
                    }
                }
            }

            void _ApplyFriction()
            {
                // Opposes the relative velocity, but only this body receives it. Example: friction
                // 100, fixedDeltaTime 0.02, relative velocity (1,0,0) gives (-2,0,0). Angular
                // damping uses this body's own spin, not the relative spin.
                Vector3 applied = (m_rb.velocity - m_other.velocity) * (-m_friction * Time.fixedDeltaTime);
                m_rb.AddForce(applied);

                Vector3 torqueApplied = m_rb.angularVelocity * (-m_angularFriction * Time.fixedDeltaTime);
                m_rb.AddTorque(torqueApplied);
            }

            #endregion
        }

        /// <summary>
        /// Torque toward m_targetRotation is applied only when the angle gap falls outside
        /// [m_minAngleDist, m_maxAngleDist]. Inside that band only the leftover extra friction
        /// acts.
        /// </summary>
        public class RotationSpringJoint : MonoBehaviour
        {
            /// <summary>
            /// the spring factor
            /// </summary>
            [Tooltip("the spring factor")]
            public float m_spring = 1000f;
            /// <summary>
            /// the friction factor
            /// </summary>
            [Tooltip("the friction factor")]
            public float m_friction = 10f;
            /// <summary>
            /// the maximum distance in angle
            /// </summary>
            [Tooltip("the maximum distance in angle")]
            public float m_maxAngleDist = 180;
            /// <summary>
            /// whether the target rotation is in world-coord
            /// </summary>
            [Tooltip("whether the target rotation is in world-coord")]
            public bool m_isWorld;
            /// <summary>
            /// the expected target rotation
            /// </summary>
            [Tooltip("the expected target rotation")]
            public Quaternion m_targetRotation;
            /// <summary>
            /// the minimum distance in angle
            /// </summary>
            [Tooltip("the minimum distance in angle")]
            public float m_minAngleDist;
            /// <summary>
            /// if true, will collect the target rotation on Start()
            /// </summary>
            [Tooltip("if true, will collect the target rotation on Start()")]
            public bool m_collectOnStart = true;

            private Rigidbody m_rb;
            private Transform m_tr;

            public float m_extraFrictionTime = 0.5f;
            

            private float m_leftExtraFrictionTime;

            #region private message
            void Start()
            {
                m_tr = transform;
                
                m_rb = this.ForceGetComponent<Rigidbody>();

                // Takes the current pose as the target, in world or local space to match
                // m_isWorld.
                if (m_collectOnStart)
                    m_targetRotation = m_isWorld ? m_tr.rotation : m_tr.localRotation;
            }

            void FixedUpdate()
            {
                Quaternion rot = m_rb.rotation;
                // A local target is combined with the parent's world rotation so it can be
                // compared with the rigidbody's world rotation. With no parent, local equals
                // world.
                Quaternion targetRot = m_isWorld || null == m_tr.parent ? m_targetRotation : m_tr.parent.rotation * m_targetRotation;
                // This is the rotation that takes the current rotation to the target.
                Quaternion rotDiff = targetRot * Quaternion.Inverse(rot);
                float angle;
                Vector3 axis;

                // Angle is in degrees, so the torque scales with degrees.
                rotDiff.ToAngleAxis(out angle, out axis);
                // The angle comes in 0 to 360; above 180 the short way is about the reversed axis.
                if (angle > 180f)
                {
                    angle = 360f - angle;
                    axis = -axis;
                }
                if (m_minAngleDist <= angle && angle <= m_maxAngleDist)
                {
                    if (m_leftExtraFrictionTime > 0f)
                    {
                        _ApplyFriction(axis);
                        m_leftExtraFrictionTime -= Time.fixedDeltaTime;
                    }

                    return;
                }

                _ApplyTorque(angle, axis);
                _ApplyFriction(axis);
            }

            void _ApplyTorque(float angleDist, Vector3 axis)
            {
                // Each torque step restarts the extra friction window.
                m_leftExtraFrictionTime = m_extraFrictionTime;

                // Example: spring 1000, a 30 degree gap and fixedDeltaTime 0.02 give 1000 * 30 *
                // 0.02 = 600 about axis.
                Vector3 torqueApplied = axis * m_spring * angleDist * Time.fixedDeltaTime;
                m_rb.AddTorque(torqueApplied);
            }

            void _ApplyFriction(Vector3 axis)
            {
                Vector3 angularVelocity = m_rb.angularVelocity;

                // Damps the full angular velocity, not just the part about axis.
                Vector3 torqueApplied = -m_friction * angularVelocity * Time.fixedDeltaTime;
                m_rb.AddTorque(torqueApplied);
            }
            #endregion
        }
    }   // physx
}   // OBDEZA
#endregion
