/*
 * Same key-driven rotation as RotateRB, but it writes the Transform directly and always rotates
 * about m_Axis in world space.
 */
namespace OBDEZA
{
    using UnityEngine;

    public class RotateTr : MonoBehaviour
    {
        public KeyDetect m_KDetect;
        public Vector3 m_Axis = new Vector3(0.0f, 1.0f, 0.0f);
        public float m_Spd = 180.0f;
        Transform m_Tr;

        void Start()
        {
            m_Tr = transform;
        }

        void FixedUpdate()
        {
            bool bActivate = m_KDetect.Detect();
            if ( bActivate )
            {
                float deg = Time.fixedDeltaTime * m_Spd;

                Quaternion q = Quaternion.AngleAxis(deg, m_Axis);

                Dbg.Log("apply tr rotate (degree): {0:F3}", deg);
                // Left-multiplying applies q about the world axis on top of the current rotation.
                m_Tr.rotation = q * m_Tr.rotation;
            }
        }
    }
}
