/*
 * Handles one drag of a character between the tower lineup and the garden formation in the hub.
 * activate records where the drag started and shows possible-target markers. Each update finds the
 * hovered entity on the opposite side, fires hover or unhover events on a change, and calls
 * onEndDrag once the cursor stops dragging. setEntities resolves the four entities of a swap by ID
 * and moves the incoming character into the outgoing one's formation slot. onEndDrag counts the
 * drop as a swap only if setEntities filled m_oEntityRemovedFromGarden after activate cleared it;
 * it then enters the success state, or otherwise the fallback state.
 */
using System.Collections.Generic;
using UnityEngine;

public class UpdateXanderTowerDrag : Behavior
{
    public enum eLocation
    {
        Tower,
        Garden
    }

    [SerializeField]
    private HubScreenState m_oHubScreen;

    [SerializeField]
    private FormationComponent m_oFormation;

    [SerializeField]
    private State m_oOnEndDragSuccesful;

    [SerializeField]
    private GameObject m_oOnStartDrag;

    [SerializeField]
    private GameObject m_oOnEndDragUnsuccesful;

    [SerializeField]
    private GameObject m_oOnHoverPossibleTarget;

    [SerializeField]
    private GameObject m_oOnUnhoverPossibleTarget;

    [SerializeField]
    private State m_oTransitionTo;

    /// <summary>
    /// Tower when the dragged selectable uses a DragTowerComponent, Garden for any other drag
    /// component.
    /// </summary>
    private eLocation m_eLocation;
    /// <summary>
    /// Swap roles filled by setEntities: the Tower pair comes from the hub's shown entities and the
    /// Garden pair from the formation's spawned entities; all are null until it runs.
    /// </summary>
    private GameEntity m_oEntityRemovedFromGarden;
    private GameEntity m_oEntityAddedToGarden;
    private GameEntity m_oEntityRemovedFromTower;
    private GameEntity m_oEntityAddedToTower;
    private GameEntity m_oLastEntityDragged;
    /// <summary>
    /// Entity the dragged one is snapped onto when the drag ends.
    /// </summary>
    private GameEntity m_oTargetEntity;
    private GameEntity m_oPossibleTargetHovered;
    /// <summary>
    /// Once set, this keeps the last entity that lost hover; later hovers do not clear it.
    /// </summary>
    private GameEntity m_oPossibleTargetUnhovered;

    public override void activate()
    {
        base.activate();

        // Assumes the cursor's drag target is an ESelectable; any other type casts to null here.
        ESelectable oDraggedEntity = CursorManager.Instance.TargetBeingDragged as ESelectable;
        m_eLocation = oDraggedEntity.DragComponent is DragTowerComponent ? eLocation.Tower : eLocation.Garden;
        m_oLastEntityDragged = oDraggedEntity.GameEntity;

        m_oEntityRemovedFromGarden = null;
        m_oEntityAddedToGarden = null;
        m_oEntityRemovedFromTower = null;
        m_oEntityAddedToTower = null;

        m_oPossibleTargetUnhovered = null;
        m_oPossibleTargetHovered = null;

        // Markers shown here are hidden again in onEndDrag.
        setMarkersTo(true);

        HOCUtils.playHOCEvents(m_oOnStartDrag);
    }

