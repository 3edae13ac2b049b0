/*
 * Records how and where the player left the game: the exit type and the game location, both stored
 * as enum names. The eExitGame constructor reads the location from GameplayManager when the row is
 * built. init restores both strings from the columns after rift_event's, and the GameLocation and
 * Type properties parse them back into enums. There is no reader constructor, so loading a row
 * means calling init on an instance made with the parameterless constructor.
 */
using Mono.Data.Sqlite;
using System;
using System.Data;
using RiftAnalytics;

[Serializable]
public class exit_game : rift_event
{
    public const string _sTableName = "exit_games";

    public const string entry_id = _sTableName + ".entry_id";
    public const string session_id = _sTableName + ".session_id";
    public const string time = _sTableName + ".time";

    [UnityEngine.SerializeField]
    private string db_game_location;

    [UnityEngine.SerializeField]
    private string db_type;

    public static database_entry deserialize(string _sData)
    {
        return JSONSerializationManager.deserialize<exit_game>(_sData);
    }

    public exit_game()
    {

    }

    public exit_game(eExitGame eType) : base( true )
    {
        db_game_location = SceneSingleton<GameplayManager>.Instance.getGameLocation().ToString();
        // The enum is stored by name, not by number, so that Type can parse it back.
        db_type = eType.ToString();
    }

    public override void init(IDataReader _oDataReader, int _iOffSet = 0)
    {
        base.init(_oDataReader, _iOffSet);
        int iNextEntry = base.NumberOfEntries + _iOffSet;
        db_game_location = _oDataReader.GetString(iNextEntry++);
        db_type = _oDataReader.GetString(iNextEntry++);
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
            // Both columns are NOT NULL, and their order matches Fields, Values and init.
            return base.CreateTableStart + ',' +
                    "'game_location' STRING NOT NULL, 'type' STRING NOT NULL";
        }
    }

    protected override string Fields
    {
        get { return base.Fields + ",game_location,type"; }
    }

    protected override string Values
    {
        get
        {
            return base.Values + ",\"" + db_game_location + "\",\"" +
            db_type + "\"";
        }
    }

    protected override string toString()
    {
        return base.toString() + ",game location: " + db_game_location + ", type: " + db_type + ")";
    }

    /// <summary>
    /// Adds two for the game_location and type columns.
    /// </summary>
    public override int NumberOfEntries
    {
        get { return base.NumberOfEntries + 2; }
    }

    public eGameLocation GameLocation
    {
        get
        {
            // Enum.Parse throws ArgumentException if the stored text names no eGameLocation
            // member.
            return (eGameLocation)Enum.Parse(typeof(eGameLocation), db_game_location);
        }
    }

    public eExitGame Type
    {
        get
        {
            // Enum.Parse throws the same way if the stored text is not an eExitGame member name.
            return (eExitGame)Enum.Parse(typeof(eExitGame), db_type);
        }
    }
    #endregion
}
