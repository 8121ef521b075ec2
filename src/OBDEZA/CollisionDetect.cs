/*
 * Logs Unity's collision and trigger callbacks for the object it sits on, naming the other
 * collider. Each of the six callbacks has its own switch, so callbacks that are not wanted stay
 * quiet.
 */
using UnityEngine;

namespace OBDEZA
{
    // Attach this script to an object to log its collision and trigger events
    public class CollisionDetect : MonoBehaviour {
        public bool m_CollisionEnter = true;
        /// <summary>
        /// Stay callbacks are off by default because Unity calls them on every physics step during
        /// contact, which would flood the log.
        /// </summary>
        public bool m_CollisionStay;
        public bool m_CollisionExit = true;

        public bool m_TriggerEnter = true;
        /// <summary>
        /// Off by default for the same reason: it fires on every physics step while the other
        /// collider stays inside the trigger.
        /// </summary>
        public bool m_TriggerStay;
        public bool m_TriggerExit = true;

        /// <summary>
        /// Collision callbacks read the other object from c.collider, while trigger callbacks get
        /// the other Collider directly as c.
        /// </summary>
        void OnCollisionEnter( Collision c) {
            if( m_CollisionEnter) {
                Dbg.Log( "{0}: CollisionDetect.CollisionEnter: collider:{1}", name, c.collider.name);
            }
        }

        void OnCollisionStay( Collision c) {
            if( m_CollisionStay) {
                Dbg.Log( "{0}: CollisionDetect.CollisionStay: collider:{1}", name, c.collider.name);
            }
        }

        void OnCollisionExit( Collision c) {
            if( m_CollisionExit) {
                Dbg.Log( "{0}: CollisionDetect.CollisionExit: collider:{1}", name, c.collider.name);
            }
        }

        void OnTriggerEnter( Collider c) {
            if( m_TriggerEnter) {
                Dbg.Log( "{0}: CollisionDetect.TriggerEnter: collider:{1}", name, c.name);
            }
        }

        void OnTriggerStay( Collider c) {
            if( m_TriggerStay) {
                Dbg.Log( "{0}: CollisionDetect.TriggerStay: collider:{1}", name, c.name);
            }
        }

        void OnTriggerExit( Collider c) {
            if( m_TriggerExit) {
                Dbg.Log( "{0}: CollisionDetect.TriggerExit: collider:{1}", name, c.name);
            }
        }
    }
}
