using System.Collections.Generic;

/// <summary>
/// Keeps despawned objects for the next Spawn; the IRecyclable hooks run on both ways.
/// </summary>
public class ObjectPool<T> where T : class, new()
{
    readonly string m_name;
    readonly Stack<T> m_free = new Stack<T>();

    public ObjectPool(string name)
    {
        m_name = name;
    }

    public T Spawn()
    {
        T obj = m_free.Count > 0 ? m_free.Pop() : new T();
        var r = obj as OBDEZA.IRecyclable;
        if (r != null)
            r.OnSpawn();
        return obj;
    }

    public void Despawn(T obj)
    {
        var r = obj as OBDEZA.IRecyclable;
        if (r != null)
            r.OnDespawn();
        m_free.Push(obj);
    }

    public override string ToString()
    {
        return m_name;
    }
}
