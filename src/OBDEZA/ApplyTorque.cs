/*
 * Each physics step, applies m_Torque to the attached Rigidbody while KeyDetect's condition holds.
 * m_IsWorld chooses world axes or the body's local axes, and m_ForceMode chooses how the vector is
 * applied.
 */
using UnityEngine;

namespace OBDEZA {
    [RequireComponent( typeof( Rigidbody))]
    public class ApplyTorque : MonoBehaviour {
        public bool m_IsWorld;
        public Vector3 m_Torque = new Vector3( 0f, 0f, 15f);
        public ForceMode m_ForceMode;

        public KeyDetect m_KDetect;

        Rigidbody m_RB;

        // Use this for initialization
        void Start () {
            m_RB = GetComponent<Rigidbody>();
        }
	
	    // Update is called once per frame
	    void FixedUpdate () {
            bool detected = m_KDetect.Detect();

            if( detected) {
                Dbg.Log( "apply torque: {0}, world: {1}", m_Torque.ToString("F3"), m_IsWorld);

                // In local mode the default (0,0,15) spins the body about its own forward axis,
                // wherever that axis points in the world.
                if( m_IsWorld) {
                    m_RB.AddTorque( m_Torque, m_ForceMode);
                } else {
                    m_RB.AddRelativeTorque( m_Torque, m_ForceMode);
                }
            }
	    }
    }
}
