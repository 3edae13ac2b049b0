/*
 * Keeps the local start positions of the combat and management cameras, read when the scene
 * starts, and a registry of active shake behaviours. Adding a shake first prunes destroyed entries
 * and ignores null or duplicate shakes; cancelShakes calls cancelShake on each live entry and then
 * empties the list.
 */
using System.Collections.Generic;
using UnityEngine;

public class ShakeManager : SceneSingleton<ShakeManager>
{
    public Vector3 m_vInitialCombatCameraPos;
    public Vector3 m_vInitialManagementCameraPos;
    private readonly List<ShakeBehaviour> m_aoShakes = new List<ShakeBehaviour>();

    private void Start()
    {
        GameplayManager l_oGameplay = SceneSingleton<GameplayManager>.Instance;
        // With no GameplayManager, both stored positions stay at Vector3.zero.
        if (l_oGameplay == null)
        {
            return;
        }
        if (l_oGameplay.m_oCombatCameraShake != null)
        {
            m_vInitialCombatCameraPos = l_oGameplay.m_oCombatCameraShake.localPosition;
        }
        if (l_oGameplay.m_oManagementCamera != null)
        {
            m_vInitialManagementCameraPos = l_oGameplay.m_oManagementCamera.transform.localPosition;
        }
    }

    public void addShake(ShakeBehaviour _oShake)
    {
        // A null comparison also matches destroyed Unity objects, so stale shakes are dropped
        // before each add.
        m_aoShakes.RemoveAll(l_oShake => l_oShake == null);
        if (_oShake != null && !m_aoShakes.Contains(_oShake))
        {
            m_aoShakes.Add(_oShake);
        }
    }

    public void cancelShakes()
    {
        foreach (ShakeBehaviour l_oShake in m_aoShakes)
        {
            if (l_oShake != null)
            {
                l_oShake.cancelShake();
            }
        }
        m_aoShakes.Clear();
    }
}
