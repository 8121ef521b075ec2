/*
 * Holds one lazily created process-wide EventSet. Instance and EnsureInstance both create it on
 * first use, and EnsureInstance does so without returning it. Nothing here resets it once it
 * exists.
 */
using UnityEngine;

public class GlobalEventSet
{
    static EventSet sm_evtSet = null;

    public static EventSet Instance 
    {
        get
        {
            if ( sm_evtSet == null )
            {
                Dbg.Log("GlobalEventSet.Instance");
                sm_evtSet = new EventSet();
            }

            return sm_evtSet;
        }
    }

    public static void EnsureInstance()
    {
        if ( sm_evtSet == null )
        {
            Dbg.Log("GlobalEventSet.EnsureInstance");
            sm_evtSet = new EventSet();
        }
    }
}