    private void onEndDrag()
    {
        // Drag stays disabled after this; UpdateXanderTower.deactivate is one place that turns it
        // back on.
        CursorManager.Instance.DragEnabled = false;

        setMarkersTo(false);


        // A dragged garden entity lands on the tower entity it swaps with, and a dragged tower
        // entity lands on the garden entity; with no swap both are null and the position is left
        // alone.
        m_oTargetEntity = m_oLastEntityDragged == m_oEntityRemovedFromGarden ? m_oEntityRemovedFromTower : m_oEntityRemovedFromGarden;

        // make sure entity doesn't keep dragging
        m_oLastEntityDragged.m_oSelectable.DragComponent.setCanBeDragged(false);

        // this fixes a third entity replacing the first, can be reproduced by dragging the right hero into the garden, after the lvl up.
        if (m_oTargetEntity != null)
        {
            m_oLastEntityDragged.transform.position = m_oTargetEntity.transform.position;
        }

        if (m_oEntityRemovedFromGarden != null)
        {
            m_oEntityRemovedFromGarden.m_oSelectable.DragComponent.setCanBeDragged(false);
        }


        // Unity's object test: true only when setEntities found a garden entity to remove during
        // this drag.
        if (m_oEntityRemovedFromGarden)
        {
            // All drags are frozen before the state change so nothing else can be picked up during
            // the swap.
            disableAllDrags();

            m_oOnEndDragSuccesful.changeToMe();


            // The outgoing pair and the outgoing garden entity's followers stop taking cursor
            // input and are flagged as being deactivated; the incoming pair and its followers get
            // the reverse. The casts assume garden entities carry a DragFormationComponent and
            // tower entities a DragTowerComponent.
            m_oEntityRemovedFromGarden.m_oSelectable.m_oCursorTarget.enabled = false;
            m_oEntityRemovedFromTower.m_oSelectable.m_oCursorTarget.enabled = false;

            (m_oEntityRemovedFromGarden.m_oSelectable.DragComponent as DragFormationComponent).IsBeingDeactivated = true;
            (m_oEntityRemovedFromTower.m_oSelectable.DragComponent as DragTowerComponent).IsBeingDeactivated = true;


            for (int i = 0; i < m_oEntityRemovedFromGarden.m_aoCurrentFollowersAdded.Count; i++)
            {
                (m_oEntityRemovedFromGarden.m_aoCurrentFollowersAdded[i].m_oSelectable.DragComponent as DragFormationComponent).IsBeingDeactivated = true;
            }


            m_oEntityAddedToGarden.m_oSelectable.m_oCursorTarget.enabled = true;
            m_oEntityAddedToTower.m_oSelectable.m_oCursorTarget.enabled = true;

            (m_oEntityAddedToGarden.m_oSelectable.DragComponent as DragFormationComponent).IsBeingDeactivated = false;
            (m_oEntityAddedToTower.m_oSelectable.DragComponent as DragTowerComponent).IsBeingDeactivated = false;

            for (int i = 0; i < m_oEntityAddedToGarden.m_aoCurrentFollowersAdded.Count; i++)
            {
                (m_oEntityAddedToGarden.m_aoCurrentFollowersAdded[i].m_oSelectable.DragComponent as DragFormationComponent).IsBeingDeactivated = false;
            }
            return;
        }

        // No swap: the unsuccessful events play and control moves to m_oTransitionTo instead of
        // the success state.
        HOCUtils.playHOCEvents(m_oOnEndDragUnsuccesful);
        m_oTransitionTo.changeToMe();
    }

    /// <summary>
    /// Covers hub entities and all spawned formation entities, followers included; entities without
    /// a drag component are skipped.
    /// </summary>
    private void disableAllDrags()
    {
        List<GameEntity> aoEntities = new List<GameEntity>();
        aoEntities.AddRange(m_oHubScreen.CurrentEntitiesShowed);
        aoEntities.AddRange(m_oFormation.SpawnedEntities);
        for (int i = 0; i < aoEntities.Count; i++)
        {
            DragComponent oDragComponent = aoEntities[i].m_oSelectable.DragComponent;

            if (oDragComponent != null)
            {
                oDragComponent.setCanBeDragged(false);
            }
        }
    }

    public override void update()
    {
        base.update();

        // There is no return after onEndDrag, so the hover tracking below still runs this frame.
        if (!CursorManager.Instance.IsDragging)
        {
            onEndDrag();
        }

        // A drag that started on a tower entity looks for targets in the formation; any other drag
        // looks among the tower entities.
        bool bIsADragFromTheHub = Utils.contains(m_oHubScreen.CurrentEntitiesShowed, m_oLastEntityDragged);
        GameEntity oCurrentPossibleTargetHovered = null;
        GameEntity[] aCurrentEntitiesShowed = bIsADragFromTheHub ? m_oFormation.EntitiesInFormation : m_oHubScreen.CurrentEntitiesShowed;
        // No break: if several entities report hover, the last one in the array wins.
        for (int i = 0; i < aCurrentEntitiesShowed.Length; ++i)
        {
            if (aCurrentEntitiesShowed[i].m_oSelectable.isHovered())
            {
                oCurrentPossibleTargetHovered = aCurrentEntitiesShowed[i];
            }
        }


        // Events fire only when the hovered target changes. Example: moving from A to B sets
        // unhovered to A and hovered to B, and plays both unhover and hover events; leaving B for
        // nothing plays only unhover.
        if (m_oPossibleTargetHovered != oCurrentPossibleTargetHovered)
        {
            if (m_oPossibleTargetHovered != null)
            {
                m_oPossibleTargetUnhovered = m_oPossibleTargetHovered;
                Deb.log($"Unhover {m_oPossibleTargetUnhovered}");
            }

            m_oPossibleTargetHovered = oCurrentPossibleTargetHovered;

            if (m_oPossibleTargetUnhovered != null)
            {
                HOCUtils.playHOCEvents(m_oOnUnhoverPossibleTarget);
            }

            if (m_oPossibleTargetHovered != null)
            {
                Deb.log($"Hover {m_oPossibleTargetHovered}");
                HOCUtils.playHOCEvents(m_oOnHoverPossibleTarget);
            }
        }
    }

