/*
 * Keeps a one-to-one mapping between keys and values in two dictionaries, one for each direction,
 * so a lookup works either way. Add, both Remove methods and Clear change the two dictionaries
 * together so they stay mirror images. The getters and Contains checks read only one side.
 * Enumeration goes through three small struct wrappers over the dictionaries' own enumerators.
 */
using UnityEngine;
using System.Collections.Generic;


public class Bidimap<K, V>
{
    /// <summary>
    /// m_l2r and m_r2l must always hold the same pairs, reversed; every mutating method updates
    /// both.
    /// </summary>
    Dictionary<K, V>        m_l2r = new Dictionary<K, V>();
    Dictionary<V, K>        m_r2l = new Dictionary<V, K>();


    public void Clear()
    {
        m_l2r.Clear();
        m_r2l.Clear();
    }


    public void Add(K key, V val)
    {
        // The indexer writes below would silently overwrite, so a repeated key or value would
        // leave an orphaned entry in the other dictionary; these asserts flag that case first.
        Dbg.Assert(!ContainsKey(key), "Bidimap.Add: key already in use: {0}", key);
        Dbg.Assert(!ContainsVal(val), "Bidimap.Add: val already in use: {0}", val);
        m_l2r[key] = val;
        m_r2l[val] = key;
    }


    public bool RemoveByKey(K key)
    {
        V val;
        if (m_l2r.TryGetValue(key, out val))
        {
            // The value found on the forward side is used to remove the reverse entry; the assert
            // reports if the two sides have drifted apart.
            var ret = m_r2l.Remove(val);
            Dbg.Assert(ret, "Bidimap.RemoveByKey: <{0}, {1}>, failed to find val in m_r2l", key, val);
            m_l2r.Remove(key);
            return true;
        }
        return false;
    }

    public bool RemoveByVal(V val)
    {
        K key;
        if (m_r2l.TryGetValue(val, out key))
        {
            var ret = m_l2r.Remove(key);
            Dbg.Assert(ret, "Bidimap.RemoveByVal: <{0}, {1}>, failed to find key in m_l2r", key, val);
            m_r2l.Remove(val);
            return true;
        }
        return false;
    }


    /// <summary>
    /// A missing key logs an error and returns default(V) instead of throwing, so a stored default
    /// and a missing key look the same; check ContainsKey first when that matters.
    /// </summary>
    public V GetByKey(K key)
    {
        V val;
        if (m_l2r.TryGetValue(key, out val))
        {
            return val;
        }

        Dbg.LogErr("Bidimap.GetByKey: failed to find key: {0}", key);
        return default(V);
    }

    public K GetByVal(V val)
    {
        K key;
        if (m_r2l.TryGetValue(val, out key))
        {
            return key;
        }

        Dbg.LogErr("Bidimap.GetByVal: failed to find val: {0}", val);
        return default(K);
    }


    public bool ContainsKey(K key)
    {
        return m_l2r.ContainsKey(key);
    }

    public bool ContainsVal(V val)
    {
        return m_r2l.ContainsKey(val);
    }


    // enumerator
    public KeyEnumerator GetKeyEnumerator()
    {
        return new KeyEnumerator(m_l2r);
    }

    /// <summary>
    /// Walks m_r2l and reads its keys, which are this map's values.
    /// </summary>
    public ValueEnumerator GetValEnumerator()
    {
        return  new ValueEnumerator(m_r2l);
    }

    public Enumerator GetEnumerator()
    {
        return new Enumerator(m_l2r);
    }


    /// <summary>
    /// Public MoveNext and Current let foreach iterate the map by pattern without IEnumerable; each
    /// step yields the pair from m_l2r.
    /// </summary>
    public struct Enumerator
    {
        public Enumerator(Dictionary<K, V> dict)
        {
            m_E = dict.GetEnumerator();
        }

        public bool MoveNext()
        {
            return m_E.MoveNext();
        }
        
        public KeyValuePair<K, V> Current
        {
            get { return m_E.Current; }
        }

        Dictionary<K, V>.Enumerator m_E;
    }

    public struct KeyEnumerator
    {
        public KeyEnumerator(Dictionary<K, V> dict)
        {
            m_E = dict.GetEnumerator();
        }

        public bool MoveNext()
        {
            return m_E.MoveNext();
        }
        
        public K Current
        {
            get { return m_E.Current.Key; }
        }

        Dictionary<K, V>.Enumerator m_E;
    }

    public struct ValueEnumerator
    {
        public ValueEnumerator(Dictionary<V, K> dict)
        {
            m_E = dict.GetEnumerator();
        }

        public bool MoveNext()
        {
            return m_E.MoveNext();
        }
        
        public V Current
        {
            get { return m_E.Current.Key; }
        }

        Dictionary<V, K>.Enumerator m_E;
    }

}// Bidimap
