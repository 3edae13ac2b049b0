/*
 * On activation, passes the configured item spawners to EquipmentManager to offer a pick-three
 * choice. Each update then waits until EquipmentManager reports finished before moving to the next
 * state.
 */
using System.Collections.Generic;
using UnityEngine;

public class UpdateTreasureChest : SequentialBehavior
{
    #region Variables
    /// <summary>
    /// The list is copied into a new array each time the behavior activates.
    /// </summary>
    public List<ItemSpawner> m_aoItemSpawners = new List<ItemSpawner>();

    [SerializeField] private CursorTarget m_oTarget;
    #endregion

    #region Main Methods
    public override void activate()
    {
        base.activate();
        SceneSingleton<EquipmentManager>.Instance.showPick3Equipment(m_aoItemSpawners.ToArray());
    }

    public override void update()
    {
        base.update();

        if (SceneSingleton<EquipmentManager>.Instance.isEquipmentManagerFinished())
        {
            toNextState();
        }
    }
    #endregion
}
