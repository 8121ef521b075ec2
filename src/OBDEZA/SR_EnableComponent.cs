/*
 * Sets the enabled flag of every component in m_Targets when signalled, either at once or after
 * m_Delay seconds. A plain signal or a true bool signal applies m_SetEnabledTo, while a false bool
 * signal applies m_FalseSignalSetEnabledTo.
 */
using UnityEngine;
using System.Collections;

namespace OBDEZA
{
	public class SR_EnableComponent : BaseReceiver 
	{
        // Monobehaviour, Renderer, etc.
        public Component[] m_Targets;
        public bool m_SetEnabledTo;
        public float    m_Delay;
        public bool m_FalseSignalSetEnabledTo = true;

        public override void OnSignal( bool v, BaseSignaler s )
        {
            // With the default fields, a true signal gives m_SetEnabledTo (false) and disables the
            // targets, while a false signal gives true and enables them.
            bool bVal = v ? m_SetEnabledTo : m_FalseSignalSetEnabledTo;
            if( m_Delay <= 0.0f )
            {
                Dbg.CLog( this, "SR_EnableComponent: {0}", name );
                _Execute( bVal );
            }
            else
            {
                // The value is chosen now and passed in, so changing the fields during the wait
                // does not change what this pending call applies.
                StartCoroutine( _Job_DelayExecute( bVal ) );
            }
        }

        public override void OnSignal( BaseSignaler s )
        {
            if( m_Delay <= 0.0f )
            {
                Dbg.CLog( this, "SR_EnableComponent: {0}", name );
                _Execute( m_SetEnabledTo );
            }
            else
            {
                StartCoroutine( _Job_DelayExecute( m_SetEnabledTo ) );
            }
        }

        void _Execute( bool val )
        {
            for( int i = 0; i < m_Targets.Length; ++i )
            {
                SetComponentEnable( m_Targets[i], val );
            }
        }

        IEnumerator _Job_DelayExecute( bool bVal )
        {
            yield return new WaitForSeconds( m_Delay );
            _Execute( bVal );
        }

        /// <summary>
        /// Component has no shared enabled property, so this tries Behaviour, then Collider, then
        /// Renderer, and for any other type only logs a warning and changes nothing.
        /// </summary>
        public static void SetComponentEnable( Component c, bool bEnable  )
        {
            Behaviour b = c as Behaviour;
            if( b != null )
            {
                b.enabled = bEnable;
                return;
            }

            Collider col = c as Collider;
            if( col != null )
            {
                col.enabled = bEnable;
                return;
            }

            Renderer r = c as Renderer;
            if( r != null )
            {
                r.enabled = bEnable;
                return;
            }

            Dbg.CLogWarn( c, "Misc.SetComponentEnable: unexpected component: {0}", c );
        }
	}
}   // namespace OBDEZA
