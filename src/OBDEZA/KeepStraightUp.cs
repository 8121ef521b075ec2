/*
 * Each physics step, turns the Rigidbody to face its current forward direction with the vertical
 * part removed, which drops pitch and roll but keeps heading.
 */
using UnityEngine;

namespace OBDEZA
{
    public class KeepStraightUp : MonoBehaviour {

        // Use this for initialization
        void Start () {
            m_RB = GetComponent<Rigidbody>();

            Dbg.CAssert( this, m_RB != null, "KeepStraightUp.Start: no rigidbody attached");
        }
	
	    // Update is called once per frame
	    void FixedUpdate () {
            Vector3 newView = m_RB.rotation * Vector3.forward;
            // Zeroing y projects forward onto the horizontal plane; for example a forward of
            // (0,0.5,0.87) becomes (0,0,0.87), which LookRotation turns into an upright facing.
            newView.y = 0;

            m_RB.rotation = Quaternion.LookRotation( newView);
	    }

        Rigidbody m_RB;
    }
}
