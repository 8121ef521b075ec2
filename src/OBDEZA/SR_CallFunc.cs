/*
 * On any signal, with a bool value ignored, calls the method named m_Func through SendMessage on
 * m_Target; Start sets m_Target to this GameObject when it is left empty.
 */
using UnityEngine;

namespace OBDEZA
{
	public class SR_CallFunc : BaseReceiver 
	{
        public GameObject   m_Target;
        public string       m_Func;

        void Start()
        {
            if( m_Target == null )
            {
                m_Target = gameObject;
            }
        }

        public override void OnSignal( bool v, BaseSignaler s )
        {
            OnSignal( s );
        }

        public override void OnSignal( BaseSignaler s )
        {
            m_Target.SendMessage( m_Func );
        }
	}
}   // namespace OBDEZA
