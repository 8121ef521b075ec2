/*
 * Base component for level scenes: it tags its object "SceneObjs" on Awake and forwards
 * LoadNextLevel to LevelMaster. Subclasses may override Awake, Start and ResetLevel, which are
 * empty here.
 */
namespace OBDEZA
{
    using UnityEngine;
    using UnityEngine.SceneManagement;

    [AddTag("SceneObjs")]
    public class BaseLvCtrl : MonoBehaviour
    {
        protected virtual void Awake()
        {
            Dbg.Log("BaseLvCtrl.Awake: curLevel: {0}", SceneManager.GetActiveScene().path);

            // this script runs on level only
            gameObject.tag = "SceneObjs";
        }

        protected virtual void Start()
        {
        }

        public void LoadNextLevel()
        {
            LevelMaster.Instance.LoadNextLevel();
        }

        public virtual void ResetLevel()
        {
        }
    }
}
