using System.Collections.Generic;

namespace OBDEZA
{
    /// <summary>
    /// One pool of reusable objects per runtime type, keyed by type handle.
    /// </summary>
    public static class Mem
    {
        static readonly Dictionary<System.RuntimeTypeHandle, Stack<object>> sm_pools =
            new Dictionary<System.RuntimeTypeHandle, Stack<object>>(RuntimeTypeHandleComp.Instance);

        public static T New<T>() where T : class, new()
        {
            var pool = _GetPool(typeof(T).TypeHandle);
            T obj = pool.Count > 0 ? (T)pool.Pop() : new T();
            var r = obj as IRecyclable;
            if (r != null)
                r.OnSpawn();
            return obj;
        }

        public static void Del<T>(T obj) where T : class
        {
            DelV(obj);
        }

        /// <summary>
        /// Gives obj back to the pool of its own runtime type, whatever the static type.
        /// </summary>
        public static void DelV(object obj)
        {
            var r = obj as IRecyclable;
            if (r != null)
                r.OnDespawn();
            _GetPool(obj.GetType().TypeHandle).Push(obj);
        }

        static Stack<object> _GetPool(System.RuntimeTypeHandle h)
        {
            Stack<object> pool;
            if (!sm_pools.TryGetValue(h, out pool))
            {
                pool = new Stack<object>();
                sm_pools.Add(h, pool);
            }
            return pool;
        }
    }
}
