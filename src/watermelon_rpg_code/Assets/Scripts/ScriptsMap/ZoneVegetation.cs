/*
 * Holds a zone state flag and caches the object's Renderer, fetched in Awake or lazily if
 * requested earlier.
 */
using UnityEngine;

public class ZoneVegetation : MonoBehaviour
{
    public eZoneState m_eZoneState = eZoneState.Normal;

    private Renderer m_oRenderer;

    void Awake()
    {
        m_oRenderer = GetComponent<Renderer>();
    }

    public Renderer getRenderer()
    {
        if (m_oRenderer == null)
        {
            m_oRenderer = GetComponent<Renderer>();
        }
        return m_oRenderer;
    }
}
