/*
 * Forwards each typed SendSignal call to every receiver in m_Targets, in array order, passing the
 * value and itself as sender. The OnSignal overload that runs is chosen by the static type of the
 * value.
 */
using UnityEngine;

namespace OBDEZA
{
    /// <summary>
    /// Generic signaler. everything can use this. type safe.
    /// </summary>
    public class SS_Generic : BaseSignaler 
    {
        public override void SendSignal( bool v )
        {
            // Every slot of m_Targets must hold a receiver; a null entry throws and stops the loop
            // before later targets are reached.
            for( int i = 0; i < m_Targets.Length; ++i )
            {
                BaseReceiver rcv = m_Targets[i];
                rcv.OnSignal( v, this );
            }
        }

        public override void SendSignal( int v )
        {
            for( int i = 0; i < m_Targets.Length; ++i )
            {
                BaseReceiver rcv = m_Targets[i];
                rcv.OnSignal( v, this );
            }
        }

        public override void SendSignal( float v )
        {
            for( int i = 0; i < m_Targets.Length; ++i )
            {
                BaseReceiver rcv = m_Targets[i];
                rcv.OnSignal( v, this );
            }
        }

        public override void SendSignal( string v )
        {
            for( int i = 0; i < m_Targets.Length; ++i )
            {
                BaseReceiver rcv = m_Targets[i];
                rcv.OnSignal( v, this );
            }
        }

        /// <summary>
        /// Because the parameter is typed System.Object, this selects the object overload of
        /// OnSignal, so a boxed int goes there rather than to the int handler.
        /// </summary>
        public override void SendSignalObj( System.Object v )
        {
            for( int i = 0; i < m_Targets.Length; ++i )
            {
                BaseReceiver rcv = m_Targets[i];
                rcv.OnSignal( v, this );
            }
        }
    }
}   // namespace OBDEZA
