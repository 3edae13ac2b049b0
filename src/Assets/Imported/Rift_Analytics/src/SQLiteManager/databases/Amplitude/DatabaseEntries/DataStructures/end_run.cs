/*
 * Records how a run ended as one row of the "end_runs" analytics table, adding six columns after
 * the base event's own. A row is built in one of three ways: from live game state when a run ends,
 * from a data reader after a query, or from JSON through deserialize. The column order must be the
 * same in CreateTableStart, Fields, Values, init and toString. NumberOfEntries reports the extra
 * columns so that readers can find where later columns start.
 */
using Mono.Data.Sqlite;
using System.Collections.Generic;
using System.Data;
using UnityEngine.SceneManagement;
using RiftAnalytics;
using UnityEngine;

public class end_run : rift_event
{
    public const string _sTableName = "end_runs";

    /// <summary>
    /// Column names prefixed with the table name, so they stay unambiguous when queries join
    /// several tables.
    /// </summary>
    public const string session_id = _sTableName + ".session_id";
    public const string time = _sTableName + ".time";

    [SerializeField]
    private string db_scene;

    [SerializeField]
    private int db_node_number;

    [SerializeField]
    private string db_array_formation_position;

    [SerializeField]
    private string db_array_adventurer_stats;

    [SerializeField]
    private string db_array_inventory;

    /// <summary>
    /// Holds 1 for a win and 0 for a loss, since the column is an INTEGER.
    /// </summary>
    [SerializeField]
    private int db_bool_has_win;


    //DATA CREATION FUNCTIONS

    public static database_entry deserialize(string _sData)
    {
        return JSONSerializationManager.deserialize<end_run>(_sData);
    }
    
    public end_run()
    {

    }

    public end_run(IDataReader _oDataReader) : base(_oDataReader)
    {
    }

    public override void init(IDataReader _oDataReader, int _iOffSet = 0)
    {
        base.init(_oDataReader, _iOffSet);
        // This class's columns start right after the base columns plus any offset. For example, if
        // base reports 3 entries and the offset is 0, scene is read from column 3 and bool_has_win
        // from column 8.
        int iNumberEntries = base.NumberOfEntries + _iOffSet;
        db_scene = _oDataReader.GetString(iNumberEntries);
        db_node_number = _oDataReader.GetInt32(iNumberEntries + 1);
        db_array_formation_position = _oDataReader.GetString(iNumberEntries + 2);
        db_array_adventurer_stats = _oDataReader.GetString(iNumberEntries + 3);
        db_array_inventory = _oDataReader.GetString(iNumberEntries + 4);
        db_bool_has_win = _oDataReader.GetInt16(iNumberEntries + 5);
    }
    //DATA CREATION (for the constructors)

    public end_run(bool _bHasWon) : base( true )
    {
        db_bool_has_win = _bHasWon ? 1 : 0;

        // With no current map node, the node number is set to -1 and the scene is taken from the
        // most recently loaded scene.
        if (StateMachineSingleton<MapManager>.Instance.CurrentNode == null)
        {
            db_node_number = -1;
            db_scene = SceneManager.GetSceneAt(SceneManager.sceneCount - 1).name;
        }
        else
        {
            db_node_number = StateMachineSingleton<MapManager>.Instance.CurrentNode.m_iColumn;
            db_scene = StateMachineSingleton<MapManager>.Instance.CurrentNode.SceneName;
        }

        db_array_formation_position = DatabaseUtils.toStringArray<Vector2>(GameCommon.CurrentRun.m_oParty.getTeamFormationPositions());
        AdventurerStat[] aoAdventurerStats = AnalyticsUtils.teamToAdventurerStats(DataManager.SaveDataRun.m_aoCharacters);
        db_array_adventurer_stats = DatabaseUtils.toStringArray<AdventurerStat>(aoAdventurerStats);
        List<ItemDB> aoInventory = new List<ItemDB>();
        foreach (Item oItem in SceneSingleton<GameCommon>.Instance.getInventory())
        {
            // Items that are null or have an empty ID are skipped, so they are not written to the
            // inventory array.
            if (oItem != null && !Utils.isNullOrEmpty(oItem.ID))
            {
                aoInventory.Add(new ItemDB(oItem));
            }
        }
        db_array_inventory = DatabaseUtils.toStringArray<ItemDB>(aoInventory.ToArray());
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
            // The columns are listed in the same order as Fields, Values and the reader indices in
            // init; reordering one list means reordering all of them.
            return base.CreateTableStart + ',' +
                    "'scene' TEXT NOT NULL,"
                    + "'node_number' INTEGER NOT NULL,"
                    + "'array_formation_position' TEXT,"
                    + "'array_adventurer_stats' TEXT,"
                    + "'array_inventory' TEXT,"
                    + "'bool_has_win' INTEGER NOT NULL";
        }
    }

    protected override string Fields
    {
        get { return base.Fields + ",scene,node_number,array_formation_position,array_adventurer_stats,array_inventory,bool_has_win"; }
    }

    protected override string Values
    {
        get
        {
            // Text columns are wrapped in double quotes and integer columns are written bare,
            // matching the types declared in CreateTableStart.
            return (base.Values + ",\"" + db_scene + "\",") + string.Format("{0},", db_node_number) + ("\"" + db_array_formation_position + "\",\"" + db_array_adventurer_stats + "\",\"" + db_array_inventory + "\",") + string.Format("{0}", db_bool_has_win);
        }
    }

    protected override string toString()
    {
        return base.toString() + ",scene: " + db_scene + "," +  string.Format("node_number: {0},",db_node_number) + "array_formation_position: " + db_array_formation_position + ",array_adventurer_stats: " + db_array_adventurer_stats + ",array_inventory: " + db_array_inventory + "," + string.Format("bool_has_win: {0}",db_bool_has_win);
    }

    public override int NumberOfEntries
    {
        // Six is the number of columns this class adds, so it must change whenever a column is
        // added or removed.
        get { return base.NumberOfEntries + 6; }
    }

    #endregion
}