    /// <summary>
    /// Only drags that start in the tower show markers, so below the location is Tower and the
    /// formation's entities are used; NPCs, crystals and followers never get a marker.
    /// </summary>
    public void setMarkersTo(bool _bValue)
    {
        if (m_eLocation == eLocation.Garden)
        {
            return;
        }


        GameEntity[] aoEntities = m_eLocation == eLocation.Tower ? m_oFormation.EntitiesInFormation : m_oHubScreen.CurrentEntitiesShowed;
        for (int i = 0; i < aoEntities.Length; ++i)
        {
            GameEntity oEntity = aoEntities[i];

            if (oEntity.isNPC() || oEntity.isCrystal() || oEntity.isFollower())
            {
                continue;
            }

            oEntity.m_oSelectable.GameEntityUI.m_oXanderTowerPossibleTarget.SetActive(_bValue);
        }
    }

    /// <summary>
    /// Entities are matched by ID because the same character exists once in the tower and once in
    /// the formation. The one joining the party is removed from the tower and added to the garden,
    /// and the one leaving goes the other way. Both garden matches must exist, since the code below
    /// reads them.
    /// </summary>
    public void setEntities(GameEntity _oEntityToAddToParty, GameEntity _oEntityToRemoveFromParty)
    {
        // Tower
        for (int i = 0; i < m_oHubScreen.CurrentEntitiesShowed.Length; i++)
        {
            GameEntity oEntity = m_oHubScreen.CurrentEntitiesShowed[i];

            if (oEntity.ID == _oEntityToAddToParty.ID)
            {
                m_oEntityRemovedFromTower = oEntity;
            }
            else if (oEntity.ID == _oEntityToRemoveFromParty.ID)
            {
                m_oEntityAddedToTower = oEntity;
            }
        }

        // Garden
        for (int i = 0; i < m_oFormation.SpawnedEntities.Length; i++)
        {
            GameEntity oEntity = m_oFormation.SpawnedEntities[i];

            if (oEntity.ID == _oEntityToAddToParty.ID)
            {
                m_oEntityAddedToGarden = oEntity;
            }
            else if (oEntity.ID == _oEntityToRemoveFromParty.ID)
            {
                m_oEntityRemovedFromGarden = oEntity;
            }
        }


        DragFormationComponent oDragComponent = m_oEntityRemovedFromGarden.m_oSelectable.DragComponent as DragFormationComponent;

        // if we are dropping the character on an other character using the character
        // position, our governing rules would cause the entity to jump to another position
        int iFormationPosition = m_oFormation.getFormationIndex(m_oEntityRemovedFromGarden);
        // If the garden entity itself was dragged, the newcomer takes the position of the drag
        // component's dragged entity; otherwise it takes the outgoing entity's formation position.
        // Either way the position is saved and applied.
        if (m_oLastEntityDragged == m_oEntityRemovedFromGarden)
        {
            m_oEntityAddedToGarden.m_oCharacter.m_vFormationPosition = oDragComponent.getEntityDragged().m_oCharacter.m_vFormationPosition;
            SceneSingleton<GameCommon>.Instance.setSavedFormationPosition(iFormationPosition, m_oEntityAddedToGarden.m_oCharacter.m_vFormationPosition);
            m_oFormation.setPositionInFormation(m_oEntityAddedToGarden);
        }
        else
        {
            m_oEntityAddedToGarden.m_oCharacter.m_vFormationPosition = m_oEntityRemovedFromGarden.m_oCharacter.m_vFormationPosition;
            SceneSingleton<GameCommon>.Instance.setSavedFormationPosition(iFormationPosition, m_oEntityAddedToGarden.m_oCharacter.m_vFormationPosition);
            m_oFormation.setPositionInFormation(m_oEntityAddedToGarden);
        }

        // Followers of the incoming entity that now collide with any actor get a random position,
        // saved under the same slot and applied.
        for (int i = 0; i < m_oEntityAddedToGarden.m_aoCurrentFollowersAdded.Count; i++)
        {
            GameEntity oFollower = m_oEntityAddedToGarden.m_aoCurrentFollowersAdded[i];

            if ((oFollower.m_oSelectable.DragComponent as DragFormationComponent).isCollidingWithAnyActor())
            {
                SceneSingleton<GameCommon>.Instance.setRandomPosition(DataManager.SaveDataProgression.m_aoInitialCharactersChosen.ToArray(), oFollower.m_oCharacter, false, default);
                SceneSingleton<GameCommon>.Instance.setSavedFormationPositionFollower(iFormationPosition, oFollower.m_oCharacter.m_vFormationPosition);
                m_oFormation.setPositionInFormation(oFollower);
            }
        }
    }

