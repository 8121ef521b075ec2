using UnityEngine;
using System.Collections.Generic;

namespace OBDEZA
{
	public class SR_TransformMover : BaseReceiver 
	{
        #region public datamembers

        public bool m_AutoActiveGO;

        /// <summary>
        /// The end pose in local space; the start pose is the transform captured in Start.
        /// </summary>
        public XformData   m_XformData;

        /// <summary>
        /// Seconds from start pose to end pose; zero makes the progress division below produce NaN
        /// or infinity.
        /// </summary>
        public float    m_TotalTime;

        #region motion state
        public enum CurState
        {
            NotPlay,
            Play,
            PlayReverse,
        }
        public CurState m_CurState = CurState.NotPlay;
        #endregion

        #region behaviour when receive a false signal
        /// <summary>
        /// What to do when a false signal is received.
        /// </summary>
        [Tooltip("What to do when a false signal is received")]
        public NegSigBehaviour      m_NegSigBehaviour;
        public enum NegSigBehaviour
        {
            Paused, // Pause current motion
            Reverse,// Move back to the start, direction reversed.
            Ignore,
        }   // enum NegSigBehaviour
        #endregion behaviour when receive a false signal

        #region behaviour when collide with others
        /// <summary>
        /// what to do when collide with specified object
        /// </summary>
        [Tooltip("what to do when collide with specified object")]
        public CollideBehaviour     m_CollideBehaviour;
        public enum CollideBehaviour
        {
            Ignore,
            Paused, // Pause current motion
            Reverse,// Move back to the start, direction reversed.
        }   // enum CollideBehaviour

        /// <summary>
        /// The layer mask for ignoring collision.
        /// </summary>
        [Tooltip("the layer mask for ignoring collision")]
        public int                  m_IgnoreCollideLayerMask;
        
        /// <summary>
        /// The colliders that we will ignore collision with.
        /// </summary>
        [Tooltip("the colliders that we will ignore collision with")]
        public List<Collider>       m_IgnoreColliders;
        #endregion

        /// <summary>
        /// What to do when this motion finished.
        /// </summary>
        public WrapMode             m_WrapMode;
        public enum WrapMode
        {
            OneTime,
            Loop,
            PingPong,
        }   // enum WrapMode

        /// <summary>
        /// control the behaviour for resetting/reviving.
        /// </summary>
        [EnumMask]
        public ResetMode            m_ResetMode = ResetMode.ResetCurTime | ResetMode.StopMove;
        [System.Flags]
        public enum ResetMode
        {
            ResetCurTime    = 1 << 0,   /// revive to start when this value is checked.
            StopMove        = 1 << 1,   /// doesn't play when reset
        }

        /// <summary>
        /// The coeficient of the moving speed when playing in reverse.
        /// </summary>
        public float                m_ReverseMoveSpdCoef = 1.0f;

        /// <summary>
        /// Whether use an animation curve to control motion speed.
        /// </summary>
        [Tooltip("Whether use an animation curve to control motion speed")]
        public bool                 m_UseCurve;

        /// <summary>
        /// The animation curve for controling movement speed.
        /// </summary>
        public AnimationCurve       m_SpdCurve;
        #endregion public dataemembers

        #region private datamembers
        Rigidbody   m_Rb;
        Transform   m_Tr;

        float       m_CurTime;

        XformData   m_startXformData;

        SlotKeeper  m_slots = new SlotKeeper();
        #endregion private datamembers
        
        #region accessor

        public bool Moving
        {
            get
            {
                return m_CurState != CurState.NotPlay;
            }
        }

        public float CurTime
        {
            get
            {
                return m_CurTime;
            }
            set
            {
                m_CurTime = value;
            }
        }
        #endregion accessor

        //
        // ---- MONOBEHAVIOUR ----
        //

        #region monobehaviour

