/*
 * Accumulates a reward as eight resource counters plus a list of other items. The add methods fill
 * it. obtain hands everything to the current run. getItems converts it into (item, quantity) pairs
 * for display, using the loot manager's representative item for each resource.
 */
using System;
using System.Collections.Generic;
using Sirenix.OdinInspector;

[System.Serializable]
public class Loot
{
    [Title("Resources")]
    public int m_iGold;
    public int m_iFood;
    public int m_iBooze;
    public int m_iWood;
    public int m_iHerbs;
    public int m_iScrap;
    public int m_iEarthglassPieces;
    public int m_iStrandsOfTime;

    [Title("Json")]
    public List<Item> m_aoLootedItems = new List<Item>();


    /// <summary>
    /// Every counter is passed to the current run, including zero counters, followed by each looted
    /// item in list order.
    /// </summary>
    public void obtain()
    {
        GameCommon.CurrentRun.addMaterials(emItem.Gold, this.m_iGold);
        GameCommon.CurrentRun.addMaterials(emItem.Food, this.m_iFood);
        GameCommon.CurrentRun.addMaterials(emItem.Booze, this.m_iBooze);
        GameCommon.CurrentRun.addMaterials(emItem.Wood, this.m_iWood);
        GameCommon.CurrentRun.addMaterials(emItem.Herbs, this.m_iHerbs);
        GameCommon.CurrentRun.addMaterials(emItem.Scrap, this.m_iScrap);
        GameCommon.CurrentRun.addMaterials(emItem.EarthglassPieces, this.m_iEarthglassPieces);
        GameCommon.CurrentRun.addMaterials(emItem.StrandsOfTime, this.m_iStrandsOfTime);
        for (int i = 0; i < this.m_aoLootedItems.Count; i++)
        {
            GameCommon.CurrentRun.addItem(this.m_aoLootedItems[i]);
        }
    }

    /// <summary>
    /// Adds _iQuant to the matching counter. A negative quantity lowers the counter. Any type other
    /// than the eight resources is ignored, so it is never added to the item list.
    /// </summary>
    public void addResources(emItem _eResource, int _iQuant)
    {
        switch (_eResource)
        {
            case emItem.Gold: this.m_iGold += _iQuant; break;
            case emItem.Food: this.m_iFood += _iQuant; break;
            case emItem.Booze: this.m_iBooze += _iQuant; break;
            case emItem.Wood: this.m_iWood += _iQuant; break;
            case emItem.Herbs: this.m_iHerbs += _iQuant; break;
            case emItem.Scrap: this.m_iScrap += _iQuant; break;
            case emItem.EarthglassPieces: this.m_iEarthglassPieces += _iQuant; break;
            case emItem.StrandsOfTime: this.m_iStrandsOfTime += _iQuant; break;
        }
    }

    /// <summary>
    /// A resource-typed item only raises its counter by one, and the item object itself is not
    /// kept. Every other type is appended to m_aoLootedItems, and duplicates are kept as separate
    /// entries.
    /// </summary>
    public void addItem(Item _oItem)
    {
        switch (_oItem.m_iType)
        {
            case emItem.Gold: this.m_iGold++; break;
            case emItem.Food: this.m_iFood++; break;
            case emItem.Booze: this.m_iBooze++; break;
            case emItem.Wood: this.m_iWood++; break;
            case emItem.Herbs: this.m_iHerbs++; break;
            case emItem.Scrap: this.m_iScrap++; break;
            case emItem.EarthglassPieces: this.m_iEarthglassPieces++; break;
            case emItem.StrandsOfTime: this.m_iStrandsOfTime++; break;
            default:
                this.m_aoLootedItems.Add(_oItem);
                break;
        }
    }

    /// <summary>
    /// Gets whether this Loot contains a new recruit.
    /// </summary>
    public bool hasRecruit()
    {
        // Only m_aoLootedItems is scanned, which matches where addItem stores non-resource types
        // such as Character.
        foreach (Item oItem in this.m_aoLootedItems)
        {
            if (oItem.m_iType == emItem.Character)
            {
                return true;
            }
        }
        return false;
    }


    /// <summary>
    /// Resources come first in fixed order, and only those with a positive count are included. Each
    /// looted item follows with quantity 1. Example: gold 5, herbs 0 and one Character item give
    /// [(gold item, 5), (Character item, 1)].
    /// </summary>
    public List<(Item, int)> getItems()
    {
        List<(Item, int)> aoLoot = new List<(Item, int)>();

        // Add Materials and new Recruits to Node Prize:
        if (this.m_iGold > 0)
        {
            aoLoot.Add(new (SceneSingleton<LootManager>.Instance.m_oGoldItem, this.m_iGold));
        }
        if (this.m_iFood > 0)
        {
            aoLoot.Add(new (SceneSingleton<LootManager>.Instance.m_oFoodItem, this.m_iFood));
        }
        if (this.m_iBooze > 0)
        {
            aoLoot.Add(new (SceneSingleton<LootManager>.Instance.m_oBoozeItem, this.m_iBooze));
        }
        if (this.m_iWood > 0)
        {
            aoLoot.Add(new (SceneSingleton<LootManager>.Instance.m_oWoodItem, this.m_iWood));
        }
        if (this.m_iHerbs > 0)
        {
            aoLoot.Add(new (SceneSingleton<LootManager>.Instance.m_oHerbsItem, this.m_iHerbs));
        }
        if (this.m_iScrap > 0)
        {
            aoLoot.Add(new (SceneSingleton<LootManager>.Instance.m_oScrapItem, this.m_iScrap));
        }
        if (this.m_iEarthglassPieces > 0)
        {
            aoLoot.Add(new (SceneSingleton<LootManager>.Instance.m_oEarthglassPiecesItem, this.m_iEarthglassPieces));
        }
        if (this.m_iStrandsOfTime > 0)
        {
            aoLoot.Add(new (SceneSingleton<LootManager>.Instance.m_oStrandsOfTime, this.m_iStrandsOfTime));
        }
        for (int i = 0; i < this.m_aoLootedItems.Count; i++)
        {
            aoLoot.Add(new (this.m_aoLootedItems[i], 1));
        }

        return aoLoot;
    }
}
