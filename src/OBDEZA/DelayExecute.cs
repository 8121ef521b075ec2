/*
 * At Start, invokes the inspector-assigned event once: after m_waitTime seconds when it is
 * positive, otherwise at once.
 */
using UnityEngine;
using UnityEngine.Events;

namespace OBDEZA {
public class DelayExecute : MonoBehaviour {
	public float m_waitTime;
	public UnityEvent m_exec;

	void Start () {
		if( m_waitTime > 0.0f ) {
			ExtMethods.MonoBehaviourExt.DelayExecute( this, m_exec.Invoke, m_waitTime );
		} else {
			m_exec.Invoke();
		}
	}
}
}
