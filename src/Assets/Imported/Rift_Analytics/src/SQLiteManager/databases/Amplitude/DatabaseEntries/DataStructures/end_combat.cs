/*
 * Extends the end-of-node analytics record with the list of combat actions, stored as one
 * serialized text column in end_combats. The bool constructor first runs the end_node snapshot of
 * scene, team stats and loot, then captures the replay manager's actions. Reading back goes
 * through init, which places the actions column right after all inherited columns.
 */
using System;
using System.Data;
using UnityEngine.SceneManagement;
using RiftAnalytics;
using UnityEngine;

[Serializable]
public class end_combat : end_node
{
    public const string _sTableName = "end_combats";

    public const string entry_id = _sTableName + ".entry_id";
    public const string session_id = _sTableName + ".session_id";
    public const string amplitude_date = "end_combats.amplitude_date";
    public const string amplitude_id = _sTableName + ".amplitude_id";
    public const string scene = _sTableName + ".scene";
    public const string adventurer_stats = _sTableName + ".adventurer_stats";
    public const string array_loot = _sTableName + ".array_loot";
    public const string node_number = _sTableName + ".node_number";
    public const string array_actions = _sTableName + ".array_actions";

    [SerializeField]
    private string db_array_actions;

    public static database_entry deserialize(string _sData)
    {
        return JSONSerializationManager.deserialize<end_combat>(_sData);
    }

    public end_combat()
    {

    }

    /// <summary>
    /// end_node's reader constructor already calls the virtual init, which dispatches to this
    /// override, so the row is read once there and again here.
    /// </summary>
    public end_combat(IDataReader _oDataReader) : base(_oDataReader)
    {
        init(_oDataReader);
    }

    public end_combat(bool _bEmptyArgument) : base( true )
    {
        db_array_actions = DatabaseUtils.toStringArray(CombatReplayManager.Instance.Actions);
    }

    public override void init(IDataReader _oDataReader, int _iOffSet = 0)
    {
        base.init(_oDataReader, _iOffSet);
        // The inherited columns fill the first base.NumberOfEntries slots after the offset. If
        // they total 8, for example, array_actions is read from index 8 + offset, so this index
        // must match the order in Fields and CreateTableStart.
        int iNextEntry = base.NumberOfEntries + _iOffSet;

        db_array_actions = _oDataReader.GetString(iNextEntry++);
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
            return base.CreateTableStart + ',' +
                    "'array_actions' TEXT";
        }
    }

    protected override string Fields
    {
        get { return base.Fields + ",array_actions"; }
    }

    protected override string Values
    {
        get { return base.Values + ",\"" + db_array_actions + "\""; }
    }

    protected override string toString()
    {
        return base.toString() + ",array_actions: NON-VISIBLE";
    }

    public override int NumberOfEntries
    {
        get { return base.NumberOfEntries + 1; }
    }

    /// <summary>
    /// Deserializes the stored text again on every access.
    /// </summary>
    public RiftAnalytics.Action[] Actions
    {
        get
        {
            return DatabaseUtils.fromStringArray(db_array_actions);
        }
    }

    #endregion
}
