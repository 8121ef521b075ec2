/*
 * Equality comparer for RuntimeTypeHandle keys that forwards to the handle's own Equals and
 * GetHashCode, with one lazily created shared instance.
 */
using UnityEngine;
using System.Collections.Generic;

namespace OBDEZA
{
    public class RuntimeTypeHandleComp : EqualityComparer<System.RuntimeTypeHandle> 
    {
        private static RuntimeTypeHandleComp sm_Instance;
        public RuntimeTypeHandleComp() 
        { 
        }

        public static RuntimeTypeHandleComp Instance
        {
            get {
                // Created lazily with no locking; the public constructor still allows other
                // instances.
                if (null == sm_Instance)
                    sm_Instance = new RuntimeTypeHandleComp();
                return sm_Instance;
            }
        }

        public override bool Equals(System.RuntimeTypeHandle x, System.RuntimeTypeHandle y)
        {
            return x.Equals(y);
        }
        public override int GetHashCode(System.RuntimeTypeHandle obj)
        {
            return obj.GetHashCode();
        }
    }
}