    /// <summary>
    /// Restores the incoming garden entity's followers to their formation positions in that
    /// character's saved party data. The character's ID must be in m_aoInitialCharactersChosen. Its
    /// current and saved follower lists need as many entries as m_oCharacter.m_aoSavedFollowers,
    /// because index i reads all three.
    /// </summary>
    public void updateEntityAddedToGardenFollowers()
    {
        int iFormationPosition = m_oFormation.getFormationIndex(m_oEntityRemovedFromGarden);
        PartyCharacterData oSavedDataBeforeDrag = null;


        // we need to find the previous savedata to restore 
        for (int i = 0; i < DataManager.SaveDataProgression.m_aoInitialCharactersChosen.Count; i++)
        {
            if (m_oEntityAddedToGarden.m_oCharacter.ID == DataManager.SaveDataProgression.m_aoInitialCharactersChosen[i].ID)
            {
                oSavedDataBeforeDrag = DataManager.SaveDataProgression.m_aoInitialCharactersChosen[i];
                break;
            }
        }


        // have to ensure that the save data of the followeres remains on the same index
        for (int i = 0; i < m_oEntityAddedToGarden.m_oCharacter.m_aoSavedFollowers.Count; i++)
        {
            GameEntity oEntityAdded = m_oEntityAddedToGarden.m_aoCurrentFollowersAdded[i];

            Vector2 oPosition = oSavedDataBeforeDrag.m_aoSavedFollowers[i].m_vFormationPosition;
            oEntityAdded.m_oCharacter.m_vFormationPosition = oPosition;
            SceneSingleton<GameCommon>.Instance.setSavedFormationPositionFollower(iFormationPosition, oPosition);
            m_oFormation.setPositionInFormation(oEntityAdded);
        }
    }

    public GameEntity EntityAddedToGarden
    {
        get
        {
            return m_oEntityAddedToGarden;
        }
    }

    public GameEntity EntityRemovedFromGarden
    {
        get
        {
            return m_oEntityRemovedFromGarden;
        }
    }

    public GameEntity EntityAddedToTower
    {
        get
        {
            return m_oEntityAddedToTower;
        }
    }

    public GameEntity EntityRemovedFromTower
    {
        get
        {
            return m_oEntityRemovedFromTower;
        }
    }

    /// <summary>
    /// Returns m_oTargetEntity, the entity the dragged one was snapped onto; when a tower entity
    /// was dragged, this is a garden entity.
    /// </summary>
    public GameEntity EntityBeingDropOnTower
    {
        get
        {
            return m_oTargetEntity;
        }
    }

    public GameEntity LastEntityDragged
    {
        get
        {
            return m_oLastEntityDragged;
        }
    }

    /// <summary>
    /// Both hover properties refer to entities on the side opposite the drag's origin, as chosen in
    /// update.
    /// </summary>
    public GameEntity PossibleTargetHoveredInTower
    {
        get
        {
            return m_oPossibleTargetHovered;
        }
    }

    public GameEntity PossibleTargetUnhoveredInTower
    {
        get
        {
            return m_oPossibleTargetUnhovered;
        }
    }
}
