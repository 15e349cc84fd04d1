// Replacement of NGUI's BetterList<T>: a growable list with a size, as SkinedTrail uses it.
using System.Collections.Generic;

public class BetterList<T>
{
    List<T> m_items = new List<T>();

    public int size
    {
        get { return m_items.Count; }
    }

    public T this[int i]
    {
        get { return m_items[i]; }
        set { m_items[i] = value; }
    }

    public void Add(T item)
    {
        m_items.Add(item);
    }

    public void Insert(int index, T item)
    {
        m_items.Insert(index, item);
    }

    public void RemoveRange(int index, int count)
    {
        m_items.RemoveRange(index, count);
    }

    public void Clear()
    {
        m_items.Clear();
    }

    public T[] ToArray()
    {
        return m_items.ToArray();
    }
}
