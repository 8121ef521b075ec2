/*
 * Keeps items sorted by an IComparer in a skip list whose nodes come from a static pool shared by
 * all lists of the same T. Add, CheckedAdd and ForceAdd pick a random level, then walk down from
 * the top level to find the predecessor at each level and splice the new node in at every level up
 * to the chosen one. CheckedAdd and ForceAdd use the shared Reverter to undo partial splices when
 * an equal item turns up. Lists come from Acquire and go to OBDEZA.Mem.Del on Release, and
 * OnDespawn clears them. m_Version changes on each edit so Enumerator can detect changes during a
 * loop.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public class SkipList<T> : OBDEZA.IRecyclable
{
    /// <summary>
    /// The node pool and Reverter are static, so only the first constructor for a given T creates
    /// them and later lists reuse them. The head is a sentinel whose payload is never compared.
    /// </summary>
    public SkipList() {
        if( ms_NodePool == null) {
            ms_NodePool = new ObjectPool<_Node>( "SkipListNodePool");
        }
        if( ms_Reverter == null) {
            ms_Reverter = new Reverter( this);
        }
        m_Head = _Node.Acquire( default( T));
        m_MaxLv = 1;
        ms_Rnd.SetSeedFromSystemTime();
    }

    /// <summary>
    /// The comparer defines the order of the stored nodes, so changing it while items exist would
    /// break the sorted links; the assert guards that.
    /// </summary>
    public IComparer<T> Comparer {
        private get { return m_Comp; }
        set {
            Dbg.Assert( m_Count == 0, "SkipList.Comparer.set: the container is not empty!");
            m_Comp = value;
        }
    }

    public void Clear() {
        // Level 0 links every node, so walking it releases each node exactly once. The head's
        // pointers are cleared afterwards because upper levels still point at released nodes.
        _Node curNode = m_Head.nextArr[0];
        while( curNode != null) {
            _Node next = curNode;
            curNode = next.nextArr[0];

            next.Release( m_TReleaseFunc);
        }
        m_Head.ClearPtr();
        m_Count = 0;
        m_MaxLv = 1;
        ++m_Version;
    }

    public void Add( T payload) {
        int currMaxLv = m_MaxLv;
        // _RandLevel may raise m_MaxLv, but the walk starts from the level saved before the call;
        // the returned level never goes above that saved value, so each level spliced is one the
        // walk visits.
        int newLv = _RandLevel();

        _Node newNode = _Node.Acquire( payload);
        _Node curPtr = m_Head;

        for( int lv=currMaxLv; lv >= 0; --lv) {
            while( curPtr.nextArr[lv] != null) {
                _Node next = curPtr.nextArr[lv];
                var compRlt = m_Comp.Compare( payload, next.payload);

                // The walk stops only when the next item is strictly greater, so it passes equal
                // items and a duplicate is inserted after all equal ones.
                if( compRlt < 0) {
                    break;
                }
                curPtr = next;
            }

            // The search descends through all levels, but the node is linked only at levels 0 to
            // newLv, just after curPtr, the last node not greater than it at that level.
            if( lv <= newLv) {
                newNode.nextArr[lv] = curPtr.nextArr[lv];
                curPtr.nextArr[lv] = newNode;
            }
        }

        ++m_Count;
        ++m_Version;
    }

    public void CheckedAdd( T payload) {
        int currMaxLv = m_MaxLv;
        int newLv = _RandLevel();

        _Node newNode = _Node.Acquire( payload);
        _Node curPtr = m_Head;

        // Clears the notes from an earlier insertion; the Reverter is shared, so an insertion must
        // finish or revert before another begins.
        ms_Reverter.Begin();
        for( int lv=currMaxLv; lv >= 0; --lv) {
            while( curPtr.nextArr[lv] != null) {
                _Node next = curPtr.nextArr[lv];
                var compRlt = m_Comp.Compare( payload, next.payload);

                // An equal item may turn up only at a lower level after the node is already linked
                // at higher ones, so those links must be undone, not just dropped.
                if( compRlt == 0) {
                    Dbg.LogErr( "SkipList.CheckedAdd: there is already an element same as payload: {0}", payload);
                    // Unlinks the partial splices and returns the unused node to the pool, leaving
                    // Count and Version unchanged.
                    ms_Reverter.RevertAll( newNode);

                    return;
                }

                if( compRlt < 0) {
                    break;
                }
                curPtr = next;
            }

            if( lv <= newLv) {
                // Records the predecessor at this level before splicing so RevertAll can restore
                // its old next pointer.
                ms_Reverter.TakeNote( lv, curPtr);

                newNode.nextArr[lv] = curPtr.nextArr[lv];
                curPtr.nextArr[lv] = newNode;
            }
        }

        ++m_Count;
        ++m_Version;
    }

    public void ForceAdd( T payload) {
        int currMaxLv = m_MaxLv;
        int newLv = _RandLevel();

        _Node newNode = _Node.Acquire( payload);
        _Node curPtr = m_Head;

        ms_Reverter.Begin();
        for( int lv=currMaxLv; lv >= 0; --lv) {
            while( curPtr.nextArr[lv] != null) {
                _Node next = curPtr.nextArr[lv];
                var compRlt = m_Comp.Compare( payload, next.payload);

                // On a match the new node is undone and the existing node just receives the new
                // payload; the old payload is not passed to the release function, and Count stays
                // the same.
                if( compRlt == 0) {
                    ms_Reverter.RevertAll( newNode);
                    next.payload = payload;

                    return;
                }

                if( compRlt < 0) {
                    break;
                }
                curPtr = next;
            }

            if( lv <= newLv) {
                ms_Reverter.TakeNote( lv, curPtr);

                newNode.nextArr[lv] = curPtr.nextArr[lv];
                curPtr.nextArr[lv] = newNode;
            }
        }

        ++m_Count;
        ++m_Version;
    }

    public bool Remove( T payload) {
        bool success = false;
        _Node prevPtr = m_Head;
        _Node delPtr = null;

        // At each level the first equal node is unlinked from its predecessor and the search drops
        // a level, reusing prevPtr as the start of the lower-level walk.
        for( int lv=m_MaxLv; lv >= 0; --lv) {
            while( prevPtr.nextArr[lv] != null)
            {
                _Node next = prevPtr.nextArr[lv];
                var compRlt = m_Comp.Compare( payload, next.payload);

                if( compRlt == 0) {
                    delPtr = next;
                    
                    prevPtr.nextArr[lv] = delPtr.nextArr[lv];
                    delPtr.nextArr[lv] = null;
                    success = true;
                    break;
                }

                if( compRlt < 0) {
                    break;
                }

                prevPtr = next;
            }
        }

        // The node goes back to the pool only after it is unlinked from every level; the release
        // function, if set, sees its payload first.
        if( success) {
            delPtr.Release( m_TReleaseFunc);

            ++m_Version;
            --m_Count;
        }

        return success;
    }

    public bool Contains( T payload) {
        return Find( payload) != null;
    }

    /// <summary>
    /// Returns the node itself, not the payload, so callers can read or replace node.payload in
    /// place; a search that finds no equal item returns null.
    /// </summary>
    public _Node Find( T payload) {
        _Node curPtr = m_Head;

        for( int lv=m_MaxLv; lv >= 0; --lv) {
            while( curPtr.nextArr[lv] != null)
            {
                _Node next = curPtr.nextArr[lv];
                var compRlt = m_Comp.Compare( payload, next.payload);

                if( compRlt == 0) {
                    return next;
                }

                if( compRlt < 0) {
                    break;
                }

                curPtr = next;
            }
        }

        return null;
    }

    /// <summary>
    /// A struct enumerator lets foreach run without an allocation on the heap.
    /// </summary>
    public Enumerator GetEnumerator() {
        return new Enumerator( this);
    }

    public static SkipList<T> Acquire() {
        return Acquire( null, null);
    }

    public static SkipList<T> Acquire( IComparer<T> comp) {
        return Acquire( comp, null);
    }

    /// <summary>
    /// The list comes from OBDEZA.Mem.New; a null comparer falls back to Comparer&lt;T&gt;.Default,
    /// and releaseFunc, if given, runs for each payload whose node is released.
    /// </summary>
    public static SkipList<T> Acquire( IComparer<T> comp, Action<T> releaseFunc) {
        var rlt = OBDEZA.Mem.New<SkipList<T>>();

        if( comp != null) {
            rlt.m_Comp = comp;
        } else {
            rlt.m_Comp = Comparer<T>.Default;
        }
        rlt.m_TReleaseFunc = releaseFunc;

        return rlt;
    }

    public void Release() {
        OBDEZA.Mem.Del(this);
    }

    //! IRecyclable
    public void OnSpawn() {
    }

    /// <summary>
    /// Clears the list and resets the version so a list taken from the pool again starts empty.
    /// </summary>
    public void OnDespawn() {
        Clear();
        m_Version = 0;
    }

    public int Count { get { return m_Count; } }
    public int Level { get { return m_MaxLv; } }
    
    /// <summary>
    /// The level comes from OBDEZA.Misc.CountZeroOnRight of a random uint. Any result at or above
    /// the current maximum is capped to it, and the maximum then rises by one up to MAXLV: with
    /// m_MaxLv 1 a result of 3 returns 1 and m_MaxLv becomes 2.
    /// </summary>
    int _RandLevel() {
        uint rndNum = ms_Rnd.GetUint();
        int lv = OBDEZA.Misc.CountZeroOnRight( rndNum);

        if( lv >= m_MaxLv) {
            lv = m_MaxLv;

            m_MaxLv = Math.Min( MAXLV, m_MaxLv + 1);
        }

        return lv;
    }

    public class _Node : OBDEZA.IRecyclable
    {
        public T payload;
        /// <summary>
        /// MAXLV+1 entries give a pointer for each level from 0 to 16.
        /// </summary>
        public _Node[] nextArr = new _Node[MAXLV+1];

        public _Node( ) { }

        public static _Node Acquire( T payload) {
            var rlt = ms_NodePool.Spawn();
            rlt.payload = payload;

            return rlt;
        }

        /// <summary>
        /// The release function sees the payload before OnDespawn on the pool's side can reset it.
        /// </summary>
        public void Release( Action<T> releaseFunc) {
            if( releaseFunc != null) {
                releaseFunc( payload);
            }
            ms_NodePool.Despawn( this);
        }

        public void ClearPtr() {
            for( int i=0; i< nextArr.Length; ++i) {
                nextArr[i] = null;
            }
        }

        public void OnSpawn() {
        }
        /// <summary>
        /// Dropping the payload and all pointers means a pooled node keeps no other nodes or items
        /// reachable.
        /// </summary>
        public void OnDespawn() {
            payload = default( T);
            ClearPtr();
        }
    }

    public struct Enumerator
    {
        public Enumerator( SkipList<T> cont) {
            m_Cont = cont;
            // Starting at the head sentinel means the first MoveNext moves to the first real item,
            // so Current is valid only after MoveNext returns true.
            m_CurNode = cont.m_Head;
            m_CachedVer = cont.m_Version;
        }

        public bool MoveNext() {
            // Every Add, Remove or Clear bumps m_Version, so a version that differs from the
            // cached one means the list changed during the loop.
            Dbg.Assert( m_CachedVer == m_Cont.m_Version, "SkipList.Enumerator: the container is changed during loop: {0}", m_Cont);
            m_CurNode = m_CurNode.nextArr[0];

            return m_CurNode != null;
        }

        public T Current { get { return m_CurNode.payload; } }

        SkipList<T> m_Cont;
        _Node m_CurNode;
        int m_CachedVer;
    }

    /// <summary>
    /// Stores the predecessor used at each level during one insertion so that a node already
    /// spliced in at some levels can be unlinked again.
    /// </summary>
    public class Reverter
    {
        public Reverter( SkipList<T> owner) { m_owner = owner; }

        public void TakeNote( int lv, _Node prev) {
            m_Prevs[lv] = prev;

            // Levels are noted from the top down, so the first note of an insertion, found while
            // m_startLv still holds the MAXLV marker, is the highest spliced level.
            if( m_startLv == MAXLV) {
                m_startLv = lv;
            }
        }

        public void RevertAll( _Node newNode) {
            for( int lv=m_startLv; lv >= 0; --lv) {
                _Node prev = m_Prevs[lv];
                // Noted levels form a run from m_startLv downward, so the first null entry marks
                // where splicing stopped and nothing below it needs undoing.
                if( prev == null) {
                    break;
                }

                prev.nextArr[lv] = newNode.nextArr[lv];
                newNode.nextArr[lv] = null;
            }

            // After unlinking, the unused node goes back to the pool through the owner's release
            // function.
            newNode.Release( m_owner.m_TReleaseFunc);
        }

        public void Begin() {
            for( var i=0; i< m_Prevs.Length; ++i) {
                m_Prevs[i] = null;
            }
            m_startLv = MAXLV;
        }

        _Node[] m_Prevs = new _Node[MAXLV+1];
        int m_startLv = MAXLV;
        SkipList<T> m_owner;
    }

    const int MAXLV = 16;

    IComparer<T> m_Comp;

    _Node m_Head;

    int m_Count;

    Action<T> m_TReleaseFunc;
    /// <summary>
    /// Raised by every change that alters membership; the enumerator compares it against its copy.
    /// </summary>
    int m_Version;
    int m_MaxLv;

    /// <summary>
    /// Static fields exist once for each closed type SkipList&lt;T&gt;, so lists of the same T
    /// share the node pool, random generator and Reverter.
    /// </summary>
    static ObjectPool<_Node> ms_NodePool = null;
    static OBDEZA.RNG ms_Rnd = new OBDEZA.RNG();
    static Reverter ms_Reverter = null;
}
