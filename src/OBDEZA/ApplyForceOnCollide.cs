/*
 * When another Rigidbody hits this object, adds m_Force to that body in world axes and logs it;
 * colliders without a Rigidbody are ignored.
 */
using UnityEngine;

namespace OBDEZA {
    public class ApplyForceOnCollide : MonoBehaviour {
        public Vector3 m_Force;
        public ForceMode m_ForceMode = ForceMode.VelocityChange;


        void OnCollisionEnter( Collision c) {
            Rigidbody rb = c.rigidbody;
            if( rb != null) {
                rb.AddForce( m_Force, m_ForceMode);

                Dbg.CLog( this, "ApplyForceOnCollide.OnCollisionEnter: apply force on {0}: {1}",
                        rb.name, m_Force.ToString("F3"));
            }
        }
    }
}
