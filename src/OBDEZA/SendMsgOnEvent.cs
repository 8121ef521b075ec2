/*
 * Calls SendMessage(m_Func) on m_Target, or on its own transform when m_Target is unset, at the
 * lifecycle points chosen in the m_EventTiming flags. It passes the one inspector value selected
 * by m_ParamType. The timings are bit flags and can be combined: kAwake|kUpdate (17) fires once on
 * Awake and then every frame. FireMsg is public, so it can also be called directly.
 */
namespace OBDEZA
{
    using UnityEngine;

    public class SendMsgOnEvent : MonoBehaviour
    {
        /// <summary>
        /// Each value is a distinct bit, so the lifecycle methods below test membership with a
        /// bitwise AND.
        /// </summary>
        [System.Flags]
        public enum EventTiming : int
        {
            kAwake = 1 << 0,
            kOnEnable = 1 << 1,
            kStart = 1 << 2,
            kFixedUpdate = 1 << 3,
            kUpdate = 1 << 4,
            kLateUpdate = 1 << 5,
        }

        public enum ParamType : int
        {
            kNONE,
            kBool,
            kInt,
            kFloat,
            kString,
            kObject,
            END // END should always be the last one, it stands for NUM
        }

        public Transform m_Target;
        public EventTiming m_EventTiming = EventTiming.kAwake;
        public string m_Func;
        public ParamType m_ParamType = ParamType.kNONE;

        public bool m_BoolValue;
        public int m_IntValue;
        public float m_FloatValue;
        public string m_StrValue;
        public object m_ObjValue;

        void Awake()
        {
            // A nonzero AND means this timing's bit is set, whatever other bits are also set.
            if ( ( m_EventTiming & EventTiming.kAwake ) != 0 )
            {
                FireMsg();
            }
        }

        void OnEnable()
        {
            if ( ( m_EventTiming & EventTiming.kOnEnable ) != 0 )
            {
                FireMsg();
            }
        }

        void Start()
        {
            if ( ( m_EventTiming & EventTiming.kStart ) != 0 )
            {
                FireMsg();
            }
        }

        void FixedUpdate()
        {
            if ( ( m_EventTiming & EventTiming.kFixedUpdate ) != 0 )
            {
                FireMsg();
            }
        }

        void Update()
        {
            if ( ( m_EventTiming & EventTiming.kUpdate ) != 0 )
            {
                FireMsg();
            }
        }

        void LateUpdate()
        {
            if ( ( m_EventTiming & EventTiming.kLateUpdate ) != 0 )
            {
                FireMsg();
            }
        }

        public void FireMsg()
        {
            // SendMessage on the Transform reaches every MonoBehaviour on its GameObject that has
            // a method named m_Func.
            Transform target = ( m_Target != null ) ? m_Target : transform;

            switch ( m_ParamType )
            {
                case ParamType.kNONE:
                    target.SendMessage(m_Func);
                    break;

                case ParamType.kBool:
                    target.SendMessage(m_Func, m_BoolValue);
                    break;

                case ParamType.kInt:
                    target.SendMessage(m_Func, m_IntValue);
                    break;

                case ParamType.kFloat:
                    target.SendMessage(m_Func, m_FloatValue);
                    break;

                case ParamType.kString:
                    target.SendMessage(m_Func, m_StrValue);
                    break;

                case ParamType.kObject:
                    target.SendMessage(m_Func, m_ObjValue);
                    break;

                // Reached for END or for any out-of-range value cast into the enum.
                default:
                    Dbg.CLogErr(this.gameObject, "SendMsgOnEvent.FireMsg: unexpected param type: {0}", m_ParamType);
                    break;
            }
        }
    }
}
