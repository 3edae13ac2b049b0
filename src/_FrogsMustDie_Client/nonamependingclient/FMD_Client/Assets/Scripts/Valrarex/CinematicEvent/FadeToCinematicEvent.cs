/*
 * Runs a three-phase cinematic step chosen by m_iCurrentIndex: fade the targets out, teleport them
 * to the target point's XZ position, then fade them back in. On activation, the targets are either
 * the single serialized entity or the party members found among the combat manager's living
 * allies. Each target is switched on along with its navmesh collider parent. The two fade phases
 * each last m_fDuration, while the teleport phase finishes in one frame and resets the timer.
 */
using System.Collections.Generic;
using UnityEngine;

public class FadeToCinematicEvent : Behavior
{
    [SerializeField] private float m_fDuration = 1.0f;

    [SerializeField] private eTargetType m_eTarget = eTargetType.Single;
    [SerializeField] private Transform m_oTargetPosition = null;
    [SerializeField] private GameEntity m_oEntity = null;

    private List<GameEntity> m_aoTargets = new List<GameEntity>();

    private int m_iCurrentIndex = 0;
    private float m_fTime = 0;

    public override void activate()
    {
        base.activate();

        // A Single target with no entity returns here, before the index, timer and target list are
        // reset.
        if (!isValid()) return;

        m_iCurrentIndex = 0;
        m_fTime = 0;
        setEntityTargets();
        activateTargets();
    }

    public override void update()
    {
        base.update();

        m_fTime += Time.deltaTime;

        switch (m_iCurrentIndex)
        {
            case 0:
                updateFadeDisappear();
                break;
            case 1:
                updateEntitiesTP();
                break;
            case 2:
                updateFadeAppear();
                break;
        }
    }

    private void updateFadeDisappear()
    {
        CinematicEventUtils.updateFade(m_aoTargets, m_fTime, m_fDuration, false);

        // The timer is zeroed on each phase change, so every phase measures its own duration; with
        // a duration of 1, fade-out ends on the first frame past 1 second.
        if (m_fTime > m_fDuration)
        {
            m_iCurrentIndex += 1;
            m_fTime = 0;
        }
    }

    private void updateEntitiesTP()
    {
        for (int i = 0; i < m_aoTargets.Count; i++)
        {
            CinematicEventUtils.repositionTargetTo(m_aoTargets[i], Utils.posXZ(m_oTargetPosition));
        }

        m_iCurrentIndex += 1;
        m_fTime = 0;
    }

    private void updateFadeAppear()
    {
        CinematicEventUtils.updateFade(m_aoTargets, m_fTime, m_fDuration, true);

        if (m_fTime > m_fDuration)
        {
            m_bFinished = true;
        }
    }

    private void setEntityTargets()
    {
        m_aoTargets.Clear();
        if (m_eTarget == eTargetType.Party)
        {
            m_aoTargets.AddRange(GameUtils.getEntitiesInParty(StateMachineSingleton<CombatManager>.Instance.getAllAlliesAlive(), true, true));
        }
        else
        {
            m_aoTargets.Add(m_oEntity);
        }
        
    }

    private void activateTargets()
    {
        for (int i = 0; i < m_aoTargets.Count; i++)
        {
            // Inactive targets are switched on so they take part in the fade and teleport.
            if (!m_aoTargets[i].gameObject.activeSelf)
            {
                m_aoTargets[i].gameObject.SetActive(true);
            }

            if (m_aoTargets[i].m_oNavMeshColliderParent2)
            {
                m_aoTargets[i].m_oNavMeshColliderParent2.SetActive(true);
            }
        }
    }

    private bool isValid()
    {
        return m_eTarget == eTargetType.Party || m_oEntity != null;
    }

    private enum eTargetType
    {
        Single,
        Party
    }
}
