/*
 * Small IGameEntity providers, each resolving at call time which GameEntity objects an event
 * refers to. Sources are the entity being dragged by the cursor, a slot exposed by the scene's
 * UpdateXanderTowerDrag, the hub screen's shown entities filtered by NPC and party status, or the
 * formation list on the UpdateXanderTower object. The single-slot providers always return a
 * one-element array, which holds null when the slot is empty.
 */
using UnityEngine;

///
/// Structures storing information to call from the unityEvent the display and hide outline functions.
/// (this instead of directly refernceing the gameEntity in the unity event add unserialized variable to the entity and wetheer the outline function are all public)
/// 

public class GameEntityBeingDragged : IGameEntity
{
    public GameEntity[] getGameEntities()
    {
        // If nothing is dragged, or the target is not an ESelectable, the cast and ?. put a null
        // into the array.
        return new GameEntity[] { (SceneSingleton<CursorManager>.Instance.TargetBeingDragged as ESelectable)?.GameEntity };
    }
}

public class GameEntityAddedToGarden : IGameEntity
{
    public GameEntity[] getGameEntities()
    {
        // FindAnyObjectByType searches the scene on every call, so the provider follows whichever
        // UpdateXanderTowerDrag currently exists.
        return new GameEntity[] { Object.FindAnyObjectByType<UpdateXanderTowerDrag>().EntityAddedToGarden };
    }
}

public class GameEntityRemovedFromGarden : IGameEntity
{
    public GameEntity[] getGameEntities()
    {
        return new GameEntity[] { Object.FindAnyObjectByType<UpdateXanderTowerDrag>().EntityRemovedFromGarden };
    }
}

public class GameEntityAddedToTower : IGameEntity
{
    public GameEntity[] getGameEntities()
    {
        return new GameEntity[] { Object.FindAnyObjectByType<UpdateXanderTowerDrag>().EntityAddedToTower };
    }
}

public class GameEntityRemovedFromTower : IGameEntity
{
    public GameEntity[] getGameEntities()
    {
        return new GameEntity[] { Object.FindAnyObjectByType<UpdateXanderTowerDrag>().EntityRemovedFromTower };
    }
}

public class GameEntityTargetOnTower : IGameEntity
{
    public GameEntity[] getGameEntities()
    {
        return new GameEntity[] { Object.FindAnyObjectByType<UpdateXanderTowerDrag>().EntityBeingDropOnTower };
    }
}

public class LastGameEntityDraggedInTower : IGameEntity
{
    public GameEntity[] getGameEntities()
    {
        // Returns the last entity dragged, as exposed by UpdateXanderTowerDrag.
        return new GameEntity[] { Object.FindAnyObjectByType<UpdateXanderTowerDrag>().LastEntityDragged };
    }
}

public class HeroesFollowersInPartyAndCrystalInTower : IGameEntity
{
    public GameEntity[] getGameEntities()
    {
        var returnValue = new System.Collections.Generic.List<GameEntity>();
        var hubScreen = SceneSingleton<GameCommon>.Instance.getHubScreenState();

        foreach (var entity in hubScreen.CurrentEntitiesShowed)
        {
            // Keeps non-NPC entities that the hub screen reports as being in the party, in the
            // order they are shown.
            if (!entity.isNPC() && hubScreen.isInParty(entity))
            {
                returnValue.Add(entity);
            }
        }

        return returnValue.ToArray();
    }
}

public class HeroesFollowersAndCrystalInTower : IGameEntity
{
    public GameEntity[] getGameEntities()
    {
        var returnValue = new System.Collections.Generic.List<GameEntity>();
        var hubScreen = SceneSingleton<GameCommon>.Instance.getHubScreenState();

        foreach (var entity in hubScreen.CurrentEntitiesShowed)
        {
            // Same filter without the party check, so it keeps every shown non-NPC entity.
            if (!entity.isNPC())
            {
                returnValue.Add(entity);
            }
        }
        return returnValue.ToArray();
    }
}

/// <summary>
/// Heroes and crystal in town without the possibility to move any of them.
/// </summary>
public class EveryoneInTower : IGameEntity
{
    public GameEntity[] getGameEntities()
    {
        var hubScreen = SceneSingleton<GameCommon>.Instance.getHubScreenState();

        // No filtering: every shown entity is returned, NPCs included.
        return hubScreen.CurrentEntitiesShowed;
    }
}

public class HeroesAndFollowersInGarden : IGameEntity
{
    public GameEntity[] getGameEntities()
    {
        System.Collections.Generic.List<GameEntity> returnValue = new System.Collections.Generic.List<GameEntity>();
        // Collects the formation's entities in formation order. The property already returns a
        // copy of the list.
        foreach (var entity in Object.FindAnyObjectByType<UpdateXanderTower>().GetComponent<FormationComponent>().EntitiesInFormation)
        {
            returnValue.Add(entity);
        }
        return returnValue.ToArray();
    }
}

public class PossibleTargetHoveredInTower : IGameEntity
{
    public GameEntity[] getGameEntities()
    {
        return new GameEntity[] { Object.FindAnyObjectByType<UpdateXanderTowerDrag>().PossibleTargetHoveredInTower };
    }
}

public class PossibleTargetUnhoveredInTower : IGameEntity
{
    public GameEntity[] getGameEntities()
    {
        // Mirrors the hovered provider for the entity that has just lost hover.
        return new GameEntity[] { Object.FindAnyObjectByType<UpdateXanderTowerDrag>().PossibleTargetUnhoveredInTower };
    }
}
