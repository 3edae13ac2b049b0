/*
 * Timed event that spawns an effect prefab under a spawn point and paints every child sprite
 * renderer and UI image, inactive ones included, with the item sprite.
 */
using System;
using UnityEngine;

public class StoreSpawnFXTimedEvent : TimedEvent
{
    public GameObject m_oFX;
    public Transform m_oSpawnPoint;
    /// <summary>
    /// Set at runtime before play; a null sprite clears the sprites of the spawned effect.
    /// </summary>
    [NonSerialized]
    public Sprite m_ItemSprite;
    [NonSerialized]
    public GameObject m_oSpawnedFX;

    public override void play()
    {
        base.play();
        if (m_oFX == null)
            return;
        Transform l_oPoint = m_oSpawnPoint != null ? m_oSpawnPoint : transform;
        // Falls back to this object's transform; the local position is zeroed so the effect sits
        // exactly on its parent.
        m_oSpawnedFX = Instantiate(m_oFX, l_oPoint);
        m_oSpawnedFX.transform.localPosition = Vector3.zero;
        foreach (SpriteRenderer l_oRenderer in m_oSpawnedFX.GetComponentsInChildren<SpriteRenderer>(true))
            l_oRenderer.sprite = m_ItemSprite;
        foreach (UnityEngine.UI.Image l_oImage in m_oSpawnedFX.GetComponentsInChildren<UnityEngine.UI.Image>(true))
            l_oImage.sprite = m_ItemSprite;
    }
}
