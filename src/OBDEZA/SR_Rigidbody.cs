/*
 * Applies fixed kinematic and gravity settings to this object's Rigidbody, which Start caches, on
 * any signal. A bool signal's value is ignored, so true and false act alike.
 */
using UnityEngine;

namespace OBDEZA
{
	public class SR_Rigidbody : BaseReceiver 
	{
        public bool m_AffectKinematic = true;
        public bool m_IsKinematic;

        public bool m_AffectUseGravity = true;
        public bool m_UseGravity = true;

        Rigidbody m_Rb;

        void Start()
        {
            m_Rb = GetComponent<Rigidbody>();
            Dbg.Assert( m_Rb != null, "SR_Rigidbody.Start: rigidbody is null" );
        }

        public override void OnSignal( bool v, BaseSignaler s )
        {
            OnSignal( s );
        }

        /// <summary>
        /// Any signal applies these settings; each flag decides whether its property is
        /// touched at all.
        /// </summary>
        public override void 
        OnSignal( BaseSignaler s )
        {
            Dbg.CLog( this, "SR_Rigidbody: OnSignal" );
            // The values come from the inspector, so repeated signals write the same settings
            // again and change nothing further.
            if( m_AffectKinematic )
            {
                m_Rb.isKinematic = m_IsKinematic;
            }
            
            if( m_AffectUseGravity )
            {
                m_Rb.useGravity = m_UseGravity;
            }
        }
        
	}
}   // namespace OBDEZA
