/*
 * Moves the object with the same six keypad bindings as KeyboardApplyForce, setting position
 * directly instead of using force. m_FixedUpdate chooses the loop that does the work: Update moves
 * the Transform scaled by frame time, while FixedUpdate moves the Rigidbody, or the Transform when
 * no Rigidbody is attached, scaled by the physics step. Only one of the two loops acts at a time.
 */
using System;
using UnityEngine;

namespace OBDEZA
{
    public class KeyboardMovObj : MonoBehaviour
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

        // Use this for initialization
        void Start () {
            m_Tr = transform;
            m_Rb = GetComponent<Rigidbody>();
        }
	
        // Update is called once per frame
        void Update () {
            // With the flag set, all movement happens in FixedUpdate, and this early return keeps
            // a single loop from moving the object.
            if( m_FixedUpdate) {
                return;
            }

            Vector3 mov = Vector3.zero;

            for( int i=0; i < 6; ++i) {
                KeyInfo v = m_infos[i];

                if( Input.GetKey( v.m_key)) {
                    // Scaling by frame time makes m_speed a distance per second; holding Keypad3
                    // for one second moves about one unit along world x, whatever the frame rate.
                    mov += v.m_speed * Time.deltaTime;
                }
            }

            if( mov != Vector3.zero) {
                // The offset is added to the world position, so the bindings always move along
                // world axes, not the object's own axes.
                m_Tr.position += mov;
            }
        }

        void FixedUpdate() {
            if( ! m_FixedUpdate) {
                return;
            }

            Vector3 mov = Vector3.zero;

            for( int i=0; i < 6; ++i) {
                KeyInfo v = m_infos[i];

                if( Input.GetKey( v.m_key)) {
                    mov += v.m_speed * Time.fixedDeltaTime;
                }
            }

            if( mov != Vector3.zero) {
                if( m_Rb != null) {
                    // MovePosition hands the move to the physics engine rather than teleporting
                    // the Transform, so the body's own position is the base.
                    m_Rb.MovePosition( m_Rb.position + mov);
                } else {
                    // Falls back to the Transform when Start found no Rigidbody.
                    m_Tr.position += mov;
                }
            }
        }

        Transform m_Tr;
        Rigidbody m_Rb;

        public bool m_FixedUpdate;
    }
}
