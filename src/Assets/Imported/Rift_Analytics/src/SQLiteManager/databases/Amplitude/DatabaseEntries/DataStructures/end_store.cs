/*
 * Records what the player bought and sold at a store node, with each list flattened to one string
 * for storage. The bool constructor copies AnalyticsManager's last-store lists when the row is
 * built, and this class does not clear those lists. Loading follows the same pattern as the other
 * entries: the base init runs first, then the two strings are read from the columns after
 * end_node's.
 */
using System;
using System.Collections.Generic;
using System.Data;
using RiftAnalytics;
using UnityEngine;

[Serializable]
public class end_store : end_node
{
    public const string _sTableName = "end_stores";

    [SerializeField]
    private string db_array_items_bought;

    [SerializeField]
    private string db_array_items_sold;

    public static database_entry deserialize(string _sData)
    {
        return JSONSerializationManager.deserialize<end_store>(_sData);
    }

    public end_store()
    {

    }

    public end_store(IDataReader _oDataReader) : base( _oDataReader)
    {
        init(_oDataReader);
    }

    public end_store(bool _bEmptyArgument) : base( true )
    {
        setItemsBought();
        setItemsSold();
    }

    /// <summary>
    /// The items are copied into a new list before conversion, so the row keeps the contents as
    /// they were at construction. An empty source gives the converted form of an empty array.
    /// </summary>
    void setItemsBought()
    {
        List<string> asItemsBought = new List<string>();

        foreach (string sItemBought in AnalyticsManager.Instance.m_asItemsBoughtInLastStore)
        {
            asItemsBought.Add(sItemBought);
        }

        db_array_items_bought = DatabaseUtils.toStringArray<string>(asItemsBought.ToArray());
    }

    void setItemsSold()
    {
        List<string> asItemsSold = new List<string>();

        foreach (string sItemSold in AnalyticsManager.Instance.m_asItemsSoldInLastStore)
        {
            asItemsSold.Add(sItemSold);
        }

        db_array_items_sold = DatabaseUtils.toStringArray<string>(asItemsSold.ToArray());
    }

    public override void init(IDataReader _oDataReader, int _iOffSet = 0)
    {
        base.init(_oDataReader, _iOffSet);
        // Bought comes before sold, matching Fields and CreateTableStart.
        int iNextEntry = base.NumberOfEntries + _iOffSet;

        db_array_items_bought = _oDataReader.GetString(iNextEntry++);
        db_array_items_sold = _oDataReader.GetString(iNextEntry++);
    }

    #region database_table

    public override string TableName
    {
        get { return _sTableName; }
    }

    protected override string CreateTableStart
    {
        get
        {
            // The comma at the end of the first piece separates the two columns, giving
            // 'array_items_bought' TEXT,'array_items_sold' TEXT after the base part.
            return base.CreateTableStart + ',' + 
                    "'array_items_bought' TEXT,"
                    + "'array_items_sold' TEXT";
        }
    }

    protected override string Fields
    {
        get { return base.Fields + ",array_items_bought,array_items_sold"; }
    }

    protected override string Values
    {
        get { return base.Values + ",\"" + db_array_items_bought + "\",\"" + db_array_items_sold + "\""; }
    }

    protected override string toString()
    {
        return base.toString() + ",array_items_bought: " + db_array_items_bought + ",array_items_sold: " + db_array_items_sold;
    }

    /// <summary>
    /// Adds two for the bought and sold columns.
    /// </summary>
    public override int NumberOfEntries
    {
        get { return base.NumberOfEntries + 2; }
    }

    #endregion
}
