/*
 * Despawns this object through its PoolTicket whenever any signal arrives, ignoring a bool
 * signal's value. RequireComponent ensures the ticket exists, and Start caches it.
 */
using UnityEngine;

namespace OBDEZA
{
	[RequireComponent(typeof(PoolTicket))]
	public class SR_Despawn : BaseReceiver 
	{
        PoolTicket m_Ticket;

        void Start()
        {
            m_Ticket = GetComponent<PoolTicket>();
            Dbg.CAssert( this, m_Ticket != null, "SR_Despawn.Start: failed to get ticket: {0}", name );
        }

        public override void OnSignal( bool v, BaseSignaler s )
        {
            OnSignal( s );
        }

        public override void OnSignal( BaseSignaler s )
        {
            m_Ticket.Despawn();
        }
	}
}   // namespace OBDEZA
