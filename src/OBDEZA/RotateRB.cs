/*
 * While m_KDetect reports active, rotates the Rigidbody on each physics step by m_Spd degrees per
 * second about m_Axis.
 */
namespace OBDEZA
{
    using UnityEngine;

    public class RotateRB : MonoBehaviour
    {
        public KeyDetect m_KDetect;

        public Vector3 m_Axis = new Vector3(0.0f, 1.0f, 0.0f);
        public bool m_isWorld = true;
        public float m_Spd = 180.0f;

        Rigidbody m_RB;
        Transform m_Tr;

        void Start()
        {
            m_RB = GetComponent<Rigidbody>();
            m_Tr = transform;
        }

        void FixedUpdate()
        {
            bool bActivate = m_KDetect.Detect();
            if ( bActivate )
            {
                // Angle per step: 180 deg/s at a 0.02 s fixed step gives 3.6 degrees.
                float deg = Time.fixedDeltaTime * m_Spd;
                Vector3 axis = m_Axis;
                // A local axis is converted to world space; q is then left-multiplied so the
                // rotation happens about that world-space axis.
                if ( !m_isWorld )
                    axis = m_Tr.TransformDirection(axis);

                Quaternion q = Quaternion.AngleAxis(deg, axis);

                Dbg.Log("apply RB rotate (deg): {0:F3}", deg);
                m_RB.rotation = q * m_RB.rotation;
            }
        }
    }
}
