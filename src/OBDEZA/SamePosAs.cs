/*
 * Copies m_target's world position onto this object every frame and leaves rotation untouched; the
 * target must be assigned.
 */
namespace OBDEZA
{
    using UnityEngine;

    public class SamePosAs : MonoBehaviour
    {
        public Transform m_target;
        Transform m_selfTr;

        void Awake()
        {
            m_selfTr = transform;
            Dbg.Assert(m_target != null, "SamePosAs.Awake: not set target");
        }

        void Update()
        {
            m_selfTr.position = m_target.position;
        }

    }
}
