using UnityEngine;
using UnityEngine.SceneManagement;

namespace OBDEZA
{
    /// <summary>
    /// Level loading by name or build index, through the SceneManager.
    /// </summary>
    public static class Levels
    {
        public static void LoadLevel(string lvName) { SceneManager.LoadScene(lvName); }
        public static void LoadLevel(int lvIdx) { SceneManager.LoadScene(lvIdx); }

        public static AsyncOperation LoadLevelAsync(string lvName) { return SceneManager.LoadSceneAsync(lvName); }
        public static AsyncOperation LoadLevelAsync(int lvIdx) { return SceneManager.LoadSceneAsync(lvIdx); }

        public static AsyncOperation LoadLevelAdditiveAsync(string lvName) { return SceneManager.LoadSceneAsync(lvName, LoadSceneMode.Additive); }
        public static AsyncOperation LoadLevelAdditiveAsync(int lvIdx) { return SceneManager.LoadSceneAsync(lvIdx, LoadSceneMode.Additive); }

        public static int activeLevel { get { return SceneManager.GetActiveScene().buildIndex; } }
        public static int levelCount { get { return SceneManager.sceneCountInBuildSettings; } }
        public static string activeLevelName { get { return SceneManager.GetActiveScene().name; } }
    }
}
