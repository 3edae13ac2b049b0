/*
 * A component that a Pool puts on each copy. It records the local transform at creation and can
 * restore it. On return it marks itself free, deactivates and moves back under its pool.
 */
using UnityEngine;

public class PooledObject : MonoBehaviour
{
    public Pool m_oPool;
    public bool m_bInUse;
    private Vector3 m_vInitialLocalPosition;
    private Quaternion m_qInitialLocalRotation = Quaternion.identity;
    private Vector3 m_vInitialLocalScale = Vector3.one;

    public virtual void initialize()
    {
        m_vInitialLocalPosition = transform.localPosition;
        m_qInitialLocalRotation = transform.localRotation;
        m_vInitialLocalScale = transform.localScale;
    }

    public void resetPos()
    {
        transform.localPosition = m_vInitialLocalPosition;
        transform.localRotation = m_qInitialLocalRotation;
        transform.localScale = m_vInitialLocalScale;
    }

    public virtual void returnToPool()
    {
        m_bInUse = false;
        gameObject.SetActive(false);
        if (m_oPool != null)
        {
            // worldPositionStays false keeps the local values; the recorded transform is not
            // restored here, since resetPos does that.
            transform.SetParent(m_oPool.transform, false);
        }
    }
}
