/*
 * On any signal, with a bool value ignored, sets the start color of this object's ParticleSystem,
 * which Start caches, to m_NewColor.
 */
using UnityEngine;

namespace OBDEZA
{
	public class SR_ChangePSColor : BaseReceiver 
	{
        public Color m_NewColor;
        ParticleSystem m_PS;

        void Start()
        {
            m_PS = GetComponent<ParticleSystem>();
            Dbg.CAssert( this, m_PS != null, "SR_ChangePSColor.Start: cannot find PS" );
        }

        public override void OnSignal( bool v, BaseSignaler s )
        {
            OnSignal( s );
        }

        public override void OnSignal( BaseSignaler s )
        {
            // Only particles emitted after this call take the new start color.
            m_PS.startColor = m_NewColor;
        }
	}
}   // namespace OBDEZA
