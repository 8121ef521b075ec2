/*
 * Plays m_Clip on this object's Animation component on a signal, and stops it on a false bool
 * signal. The clip is registered under its own name in Start, or in OnSignal if that runs first,
 * because Play and Stop find it by that name.
 */
using UnityEngine;

namespace OBDEZA
{
	public class SR_AnimClip : BaseReceiver 
	{
        public AnimationClip   m_Clip;
        Animation m_Anim;

        void Start()
        {
            m_Anim = GetComponent<Animation>();
            Dbg.Assert( m_Anim != null, "SR_AnimClip.Start: animation component not present: {0}", name );
            Dbg.Assert( null != m_Clip, "SR_AnimClip.Start: anim clip is null: {0}", name );
            _PrepareClip();
        }
        
        /// <summary>
        /// A true value plays the clip like a plain signal does; false calls Stop only while the
        /// clip is playing.
        /// </summary>
        public override void OnSignal( bool v, BaseSignaler s )
        {
            if( v )
            {
                OnSignal( s );
            }
            else
            {
                // Before Start nothing plays, so there is nothing to stop.
                if( m_Anim != null && m_Anim.IsPlaying(m_Clip.name) )
                {
                    m_Anim.Stop( m_Clip.name );
                }
            }
        }

        public override void 
        OnSignal( BaseSignaler s )
        {
            if( m_Anim == null )
            {
                m_Anim = GetComponent<Animation>();
                Dbg.CAssert( this, m_Anim != null, "SR_AnimClip.OnSignal: animation component not found" );
                _PrepareClip();
            }

            m_Anim.Play( m_Clip.name );
        }

        void _PrepareClip()
        {
            // Looking the clip up by name leaves one already registered under m_Clip.name in place
            // instead of adding it again.
            if( m_Anim.GetClip(m_Clip.name) == null )
            {
                m_Anim.AddClip( m_Clip, m_Clip.name );
            }
        }
	}
}   // namespace OBDEZA
