using System;
using System.Collections.Generic;

// A collection that provides element access in constant time while also obeying the size
// limit. It discards the least recently accessed entry when a new one is added whilst respecting
// the size limit.
public struct CompendiumCache<IndexType, EntryType> : IDisposable
    where IndexType : class
    where EntryType : IDisposable
{
    public CompendiumCache(int _iCacheSize)
    {
        m_iCacheSize = _iCacheSize;
        m_doEntries = new Dictionary<IndexType, EntryType>(_iCacheSize);
        m_aoAccessOrderedIndices = new IndexType[_iCacheSize];
    }
    public bool tryGet(IndexType _oIndex, out EntryType _oEntry)
    {
        bool bHasValue = m_doEntries.TryGetValue(_oIndex, out _oEntry);
        if (bHasValue)
            setLastAccessOrder(_oIndex);
        return bHasValue;
    }
    public void add(IndexType _oIndex, EntryType _oEntry)
    {
        int iCurrent = m_doEntries.Count;
        if (iCurrent == m_iCacheSize)
        {
            iCurrent--;
            IndexType oIndex = m_aoAccessOrderedIndices[0];
            m_aoAccessOrderedIndices.copyTo(1, 0);
            if (m_doEntries.Remove(oIndex, out EntryType oEntry))
            {
                oEntry.Dispose();
            }
        }

        m_doEntries[_oIndex] = _oEntry;
        m_aoAccessOrderedIndices[iCurrent] = _oIndex;
    }

    public void Dispose()
    {
        clear();
    }

    private void clear()
    {
        foreach ((_, EntryType oEntry) in m_doEntries)
        {
            if (!Utils.isNullOrDestroyed(oEntry))
            {
                oEntry.Dispose();
            }
        }
        m_doEntries.Clear();
        m_aoAccessOrderedIndices.AsSpan().Fill(default);
    }

    private void setLastAccessOrder(IndexType _oIndex)
    {
        int iIndex = m_aoAccessOrderedIndices.indexOf(_oIndex);

        // copy left
        m_aoAccessOrderedIndices.copyTo(iIndex + 1, iIndex);

        // place in last index
        int iNewIndex = m_doEntries.Count - 1;
        m_aoAccessOrderedIndices[iNewIndex] = _oIndex;
    }

    #region Fields
    // Number of entries to keep in the cache
    private readonly int m_iCacheSize;

    // Holds all cache entires
    private readonly Dictionary<IndexType, EntryType> m_doEntries;

    // Holds the entries in the cache ordered from first accessed to last accessed.
    private readonly IndexType[] m_aoAccessOrderedIndices;
    #endregion
}
