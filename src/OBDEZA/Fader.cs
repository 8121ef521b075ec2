/*
 * Full-screen fade overlay. Update moves m_curAlpha toward m_targetAlpha using unscaled time, and
 * OnGUI draws m_tex stretched over the screen, tinted with that alpha. FadeIn and FadeOut only set
 * the target (0 clears the screen, 1 covers it), so callers poll IsReachTarget to wait for a fade
 * to finish. _UpdateFadeSpd derives the speeds from the fade times and is called by Init and by
 * both time setters.
 */
namespace OBDEZA
{
    using UnityEngine;

    public class Fader : Singleton<Fader>
    {
        /// <summary>
        /// Speed used when a fade time is zero, so the fade completes in effectively one frame.
        /// </summary>
        const float MAXSPD = 100000f;

        public Texture2D m_tex;

        [Tooltip("default fade-in time")]
        [SerializeField]
        float m_defFadeInTime = 1.0f;

        [SerializeField]
        [Tooltip("default fade-out time")]
        float m_defFadeOutTime = 1.0f;

        [SerializeField]
        [Tooltip("the alpha when at start")]
        float m_startAlpha = 1.0f;

        [SerializeField] float m_targetAlpha;
        [SerializeField] float m_curAlpha;
        float m_defFadeInSpd; 
        float m_defFadeOutSpd;

        public override void Init()
        {
            Dbg.Assert(m_tex != null, "Fader.Awake: not set m_tex");
            m_targetAlpha = m_curAlpha = m_startAlpha;

            _UpdateFadeSpd();
        }

        void Update()
        {
            if ( Mathf.Approximately(m_targetAlpha, m_curAlpha) )
                return;

            // A rising alpha covers the screen (fade-out), so it uses the out speed; a falling
            // alpha uses the in speed. Unscaled time keeps fades running when timeScale is 0.
            if ( m_targetAlpha > m_curAlpha )
            {
                m_curAlpha = Mathf.MoveTowards(m_curAlpha, m_targetAlpha, Time.unscaledDeltaTime * m_defFadeOutSpd);
            }
            else
            {
                m_curAlpha = Mathf.MoveTowards(m_curAlpha, m_targetAlpha, Time.unscaledDeltaTime * m_defFadeInSpd);
            }
        }

        void OnGUI()
        {
            // Nothing is drawn while the overlay is fully transparent.
            if ( !Mathf.Approximately(m_curAlpha, 0.0f) )
            {
                Rect r = new Rect(0f, 0f, Screen.width, Screen.height);

                GUIUtil.PushGUIColor(new Color(1f, 1f, 1f, m_curAlpha));
                GUI.DrawTexture(r, m_tex, ScaleMode.StretchToFill, true);
                GUIUtil.PopGUIColor();
            }
        }

        //////////////////////////////////////////////////////////////////////////
        // static & public interface region
        //////////////////////////////////////////////////////////////////////////

        public float defFadeInTime
        {
            set 
            {
                m_defFadeInTime = value;
                _UpdateFadeSpd();
            }
            get { return m_defFadeInTime; }
        }

        public float defFadeOutTime
        {
            set
            {
                m_defFadeOutTime = value;
                _UpdateFadeSpd();
            }
            get { return m_defFadeOutTime; }
        }

        public static void FadeIn()
        {
            Fader.Instance.m_targetAlpha = 0.0f;
        }

        public static void FadeOut()
        {
            Fader.Instance.m_targetAlpha = 1.0f;
        }

        public static bool IsReachTarget()
        {
            Fader f = Fader.Instance;
            return Mathf.Approximately(f.m_curAlpha, f.m_targetAlpha);
        }

        void _UpdateFadeSpd()
        {
            // Speed is alpha per second: a 0.5 s fade time gives 2, which crosses 0..1 in 0.5 s. A
            // zero time uses MAXSPD instead of dividing by zero.
            m_defFadeInSpd = Mathf.Approximately(m_defFadeInTime, 0.0f) ? MAXSPD : 1.0f / m_defFadeInTime;
            m_defFadeOutSpd = Mathf.Approximately(m_defFadeOutTime, 0.0f) ? MAXSPD : 1.0f / m_defFadeOutTime;
        }
    }
}
