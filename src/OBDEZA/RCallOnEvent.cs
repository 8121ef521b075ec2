/*
 * Calls a method through RCall.CallMtd at the Unity lifecycle points chosen in the m_EventTiming
 * flags. Each lifecycle callback tests its own flag and then calls FireMsg, which forwards the
 * class name, method name, instance and at most one argument. m_ParamType picks which of the value
 * fields is sent. FireMsg is public, so other code can also trigger the call directly.
 */
using System;
using UnityEngine;

namespace OBDEZA
{
    public class RCallOnEvent : MonoBehaviour {
        /// <summary>
        /// Values are single bits so several timings can be combined; kAwake|kStart is 0x5 and
        /// fires once in Awake and once in Start.
        /// </summary>
        [Flags]
        public enum EventTiming {
            kAwake = 0x1,
            kOnEnable = 0x2,
            kStart = 0x4,
            kFixedUpdate = 0x8,
            kUpdate = 0x10,
            kLateUpdate = 0x20,
        }

        public enum ParamType {
            kNONE,
            kBool,
            kInt,
            kFloat,
            kString,
            kObject,
            END,
        }

        void Awake() {
            // The AND leaves the kAwake bit (0x1) only when it is set in m_EventTiming, so any
            // nonzero result means this timing was chosen.
            if( (m_EventTiming & EventTiming.kAwake) > 0) {
                FireMsg();
            }
        }

        void OnEnable() {
            if( (m_EventTiming & EventTiming.kOnEnable) > 0) {
                FireMsg();
            }
        }

        // Use this for initialization
        void Start () {
            if( (m_EventTiming & EventTiming.kStart) > 0) {
                FireMsg();
            }
        }

        // FixedUpdate is called once per fixed-timed frame
        void FixedUpdate () {
            if( (m_EventTiming & EventTiming.kFixedUpdate) > 0) {
                FireMsg();
            }
        }

        // Update is called once per frame
        void Update () {
            // Choosing kUpdate, kFixedUpdate or kLateUpdate repeats the call every frame or
            // physics step.
            if( (m_EventTiming & EventTiming.kUpdate) > 0) {
                FireMsg();
            }
        }

        void LateUpdate() {
            if( (m_EventTiming & EventTiming.kLateUpdate) > 0) {
                FireMsg();
            }
        }

        /// <summary>
        /// Only the value field that matches m_ParamType is passed; the other value fields are
        /// ignored, and kNONE passes no argument.
        /// </summary>
        public void FireMsg() {
            switch( m_ParamType) {
            case ParamType.kNONE:
                RCall.CallMtd( m_ClassName, m_MtdName, m_ClassInstance);
                break;
            case ParamType.kBool:
                RCall.CallMtd( m_ClassName, m_MtdName, m_ClassInstance, m_BoolValue);
                break;
            case ParamType.kInt:
                RCall.CallMtd( m_ClassName, m_MtdName, m_ClassInstance, m_IntValue);
                break;
            case ParamType.kFloat:
                RCall.CallMtd( m_ClassName, m_MtdName, m_ClassInstance, m_FloatValue);
                break;
            case ParamType.kString:
                RCall.CallMtd( m_ClassName, m_MtdName, m_ClassInstance, m_StrValue);
                break;
            case ParamType.kObject:
                RCall.CallMtd( m_ClassName, m_MtdName, m_ClassInstance, m_ObjValue);
                break;
            // Catches END and any value outside the enum, which logs an error against this
            // GameObject instead of calling anything.
            default:
                Dbg.CLogErr( gameObject, "RCallOnEvent.FireMsg: unexpected param type: {0}", m_ParamType);
                break;
            }
        }

        public string m_ClassName;
        public string m_MtdName;
        public object m_ClassInstance;

        public ParamType m_ParamType;

        public bool m_BoolValue;
        public int m_IntValue;
        public float m_FloatValue;
        public string m_StrValue;
        public object m_ObjValue;

        /// <summary>
        /// By default the call happens once, in Awake.
        /// </summary>
        public EventTiming m_EventTiming = EventTiming.kAwake;
    }
}
