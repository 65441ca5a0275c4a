using UnityEngine;

/// <summary>
/// Hands out every item once, in random order, before any item repeats.
/// </summary>
public class ShuffleBag<T>
{
    T[] m_Items;
    int m_Remaining;

    public ShuffleBag(T[] lItems)
    {
        m_Items = lItems == null ? new T[0] : (T[])lItems.Clone();
    }

    public T Next()
    {
        if (m_Items.Length == 0)
        {
            return default(T);
        }
        if (m_Remaining == 0)
        {
            m_Remaining = m_Items.Length;
        }
        // The drawn item is swapped behind the remaining range, so it waits until the bag refills.
        int lIndex = Random.Range(0, m_Remaining);
        T lItem = m_Items[lIndex];
        m_Remaining--;
        m_Items[lIndex] = m_Items[m_Remaining];
        m_Items[m_Remaining] = lItem;
        return lItem;
    }
}
