using System.Collections.Generic;
using UnityEngine;
using OBDEZA.Scene;

namespace OBDEZA
{
    /// <summary>
    /// Spawns prefab instances from the pools PoolMgr holds, one per prefab. A despawned instance is
    /// deactivated and kept for the next spawn of the same prefab.
    /// </summary>
    public static class PrefabPool
    {
        public static GameObject SpawnPrefab(GameObject prefab, SpawnData sd)
        {
            Stack<GameObject> pool = NonBehaviourSingleton<PoolMgr>.Instance.GetPool(prefab);
            GameObject go = null;
            // instances destroyed along with their scene are dropped here
            while (go == null && pool.Count > 0)
            {
                go = pool.Pop();
            }

            PoolTicket ticket;
            if (go == null)
            {
                go = Object.Instantiate(prefab);
                ticket = go.transform.ForceGetComponent<PoolTicket>();
                ticket.m_Prefab = prefab;
            }
            else
            {
                ticket = go.GetComponent<PoolTicket>();
            }
            ticket.m_InPool = false;

            if (sd.HasPos())
                go.transform.position = sd.pos;
            if (sd.HasRot())
                go.transform.rotation = sd.rot;

            go.SetActive(true);
            go.SendMessage("OnSpawn");
            return go;
        }

        /// <summary>
        /// An object that did not come from a pool is destroyed.
        /// </summary>
        public static void DespawnPrefab(GameObject go)
        {
            PoolTicket ticket = go.GetComponent<PoolTicket>();
            if (ticket == null || ticket.m_Prefab == null)
            {
                Object.Destroy(go);
                return;
            }
            if (ticket.m_InPool)
                return;

            ticket.m_InPool = true;
            go.SetActive(false);
            NonBehaviourSingleton<PoolMgr>.Instance.GetPool(ticket.m_Prefab).Push(go);
        }

        public static void DestroyPools()
        {
            NonBehaviourSingleton<PoolMgr>.Instance.DestroyAll();
        }
    }

    /// <summary>
    /// Marks an instance with the prefab whose pool it goes back to.
    /// </summary>
    public class PoolTicket : MonoBehaviour
    {
        // not serialized, so a copy made by Instantiate belongs to no pool until one claims it
        internal GameObject m_Prefab;
        internal bool m_InPool;

        public void Despawn()
        {
            PrefabPool.DespawnPrefab(gameObject);
        }
    }
}

namespace OBDEZA.Scene
{
    public class PoolMgr : NonBehaviourSingleton<PoolMgr>
    {
        Dictionary<GameObject, Stack<GameObject>> m_pools = new Dictionary<GameObject, Stack<GameObject>>();

        public Stack<GameObject> GetPool(GameObject prefab)
        {
            Stack<GameObject> pool;
            if (!m_pools.TryGetValue(prefab, out pool))
            {
                pool = new Stack<GameObject>();
                m_pools.Add(prefab, pool);
            }
            return pool;
        }

        public void DestroyAll()
        {
            foreach (var kvp in m_pools)
            {
                foreach (var go in kvp.Value)
                {
                    if (go != null)
                        Object.Destroy(go);
                }
            }
            m_pools.Clear();
        }
    }
}
