using UnityEngine;
using System.Collections.Generic;

namespace OBDEZA
{
	public class SS_Bool : BaseSignaler 
	{
        /// <summary>
        /// When set, entering this trigger sends the signal.
        /// </summary>
        public bool m_ByTrigger;   // cause receiver reacting when collision happend

        [Tooltip("Use specified objects to trigger this signaler")]
        public bool m_SpecifyTrigObj;   // the object is speicifed by "m_TrigObj" field
        [Tooltip("The objects can trigger this signaler")]
        public Transform[]  m_TrigObjs;

		/* used for trigger receiver, for whether disable signaler after triggered, 
		 * in most cases, if we don't disable it, the signal will be sent when OnTriggerEnter called, which is not desired.
		 */
		public bool m_AutoDisableCollider = true;
        
        /* Usually we use only one value to trigger all receivers,
         * When this parameter checked, we'll retrive all receivers' components,
         * so the receivers on the same game object will not be processed twice.
         * Warning: only true checked, will the script component be tested, if we false this, the name of the 
         * script should be put in the receiver's script and the script must extend from "BaseReceiver",
         * otherwise, the script will not be processed!
         */
        public bool m_TickAllReceiverOnGO;

		/* 
		 * When true, toggled to its opposite when sending, it is usful when trigger
		 * mechanism is used, so we can save file size because not many signalers are
		 * used.
		 */
		public bool m_ToggleOnSend = true;
							
		/*
		 * By default, we set this signaler to be "true" type signaler.
		 */
		public bool m_Value = true;

        public bool Value
        {
            get
            {
                return m_Value;
            }
            set
            {
                m_Value = value;
            }
        }

        public override void Tick()
        {
            if( m_TickAllReceiverOnGO )
            {
                _TickByGO();
            }
            else
            {
                _TickByReceiver();
            }

            if( m_ToggleOnSend )
            {
                // The flip happens after all receivers got the current value, so the next send
                // carries the opposite.
                m_Value = !m_Value;    // next time triggered will send opposite value.
            }
        }
        

		private void OnTriggerEnter( Collider c )
		{
			if( m_ByTrigger )
			{
				if( !_IsValidTrigObj(c) )
				{
					return;
				}
				Tick();

				/* In some cases, there will be another collider triggered this collider after OnTriggerEnter called, so,
				 * the signaler will send the signal twice, which is not desired. to prevent this, we disable ourselves.
				 */
				if( m_AutoDisableCollider )
				{
					// Assumes a Collider on this object; disabling it stops the same entry from
					// firing again.
					GetComponent<Collider>().enabled = false;
				}
			}
		}

        bool _IsValidTrigObj( Collider c )
        {
            if( !m_SpecifyTrigObj )
            {
                // Without a specified list, only colliders tagged Player can trigger.
                return c.CompareTag( "Player" );
            }
            else
            {
                Transform tr = c.transform;
                for( int i = 0; i < m_TrigObjs.Length; ++i )
                {
                    // Matches the collider's own transform, so a child collider of a listed object
                    // does not count.
                    if( tr == m_TrigObjs[i] )
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        void _TickByGO()
        {
            // Tracks objects already handled so several targets on one object tick its receivers
            // only once.
            Dictionary<GameObject, bool> ticked = new Dictionary<GameObject, bool>();
            for( int i = 0; i < m_Targets.Length; ++i )
            {
                BaseReceiver rcv = m_Targets[i];
				Dbg.Assert( rcv != null, "SS_Bool._TickByGO: name:{0}, idx:{1} is null", name, i );

                GameObject go = rcv.gameObject;
                if( ticked.ContainsKey(go) )
                {
                    Dbg.LogWarn( "SS_Bool._TickByGO: {0} is ticked already", go.name );
                    continue;
                }
                ticked.Add( go, true );

                // Hey, the object may have multiple receiver components, we'll process all of them.
                BaseReceiver[] receivers = go.GetComponents<BaseReceiver>();
                for( int iRcv = 0; iRcv < receivers.Length; ++iRcv )
                {
                    receivers[iRcv].OnSignal( m_Value, this );
                }
            }   // for
        }

        void _TickByReceiver()
        {
            for( int i = 0; i < m_Targets.Length; ++i )
            {
                BaseReceiver rcv = m_Targets[i];
				Dbg.Assert( rcv != null, "SS_Bool._TickByReceiver: name:{0}, idx{1} is null", name, i );

                // Each listed receiver is signalled in list order, duplicates included.
                rcv.OnSignal( m_Value, this );
            }   // for
        }
	}
}
