/*
 * Picks items from a pool where each entry has a base probability, which the base class scales by
 * how far that item's picks stray from expectation. An item's pick count is its saved run loot
 * count plus each ItemSpawner used item with the same ID. Its expected count is the pool's total
 * picks times its base probability. getItemWithoutRepeating drops items whose ID is already in the
 * given list and returns null when none remain.
 */
using System.Collections.Generic;
using UnityEngine;

public class ControlledRandom_ItemPool : ControlledRandom<Item>,ItemInterface
{
    [SerializeField]
    List<ProbabilityPair<Item>> m_aoItemLists = new List<ProbabilityPair<Item>>();
    /// <summary>
    /// Sums saved loot counts over the whole pool, then adds one for each used item whose ID
    /// matches a pool entry.
    /// </summary>
    private int getTotalItemsReceived()
    {
        int totalItemsReceived = 0;
        Item[] _aoOptions = getItems();
        foreach (Item item in _aoOptions)
        {
            string key = getKey(item);
            totalItemsReceived += DataManager.SaveDataRun.getLootPicked(key);
        }

        // Also check the items used on this run
        List<Item> usedItems = ItemSpawner.getUsedItems();
        foreach (Item item in usedItems)
        {
            if (isItemInList(item, Utils.toList(_aoOptions)))
                totalItemsReceived++;
        }

        return totalItemsReceived;
    }
    /// <summary>
    /// An item whose ID has no entry in the pool gets probability 0, which makes its weight 0.
    /// </summary>
    private float getProbability(Item _oItem)
    {
        foreach (ProbabilityPair<Item> pair in m_aoItemLists)
        {
            if (_oItem.ID == pair.value.ID)
                return pair.p.m_fProbability;
        }
        return 0;
    }

    private bool isItemInList(Item _oItem, List<Item> _aoRepeated)
    {
        foreach (Item item in _aoRepeated)
        {
            if (item.ID == _oItem.ID)
                return true;
        }
        return false;
    }

    /// <summary>
    /// _fExtraLuck is not used; the draw depends only on the corrected base probabilities.
    /// </summary>
    public Item getItem(float _fExtraLuck = 0)
    {
        return getLoot();
    }

    public Item getItemWithoutRepeating(List<Item> _aoRepeated, float _fExtraLuck = 0)
    {
        List<Item> options = new List<Item>();
        foreach (Item item in getItems())
        {
            if (!isItemInList(item, _aoRepeated))
            {
                options.Add(item);
            }
        }

        // Only the filtered options take part in the draw, but expected values are still computed
        // from totals over the full pool.
        if (options.Count > 0)
            return getLoot(options.ToArray());

        return null;
    }



    public override Item[] getItems()
    {
        List<Item> items=new List<Item>();
        foreach (ProbabilityPair<Item> pair in m_aoItemLists)
        {
            items.Add(pair.value);
        }
        return items.ToArray();
    }

    protected override float calculateWeight(Item _oItem, float _fCorrection)
    {
        return getProbability(_oItem) * _fCorrection;
    }

    protected override float getExpectedValue(Item _oItem)
    {
        // Example: with 10 items received across the pool and a base probability of 0.2, an item
        // is expected to have been picked 2 times.
        return (getTotalItemsReceived() * getProbability(_oItem));
    }

    protected override string getKey(Item _oItem)
    { 
        // The key for reading saved loot counts combines the runtime type, the ID and the item's
        // name.
        return (_oItem.GetType() + "_" + _oItem.ID + "_" + _oItem.getName());
    }

    protected override int getLootPicked(Item _oType)
    {
        int amount = base.getLootPicked(_oType);

        //Also check items used on this run
        foreach (Item _oItem in ItemSpawner.getUsedItems())
        {
            // Each matching used item adds one, so the same ID used twice counts twice.
            if (_oItem.ID == _oType.ID)
                amount++;
        }
        return amount;
    }


}
