using UnityEngine;

namespace OBDEZA
{
    /// <summary>
    /// The live instance of a script type; Init runs from Awake and Fini from OnDestroy.
    /// </summary>
    public class Singleton<T> : MonoBehaviour where T : Singleton<T>
    {
        static T sm_instance;

        public static T Instance
        {
            get { return sm_instance; }
        }

        void Awake()
        {
            sm_instance = (T)this;
            Init();
        }

        void OnDestroy()
        {
            Fini();
            if (sm_instance == this)
                sm_instance = null;
        }

        public virtual void Init()
        {
        }

        public virtual void Fini()
        {
        }
    }

    /// <summary>
    /// A plain-class singleton that lives from Create to Destroy.
    /// </summary>
    public class NonBehaviourSingleton<T> where T : NonBehaviourSingleton<T>, new()
    {
        static T sm_instance;

        public static T Instance
        {
            get { return sm_instance; }
        }

        public static void Create()
        {
            if (sm_instance != null)
                return;
            sm_instance = new T();
            sm_instance.Init();
        }

        public static void Destroy()
        {
            if (sm_instance == null)
                return;
            sm_instance.Fini();
            sm_instance = null;
        }

        public virtual void Init()
        {
        }

        public virtual void Fini()
        {
        }
    }
}
