/*
 * Snapshots the state at the end of a map node for analytics: the scene, the node number, the
 * team's adventurer stats and the loot gained, each kept as a column of end_nodes. The bool
 * constructor gathers these from MapManager, the saved run and AnalyticsManager, and empties the
 * pending loot list as it does so. init reads the same four columns back in the order that
 * CreateTableStart, Fields and Values declare. NumberOfEntries adds four, so subclasses such as
 * end_combat can find their own columns after these.
 */
using System;
using System.Collections.Generic;
using System.Data;
using UnityEngine.SceneManagement;
using RiftAnalytics;
using UnityEngine;

public class end_node : rift_event
{
    public const string _sTableName = "end_nodes";

    public const string entry_id = _sTableName + ".entry_id";
    public const string session_id = _sTableName + ".session_id";
    public const string time = _sTableName + ".time";
    public const string scene = _sTableName + ".scene";
    public const string adventurer_stats = _sTableName + ".adventurer_stats";
    public const string array_loot = _sTableName + ".array_loot";
    public const string node_number = _sTableName + ".node_number";

    [SerializeField]
    private string db_scene;

    [SerializeField]
    private string db_adventurer_stats;

    [SerializeField]
    private string db_array_loot;

    [SerializeField]
    private int db_node_number;

    public static database_entry deserialize(string _sData)
    {
        return JSONSerializationManager.deserialize<end_node>(_sData);
    }

    public end_node()
    {

    }

    public end_node(IDataReader _oDataReader) : base(_oDataReader)
    {
        init(_oDataReader);
    }

    public end_node( bool _bEmptyArgument ) : base( true )
    {
        setNodeNumberAndScene();
        setAdventurerStats();
        setLoot();
    }

    void setNodeNumberAndScene()
    {
        // Without a current map node, the number is -1 and the scene falls back to the most
        // recently loaded scene, at index sceneCount - 1.
        if (StateMachineSingleton<MapManager>.Instance.CurrentNode != null)
        {
            db_node_number += StateMachineSingleton<MapManager>.Instance.getCurrentNodeTotalIndex();
            db_scene = StateMachineSingleton<MapManager>.Instance.CurrentNode.SceneName;
        }
        else
        {
            db_node_number = -1;
            db_scene = SceneManager.GetSceneAt(SceneManager.sceneCount - 1).name;
        }
    }

    void setAdventurerStats()
    {
        AdventurerStat[] aoAdventurerStats = AnalyticsUtils.teamToAdventurerStats(DataManager.SaveDataRun.m_aoCharacters);
        db_adventurer_stats = DatabaseUtils.toStringArray<AdventurerStat>(aoAdventurerStats);
    }

    void setLoot()
    {
        // Merges entries by item name and sums their counts: loot of ("A", 3) and ("A", 2) becomes
        // one pair ("A", 5).
        Dictionary<string, int> dLootTypesNew = new Dictionary<string, int>();

        foreach (var tLoot in AnalyticsManager.Instance.m_asLootInLastNode)
        {
            string sItem = tLoot.Item1;
            int iNumber = tLoot.Item2;
            Enum.TryParse(typeof(emItem), sItem, true, out object item);
            if( !dLootTypesNew.ContainsKey( sItem ) )
            {
                dLootTypesNew.Add( sItem, iNumber );
            }
            else
            {
                dLootTypesNew[ sItem ] += iNumber;
            }
        }

        PairData[] aLootTypes = new PairData[ dLootTypesNew.Count ];
        
        // Starts at -1 because the counter is incremented before each write, so the first pair
        // lands at index 0. Pairs follow the dictionary's enumeration order.
        int iLootCounter = -1;
        foreach( KeyValuePair<string, int> tPair in dLootTypesNew )
        {
            iLootCounter++;
            aLootTypes[ iLootCounter ] = new PairData( tPair.Key, tPair.Value );
        }

        db_array_loot = DatabaseUtils.toStringArray<PairData>( aLootTypes );

        // Clearing after serialization means the next node's record starts with no loot carried
        // over.
        AnalyticsManager.Instance.m_asLootInLastNode.Clear();
    }

    public override void init(IDataReader _oDataReader, int _iOffSet = 0)
    {
        base.init(_oDataReader, _iOffSet);
        // Reads start after the inherited columns and advance one per field, in the same order as
        // the column list.
        int iNextEntry = base.NumberOfEntries + _iOffSet;
        db_scene = _oDataReader.GetString(iNextEntry++);
        db_adventurer_stats = _oDataReader.GetString(iNextEntry++);
        db_array_loot = _oDataReader.GetString(iNextEntry++);
        db_node_number = _oDataReader.GetInt32(iNextEntry++);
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
                    "'scene' TEXT NOT NULL,"
                    + "'adventurer_stats' TEXT NOT NULL,"
                    + "'array_loot' TEXT NOT NULL,"
                    +"'node_number' INTEGER NOT NULL";
        }
    }

    protected override string Fields
    {
        get { return base.Fields + ",scene,adventurer_stats,array_loot,node_number"; }
    }

    protected override string Values
    {
        get
        {
            // Each value is written in double quotes, in the same order as Fields; node_number is
            // quoted as well.
            return base.Values + ",\"" + db_scene + "\",\"" + db_adventurer_stats + "\",\"" + db_array_loot + "\"," + string.Format("\"{0}\"" ,db_node_number);
        }
    }

    protected override string toString()
    {
        return base.toString() + ",scene: " + db_scene + ",adventurer_stats: " + db_adventurer_stats + ",array_loot: " + db_array_loot + "," + string.Format("node_number: {0}",db_node_number);
    }

    public override int NumberOfEntries
    {
        get { return base.NumberOfEntries + 4; }
    }

    /// <summary>
    /// Deserializes the stored stats text on every access instead of caching it.
    /// </summary>
    public AdventurerStat[] Array_adventurer_stats
    {
        get
        {
            return DatabaseUtils.fromStringArray<AdventurerStat>(db_adventurer_stats);
        }
    }

    #endregion
}
