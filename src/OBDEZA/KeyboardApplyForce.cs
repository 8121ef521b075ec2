/*
 * Adds force to the attached Rigidbody each physics step from the six keypad bindings in m_infos.
 * The direction vectors of all held keys are scaled by the step length and summed, then multiplied
 * by m_Force. That sum goes in as world force or as force relative to the body, in m_ForceMode.
 */
using System;
using UnityEngine;

namespace OBDEZA
{
    public class KeyboardApplyForce : MonoBehaviour
    {
        [Serializable]
        public struct KeyInfo
        {
            public KeyInfo(string desc, KeyCode kc, Vector3 v) {
                m_desc = desc;
                m_key = kc;
                m_speed = v;
            }

            public string m_desc;
            public KeyCode m_key;
            public Vector3 m_speed;
        }

        /// <summary>
        /// Each entry binds a keypad key to a unit direction; the desc text is only a label and is
        /// not read by the code.
        /// </summary>
        public KeyInfo[] m_infos = new KeyInfo[]
        {
            // Left-Right: Vector3.right & Vector3.left
            // Up-Bottom: Vector3.up & Vector3.down;
            // Front-Back: Vector3.forward & Vector3.back
            new KeyInfo( "Up", KeyCode.Keypad4, Vector3.up), 
            new KeyInfo( "Down", KeyCode.Keypad6, Vector3.down),
            new KeyInfo( "Front", KeyCode.Keypad5, Vector3.forward), 
            new KeyInfo( "Back", KeyCode.Keypad2, Vector3.back), 
            new KeyInfo( "Left", KeyCode.Keypad1, Vector3.left), 
            new KeyInfo( "Right", KeyCode.Keypad3, Vector3.right), 
        };

        public float m_Force = 15f;
        public ForceMode m_ForceMode = ForceMode.Impulse;
        public bool m_isWorld = true;

        // Use this for initialization
        void Start () {
            m_Rb = GetComponent<Rigidbody>();
            Dbg.Assert( m_Rb != null, "KeyboardApplyForce.Start: failed to get Rigidbody: {0}", name);

            m_tr = transform;
        }

        // FixedUpdate is called once per fixed time, 0.02 seconds
        void FixedUpdate () {
            Vector3 mov = Vector3.zero;

            // The loop reads exactly six entries: an array with fewer throws
            // IndexOutOfRangeException, and entries past the sixth are never used.
            for( int i=0; i < 6; ++i) {
                KeyInfo v = m_infos[i];

                if( Input.GetKey( v.m_key)) {
                    // Holding Keypad4 and Keypad5 with a step of 0.02 gives (0,1,1)*0.02 =
                    // (0,0.02,0.02), and after the m_Force of 15 below, (0,0.3,0.3).
                    mov += v.m_speed * Time.fixedDeltaTime;
                }
            }

            mov *= m_Force;

            // When no key is held, or held opposite keys cancel, no force call is made at all.
            if( mov != Vector3.zero) {
                if( m_isWorld) {
                    m_Rb.AddForce( mov, m_ForceMode);
                } else {
                    m_Rb.AddRelativeForce( mov, m_ForceMode);
                }
            }
        }

        Rigidbody m_Rb;
        Transform m_tr;
    }
}
