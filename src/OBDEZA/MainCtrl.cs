/*
 * Persistent top-level controller. Init creates the pool and profile managers and the global event
 * set, finds the current level's controller and keeps this object across scene loads. After each
 * level load it looks up that level's BaseLvCtrl again. Fini tears the managers down and
 * unsubscribes, and OnApplicationQuit sets a static flag that can be read without an instance.
 */
using UnityEngine;
using OBDEZA.Scene;

namespace OBDEZA
{
    [ScriptOrder(-100)]
    [AddTag("GlobalScript")]
    public class MainCtrl: Singleton<MainCtrl>
    {
        private BaseLvCtrl m_lvCtrl;

        /// <summary>
        /// Static and never reset, so it stays true once quitting has begun.
        /// </summary>
        private static bool ms_isQuitting = false;
        public static bool isQuitting { get { return ms_isQuitting; } }


        public override void Init()
        {
            // Pre
            base.Init();
            gameObject.tag = "GlobalScript";

            Dbg.Log("MainCtrl.Init");

            // service/mgr
            NonBehaviourSingleton<PoolMgr>.Create();
            NonBehaviourSingleton<ProfileMgr>.Create();
            GlobalEventSet.EnsureInstance();

            // level / level ctrl
            _FindLvCtrl();

            // cb
            LevelMaster.evtLevelWasLoaded += GenericOnLevelWasLoaded;

            // keep this object implicitly
            DontDestroyOnLoad(gameObject);
        }

        public override void Fini()
        {
            Dbg.Log("MainCtrl.Fini");
            // ProfileMgr was created after PoolMgr and is destroyed first; the prefab pools are
            // destroyed before PoolMgr itself.
            NonBehaviourSingleton<ProfileMgr>.Destroy();
            PrefabPool.DestroyPools();
            NonBehaviourSingleton<PoolMgr>.Destroy();

            LevelMaster.evtLevelWasLoaded -= GenericOnLevelWasLoaded;

            // Post
            base.Fini();
        }

        void GenericOnLevelWasLoaded()
        {
            Dbg.Log("MainCtrl.GenericLevelWasLoaded: {0}", Levels.activeLevelName);

            // find lvctrl
            _FindLvCtrl();
        }

        void Update()
        {
        }

        void OnApplicationQuit()
        {
            ms_isQuitting = true;
        }

        public BaseLvCtrl GetLvCtrl()
        {
            return m_lvCtrl;
        }


        // priv
        private void _FindLvCtrl()
        {
            // note that it's ok if level ctrl is NULL, e.g. MainMenu.unity
            var go = GameObject.FindGameObjectWithTag("SceneObjs");
            if (go != null)
            {
                // A SceneObjs object without a BaseLvCtrl also leaves m_lvCtrl null, so after a
                // load it never points at the previous level's controller.
                m_lvCtrl = go.GetComponent<BaseLvCtrl>();

                Dbg.Assert(m_lvCtrl != null, "MainCtrl._FindLvCtrl failed to find lvCtrl on: {0}", go.name);
            }
            else
            {
                m_lvCtrl = null;
                Dbg.LogWarn("no SceneObjs in level: {0}", Levels.activeLevelName);
            }
        }

    }//MainCtrl
}
