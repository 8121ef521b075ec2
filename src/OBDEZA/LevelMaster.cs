/*
 * Singleton that moves between scenes. LoadLevel starts a coroutine that fades out, waits for the
 * fader to reach its target, loads the scene asynchronously, fades back in and then raises
 * evtLevelWasLoaded. LoadLevelDirect skips the fade and the event. LoadNextLevel wraps from the
 * last index back to index 0. A nested info class remembers whether an additive load was set by
 * name or by index, and the last setter called wins.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace OBDEZA
{
    public class LevelMaster : Singleton<LevelMaster>
    {
        #region CB
        // declare the delegate
        public delegate void CB_LevelWasLoaded();
        /// <summary>
        /// Raised by NotifyLevelWasLoaded, which both load coroutines call after the scene load and
        /// FadeIn.
        /// </summary>
        public static event CB_LevelWasLoaded evtLevelWasLoaded;
        #endregion
        
        
        public override void Init()
        {
            base.Init();
        }

        public string activeSceneName
        {
            get { return SceneManager.GetActiveScene().name; }
        }

        #region
        private LoadLevelAdditiveInfo m_loadAdditiveInfo = new LoadLevelAdditiveInfo();
        public class LoadLevelAdditiveInfo
        {
            private string m_lvName;
            private int m_lvIdx;

            public enum LoadBy
            {
                LvName,
                LvIdx,
                NONE,
            };

            /// <summary>
            /// Starts as NONE, so AsyncAdditiveLoad logs an error and returns null until lvName or
            /// lvIdx has been set.
            /// </summary>
            private LoadBy m_loadBy = LoadBy.NONE;

            public LoadBy loadBy
            {
                get
                {
                    return m_loadBy;
                }
            }

            public string lvName
            {
                get
                {
                    return m_lvName;
                }
                set
                {
                    m_lvName = value;
                    m_loadBy = LoadBy.LvName;
                }
            }

            public int lvIdx
            {
                get
                {
                    return m_lvIdx;
                }
                set 
                {
                    m_lvIdx = value;
                    m_loadBy = LoadBy.LvIdx;
                }
            }

            /// <summary>
            /// Loads additively by whichever of name or index was set last; for example, setting
            /// lvName and then lvIdx loads by index.
            /// </summary>
            public AsyncOperation AsyncAdditiveLoad()
            {
                if (m_loadBy == LoadBy.LvIdx)
                {
                    return OBDEZA.Levels.LoadLevelAdditiveAsync(m_lvIdx);
                }
                else if (m_loadBy == LoadBy.LvName)
                {
                    return OBDEZA.Levels.LoadLevelAdditiveAsync(m_lvName);
                }
                else
                {
                    Dbg.LogErr("LoadLevelInfo.AsyncAdditiveLoad: unexpected loadBy: {0}",
                        m_loadBy);
                    return null;
                }
            }
        }

        public void NotifyLevelWasLoaded()
        {
            // The null check is needed because invoking an event with no subscribers would throw.
            if (evtLevelWasLoaded != null)
                evtLevelWasLoaded();
        }
        #endregion
    
        #region load level
        public void LoadLevel(string lvName)
        {
            StartCoroutine(_JOB_DoLoadLevel(lvName));
        }

        public void LoadLevel(int levelIdx)
        {
            Dbg.Assert( levelIdx < Levels.levelCount, 
                "MainCtrl.LoadLevel: levelIdx ({0}) beyond cound ({1})",
                levelIdx, Levels.levelCount );
            StartCoroutine(_JOB_DoLoadLevel(levelIdx));
        }

        /// <summary>
        /// Loads at once, with no fade, no coroutine and no evtLevelWasLoaded.
        /// </summary>
        public void LoadLevelDirect(string lvName)
        {
            OBDEZA.Levels.LoadLevel(lvName);
        }

        public void LoadLevelDirect(int levelIdx)
        {
            OBDEZA.Levels.LoadLevel(levelIdx);
        }

        public void LoadNextLevel()
        {
            int curLvIdx = OBDEZA.Levels.activeLevel;
            int lvCount = OBDEZA.Levels.levelCount;
            // Wraps around: with 5 levels and active index 4, (4+1)%5 = 0 loads the first level.
            int nextLvIdx = (curLvIdx + 1) % lvCount;
            Dbg.Log("MainCtrl.LoadNextLevel: {0}", nextLvIdx);
            LoadLevel(nextLvIdx);
        }


        private AsyncOperation _ExecAdditiveLoadingLevel()
        {
            return m_loadAdditiveInfo.AsyncAdditiveLoad();
        }

        private IEnumerator _JOB_DoLoadLevel(string lvName)
        {
            Fader.FadeOut();

            // Polls once per frame until the fade-out completes, so the scene swaps while the
            // screen is fully faded.
            while (!Fader.IsReachTarget())
            {
                yield return 0;
            }

            int startFrame = Time.frameCount;
            // Yielding the AsyncOperation suspends the coroutine until the load completes; the log
            // then reports how many frames it took.
            yield return OBDEZA.Levels.LoadLevelAsync(lvName);
            Dbg.Log( "LevelMaster: asyncload Done: {0}", Time.frameCount - startFrame);

            Fader.FadeIn();

            // Listeners are notified only after the scene load has finished.
            NotifyLevelWasLoaded();
        }

        private IEnumerator _JOB_DoLoadLevel(int lvIdx)
        {
            Fader.FadeOut();

            while (!Fader.IsReachTarget())
            {
                yield return 0;
            }

            yield return OBDEZA.Levels.LoadLevelAsync(lvIdx);
            // Unlike the name overload, this logs the absolute frame count, not the number of
            // frames the load took.
            Dbg.Log( "LevelMaster: asyncload Done: {0}", Time.frameCount);

            Fader.FadeIn();

            NotifyLevelWasLoaded();
        }

        #endregion
    }
}
