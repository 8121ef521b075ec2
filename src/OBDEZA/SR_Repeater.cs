using UnityEngine;

namespace OBDEZA
{
    /// <summary>
    /// This receiver will receive a signal then send it to specified target signaler.
    /// </summary>
	public class SR_Repeater : BaseReceiver 
	{
        public BaseSignaler m_TargetSender;
        
        public override void OnSignal( BaseSignaler s )
        {
            // A plain signal is relayed as a plain tick.
            m_TargetSender.Tick();
        }


        // only for bool signal for now.
        public override void OnSignal( bool v, BaseSignaler s )
        {
            SS_Bool r = m_TargetSender as SS_Bool;
            Dbg.CAssert( this, r != null, "SR_Repeater.OnSignal: this is not SS_Bool, but receive bool signal" );
            // The incoming value overwrites the target's value before it ticks, so its
            // toggle-on-send flips it afterwards.
            r.Value = v;
            r.Tick();
        }
	}
}   // namespace OBDEZA