        void Start()
        {
            // The start pose is taken from the transform as it is at Start, so moving it in the
            // editor changes where motion begins.
            m_startXformData = new XformData();
            m_startXformData.CopyFrom( transform );

            m_Tr = transform;
            m_Rb = GetComponent<Rigidbody>();
            Dbg.CAssert( this, !Mathf.Approximately(m_TotalTime, 0.0f), 
                            "SR_TransformMover.Start: TotalTime is 0: {0}", name );
            m_slots.Add( "EvtResetPlayer", _OnResetPlayer );
        }
        
        void OnDestroy()
        {
            m_slots.UnsubAll();
        }
        
        void Update()
        {
            // move the transform if we're not static and there's no rigidbody.
            if( Moving && m_Rb == null )
            {
                Vector3 localPos;
                Quaternion localRot;
                Vector3 localSca;
                _Update( Time.deltaTime, out localPos, out localRot, out localSca );
                m_Tr.localPosition = localPos;
                m_Tr.localRotation = localRot;
                m_Tr.localScale = localSca;
            }
        }

        void FixedUpdate()
        {
            // move the transform if we're not static and there's a rigidbody.
            if( Moving && m_Rb != null )
            {
                Vector3 localPos;
                Quaternion localRot;
                Vector3 localSca;
                _Update( Time.fixedDeltaTime, out localPos, out localRot, out localSca );
                // MovePosition takes world space, so the local result is converted through the
                // parent first.
                Vector3 worldPos = _LocalPos2WorldPos( localPos );
                Quaternion worldRot = LocalToWorld( m_Tr, localRot );
                m_Tr.localScale = localSca;   // for rigidbody, we still set localScale directly, since it doesn't affect physics

                // for physics processing
                m_Rb.MovePosition( worldPos );
                m_Rb.MoveRotation( worldRot );
            }
        }

        void OnCollisionEnter( Collision c )
        {
            if( !_IsFitForCollisionProcessing(c) )
            {
                return;
            }

            // Ignore never reaches here since the filter rejects it.
            switch( m_CollideBehaviour )
            {
                case CollideBehaviour.Paused:
                    _PauseMotion();
                    break;

                case CollideBehaviour.Reverse:
                    _ReverseMotion();
                    break;
            }   // switch
        }

        void OnCollisionExit( Collision c )
        {
            if( !_IsFitForCollisionProcessing(c) )
            {
                return;
            }

            // Leaving contact resumes forward play for both Paused and Reverse, so a reversed
            // mover heads back toward the end pose.
            switch( m_CollideBehaviour )
            {
                case CollideBehaviour.Paused:
                    _PlayMotion();
                    break;

                case CollideBehaviour.Reverse:
                    _PlayMotion();
                    break;
            }   // switch
        }
        #endregion

        //
        // --------------------
        //

        #region overriding base class

        public override void OnSignal( bool v, BaseSignaler s )
        {
            // Activating first lets the object receive frames again so the motion set below can
            // actually run.
            if( m_AutoActiveGO )
            {
                gameObject.SetActive( true );
                // WARNING: if the GO is disabled, some funny things may happened for rigidbody related transforms.
                //  for example, a "translation but with a static rigidbody" object, if its go become disabled, it cannot
                //  register to physics system, so when it re-enabled, it will just not move, but still exists in original
                //  place... so if necessary, call this method before motion started.
            }

            if( v ) 
            { 
                _PlayMotion();
            }
            else
            {
                // Ignore falls through the switch, leaving motion unchanged.
                switch( m_NegSigBehaviour )
                {
                    case NegSigBehaviour.Paused:
                        _PauseMotion();
                        break;

                    case NegSigBehaviour.Reverse:
                        _ReverseMotion();
                        break;
                }   // switch
            }
        }

        public override void OnSignal( BaseSignaler s )
        {
            if( m_AutoActiveGO )
            {
                gameObject.SetActive( true );
            }

            _PlayMotion();
        }
        #endregion overriding base class

        //
        // ---- MISC ----
        //

        #region misc

        // if tr is the transform, convert rotation to world space
        public static Quaternion LocalToWorld( Transform tr, Quaternion localQ )
        {
            // Removing the object's own local rotation from its world rotation leaves the parent's
            // world rotation, which is then applied to the new local rotation.
            Quaternion t = tr.rotation * Quaternion.Inverse(tr.localRotation);
            return t * localQ;
        }   // static function

