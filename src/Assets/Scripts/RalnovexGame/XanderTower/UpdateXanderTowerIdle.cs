/*
 * Idle state of the hub tower screen. On entry it refreshes the hub and formation and makes every
 * character draggable again. While active, the gamepad shoulder buttons step the selection through
 * the formation; with the mouse, control passes to m_oTransitionTo as soon as a drag starts. The
 * selection is written straight into UpdateXanderTower's tracked entity, which drives its pop-ups.
 */
using UnityEngine;
using Rewired;

using System.Collections.Generic;
using System.Linq;

public class UpdateXanderTowerIdle : Behavior
{
    [SerializeField]
    private State m_oTransitionTo;

    [SerializeField]
    private FormationComponent m_oFormation;

    [SerializeField]
    private HubScreenState m_oHubScreenState;

    [SerializeField]
    private UpdateXanderTower m_oXanderTower;

    protected override void Awake()
    {
        base.Awake();
        // Looked up on Awake, replacing any value assigned in the inspector.
        m_oXanderTower = GetComponentInParent<UpdateXanderTower>();
    }

    public override void activate()
    {
        base.activate();

        m_oHubScreenState.updateEntities();
        m_oFormation.updateFormation();

        enableDrags();

        if (RewiredManager.USING_GAMEPAD)
        {
            // Needs at least one spawned formation entity.
            selectGamePadEntity(m_oFormation.SpawnedEntities[0]);
        }
    }

    public override void update()
    {
        base.update();

        if (RewiredManager.USING_GAMEPAD)
        {
            if (SceneSingleton<RewiredManager>.Instance.GetActionDownAnyPlayer("LB", true))
            {
                List<GameEntity> aoParty = new List<GameEntity>();
                aoParty.AddRange(m_oFormation.SpawnedEntities);

                // Starts from index 0 when nothing is tracked; IndexOf gives -1 for an entity not
                // in the formation.
                int iIndexEntityBeingTracked = 0;
                if (m_oXanderTower.m_oEntityBeingTracked != null)
                {
                    iIndexEntityBeingTracked = aoParty.IndexOf(m_oXanderTower.m_oEntityBeingTracked);
                }

                for (int i = 0; i < aoParty.Count; i++)
                {
                    // Steps backwards with wrap-around, skipping followers. Example: four
                    // entities, tracked at index 0, i = 0 gives -1, plus 4, so index 3. The last
                    // step reaches the tracked entity itself; if all are followers, nothing
                    // changes.
                    int iNewIndex = (iIndexEntityBeingTracked - (i + 1)) < 0 ? (iIndexEntityBeingTracked - (i + 1) + aoParty.Count) : iIndexEntityBeingTracked - (i + 1);
                    GameEntity oEntityInSearch = aoParty[iNewIndex];
                    if (!oEntityInSearch.isFollower())
                    {
                        selectGamePadEntity(oEntityInSearch);
                        return;
                    }
                }
            }
            else if (SceneSingleton<RewiredManager>.Instance.GetActionDownAnyPlayer("RB", true))
            {
                List<GameEntity> aoParty = new List<GameEntity>();
                aoParty.AddRange(m_oFormation.SpawnedEntities);

                int iIndexEntityBeingTracked = 0;
                if (m_oXanderTower.m_oEntityBeingTracked != null)
                {
                    iIndexEntityBeingTracked = aoParty.IndexOf(m_oXanderTower.m_oEntityBeingTracked);
                }

                for (int i = 0; i < aoParty.Count; i++)
                {
                    // Forward step with modulo wrap: with four entities and index 3, i = 0 gives
                    // 0; from -1 it also starts at 0.
                    int iNewIndex = (iIndexEntityBeingTracked + (i + 1)) % aoParty.Count;
                    GameEntity oEntityInSearch = aoParty[iNewIndex];
                    if (!oEntityInSearch.isFollower())
                    {
                        selectGamePadEntity(oEntityInSearch);
                        return;
                    }
                }
            }
            // With a gamepad the drag transition below is never checked.
            return;
        }


        if (CursorManager.Instance.IsDragging)
        {
            m_oTransitionTo.changeToMe();
        }
    }

    public void enableDrags()
    {
        // Tower and formation entities are both enabled; tower drag components snap back to their
        // start, except the one the cursor is still dragging.
        List<GameEntity> aoEntities = new List<GameEntity>(m_oHubScreenState.CurrentEntitiesShowed);
        aoEntities.AddRange(m_oFormation.EntitiesInFormation);
        for (int i = 0; i < aoEntities.Count; i++)
        {
            DragComponent oDragComponent = aoEntities[i].m_oSelectable.DragComponent;
            if (oDragComponent != null)
            {
                aoEntities[i].m_oSelectable.DragComponent?.setCanBeDragged(true);
                if (CursorManager.Instance.TargetBeingDragged != aoEntities[i].m_oSelectable)
                {
                    (oDragComponent as DragTowerComponent)?.returnToInitialPosition();
                }
            }
        }
    }

    private void selectGamePadEntity(GameEntity _oEntity)
    {
        // Reselecting the same entity does nothing, so its pop-up stays; switching deselects the
        // old entity, clears its markers, selects the new one and closes any pop-up.
        if (m_oXanderTower.m_oEntityBeingTracked != _oEntity)
        {
            if (m_oXanderTower.m_oEntityBeingTracked != null)
            {
                m_oXanderTower.m_oEntityBeingTracked.m_oSelectable.setSelected(false);
                m_oXanderTower.m_oEntityBeingTracked.m_oSelectable.resetMarkersUI();
            }

            m_oXanderTower.m_oEntityBeingTracked = _oEntity;
            m_oXanderTower.m_oEntityBeingTracked.m_oSelectable.setSelected(true);
            
            m_oXanderTower.closePopup();
        }
    }
}
