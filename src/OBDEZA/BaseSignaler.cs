using UnityEngine;

/// <summary>
/// This is the most basic Signaler class, it doesn't know the way to send signal, so don't attach this component to GameObject.
/// </summary>

namespace OBDEZA
{
	public class BaseSignaler : MonoBehaviour 
	{

		#region DATAMEMBERS
		/*
		 * Any signal sender, can trigger a bunch of signal receivers.
		 */
		[SerializeField]
        protected BaseReceiver[] m_Targets;
		#endregion

		#region PUBLIC_METHODS
		/*
		 * Sending out a signal which don't have any extra data.
		 * Used for 'signal event send then waiting for reacting' mechanism.
		 * Derived class should implement this.
		 */
		public virtual void Tick()
		{
			Dbg.LogWarn( "BaseSignal.Tick: ain't be here: {0}", name );
		}
		
		/*
		 * Sending out a signal which contain a bool value.
		 * Used for on/off mechanism or holded trigger.
		 */
		public virtual void SendSignal( bool v )
		{
			Dbg.LogWarn( "BaseSignal.SendSignal: ain't be here: {0}", name );
		}

        public virtual void SendSignal( int v )
        {
            Dbg.LogWarn( "BaseSignal.SendSignal: ain't be here: {0}", name );
        }

        public virtual void SendSignal( float v )
        {
            Dbg.LogWarn( "BaseSignal.SendSignal: ain't be here: {0}", name );
        }

        public virtual void SendSignal( string v )
        {
            Dbg.LogWarn( "BaseSignal.SendSignal: ain't be here: {0}", name );
        }

        public virtual void SendSignalObj( System.Object v )
        {
            Dbg.LogWarn( "BaseSignal.SendSignal: ain't be here: {0}", name );
        }

		/*
		 * Set custom data for further usage.
		 */
		public virtual void SetData( int idx, System.Object o )
		{
		}
		
		/*
		 * Get custom data.
		 */
		public virtual System.Object GetData( int idx )
		{
			return null;
		}
		#endregion

        #region editor-only
        #if UNITY_EDITOR
        // For debugging, draw a line from sender to receiver.
        public virtual void OnDrawGizmosSelected()
        {
            Transform tr = transform;   // sender transform

            if( m_Targets == null )
            {
                return;
            }

            Color oldColor = Gizmos.color;
            Gizmos.color = Color.red;

            for( int i = 0; i < m_Targets.Length; ++i )
            {
                BaseReceiver rcv = m_Targets[i];
                if( rcv != null )
                {
                    Vector3 targetPos;

                    // Get the target position.
                    Transform targetTr = rcv.transform;

                    // The target transform may have a box collider, which defines an offset,
                    //  we should take this into account.
                    BoxCollider col = rcv.GetComponent<BoxCollider>();
                    if( col == null )
                    {
                        targetPos = targetTr.position;
                    }
                    else
                    {
                        targetPos = targetTr.TransformPoint( col.center );
                    }

                    Gizmos.DrawLine( tr.position, targetPos );
                }
            }   // for

            Gizmos.color = oldColor;
        }
        #endif
        #endregion editor-only
	}
}
