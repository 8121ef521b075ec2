/*
 * Debug logger for this object's collision and trigger callbacks. Enter and exit events are always
 * logged; per-frame stay events are logged only when m_WantStay is set.
 */
namespace OBDEZA
{
    using UnityEngine;

    public class TriggerDetect : MonoBehaviour
    {
        public bool m_WantStay = false;

        /// <summary>
        /// Collision callbacks receive a Collision, so the other collider is read from c.collider;
        /// trigger callbacks receive the Collider itself.
        /// </summary>
        void OnCollisionEnter(Collision c)
        {
            Dbg.CLog(gameObject, "TriggerDetect.OnColliderEnter: enter collision: name: {0}, isTrigger: {1} ", c.collider.name, c.collider.isTrigger);
        }

        void OnCollisionStay(Collision c)
        {
            if ( m_WantStay )
                Dbg.CLog(gameObject, "TriggerDetect.OnColliderStay: stay collision: name: {0}, isTrigger: {1} ", c.collider.name, c.collider.isTrigger);
        }

        void OnCollisionExit(Collision c)
        {
            Dbg.CLog(gameObject, "TriggerDetect.OnColliderExit: exit collision: name: {0} ", c.collider.name);
        }

        void OnTriggerEnter(Collider c)
        {
            // The instance id tells apart colliders that share a name.
            Dbg.CLog(gameObject, "TriggerDetect.OnTriggerEnter: enter trigger: name:{0}, id: {1}", c.name, c.GetInstanceID());
        }

        void OnTriggerStay(Collider c)
        {
            if ( m_WantStay )
                Dbg.CLog(gameObject, "TriggerDetect.OnTriggerStay: stay trigger: name: {0}, id: {1} ", c.name, c.GetInstanceID());
        }

        void OnTriggerExit(Collider c)
        {
            Dbg.CLog(gameObject, "TriggerDetect.OnTriggerExit: exit trigger: name: {0}, id: {1}", c.name, c.GetInstanceID());
        }
    }
}
