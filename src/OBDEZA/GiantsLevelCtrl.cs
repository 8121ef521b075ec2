/*
 * Level controllers: one fades the screen in, then after a configured delay asks the level master
 * to load the next level; the other only runs the base start.
 */
using UnityEngine;
using ExtMethods;

namespace OBDEZA
{
    public class OpLvCtrl : BaseLvCtrl
    {
        public float m_timeBeforeNextScene;

        protected override void Start()
        {
            Fader.FadeIn();
            this.DelayExecute(Singleton<LevelMaster>.Instance.LoadNextLevel,
                m_timeBeforeNextScene);
        }
    }

    namespace Giants
    {
        public class LoadingLvCtrl : BaseLvCtrl
        {
            protected override void Start()
            {
                base.Start();
            }
        }
    }   // namespace Giants
}   // namespace OBDEZA
