/*
 * Flips this GameObject's active state on a signal, either at once or after m_Delay seconds. A
 * bool signal acts only when v differs from activeSelf, so true activates the object and false
 * deactivates it.
 */
using UnityEngine;
using System.Collections;

namespace OBDEZA
{
	public class SR_Active : BaseReceiver
	{
        public float m_Delay;

        public override void OnSignal(bool v, BaseSignaler s)
        {
            if (gameObject.activeSelf != v)
            {
                OnSignal(s);
            }
        }

        public override void OnSignal( BaseSignaler s )
        {
            if( m_Delay <= 0.0f )
            {
                Dbg.CLog( this, "SR_Active: {0}", name );
                gameObject.SetActive( !gameObject.activeSelf );
            }
            else
            {
                // An inactive object cannot run coroutines, so the signaler waits for it.
                ( gameObject.activeInHierarchy ? (MonoBehaviour)this : s ).StartCoroutine( _Job_DelayExecute() );
            }
        }

        IEnumerator _Job_DelayExecute()
        {
            yield return new UnityEngine.WaitForSeconds( m_Delay );
            // activeSelf is read when the wait ends, so two delayed toggles queued together cancel
            // each other out.
            gameObject.SetActive( !gameObject.activeSelf );
        }

	}
}   // namespace OBDEZA
