/*
 * Runs the screen where a transmutation stone turns an equipped item into a pick-three choice.
 * init stores the item and its owner and opens the pick-three view. When the
 * "pick3pickedEquipment" event arrives, the item is taken off its wearer, one copy leaves the
 * run's inventory, and control moves to the configured state. While active, the team screen's
 * gamepad input is locked.
 */
using UnityEngine;
using UnityEngine.UI;

public class TransmutationStoneScreen : State
{
    [SerializeField]
    private State m_oTransitionTo;

    [SerializeField]
    private Item m_oTransmutationStone;

    [SerializeField]
    private TeamScreenNS m_oTeamScreen;

    private Equipment m_oTransmutatedItem;

    private PartyCharacterData m_oCharacter;

    private void OnEnable()
    {
        // The event is handled only while this component is enabled, since OnDisable removes the
        // same listener.
        Singleton<EventManager>.Instance.StartListening("pick3pickedEquipment", removeTransmutatedItem);
    }
    private void OnDisable()
    {
        // When the EventManager singleton reports null there is nothing left to unsubscribe from.
        if(Singleton<EventManager>.isNull())
        {
            return;
        }
        Singleton<EventManager>.Instance.StopListening("pick3pickedEquipment", removeTransmutatedItem);
    }

    /// <summary>
    /// Must run before the pick event fires, because removeTransmutatedItem relies on these stored
    /// fields.
    /// </summary>
    public void init(GameEntity _oEntity, Equipment _oItem)
    {
        m_oCharacter = _oEntity.m_oCharacter;
        m_oTransmutatedItem = _oItem;
        SceneSingleton<EquipmentManager>.Instance.showPick3Transmutation(m_oTransmutatedItem, m_oCharacter);
    }

    public override void activate(bool _bActivateChildren = true)
    {
        base.activate(_bActivateChildren);
        m_oTeamScreen.m_bLockedGamepad = true;
    }

    public override void deactivate()
    {
        base.deactivate();
        m_oTeamScreen.updatePersonalInventory();
        m_oTeamScreen.m_bLockedGamepad = false;
    }

    private void removeTransmutatedItem()
    {
        // Unequipping comes first so the item is no longer worn when it is removed from the run.
        unequipItemFromAdventurer();
        GameCommon.CurrentRun.removeItem(m_oTransmutatedItem, 1);
        SceneSingleton<ManagementUI>.Instance.m_oInventoryScreen.updateItems();

        m_oTransitionTo.changeToMe(false);
    }

    private void unequipItemFromAdventurer()
    {
        foreach(GameEntity l_oEntity in m_oTeamScreen.GameEntities)
        {
            if(l_oEntity.m_oCharacter.hasItemEquipped(m_oTransmutatedItem))
            {
                l_oEntity.m_oCharacter.unEquipType(m_oTransmutatedItem.m_iType);
                // Stops at the first matching entity, so at most one adventurer loses the item's
                // slot.
                return;
            }
        }
    }
}
