/*
 * MonoBehaviours that return their GameObject to PrefabPool once a condition holds: every listed
 * particle system has died, a timer has run out, or a predicate has turned false. Each subclass
 * records its kind in m_ReleaseType during Awake and polls its condition in Update. The shared
 * Release method despawns through the pool.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace OBDEZA
{
    public class AutoReleaseGO: MonoBehaviour
    {
        public enum ReleaseType {
            kParticleSystem,    // auto release once all particle systems have stopped
            kTimeDuration,      // auto release in a given time frame
            kPredicate,         // auto release by user-specified predicate (once predicate returns FALSE, release)

            END
        }//ReleaseType

        [SerializeField]
        protected ReleaseType       m_ReleaseType;


        public ReleaseType GetReleaseType()
        {
            return m_ReleaseType;
        }

        public void Release()
        {
            PrefabPool.DespawnPrefab(gameObject);
        }

    }//AutoReleaseGO


    // particle effect go's auto-release
    public class AutoReleaseGO_ParticleSystem: AutoReleaseGO
    {
        public List<ParticleSystem> m_AllPS = new List<ParticleSystem>();


        void Awake()
        {
            m_ReleaseType = ReleaseType.kParticleSystem;
        }

        void OnEnable()
        {
            // If nothing was assigned, the ParticleSystem on this object is used instead; playing
            // on every enable restarts the effects whenever the object is re-enabled.
            if (m_AllPS.Count == 0)
            {
                var ps = GetComponent<ParticleSystem>();
                Dbg.CAssert(this, ps != null, "AutoReleaseGO_ParticleSystem.Start: no particle system specified or present");
                m_AllPS.Add(ps);
            }

            m_AllPS.ForEach(x => x.Play(true));
        }

        void Update()
        {
            bool allStopped = true;

            // Stops at the first system that is still alive, children included; only when none are
            // alive are all of them stopped and the object released.
            for (int i=0; i<m_AllPS.Count; i++)
            {
                var ps = m_AllPS[i];
                if (ps.IsAlive(true))
                {
                    allStopped = false;
                    break;
                }
            }

            if (allStopped)
            {
                m_AllPS.ForEach(x => x.Stop(true));
                Release();
            }
        }
    }//AutoReleaseGO_ParticleSystem


    // auto-release GO under predicate
    public class AutoReleaseGO_Pred: AutoReleaseGO
    {
        private Func<bool> m_Func;

        void Awake()
        {
            m_ReleaseType = ReleaseType.kPredicate;
        }

        void Update()
        {
            // Pred must be set before the first Update. Release happens on the first frame the
            // predicate returns false.
            bool b = m_Func();
            if (!b)
            {
                Release();
            }
        }

        public Func<bool> Pred
        {
            get { return m_Func; }
            set { m_Func = value; }
        }
    }//AutoReleaseGO_Pred


    // release after a certain time duration (time-based)
    public class AutoReleaseGO_Time: AutoReleaseGO
    {
        [SerializeField]
        float m_Duration;

        float m_CurTime;


        // setter/getter
        public float Duration
        {
            get { return m_Duration; }
            set { m_Duration = value; }
        }


        void Awake()
        {
            m_ReleaseType = ReleaseType.kTimeDuration;
        }


        void OnEnable()
        {
            m_CurTime = 0.0f;
        }


        void Update()
        {
            // The check runs before deltaTime is added, so release comes on the first Update after
            // the total reaches m_Duration; a duration of 0 releases on the first Update. OnEnable
            // resets the timer.
            if (m_CurTime >= m_Duration)
            {
                Release();
            }

            // inc
            m_CurTime += Time.deltaTime;
        }

    }//AutoReleaseGO_Time

}
