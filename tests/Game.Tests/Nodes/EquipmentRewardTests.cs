/*
 * Checks the treasure-chest reward. A node StateMachine with an UpdateTreasureChest state is
 * started on top of the asleep managers and HUD. Its three one-weapon spawners fill the three pick
 * cards listed on the ManagementUI. Clicking one card through CursorManager ends the
 * EquipmentManager, leaves only that weapon in the run's inventory and enables the chest's next
 * state.
 */
using UnityEngine;
using Xunit;
using static NodeScene;

public class EquipmentRewardTests : GameTest
{
    private static ItemSpawner weapon(string _sID)
    {
        // The Weapon sits on an inactive object, so its Awake does not run. Its spawner's only
        // entry has weight 1, so every roll of that spawner gives this weapon.
        Weapon l_oWeapon = inactive<Weapon>();
        l_oWeapon.ID = _sID;
        l_oWeapon.m_iType = emItem.Weapon;
        ItemSpawner l_oSpawner = new ItemSpawner();
        l_oSpawner.m_aoItemLists.Add(new ProbabilityPair<ItemInterfaceClass>(new ItemInterfaceClass { m_oItemInterface = l_oWeapon }, 1f));
        return l_oSpawner;
    }

    // An equipment card: the visual and its click target on it
    private static EquipmentVisual card(GameObject _oObject)
    {
        // The object stays inactive while the visual is filled and its cursor target is wired. The
        // components wake only on a finished card.
        _oObject.SetActive(false);
        EquipmentVisual l_oVisual = fill(_oObject.AddComponent<EquipmentVisual>());
        l_oVisual.m_oCursorTarget = _oObject.AddComponent<CursorTarget>();
        l_oVisual.m_oCursorTarget.m_goSelectableTarget = _oObject;
        _oObject.SetActive(true);
        return l_oVisual;
    }

    [Fact]
    public void aTreasureChestOffersThreeWeaponsAndTheClickedOneGoesToTheInventory()
    {
        managers();
        ManagementUI l_oUI = hud();
        EquipmentVisual[] l_aoCards = new EquipmentVisual[3];
        for (int i = 0; i < 3; i++)
        {
            GameObject l_oContainer = new GameObject("Pick3Card" + i);
            l_aoCards[i] = card(child(l_oContainer.transform, "Equipment"));
            l_oUI.m_aoEquipmentItemVisualsContainer.Add(l_oContainer);
        }
        EquipmentManager l_oEquipment = SceneSingleton<EquipmentManager>.Instance;
        set(l_oEquipment, "m_oEquipmentPrefab", card(new GameObject("EquipmentPrefab")).gameObject);
        l_oEquipment.gameObject.SetActive(true);

        StateMachine l_oNode = inactive<StateMachine>();
        UpdateTreasureChest l_oChest = child<State>(l_oNode, "Chest").gameObject.AddComponent<UpdateTreasureChest>();
        l_oChest.m_aoItemSpawners.AddRange(new[] { weapon("axe"), weapon("mace"), weapon("spear") });
        l_oChest.m_oNextState = child<State>(l_oNode, "Onwards");
        l_oNode.gameObject.SetActive(true);
        // After ninety frames the cards hold the weapons in spawner order, and the manager still
        // waits for a pick.
        EngineLoop.runFrames(90);
        Assert.False(l_oEquipment.isEquipmentManagerFinished());
        Assert.Equal(new[] { "axe", "mace", "spear" }, System.Array.ConvertAll(l_aoCards, c => c.m_oItem.ID));

        // The middle card is clicked, so the inventory check cannot pass by taking the first or
        // last spawner's weapon.
        click(l_aoCards[1].m_oCursorTarget, 3);
        Assert.True(l_oEquipment.isEquipmentManagerFinished());
        Assert.Equal("mace", Assert.Single(DataManager.SaveDataRun.m_asInventory).ID);
        Assert.True(l_oChest.m_oNextState.enabled);
        Assert.Empty(EngineLoop.exceptions);
    }
}
