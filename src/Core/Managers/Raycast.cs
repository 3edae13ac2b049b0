/*
 * Each update casts a ray from the combat camera to every registered entity and marks as hidden
 * those with scene geometry in between. Visuals are switched only when that state changes, and
 * m_aoHidden remembers which entities are currently marked so removal and deactivateAllHidden can
 * restore them.
 */
using System.Collections.Generic;
using UnityEngine;

public class Raycast : SceneSingleton<Raycast>
{
    public List<GameEntity> m_aoEntitiesToRaycast = new List<GameEntity>();
    private readonly List<GameEntity> m_aoHidden = new List<GameEntity>();

    public void addEntityToRaycast(GameEntity _oEntity)
    {
        if (_oEntity != null && !m_aoEntitiesToRaycast.Contains(_oEntity))
        {
            m_aoEntitiesToRaycast.Add(_oEntity);
        }
    }

    public void removeFromRayCast(GameEntity _oEntity)
    {
        m_aoEntitiesToRaycast.Remove(_oEntity);
        // The visual is restored only if the entity was marked hidden.
        if (m_aoHidden.Remove(_oEntity) && _oEntity != null && _oEntity.m_oVisual != null)
        {
            _oEntity.m_oVisual.disableHidden();
        }
    }

    public override void update()
    {
        base.update();
        GameplayManager l_oGameplay = SceneSingleton<GameplayManager>.Instance;
        // Without a combat camera nothing is checked and current hidden states stay as they are.
        Camera l_oCamera = l_oGameplay != null ? l_oGameplay.m_oCombatCamera : null;
        if (l_oCamera == null)
        {
            return;
        }
        Vector3 l_vOrigin = l_oCamera.transform.position;
        m_aoEntitiesToRaycast.RemoveAll(l_oEntity => l_oEntity == null);
        for (int i = 0; i < m_aoEntitiesToRaycast.Count; ++i)
        {
            GameEntity l_oEntity = m_aoEntitiesToRaycast[i];
            if (l_oEntity.m_oVisual == null)
            {
                continue;
            }
            Vector3 l_vTarget = l_oEntity.transform.position;
            Vector3 l_vDirection = l_vTarget - l_vOrigin;
            // The ray ends at the entity's position, so geometry beyond it is ignored, and only
            // layers in Layers.ms_maskScene count. An inactive entity is treated as visible, which
            // restores its visual if it was hidden.
            bool l_bHidden = l_oEntity.gameObject.activeInHierarchy && Physics.Raycast(l_vOrigin, l_vDirection, l_vDirection.magnitude, Layers.ms_maskScene);
            bool l_bWasHidden = m_aoHidden.Contains(l_oEntity);
            if (l_bHidden && !l_bWasHidden)
            {
                m_aoHidden.Add(l_oEntity);
                l_oEntity.m_oVisual.activateHidden();
            }
            else if (!l_bHidden && l_bWasHidden)
            {
                m_aoHidden.Remove(l_oEntity);
                l_oEntity.m_oVisual.disableHidden();
            }
        }
    }

    public void deactivateAllHidden()
    {
        foreach (GameEntity l_oEntity in m_aoHidden)
        {
            if (l_oEntity != null && l_oEntity.m_oVisual != null)
            {
                l_oEntity.m_oVisual.disableHidden();
            }
        }
        // Clears the hidden list after restoring visuals; entities stay registered and may be
        // marked again on the next update.
        m_aoHidden.Clear();
    }
}