        void _PauseMotion()
        {
            m_CurState = CurState.NotPlay;
        }

        void _ReverseMotion()
        {
            m_CurState = CurState.PlayReverse;
        }

        void _PlayMotion()
        {
            m_CurState = CurState.Play;
        }

        bool _IsFitForCollisionProcessing( Collision c )
        {
            // doing nothing when just ignore collision event.
            if( m_CollideBehaviour == CollideBehaviour.Ignore )
            {
                return false;
            }

            // check if the other Collider is excluded.
            Collider other = c.collider;
            if( (m_IgnoreCollideLayerMask & (1 << other.gameObject.layer)) != 0 || m_IgnoreColliders.Contains(other) )
            {
                return false;
            }

            return true;
        }

        SubscribeSlot.RES _OnResetPlayer( EvtArg e )
        {
            // Stop is applied before rewinding; a reset with only ResetCurTime keeps moving from
            // the start.
            if( (m_ResetMode & ResetMode.StopMove) != 0 )
            {
                _PauseMotion();
            }

            if( (m_ResetMode & ResetMode.ResetCurTime) != 0 )
            {
                CurTime = 0.0f;
            }

            return SubscribeSlot.RES.DONE;
        }   // event handler function

        /// <summary>
        /// Update the internal information.
        /// </summary>
        /// <returns>The transform data in local space.</returns>
        /// <param name="deltaTime">Delta time.</param>
        void _Update( float deltaTime, out Vector3 localPos, out Quaternion localRot, out Vector3 localSca )
        {
            XformData st = m_startXformData;
            if( m_CurState == CurState.PlayReverse )
            {
                // Reverse runs time backwards, scaled by the reverse speed; for example 0.02 s at
                // coefficient 2 gives -0.04 s.
                deltaTime = -deltaTime * m_ReverseMoveSpdCoef;
            }

            // hold the boundary.
            m_CurTime = Mathf.Clamp( m_CurTime + deltaTime, 0.0f, m_TotalTime );

            // made state change
            if( ((m_CurState == CurState.Play && m_CurTime >= m_TotalTime) || 
                    m_CurState == CurState.PlayReverse && m_CurTime <= 0.0f) )
            {
                switch( m_WrapMode )
                {
                    case WrapMode.OneTime:
                        _PauseMotion();
                        break;

                    case WrapMode.Loop:
                            // A forward loop that reached the end restarts at 0; a reverse loop
                            // that reached 0 jumps to the end.
                            m_CurTime = m_CurTime > 0.0f ? 
                                                0.0f : 
                                                m_TotalTime;
                        break;

                    case WrapMode.PingPong:
                        // Ping-pong only flips direction; time stays at the boundary it hit.
                        m_CurState = m_CurState == CurState.Play ? 
                                                    CurState.PlayReverse : 
                                                    CurState.Play;
                        break;

                    default:
                        Dbg.CLogErr( this, "SR_TransformMover: unexpected WrapMode: {0}", m_WrapMode );
                        break;
                }   // switch
            }

            // lerp the new pos, rot & scale
            float percent = m_CurTime / m_TotalTime;
            if( m_UseCurve )
            {
                // The curve output is not clamped, so values outside 0..1 push the pose past
                // either end.
                percent = m_SpdCurve.Evaluate( percent );
            }
            localPos = Vector3.Lerp( st.pos, m_XformData.pos, percent );
            localRot = Quaternion.Slerp( st.rot, m_XformData.rot, percent );
            localSca = Vector3.Lerp( st.scale, m_XformData.scale, percent );
        }

        Vector3 _LocalPos2WorldPos( Vector3 localPos )
        {
            if( m_Tr.parent != null )
            {
                return m_Tr.parent.TransformPoint(localPos);
            }
            else
            {
                // With no parent, local space is world space.
                return localPos;
            }
        }
        #endregion misc
	}
}   // namespace OBDEZA
