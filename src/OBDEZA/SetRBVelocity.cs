/*
 * While m_KDetect reports active, overwrites the Rigidbody's velocity on each physics step with
 * m_Velocity, read as world space or local space depending on m_IsWorld.
 */
namespace OBDEZA
{
    using UnityEngine;

    [RequireComponent(typeof(Rigidbody))]
    public class SetRBVelocity : MonoBehaviour
    {
        public KeyDetect m_KDetect;

        public Vector3 m_Velocity = new Vector3(0.0f, 0.0f, 15.0f);
        public bool m_IsWorld = true;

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
                Dbg.Log("SetRBVelocity: {0:F3}, world: {1}", m_Velocity, m_IsWorld);
                Vector3 velocity = m_Velocity;
                // A local velocity is rotated by the transform: (0,0,15) becomes 15 units along
                // the object's forward axis.
                if ( !m_IsWorld )
                    velocity = m_Tr.TransformDirection(velocity);
                m_RB.velocity = velocity;
            }
        }
    }
}
