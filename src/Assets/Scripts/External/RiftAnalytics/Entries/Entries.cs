/*
 * Defines analytics records that each map onto one SQL table: a run row, plus a family of event
 * rows built on rift_event. Each type adds its own columns after the base type's columns through
 * CreateTableStart, Fields and Values. It reads them back in init, starting at
 * base.NumberOfEntries plus an offset, so column order and count must agree across those members
 * and NumberOfEntries. Event types can also be rebuilt from JSON through a static deserialize
 * method. start_node's runtime constructor reads the current map node, party, inventory, resources
 * and random seeds from game singletons. start_campfire and start_combat reuse that capture under
 * their own tables, and start_combat adds enemy counts and an anomalous flag.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using UnityEngine;
using RiftAnalytics;
using System;

/// <summary>
/// Row of the runs table. It ties a locally generated run number, a seed and a pipe-separated tag
/// string to a user row.
/// </summary>
[System.Serializable]
public class run : database_entry
{
    //table name
    public const string _sTableName = "runs";

    //fields names
    public const string entry_id = "runs.entry_id";
    /// <summary>
    /// Table-qualified column names for hand-written queries, such as the WHERE clause in
    /// getEntryWithLocalID.
    /// </summary>
    public const string local_generated_id = "runs.local_generated_id";
    public const string seed = "runs.seed";
    public const string tags = "runs.tags";
    public const string user_id = "runs.user_id";

    //fields variables

    int db_local_generated_id;
    int db_seed;
    string db_tags;
    int db_user_id;

    public run()
    {
    }

    /// <summary>
    /// Builds a run from in-game values. db_entry_id is set to -1 here instead of an ID taken from
    /// a database row.
    /// </summary>
    public run(int local_generated_id, int seed, string tags, int user_id)
    {
        db_entry_id = -1;
        db_local_generated_id = local_generated_id;
        db_seed = seed;
        db_tags = tags;
        db_user_id = user_id;
    }

    public run(IDataReader _oDataReader) : base(_oDataReader)
    {
        init(_oDataReader);
    }

    /// <summary>
    /// Reads this class's four columns right after the base columns. If the base reports 1 column
    /// and _iOffSet is 0, local_generated_id is read from column 1, seed from 2, tags from 3 and
    /// user_id from 4. The order must match CreateTableStart, because SELECT runs.* returns columns
    /// in table order. A non-zero _iOffSet shifts every read by that amount.
    /// </summary>
    public override void init(IDataReader _oDataReader, int _iOffSet = 0)
    {
        base.init(_oDataReader, _iOffSet);
        int iIndexOffset = base.NumberOfEntries + _iOffSet;

        db_local_generated_id = _oDataReader.GetInt32(iIndexOffset);
        db_seed = _oDataReader.GetInt32(iIndexOffset + 1);
        db_tags = _oDataReader.GetString(iIndexOffset + 2);
        db_user_id = _oDataReader.GetInt32(iIndexOffset + 3);
    }


    /// <summary>
    /// Looks up the run with the given local ID that belongs to the given user. The query joins
    /// runs to users on user_id, so nothing is found unless that user row exists. It returns a run
    /// built from the first matching row, or null when no row matches or when any step throws.
    /// </summary>
    public static run getEntryWithLocalID(IDbConnection _oDatabaseConnection, int _iRunLocalID, int _iUserID)
    {
        var oCommand = _oDatabaseConnection.CreateCommand();
        oCommand.CommandText =
            "SELECT runs.* FROM runs,users "
            + $"WHERE {local_generated_id} = '{_iRunLocalID}' "
            + $"AND users.entry_id = {_iUserID} "
            + $"AND runs.user_id = users.entry_id;";
        try
        {
            oCommand.ExecuteNonQuery();
            IDataReader rReader = oCommand.ExecuteReader();
            // The loop body returns on its first pass, so only the first row is turned into a run.
            // Further rows are ignored.
            while (rReader.Read())
            {
                return new run(rReader);
            }
            return null;
        }
        catch
        {
            // Any exception is swallowed here: the SQL text is logged and null is returned, so
            // callers cannot tell a failure from a missing row.
            Debug.Log(oCommand.CommandText);
            return null;
        }
    }

    /// <summary>
    /// Rewrites the seed column of the row whose ID column equals this entry's ID. The in-memory
    /// db_seed is left as it was by this call.
    /// </summary>
    public void alterSeed(IDbConnection _oDatabaseConnection, int _iSeed)
    {
        var oCommand = _oDatabaseConnection.CreateCommand();
        oCommand.CommandText = $"UPDATE {TableName} "
                            + $"SET seed = {_iSeed} "
                            + $"WHERE {IDFieldName} = {ID} ";

        oCommand.ExecuteNonQuery();
    }

    protected override string toString()
    {
        return $"local_generated_id: {db_local_generated_id}, "
            + $"seed: {db_seed}, "
            + $"tags: {db_tags}, "
            + $"user_id: {db_user_id}";
    }

    public override string TableName => _sTableName;
    /// <summary>
    /// The schema is the base columns followed by the four run columns, and it ends with a
    /// foreign-key clause pointing at the users table.
    /// </summary>
    protected override string CreateTableStart => base.CreateTableStart +
                ",'local_generated_id' INTEGER NOT NULL," +
                "'seed' INTEGER NOT NULL," +
                "'tags' TEXT," +
                $"'user_id' INTEGER NOT NULL," +
                $"FOREIGN KEY('{IDFieldName}') REFERENCES 'users'('{IDFieldName}')";

    /// <summary>
    /// Fields and Values list only the four run columns and do not include base.Fields or
    /// base.Values, unlike the event classes below. The two lists must stay in the same order.
    /// </summary>
    protected override string Fields => "local_generated_id,seed,tags,user_id";
    /// <summary>
    /// tags is the only text value and is written inside double quotes. The integers are written
    /// bare.
    /// </summary>
    protected override string Values => $"{db_local_generated_id}," +
                                      $"{db_seed}," +
                                      $"\"{db_tags}\"," +
                                      $"{db_user_id}";

    public int Local_generated_id { get { return db_local_generated_id; } }
    public int User_id { get { return db_user_id; } }
    /// <summary>
    /// Tags are stored as one string joined by "|": a stored "boss|fast" comes back as ["boss",
    /// "fast"].
    /// </summary>
    public string[] Tags { get { return db_tags.Split("|"); } }

    /// <summary>
    /// Adds this class's four columns to the base count, so init and any subclass know where their
    /// columns begin.
    /// </summary>
    public override int NumberOfEntries { get => base.NumberOfEntries + 4; }
}

/// <summary>
/// Event with no columns of its own. It differs from rift_event only by writing to the save_games
/// table.
/// </summary>
[System.Serializable]
public class save_game : rift_event
{
    // table name
    public const string _sTableName = "save_games";

    // base fields
    public const string entry_id = "save_games.entry_id";
    public const string session_id = "save_games.session_id";
    public const string time = "save_games.time";

    /// <summary>
    /// Rebuilds a save_game from JSON text, returning it typed as database_entry so it matches the
    /// other deserialize methods.
    /// </summary>
    public static database_entry deserialize(string _sData)
    {
        return JSONSerializationManager.deserialize<save_game>(_sData);
    }

    public save_game()
    {
    }

    public save_game(IDataReader _oDataReader) : base(_oDataReader)
    {
    }

    /// <summary>
    /// Runtime constructor: the bool argument is not used here and only chooses the base
    /// constructor that takes true.
    /// </summary>
    public save_game(bool _bEmptyArgument) : base(true)
    {
    }

    public override string TableName => _sTableName;
}

/// <summary>
/// Event recording which dialogue option index was picked, stored as one integer column after the
/// rift_event columns.
/// </summary>
[System.Serializable]
public class select_dialogue_option : rift_event
{
    //table name
    public const string _sTableName = "select_dialogue_options";

    [UnityEngine.SerializeField]
    int db_option_selected;

    public static database_entry deserialize(string _sData)
    {
        return JSONSerializationManager.deserialize<select_dialogue_option>(_sData);
    }

    public select_dialogue_option() { }

    public select_dialogue_option(IDataReader _oDataReader) : base(_oDataReader)
    {
        init(_oDataReader);
    }
    /// <summary>
    /// Stores the chosen index as given; no range check is made here.
    /// </summary>
    public select_dialogue_option(int _iOptionSelectedIndex) : base(true)
    {
        db_option_selected = _iOptionSelectedIndex;
    }

    /// <summary>
    /// Reads the single extra column at the first index after the base columns.
    /// </summary>
    public override void init(IDataReader _oDataReader, int _iOffSet = 0)
    {
        base.init(_oDataReader, _iOffSet);
        int iIndexOffset = base.NumberOfEntries + _iOffSet;

        db_option_selected = _oDataReader.GetInt32(iIndexOffset);
    }

    public override string TableName => _sTableName;

    protected override string CreateTableStart => base.CreateTableStart +
              $",'option_selected' INTEGER NOT NULL";
    protected override string Fields => base.Fields + $",option_selected";
    /// <summary>
    /// The index is written unquoted, matching the INTEGER column declared in CreateTableStart.
    /// </summary>
    protected override string Values => base.Values +
            "," + $"{db_option_selected}";

    protected override string toString()
    {
        return base.toString() +
            "," + $"change_version: {db_option_selected}";
    }

    /// <summary>
    /// One column more than the base, matching the single read in init.
    /// </summary>
    public override int NumberOfEntries { get => base.NumberOfEntries + 1; }

    public int Option_selected { get => db_option_selected; }
}

/// <summary>
/// Event recording a selected piece of equipment by its ID, stored in one text column.
/// </summary>
[System.Serializable]
public class select_equipment : rift_event
{
    //table name
    public const string _sTableName = "select_equipments";
    
    //fields variables
    [UnityEngine.SerializeField]
    string db_equipment_id;

    public static database_entry deserialize(string _sData)
    {
        return JSONSerializationManager.deserialize<select_equipment>(_sData);
    }

    public select_equipment() { }

    public select_equipment(IDataReader _oDataReader) : base(_oDataReader)
    {
        init(_oDataReader);
    }

    /// <summary>
    /// Only the equipment's ID is kept, so the stored row refers to the equipment by ID and holds
    /// none of its other data.
    /// </summary>
    public select_equipment(Equipment _oEquipment) : base(true)
    {
        db_equipment_id = _oEquipment.ID;
    }

    public override void init(IDataReader _oDataReader, int _iOffSet = 0)
    {
        base.init(_oDataReader, _iOffSet);
        int iIndexOffset = base.NumberOfEntries + _iOffSet;

        db_equipment_id = _oDataReader.GetString(iIndexOffset);
    }

    public override string TableName => _sTableName;

    protected override string CreateTableStart => base.CreateTableStart +
                $",'equipment_id' TEXT NOT NULL";
    protected override string Fields => base.Fields + $",equipment_id";
    /// <summary>
    /// The ID is wrapped in double quotes so it is inserted as a text literal.
    /// </summary>
    protected override string Values => base.Values +
            "," + $"\"{db_equipment_id}\"";

    protected override string toString()
    {
        return base.toString() +
            $",equipment: {db_equipment_id}";
    }

    public override int NumberOfEntries { get => base.NumberOfEntries + 1; }
}

/// <summary>
/// Event recording a skill chosen for a party character. It keeps the skill ID and the character
/// instance ID as two text columns.
/// </summary>
[System.Serializable]
public class select_skill : rift_event
{
    //table name
    public const string _sTableName = "select_skills";

    //fields
    public const string session_id = "select_skills.session_id";
    public const string time = "select_skills.time";
    public const string amplitude_date = "select_skills.amplitude_date";
    public const string amplitude_id = "select_skills.amplitude_id";
    public const string skill_id = "select_skills.skill_id";
    public const string character_intance_id = "select_skills.character_instance_id";

    //fields variables
    [UnityEngine.SerializeField]
    string db_skill_id;
    [UnityEngine.SerializeField]
    string db_character_instance_id;

    // serialization
    public static database_entry deserialize(string _sData)
    {
        return JSONSerializationManager.deserialize<select_skill>(_sData);
    }

    //constructors

    public select_skill() { }

    public select_skill (IDataReader _oDataReader) : base(_oDataReader)
    {
        init(_oDataReader);
    }
    /// <summary>
    /// Takes the reward's ID as the skill ID and the character's InstanceID as the character key.
    /// </summary>
    public select_skill(PartyCharacterData _oCharacter, ILevelUpReward _oSkill) : base(true)
    {
        db_skill_id = _oSkill.getID();
        db_character_instance_id = _oCharacter.InstanceID;
    }

    // inits
    public override void init(IDataReader _oDataReader, int _iOffSet = 0)
    {
        // Reads skill_id and then character_instance_id, which is the order they are declared in
        // CreateTableStart and listed in Fields.
        base.init(_oDataReader, _iOffSet);
        int iIndexOffset = base.NumberOfEntries + _iOffSet;

        db_skill_id = _oDataReader.GetString(iIndexOffset);
        db_character_instance_id = _oDataReader.GetString(iIndexOffset + 1);
    }

    //overrides

    public override string TableName => _sTableName;

    protected override string CreateTableStart => base.CreateTableStart +
                $",'skill_id' TEXT NOT NULL," +
                $"'character_instance_id' TEXT NOT NULL";
    protected override string Fields => base.Fields + $",skill_id,character_instance_id";
    /// <summary>
    /// Both IDs are written as double-quoted text in the same order as Fields.
    /// </summary>
    protected override string Values => base.Values +
            "," + $"\"{db_skill_id}\"," + $"\"{db_character_instance_id}\"";

    protected override string toString()
    {
        return base.toString() +
            $",skill: {db_skill_id}," +
            $"character: {db_character_instance_id}";
    }

    public override int NumberOfEntries { get => base.NumberOfEntries + 2; }
    public string Skill_id { get => db_skill_id; }
    public string Character_instance_id { get => db_character_instance_id; }

}

/// <summary>
/// Event recording a stat chosen for a party character. It has the same two-column shape as
/// select_skill, with stat_id in place of skill_id.
/// </summary>
[System.Serializable]
public class select_stat : rift_event
{
    //table name
    public const string _sTableName = "select_stats";

    //fields
    public const string session_id = "select_stats.session_id";
    public const string time = "select_stats.time";
    public const string amplitude_date = "select_stats.amplitude_date";
    public const string amplitude_id = "select_stats.amplitude_id";
    
    //fields variables

    [UnityEngine.SerializeField]
    string db_stat_id;
    [UnityEngine.SerializeField]
    string db_character_instance_id;
    
    // serialization
    public static database_entry deserialize(string _sData)
    {
        return JSONSerializationManager.deserialize<select_stat>(_sData);
    }

    //constructors
    public select_stat() { }

    public select_stat(IDataReader _oDataReader) : base(_oDataReader)
    {
        init(_oDataReader);
    }
    /// <summary>
    /// The stat ID is read from an ILevelUpReward through getID, just as select_skill reads its
    /// skill ID.
    /// </summary>
    public select_stat(PartyCharacterData _oCharacter, ILevelUpReward _oSkill) : base(true)
    {
        db_stat_id = _oSkill.getID();
        db_character_instance_id = _oCharacter.InstanceID;
    }

    // inits
    public override void init(IDataReader _oDataReader, int _iOffSet = 0)
    {
        base.init(_oDataReader, _iOffSet);
        int iIndexOffset = base.NumberOfEntries + _iOffSet;

        db_stat_id = _oDataReader.GetString(iIndexOffset);
        db_character_instance_id = _oDataReader.GetString(iIndexOffset + 1);
    }

    //overrides

    public override string TableName => _sTableName;

    /// <summary>
    /// Column names here are double-quoted, where the other classes use single quotes. SQLite
    /// accepts either form for a column name in CREATE TABLE.
    /// </summary>
    protected override string CreateTableStart => base.CreateTableStart +
                $",\"stat_id\" TEXT NOT NULL," +
                $"\"character_instance_id\" TEXT NOT NULL";
    protected override string Fields => base.Fields + $",stat_id,character_instance_id";
    protected override string Values => base.Values +
            "," + $"\"{db_stat_id}\"," + $"\"{db_character_instance_id}\"";

    protected override string toString()
    {
        return base.toString() +
            $",stat: {db_stat_id}," +
            $"character: {db_character_instance_id}";
    }

    public override int NumberOfEntries { get => base.NumberOfEntries + 2; }
    public string Character_instance_id { get => db_character_instance_id; }
    public string Stat_id { get => db_stat_id; }
}

/// <summary>
/// Event carrying one free-text message in a text column.
/// </summary>
[Serializable]
public class sos_message : rift_event
{
    //table name
    public const string _sTableName = "sos_messages";

    // base fields
    public const string entry_id = "sos_messages.entry_id";
    public const string session_id = "sos_messages.session_id";
    public const string time = "sos_messages.time";
    public const string message = "sos_messages.message";

    //fields variables

    [UnityEngine.SerializeField]
    string db_message;

    public static database_entry deserialize(string _sData)
    {
        return JSONSerializationManager.deserialize<sos_message>(_sData);
    }

    public sos_message() { }
    public sos_message(string _sMessage) : base(true)
    {
        db_message = _sMessage;
    }
    public sos_message(IDataReader _oDataReader) : base(_oDataReader)
    {
        init(_oDataReader);
    }

    public override void init(IDataReader _oDataReader, int _iOffSet = 0)
    {
        base.init(_oDataReader, _iOffSet);
        int iIndexOffset = base.NumberOfEntries + _iOffSet;
        db_message = _oDataReader.GetString(iIndexOffset);
    }

    public override string TableName => _sTableName;
    protected override string CreateTableStart => base.CreateTableStart + $",'message' TEXT NOT NULL";
    protected override string Fields => base.Fields + $",message";
    /// <summary>
    /// Any double quote inside the message is doubled, so the whole text stays one quoted literal:
    /// He said "hi" is written as "He said ""hi""". A null message gives an empty quoted value,
    /// because ?. yields null and null concatenates as nothing.
    /// </summary>
    protected override string Values => base.Values +
            ",\"" + db_message?.Replace("\"", "\"\"") + "\"";

    protected override string toString()
    {
        return base.toString() +
            $",change_version: {db_message}";
    }

    //getters and setters
    public string Message { get => db_message; }
    public override int NumberOfEntries { get => base.NumberOfEntries + 1; }
}

/// <summary>
/// Node-start event for campfire nodes. It adds no columns and reuses every start_node column under
/// the start_campfires table.
/// </summary>
[System.Serializable]
public class start_campfire : start_node
{
    //table name
    public const string _sTableName = "start_campfires";

    //fields
    public const string entry_id = "start_campfires.entry_id";

    public const string session_id = "start_campfires.session_id";

    public const string scene_name = "start_campfires.scene_name";
    public const string node_number = "start_campfires.node_number";
    public const string seed = "start_campfires.seed";
    public const string progression = "start_campfires.progression";
    public const string array_formation_position = "start_campfires.array_formation_position";
    public const string array_adventurer_stats = "start_campfires.array_adventurer_stats";
    public const string array_inventory = "start_campfires.array_inventory";
    public const string array_resources = "start_campfires.array_resources";

    // serialization
    public static database_entry deserialize(string _sData)
    {
        return JSONSerializationManager.deserialize<start_campfire>(_sData);
    }

    //constructors
    public start_campfire() { }
    public start_campfire(IDataReader _oDataReader) : base(_oDataReader) { }
    /// <summary>
    /// Passes true to start_node, whose runtime constructor captures the current node, party and
    /// resources.
    /// </summary>
    public start_campfire(bool _bEmptyArgument) : base(true) { }

    //overrides

    public override string TableName => _sTableName;
}

/// <summary>
/// Node-start event for combat nodes. It extends the start_node capture with a compact enemy list
/// and an anomalous-node flag.
/// </summary>
[System.Serializable]
public class start_combat : start_node 
{
    //table name
    public const string _sTableName = "start_combats";

    //fields
    public const string entry_id = "start_combats.entry_id";

    public const string session_id = "start_combats.session_id";
    public const string amplitude_date = "start_combats.amplitude_date";
    public const string amplitude_id = "start_combats.amplitude_id";

    public const string scene_name = "start_combats.scene_name";
    public const string node_number = "start_combats.node_number";
    public const string seed = "start_combats.seed";
    public const string progression = "start_combats.progression";
    public const string array_formation_position = "start_combats.array_formation_position";
    public const string array_adventurer_stats = "start_combats.array_adventurer_stats";
    public const string array_inventory = "start_combats.array_inventory";
    public const string array_resources = "start_combats.array_resources";
    public const string array_enemies = "start_combats.array_enemies";
    public const string bool_anomalous = "start_combats.bool_anomalous";

    //fields variables

    [UnityEngine.SerializeField]
    string db_array_enemies;
    [UnityEngine.SerializeField]
    int db_bool_anomalous;

    // serialization
    public static start_combat deserialize(string _sData)
    {
        return JSONSerializationManager.deserialize<start_combat>(_sData);
    }

    //constructors
    public start_combat() { }

    public start_combat (IDataReader _oDataReader) : base(_oDataReader)
    {
        init(_oDataReader);
    }

    /// <summary>
    /// The base constructor runs first, so the full start_node capture is already done before the
    /// anomalous flag and the enemy list are added.
    /// </summary>
    public start_combat(GameEntity[] _aoEnemies) : base(true)
    {
        setAnomalous();
        setEnemies(_aoEnemies);
    }

    /// <summary>
    /// The flag is true only when a current map node exists and its type is Anomalous. It is stored
    /// as an int through DatabaseUtils.toInt and read back by Bool_anomalous.
    /// </summary>
    void setAnomalous()
    {
        bool bAnomalous = StateMachineSingleton<MapManager>.Instance.CurrentNode != null &&
            StateMachineSingleton<MapManager>.Instance.CurrentNode.MapNodeType == eMapNodeType.Anomalous;

        db_bool_anomalous = DatabaseUtils.toInt(bAnomalous);
    }
    /// <summary>
    /// Groups enemies by ID into ID/count pairs, keeping first-seen order. For enemies with IDs [A,
    /// B, A], the first A and the B each add a pair with count 1. The second A is already in
    /// liEnemyIds, so it goes to the branch that increments Amount on the pair whose ID matches.
    /// </summary>
    void setEnemies(GameEntity[] _aoEnemies)
    {
        List <PairData> liAllEnemies = new List<PairData> ();
        List<string> liEnemyIds = new List<string> ();
        for(int i = 0; i < _aoEnemies.Length; i ++)
        {
            GameEntity oEnemy = _aoEnemies[i];
            string sId = oEnemy.ID;
            if (!liEnemyIds.Contains(sId))
            {
                liEnemyIds.Add(sId);
                liAllEnemies.Add(new PairData(sId, 1));
            }
            else
            {
                for (int j = 0; j < liAllEnemies.Count; j ++)
                {
                    PairData oPair = liAllEnemies[j];
                    if(oPair.ID == sId)
                    {
                        oPair.Amount++;
                    }
                }
            }
        }
        // The pair array is flattened into one string so it fits the single array_enemies text
        // column.
        db_array_enemies = DatabaseUtils.toStringArray(liAllEnemies.ToArray());
    }

    // inits
    public override void init(IDataReader _oDataReader, int _iOffSet = 0)
    {
        // Reads the enemy string and the flag after all base and start_node columns, in the order
        // they appear in CreateTableStart.
        base.init(_oDataReader, _iOffSet);
        int iIndexOffset = base.NumberOfEntries + _iOffSet;

        db_array_enemies = _oDataReader.GetString(iIndexOffset);
        db_bool_anomalous = _oDataReader.GetInt32(iIndexOffset + 1);
    }

    //overrides

    public override string TableName => _sTableName;

    protected override string CreateTableStart => base.CreateTableStart +
                $",'array_enemies' TEXT NOT NULL," +
                $"'bool_anomalous' INT NOT NULL";
    protected override string Fields => base.Fields + $",array_enemies,bool_anomalous";
    protected override string Values => base.Values +
            "," + $"\"{db_array_enemies}\"" + "," + $"{db_bool_anomalous}";

    protected override string toString()
    {
        return base.toString() +
            $",array_enemies: {db_array_enemies}," + $"bool_anomalous: {db_bool_anomalous}";
    }

    public override int NumberOfEntries { get => base.NumberOfEntries + 2; }
    public bool Bool_anomalous { get => DatabaseUtils.fromInt(db_bool_anomalous); }

    /// <summary>
    /// Two start_combat objects compare equal when their db_amplitude_id values match, whatever
    /// their other fields hold. Anything that is not a start_combat is never equal.
    /// </summary>
    public override bool Equals(object _oObj)
    {
        start_combat oStartCombat = _oObj as start_combat;
        return oStartCombat != null && db_amplitude_id == oStartCombat.db_amplitude_id;
    }
}

/// <summary>
/// Snapshot of game state taken when a map node starts. It records the node index and seed, run
/// progression, scene, party formation and stats, inventory, resources and death wards. Array-like
/// values are kept as strings produced by DatabaseUtils.toStringArray.
/// </summary>
public class start_node : rift_event
{
    //table name
    public const string _sTableName = "start_nodes";

    //fields
    public const string entry_id = "start_nodes.entry_id";

    public const string session_id = "start_nodes.session_id";

    public const string scene_name = "start_nodes.scene_name";
    public const string node_number = "start_nodes.node_number";
    public const string seed = "start_nodes.seed";
    public const string progression = "start_nodes.progression";
    public const string array_formation_position = "start_nodes.array_formation_position";
    public const string array_adventurer_stats = "start_nodes.array_adventurer_stats";
    public const string array_inventory = "start_nodes.array_inventory";
    public const string array_resources = "start_nodes.array_resources";
    public const string array_seeds = "start_nodes.array_seeds";

    //fields variables
    [UnityEngine.SerializeField]
    string m_scene_name;
    [UnityEngine.SerializeField]
    int m_node_number;
    [UnityEngine.SerializeField]
    int m_seed;
    [UnityEngine.SerializeField]
    double m_progression;
    [UnityEngine.SerializeField]
    string m_array_formation_position;
    [UnityEngine.SerializeField]
    string m_array_adventurer_stats;
    [UnityEngine.SerializeField]
    string m_array_inventory;
    [UnityEngine.SerializeField]
    string m_array_resources;
    [UnityEngine.SerializeField]
    string m_array_seeds;

    /// <summary>
    /// These special-loot, controlled-random and seed arrays have no column in CreateTableStart,
    /// Fields or Values. They are filled by the constructor but never written to or read back from
    /// the table.
    /// </summary>
    [UnityEngine.SerializeField]
    string m_array_special_loot_hero_skill;
    [UnityEngine.SerializeField]
    string m_array_special_loot_hero_stat;
    [UnityEngine.SerializeField]
    string m_array_controlled_random_key;
    [UnityEngine.SerializeField]
    string m_array_controlled_random_value;
    [UnityEngine.SerializeField]
    string m_array_special_loot;
    [UnityEngine.SerializeField]
    string m_array_extra_special_loot;

    [UnityEngine.SerializeField]
    string m_array_deathwards_left;

    // serialization
    public static database_entry deserialize(string _sData)
    {
        return JSONSerializationManager.deserialize<start_node>(_sData);
    }

    //constructors
    public start_node() { }
    public start_node(IDataReader _oDataReader) : base(_oDataReader)
    {
        init(_oDataReader);
    }
    /// <summary>
    /// Builds the snapshot from live game state. AnalyticsManager's m_asLootInLastNode list is
    /// cleared first. setNodeNumberAndSeed runs before the other setters, and each setter fills one
    /// or more of the stored strings.
    /// </summary>
    public start_node( bool _bEmptyArgument) : base(true)
    {
        SceneSingleton<AnalyticsManager>.Instance.m_asLootInLastNode.Clear();

        setNodeNumberAndSeed();
        setSceneName();
        setInventory();
        setResources();
        setFormationPosition();
        setAdventurerStats();
        setSeeds();
        setSpecialRewards();
        setRewardsLeft();
    }

    void doDebugStuff()
    {
        if (StateMachineSingleton<MapManager>.Instance.CurrentNode != null)
        {
            Deb.log($"[Analytics] Called Start Node with seed: {StateMachineSingleton<MapManager>.Instance.CurrentNode.m_iSeed}", eLogFlags.ANALYTICS);
        }
        else
        {
            Deb.log($"[Analytics] [CombatReplay] Called Start Node with seed: {SceneSingleton<CombatReplayManager>.Instance.Seed}", eLogFlags.ANALYTICS);
        }
        SceneSingleton<GameCommon>.Instance._iIndex = 0;
    }
    void setSceneName()
    {
        // Takes the scene at the highest index among loaded scenes, i.e. the one loaded most
        // recently.
        m_scene_name = UnityEngine.SceneManagement.SceneManager.GetSceneAt(UnityEngine.SceneManagement.SceneManager.sceneCount - 1).name;

    }
    /// <summary>
    /// Without a current map node, node_number and seed are both set to -1. Progression is then
    /// left at its default of 0, because it is only read from the current run in the else branch.
    /// </summary>
    void setNodeNumberAndSeed()
    {
        if (StateMachineSingleton<MapManager>.Instance.CurrentNode == null)
        {
            m_node_number = -1;
            m_seed = -1;
        }
        else
        {
            m_node_number = StateMachineSingleton<MapManager>.Instance.getCurrentNodeTotalIndex();
            m_seed = StateMachineSingleton<MapManager>.Instance.CurrentNode.m_iSeed;
            m_progression = GameCommon.CurrentRun.getProgression();
        }
    }
    void setFormationPosition()
    {
        m_array_formation_position = DatabaseUtils.toStringArray(GameCommon.CurrentRun.m_oParty.getTeamFormationPositions());
    }
    void setAdventurerStats()
    {
        m_array_adventurer_stats = DatabaseUtils.toStringArray(AnalyticsUtils.teamToAdventurerStats(DataManager.SaveDataRun.m_aoCharacters));
    }

    void setSeeds()
    {
        m_array_seeds =  DatabaseUtils.toStringArray(RandomUtils.getRandoms().Values.ToArray());
    }

    /// <summary>
    /// When there is no SaveDataRun, all six special-reward strings stay null.
    /// </summary>
    void setSpecialRewards()
    {
        SaveDataRun oCurrentRun = DataManager.SaveDataRun;
        if (oCurrentRun != null)
        {
            m_array_special_loot_hero_skill = DatabaseUtils.toStringArray(oCurrentRun.m_asSpecialLootCharactersToGetFromHeroSkill.ToArray());
            m_array_special_loot_hero_stat = DatabaseUtils.toStringArray(oCurrentRun.m_asSpecialLootCharactersToGetFromHeroStat.ToArray());
            m_array_controlled_random_key = DatabaseUtils.toStringArray(oCurrentRun.m_dControlledRandomAmount.Keys.ToArray());
            m_array_controlled_random_value = DatabaseUtils.toStringArray(oCurrentRun.m_dControlledRandomAmount.Values.ToArray());
            m_array_special_loot = DatabaseUtils.toStringArray(oCurrentRun.m_dNodeToSpecialLoot.ToArray());
            m_array_extra_special_loot = DatabaseUtils.toStringArray(oCurrentRun.m_dNodeToExtraSpecialLoot.ToArray());
        }
    }
    void setInventory()
    {
        // Inventory slots that are null or have a null or empty ID are skipped, so only real items
        // are turned into ItemDB entries.
        List<Item> liInventory = SceneSingleton<GameCommon>.Instance.getInventory();
        List<ItemDB> liInventoryDB = new List<ItemDB>();
        foreach (Item oItem in liInventory)
        {
            if (oItem != null && !Utils.isNullOrEmpty(oItem.ID))
            {
                liInventoryDB.Add(new ItemDB(oItem));
            }
        }
        m_array_inventory = DatabaseUtils.toStringArray(liInventoryDB.ToArray());
    }
    void setResources()
    {
            // This fixed order defines what each position in m_array_resources means.
            // getResourceAmount uses the same list to find an index, so both lists must change
            // together.
            emItem[] aeItems_inventory_resources =
            {
                emItem.Gold,
                emItem.Booze,
                emItem.Wood,
                emItem.Scrap,
                emItem.Herbs,
                emItem.Food,
                emItem.EarthglassPieces,
                emItem.StrandsOfTime
            };
            int[] aiResources = new int[aeItems_inventory_resources.Count()];
            for (int i = 0; i < aeItems_inventory_resources.Length; i++)
            {
                emItem eItem = aeItems_inventory_resources[i];
                aiResources[i] = GameCommon.CurrentRun.getResourceAmount(eItem);
            }
            m_array_resources = DatabaseUtils.toStringArray(aiResources);
    }

    void setRewardsLeft()
    {
        m_array_deathwards_left = DatabaseUtils.toStringArray(DataManager.SaveDataRun.m_aoDeathWardsLeft.ToArray());
    }


    // inits
    public override void init(IDataReader _oDataReader, int _iOffSet = 0)
    {
        // Reads nine columns after the base ones, in the order of CreateTableStart: scene_name
        // through array_deathwards_left at offsets 0 to 8. This count is the 9 added in
        // NumberOfEntries.
        base.init(_oDataReader, _iOffSet);
        int iIndexOffset = base.NumberOfEntries + _iOffSet;

        m_scene_name = _oDataReader.GetString(iIndexOffset);
        m_node_number = _oDataReader.GetInt32(iIndexOffset + 1);
        m_seed = _oDataReader.GetInt32(iIndexOffset + 2);
        m_progression = _oDataReader.GetDouble(iIndexOffset + 3);
        m_array_formation_position = _oDataReader.GetString(iIndexOffset + 4);
        m_array_adventurer_stats = _oDataReader.GetString(iIndexOffset + 5);
        m_array_inventory = _oDataReader.GetString(iIndexOffset + 6);
        m_array_resources = _oDataReader.GetString(iIndexOffset + 7);
        m_array_deathwards_left = _oDataReader.GetString(iIndexOffset + 8);
    }

    //overrides

    public override string TableName => _sTableName;
    /// <summary>
    /// array_inventory is the only start_node column that allows NULL. The other eight are declared
    /// NOT NULL.
    /// </summary>
    protected override string CreateTableStart => base.CreateTableStart +
                $",'scene_name' TEXT NOT NULL," +
                $"'node_number' INTEGER NOT NULL," +
                $"'seed' INTEGER NOT NULL," +
                $"'progression' REAL NOT NULL," +
                $"'array_formation_position' TEXT NOT NULL," +
                $"'array_adventurer_stats' TEXT NOT NULL," +
                $"'array_inventory' TEXT," +
                $"'array_resources' TEXT NOT NULL," +
                $"'array_deathwards_left' TEXT NOT NULL";

    protected override string Fields => base.Fields 
        + $",scene_name" +
        $",node_number" +
        $",seed" +
        $",progression" +
        $",array_formation_position" +
        $",array_adventurer_stats" +
        $",array_inventory" +
        $",array_resources"+
        $",array_deathwards_left";

    /// <summary>
    /// Text values are wrapped in double quotes and the integers are written bare. progression is
    /// formatted through DatabaseUtils.toString before being added.
    /// </summary>
    protected override string Values => base.Values +
            "," + $"\"{m_scene_name}\"," +
            $"{m_node_number}," +
            $"{m_seed}," +
            DatabaseUtils.toString(m_progression) + "," +
            $"\"{m_array_formation_position}\"," +
            $"\"{m_array_adventurer_stats}\"," +
            $"\"{m_array_inventory}\"," +
            $"\"{m_array_resources}\"," +
            $"\"{m_array_deathwards_left}\"";

    protected override string toString()
    {
        return base.toString() +
            $",scene_name: {m_scene_name}," +
            $"node_number: {m_node_number}," +
            $"seed: {m_seed}," +
            $"progression: {m_progression}," +
            $"array_formation_position: {m_array_formation_position}" +
            $",array_adventurer_stats: {m_array_adventurer_stats}" +
            $",array_inventory: {m_array_inventory}" +
            $",array_resources: {m_array_resources}"+
            $",array_deathwards_left: {m_array_deathwards_left}";
    }

    /// <summary>
    /// Finds where the resource sits in the fixed resource order and returns that element of the
    /// parsed array. For example, Wood is at index 2, so the third stored number is returned.
    /// </summary>
    public int getResourceAmount(emItem _eResource)
    {
        emItem[] aeItems = { emItem.Gold, emItem.Booze, emItem.Wood, emItem.Scrap, emItem.Herbs, emItem.Food,emItem.EarthglassPieces, emItem.StrandsOfTime};

        int index= Utils.indexOf(aeItems, _eResource);

        return DatabaseUtils.fromStringArray<int>(m_array_resources)[index];
    }

    //getters and setters
    public override int NumberOfEntries { get => base.NumberOfEntries + 9; }
    public string Scene_name { get => m_scene_name; }
    /// <summary>
    /// Each of these getters parses its stored string again on every access instead of caching the
    /// result.
    /// </summary>
    public AdventurerStat[] Array_adventurer_stats { get => DatabaseUtils.fromStringArray<AdventurerStat>(m_array_adventurer_stats); }
    public int Node_number { get => m_node_number; }
    public int Seed { get => m_seed; }
    public double Progression { get => m_progression; }
    public Vector2[] Array_formation_position { get => DatabaseUtils.fromStringArray<Vector2>(m_array_formation_position); }

    public ItemDB[] Array_inventory { get => DatabaseUtils.fromStringArray<ItemDB>(m_array_inventory); }

    /// <summary>
    /// Returns a new list on each access, so changes to the returned list do not affect the stored
    /// string.
    /// </summary>
    public List<DeathWardsUses> DeathWardUses { get => DatabaseUtils.fromStringArray<DeathWardsUses>(m_array_deathwards_left).ToList(); }
}
