/*
 * Pushes the attached Rigidbody with a configured force during physics steps whenever the
 * KeyDetect condition is met. KeyDetect decides when to push, m_ForceMode decides how the vector
 * is applied, and m_IsWorld chooses between world and local axes.
 */
using UnityEngine;

namespace OBDEZA
{
    // Left-Right: Vector3.right & Vector3.left
    // Up-Bottom: Vector3.up & Vector3.down;
    // Front-Back: Vector3.forward & Vector3.back

    [RequireComponent( typeof( Rigidbody))]
    public class ApplyForce : MonoBehaviour
    {
        public Vector3 m_RelForce = new Vector3( 0f, 0f, 15f);
        public ForceMode m_ForceMode = ForceMode.Impulse;

        public bool m_IsWorld;

        public OBDEZA.KeyDetect m_KDetect;

        Rigidbody m_RB;

        // Use this for initialization
        void Start () {
            m_RB = GetComponent<Rigidbody>();
        }
	
	    // Update is called once per frame
	    void FixedUpdate () {
            bool detected = m_KDetect.Detect();

            if( detected) {
                Dbg.Log( "apply {1}: {0:F3}", m_RelForce, m_ForceMode);

                // With m_IsWorld set, the vector uses world axes; otherwise it follows the body's
                // rotation, so the default (0,0,15) pushes along the object's own forward axis.
                if( m_IsWorld) {
                    m_RB.AddForce( m_RelForce, m_ForceMode);
                } else {
                    m_RB.AddRelativeForce( m_RelForce, m_ForceMode);
                }
            }
	    }
    }
}
