/*
 * Keeps inactive copies of a prefab under this object and hands them out. Awake fills the list to
 * m_iAmountToPool, and getPoolObject returns the first entry not in use, growing the list when
 * none is free. PooledObject.returnToPool or resetPool gives entries back by clearing each one's
 * in-use flag.
 */
using System.Collections.Generic;
using UnityEngine;

public class Pool : MonoBehaviour
{
    public GameObject m_oObjectToPool;
    public int m_iAmountToPool = 10;
    public List<PooledObject> m_aoPool = new List<PooledObject>();

    protected virtual void Awake()
    {
        // A list already filled in the inspector is kept as it is.
        if (m_oObjectToPool != null && m_aoPool.Count == 0)
        {
            fillPool();
        }
    }

    public virtual void fillPool()
    {
        while (m_aoPool.Count < m_iAmountToPool)
        {
            createPooledObject();
        }
    }

    protected PooledObject createPooledObject()
    {
        // Parented to the pool and disabled before initialize runs, so the transform it records is
        // its local one under the pool.
        GameObject l_oObject = Instantiate(m_oObjectToPool, transform);
        l_oObject.SetActive(false);
        PooledObject l_oPooled = l_oObject.GetComponent<PooledObject>();
        if (l_oPooled == null)
        {
            l_oPooled = l_oObject.AddComponent<PooledObject>();
        }
        l_oPooled.m_oPool = this;
        l_oPooled.m_bInUse = false;
        l_oPooled.initialize();
        m_aoPool.Add(l_oPooled);
        return l_oPooled;
    }

    public GameObject getPoolObject(bool _bActivate = false)
    {
        PooledObject l_oFree = null;
        for (int i = 0; i < m_aoPool.Count; i++)
        {
            if (m_aoPool[i] != null && !m_aoPool[i].m_bInUse)
            {
                l_oFree = m_aoPool[i];
                break;
            }
        }
        if (l_oFree == null)
        {
            // With no free entry and no prefab nothing can be made, so null is returned.
            if (m_oObjectToPool == null)
            {
                return null;
            }
            l_oFree = createPooledObject();
        }
        // The object stays inactive unless _bActivate is true, in which case the caller activates
        // it.
        l_oFree.m_bInUse = true;
        if (_bActivate)
        {
            l_oFree.gameObject.SetActive(true);
        }
        return l_oFree.gameObject;
    }

    public List<GameObject> getAllInstantiatedObjects()
    {
        List<GameObject> l_aoObjects = new List<GameObject>();
        foreach (PooledObject l_oPooled in m_aoPool)
        {
            if (l_oPooled != null)
            {
                l_aoObjects.Add(l_oPooled.gameObject);
            }
        }
        return l_aoObjects;
    }

    public void resetPool()
    {
        // Entries that are null, such as destroyed objects, are skipped.
        for (int i = 0; i < m_aoPool.Count; i++)
        {
            if (m_aoPool[i] != null && m_aoPool[i].m_bInUse)
            {
                m_aoPool[i].returnToPool();
            }
        }
    }
}
