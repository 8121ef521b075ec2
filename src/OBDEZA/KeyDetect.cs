/*
 * Tests one key in one of three ways, chosen by m_InputDetect, through Unity's Input class. It is
 * serializable so that components such as ApplyForce can hold it as an inspector field.
 */
using System;
using UnityEngine;

namespace OBDEZA
{
    [Serializable]
    public class KeyDetect {
        /// <summary>
        /// KeyDown and KeyUp are true only in the frame the key changes state, while Key stays true
        /// for as long as the key is held.
        /// </summary>
        public enum InputDetect {
            KeyDown,
            KeyUp,
            Key,
        }

        public InputDetect m_InputDetect;
        public KeyCode m_KC = KeyCode.KeypadMultiply;

        public KeyDetect() { }

        public bool Detect() {
            var rlt = false;

            switch( m_InputDetect) {
            case InputDetect.KeyDown:
                if( Input.GetKeyDown( m_KC)) {
                    rlt = true;
                }
                break;
            case InputDetect.KeyUp:
                if( Input.GetKeyUp( m_KC)) {
                    rlt = true;
                }
                break;
            case InputDetect.Key:
                if( Input.GetKey( m_KC)) {
                    rlt = true;
                }
                break;
            }

            // Stays false for any m_InputDetect value outside the three cases.
            return rlt;
        }
    }
}
