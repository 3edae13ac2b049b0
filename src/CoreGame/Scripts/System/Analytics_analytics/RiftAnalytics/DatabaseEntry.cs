/*
 * Defines analytics records that can be written to and read from a SQL database through
 * database_entry. Each class appends its own column definitions, field names and values to those
 * of its base class and reports its column count through NumberOfEntries. When a row is read, init
 * uses that count as an offset, so a subclass reads its columns right after its base's columns.
 * New records are built from the current run, save data or item state, and deserialize rebuilds
 * them from JSON.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Data;

/// <summary>
/// Records the setup of a run: act, formation, equipped runes and the run's random seed.
/// </summary>
public class start_run : rift_event
{
    public const string _sTableName = "start_runs";
    /// <summary>
    /// Column names qualified with the table name, in the form "start_runs.&lt;column&gt;", for use
    /// in queries that join tables.
    /// </summary>
    public const string session_id = _sTableName + ".session_id";
    public const string difficulty = _sTableName + ".difficulty";
    public const string array_formation_position = _sTableName + ".array_formation_position";
    public const string array_crystal_runes = _sTableName + ".array_crystal_runes";
    public const string seed = _sTableName + ".seed";


    [SerializeField] private int db_difficulty;
    [SerializeField] private string db_array_formation_position;    
    [SerializeField] private string db_array_crystal_runes;
    [SerializeField] private string db_array_strands_of_time;
    [SerializeField] private string db_array_crystal_skills;
    [SerializeField] private int db_seed;

    /// <summary>
    /// Rebuilds an instance from JSON. Only fields marked SerializeField are filled.
    /// </summary>
    public static database_entry deserialize(string _sData) { return RiftAnalytics.JSONSerializationManager.deserialize<start_run>(_sData); }
    public start_run() { }
    //initialize from data
    public start_run(IDataReader _oDataReader) : base(_oDataReader)
    {
        init(_oDataReader);
    }
    //start run event --> new run instance
    public start_run(bool _bEmptyArgument) : base(true) {
        setSeed();
        db_difficulty = (int)DataManager.SaveDataProgression.m_eCurrentAct;
        db_array_crystal_runes = DatabaseUtils.toStringArray<string>(DataManager.SaveDataProgression.m_asCrystalRunesEquippedIDs.ToArray());
        db_array_formation_position = DatabaseUtils.toStringArray<Vector2>(GameCommon.CurrentRun.m_oParty.getTeamFormationPositions());
        db_array_strands_of_time = DatabaseUtils.toStringArray<string>(DataManager.SaveDataProgression.m_asAyanurCraftsBought.ToArray());
        db_array_crystal_skills = DatabaseUtils.toStringArray<string>(DataManager.SaveDataProgression.m_asCrystalRunesEquippedIDs.ToArray());
    }

    /// <summary>
    /// Reads the "RUN" seed. If it does not exist yet, it is created first, so a seed is always
    /// stored.
    /// </summary>
    private void setSeed()
    {
        if (RandomUtils.existsSeed("RUN"))
        {
            db_seed = RandomUtils.getRandoms()["RUN"].m_iSeed;
        }
        else
        {
            Deb.log("[Random] Run seed NOT initialized", eLogFlags.RANDOM);
            RandomUtils.initializeSeed("RUN");
            db_seed = RandomUtils.getRandoms()["RUN"].m_iSeed;
        }
    }

    #region implement database_entry
    /// <summary>
    /// The base reads NumberOfEntries columns starting at _iOffSet. With a base count of 3 and an
    /// offset of 0, difficulty is read from column 3, formation from 4, runes from 5 and the seed
    /// from 6.
    /// </summary>
    public override void init(IDataReader _oDataReader, int _iOffSet = 0)
    {
        base.init(_oDataReader, _iOffSet);
        int iOffSet = base.NumberOfEntries + _iOffSet;
        //------------
        db_difficulty = _oDataReader.GetInt32(iOffSet);
        db_array_formation_position = _oDataReader.GetString(iOffSet + 1);
        db_array_crystal_runes = _oDataReader.GetString(iOffSet + 2);
        db_seed = _oDataReader.GetInt32(iOffSet + 3);
    }

    public override string TableName { get { return _sTableName; } }
    /// <summary>
    /// The order of columns here must match Fields, Values and the reading order in init, or values
    /// land in the wrong columns.
    /// </summary>
    protected override string CreateTableStart { get { return base.CreateTableStart + ",'difficulty' INTEGER NOT NULL,'array_formation_position' TEXT,'array_crystal_runes' TEXT,'seed' INTEGER NOT NULL"; } }
    protected override string Fields { get { return base.Fields + ",difficulty,array_formation_position,array_crystal_runes,seed"; } }
    /// <summary>
    /// Builds the SQL value list. Numbers are written as they are and the two arrays are wrapped in
    /// double quotes.
    /// </summary>
    protected override string Values { get { return base.Values + "," + string.Format("{0},", db_difficulty) + "\"" + db_array_formation_position + "\",\"" + db_array_crystal_runes + "\"," + string.Format("\"{0}\"", db_seed); } } 
    protected override string toString()
    {
        return base.toString() + "," + string.Format("difficulty: {0},", db_difficulty) + "array_formation_position_x: " + db_array_formation_position + ",array_crystal_runes: " + db_array_crystal_runes + "," + string.Format("seed: {0}", db_seed);
    }
    /// <summary>
    /// Adds the four columns read in init. A subclass uses this total as the offset where its own
    /// columns start.
    /// </summary>
    public override int NumberOfEntries { get { return base.NumberOfEntries + 4; } }
    #endregion

    #region getters/setters
    /// <summary>
    /// Parses the stored strings back into arrays with the same DatabaseUtils format used to write
    /// them.
    /// </summary>
    public string[] Array_crystal_runes { get { return DatabaseUtils.fromStringArray<string>(db_array_crystal_runes); } }
    public Vector2[] Array_formation_position { get { return DatabaseUtils.fromStringArray<Vector2>(db_array_formation_position); } }
    public eActs Difficulty {  get { return (eActs)db_difficulty; } }
    public int Seed { get { return db_seed; } }
    #endregion

}

[System.Serializable]
public class start_store : start_node
{
    public const string _sTableName = "start_stores";
    public const string array_items = _sTableName + ".array_items";

    [SerializeField] private string db_array_items;
    public static database_entry deserialize(string _sData) { return RiftAnalytics.JSONSerializationManager.deserialize<start_store>(_sData); }
    public start_store() { }
    //initialize from data
    public start_store(IDataReader _oDataReader) : base(_oDataReader)
    {
        init(_oDataReader);
    }

    #region database_entry
    public override void init(IDataReader _oDataReader, int _iOffSet = 0)
    {
        base.init(_oDataReader,_iOffSet);
        int iOffSet = base.NumberOfEntries + _iOffSet;
        db_array_items = _oDataReader.GetString(iOffSet);
    }

    //new node start instance
    public start_store(List<Item> _aoItems) : base(true)
    {
        if (Utils.isNullOrEmpty(_aoItems))
            return;
        setItemsAvailable(_aoItems);
    }

    /// <summary>
    /// Equipment is stored by its ID. Any other item is stored as its numeric type, so two
    /// non-equipment items of the same type give the same entry.
    /// </summary>
    private void setItemsAvailable(List<Item> _aoItems)
    {
        List<string> asItems = new List<string>();
        foreach (Item oItem in _aoItems)
        {
            if(oItem.isEquipment())
                asItems.Add(oItem.ID);
            else
                asItems.Add(((int)oItem.m_iType).ToString());
        }
        db_array_items = DatabaseUtils.toStringArray<string>(asItems.ToArray());
    }

    public override string TableName { get { return _sTableName; } }
    protected override string CreateTableStart { get { return base.CreateTableStart + ",'array_items' TEXT NOT NULL"; } }
    protected override string Fields { get { return base.Fields + ",array_items"; } }
    protected override string Values { get { return base.Values + ",\"" + db_array_items + "\""; } }
    protected override string toString(){
        return base.toString()+",array_items: "+db_array_items;
    }

    public override int NumberOfEntries { get { return base.NumberOfEntries + 1; } }
    #endregion
}

/// <summary>
/// Records that an item was upgraded, identified by its instance ID.
/// </summary>
[System.Serializable]
public class upgrade_item : rift_event
{
    public const string _sTableName = "upgrade_items";
    [SerializeField] private string db_item_instance_id;
    public static database_entry deserialize(string _sData) { return RiftAnalytics.JSONSerializationManager.deserialize<upgrade_item>(_sData); }

    #region implement database_entry
    public upgrade_item() { }
    //initialize from data
    public upgrade_item(IDataReader _oDataReader)
    {
        init(_oDataReader);
    }


    public upgrade_item(Item _oItem) : base(true)
    {
        db_item_instance_id = _oItem.InstanceID;
    }

    public override void init(IDataReader _oDataReader, int _iOffSet = 0)
    {
        base.init(_oDataReader,_iOffSet);
        int iOffSet = base.NumberOfEntries + _iOffSet;
        db_item_instance_id = _oDataReader.GetString(iOffSet);
    }

    protected override string toString()
    {
        return base.toString() + ",item_instance_id: " + db_item_instance_id;
    }

    public override string TableName { get { return _sTableName; } }
    protected override string CreateTableStart { get { return base.CreateTableStart + ",'item_instance_id' TEXT NOT NULL"; } }
    protected override string Fields { get { return base.Fields + ",item_instance_id"; } }
    protected override string Values { get { return base.Values + ",\"" + db_item_instance_id + "\""; } }
    public override int NumberOfEntries { get { return base.NumberOfEntries + 1; } }
    #endregion

    public string Item_instance_id { get { return db_item_instance_id; } }
}

/// <summary>
/// Stores a player identity and derives directly from database_entry, not from rift_event.
/// </summary>
public class user : database_entry
{
    public const string _sTableName = "users";
    public const string entry_id = _sTableName+".entry_id";//NOTE: implements database_entry as specific requirement
    public const string local_generated_guid = _sTableName + ".local_generated_guid";
    public const string steam_name = _sTableName + ".steam_name";

    private string db_local_generated_guid;
    private string db_steam_name;

    //deserialize new instance
    public user() { }
    //initialize from data
    public user(string local_generated_guid,string steam_name)
    {
        db_entry_id = -1;//NOTE: implements database_entry as specific requirement and uses setEntryId to set it as copy
        db_local_generated_guid = local_generated_guid;
        if (!Utils.isNullOrEmpty(steam_name))
        {
            db_steam_name = steam_name.Replace("'", "{comilla_simple}");

        }
        else
            db_steam_name = "";
    }

    //initialize from data
    public user(IDataReader _oDataReader) : base(_oDataReader)
    {
        init(_oDataReader);
    }

    public override void init(IDataReader _oDataReader, int _iOffSet = 0)
    {
        base.init(_oDataReader,_iOffSet);
        int iOffSet = base.NumberOfEntries + _iOffSet;
        //------------
        db_local_generated_guid = _oDataReader.GetString(iOffSet);
        db_steam_name = _oDataReader.GetString(iOffSet + 1);
    }

    //get the users entry with the given guid
    //returns null if there's no entry
    public static user getEntryWithGUID(IDbConnection _oDatabaseConnection, string _sGUID)
    {
        IDbCommand oCommand;
        IDataReader oReader;
        oCommand = _oDatabaseConnection.CreateCommand();
        oCommand.CommandText = "SELECT * FROM users WHERE local_generated_guid = @guid";
        IDbDataParameter oParameter = oCommand.CreateParameter();
        oParameter.ParameterName = "@guid";
        oParameter.Value = _sGUID ?? "";
        oCommand.Parameters.Add(oParameter);
        oCommand.ExecuteNonQuery();
        oReader = oCommand.ExecuteReader();
        while (oReader.Read())
        {
            return new user(oReader);
        }
        return null;
    }

    /// <summary>
    /// Shows the player name when one is set and the GUID otherwise.
    /// </summary>
    protected override string toString()
    {
        string sText = "";
        if (!Utils.isNullOrEmpty(db_steam_name))
            sText = db_steam_name;
        else
            sText = db_local_generated_guid;

        return "user: " + sText;
    }

    public override string TableName { get { return _sTableName; } }
    protected override string CreateTableStart { get { return base.CreateTableStart + ",'local_generated_guid' TEXT NOT NULL,'steam_name' TEXT"; } }
    /// <summary>
    /// Lists only this class's two columns, unlike the other records, which add base.Fields.
    /// </summary>
    protected override string Fields { get { return "local_generated_guid,steam_name"; } }
    /// <summary>
    /// Double quotes in the name are doubled so the name stays inside its SQL string literal. A
    /// null name is written as empty.
    /// </summary>
    protected override string Values { get { return "\"" + db_local_generated_guid + "\",\"" + (db_steam_name ?? "").Replace("\"", "\"\"") + "\"" ; } }
    public override int NumberOfEntries { get { return base.NumberOfEntries+2;} }
    public string Local_generated_guid { get {  return db_local_generated_guid; } }
    /// <summary>
    /// Falls back to the GUID when no name is stored and restores single quotes in the stored name.
    /// </summary>
    public string getName() {
        if (Utils.isNullOrEmpty(db_steam_name))
            return db_local_generated_guid;
        return db_steam_name.Replace("{comilla_simple}", "'");
    }
}
