/*
 * Marked with ScriptOrder(-101). When no object tagged GlobalScript exists, it instantiates the
 * m_PfGS prefab and gives the copy the prefab's own name, without Unity's "(Clone)" suffix.
 */
namespace OBDEZA.Giants
{
    using UnityEngine;

    [ScriptOrder(-101)]
    public class GS_Watcher : MonoBehaviour
    {
        public GameObject m_PfGS;

        void Awake()
        {
            var objs = GameObject.FindGameObjectsWithTag("GlobalScript");
            if ( objs == null || objs.Length == 0 )
            {
                Dbg.Log("instantiate GlobalScript object");
                var go = Object.Instantiate(m_PfGS);
                go.name = m_PfGS.name;
            }
        }
    }
}
