/*
 * Collects the entities touched by a skill preview, refreshes their combat UI, and lets the player
 * cycle a highlight among them. Callers such as Heal.calculate queue entities with addEntity.
 * preview drains that queue, updates each entity's damage data and dead icon, marks it as
 * targeted, runs its on-hit preview and records it as affected. While in combat, camping or the
 * store, update moves the highlight through the affected list on RT/LT input and drops it once the
 * list is empty. setEntityHighlighted swaps material layers and highlight marks between the old
 * and new entity.
 */
using System.Collections.Generic;
using StateChangeCollapse;
using UnityEngine;
public class PreviewManager : SceneSingleton<PreviewManager>
{
    public GameEntity m_oGameEntityHighlighted;

    /// <summary>
    /// Pending queue filled by addEntity and emptied by preview or clear.
    /// </summary>
    public List<GameEntity> m_aoEntitiesToPreview = new List<GameEntity>();
    /// <summary>
    /// Entities shown by the last preview, in processing order; highlight cycling walks this list.
    /// </summary>
    public List<GameEntity> m_oAffectedEntities = new List<GameEntity>();

    public void addEntity(GameEntity _oEntity)
    {
        // Duplicates are ignored, so an entity hit by several previewed effects is processed once.
        if (!m_aoEntitiesToPreview.Contains(_oEntity))
        {
            m_aoEntitiesToPreview.Add(_oEntity);
        }
    }

    public void preview()
    {
        // Affected entities from the previous preview are forgotten before the new batch is
        // recorded.
        m_oAffectedEntities.Clear();

        GameEntity _oE = null;

        //Loop on all entities
        for (int i = 0; i < m_aoEntitiesToPreview.Count; i--, i++)
        {
            // The loop step i--, i++ leaves i at 0, and each pass removes the entry at index 0, so
            // the loop drains the queue from front to back while re-reading its count.
            _oE = m_aoEntitiesToPreview[i];

            if (_oE != null)
            {
                // Damage data and the dead icon are updated only for entities with an element UI;
                // the skull shows for dead entities unless fog hides their UI, and is hidden again
                // for living ones.
                if (_oE.m_oElementUI != null)
                {
                    _oE.m_oCombat?.showDamageData();

                    //If he's dead.
                    if (_oE.m_oCombat?.isDead() == true)
                    {
                        //Active the skull icon.
                        if (!_oE.isUIFoggHidden() && _oE.m_oElementUI.m_oDeadIcon != null)
                        {
                            _oE.m_oElementUI.m_oDeadIcon.setActiveDelayed(true);
                        }
                    }

                    else
                    {
                        if (_oE.m_oElementUI.m_oDeadIcon != null)
                        {
                            _oE.m_oElementUI.m_oDeadIcon.setActiveDelayed(false);
                        }
                    }
                }

                _oE.showUIAsTargeted(true);

                //On Hit Preview.
                _oE.m_oCombat?.onHitPreview();
            }

            // Each queue entry is moved to the affected list before being removed, so the queue is
            // empty when the loop ends.
            m_oAffectedEntities.Add(m_aoEntitiesToPreview[i]);
            m_aoEntitiesToPreview.RemoveAt(i);
        }
    }

    public void clear()
    {
        // Only the pending queue is cleared; the affected list and current highlight stay as they
        // are.
        m_aoEntitiesToPreview.Clear();
    }

    public override void update()
    {
        base.update();

        if (StateMachineSingleton<CombatManager>.Instance.isInCombat() || SceneSingleton<GameplayManager>.Instance.isCamping() || SceneSingleton<GameplayManager>.Instance.isInStore())
        {
            // Cycling needs at least two affected entities; with one there is nothing to switch
            // to.
            if (m_oAffectedEntities.Count > 1)
            {
                if (SceneSingleton<RewiredManager>.Instance.GetActionDownAnyPlayer("RT", true))
                {
                    int iCurrentIndex = 0;
                    // If nothing is highlighted, or the highlight is not in the list, cycling
                    // starts from index 0.
                    if (m_oGameEntityHighlighted != null && m_oAffectedEntities.Contains(m_oGameEntityHighlighted))
                    {
                        iCurrentIndex = m_oAffectedEntities.IndexOf(m_oGameEntityHighlighted);
                    }
                    // RT steps forward with wraparound; e.g. with 3 entities, index 2 goes to (2 +
                    // 1) % 3 = 0, and with no valid highlight the first press selects index 1.
                    int iNewIndex = (1 + iCurrentIndex) % m_oAffectedEntities.Count;

                    setEntityHighlighted(m_oAffectedEntities[iNewIndex]);
                }
                else if (SceneSingleton<RewiredManager>.Instance.GetActionDownAnyPlayer("LT", true))
                {
                    int iCurrentIndex = 0;
                    if (m_oGameEntityHighlighted != null && m_oAffectedEntities.Contains(m_oGameEntityHighlighted))
                    {
                        iCurrentIndex = m_oAffectedEntities.IndexOf(m_oGameEntityHighlighted);
                    }
                    // LT steps backward with wraparound; e.g. with 3 entities, index 0 goes to 2.
                    int iNewIndex = iCurrentIndex - 1 < 0 ? m_oAffectedEntities.Count - 1 : iCurrentIndex - 1;

					setEntityHighlighted(m_oAffectedEntities[iNewIndex]);
                }
            }

            // An empty or null affected list drops any highlight still set.
            if (Utils.isNullOrEmpty(m_oAffectedEntities) && m_oGameEntityHighlighted != null)
            {
                setEntityHighlighted(null);
            }
        }
    }

    public void setEntityHighlighted(GameEntity _oE)
    {
        // Choosing the entity already highlighted does nothing; passing null only resets the
        // previous entity.
        if (_oE != m_oGameEntityHighlighted)
        {
            //Reset the previous one
            if (m_oGameEntityHighlighted != null)
            {
                // The previous entity's materials and highlight mark are restored before the
                // reference changes, so only one entity is highlighted at a time.
                m_oGameEntityHighlighted.m_oVisual?.changeMaterialLayersToNormal();

                if (m_oGameEntityHighlighted.m_oElementUI != null)
                {
                    m_oGameEntityHighlighted.m_oSelectable?.showHighLightMark(false);
                }
            }

            m_oGameEntityHighlighted = _oE;

            
            if (m_oGameEntityHighlighted != null)
            {
                m_oGameEntityHighlighted.m_oVisual?.changeMaterialLayersToFront(true);

                if (m_oGameEntityHighlighted.m_oElementUI != null)
                {
                    // The highlight mark is shown only for entities that have an element UI, and
                    // the same check applies when it is hidden.
                    m_oGameEntityHighlighted.m_oSelectable?.showHighLightMark(true);
                }
            }            
        }
    }
}
