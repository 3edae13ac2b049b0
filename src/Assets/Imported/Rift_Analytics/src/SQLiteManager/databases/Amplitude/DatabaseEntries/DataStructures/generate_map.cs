/*
 * Logs a map generation event with its random seed and the map part, as two columns of
 * generate_maps after the rift_event columns. The parameterised constructor fills both for
 * insertion and init reads them back past the inherited columns. Seed and Part expose them, and
 * Part turns the stored enum name back into an eMapPart.
 */
using Mono.Data.Sqlite;
using System;
using System.Data;
using RiftAnalytics;

[Serializable]
public class generate_map : rift_event
{
    public const string _sTableName = "generate_maps";

    public const string entry_id = _sTableName + ".entry_id";
    public const string session_id = _sTableName + ".session_id";
    public const string time = _sTableName + ".time";
    public const string seed = _sTableName + ".seed";
    public const string part = _sTableName + ".part";

    [UnityEngine.SerializeField]
    private int db_seed;

    [UnityEngine.SerializeField]
    private string db_part;

    public static database_entry deserialize(string _sData)
    {
        return JSONSerializationManager.deserialize<generate_map>(_sData);
    }
    
    public generate_map()
    {

    }

    public generate_map(int _iSeed, eMapPart _eMapPart)  : base( true )
    {
        db_seed = _iSeed;
        // The part is taken from the saved run's current map part and stored as its enum name.
        db_part = DataManager.SaveDataRun.m_eMapPart.ToString();
    }

    public generate_map(IDataReader _oDataReader) : base( _oDataReader )
    {
        init(_oDataReader);
    }

    public override void init(IDataReader _oDataReader, int _iOffSet = 0)
    {
        base.init(_oDataReader, _iOffSet);
        // Seed is read first and part second, the same order as Fields and Values.
        int iNextEntry = base.NumberOfEntries + _iOffSet;
        db_seed = _oDataReader.GetInt32(iNextEntry++);
        db_part = _oDataReader.GetString(iNextEntry++);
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
            return base.CreateTableStart + 
                    ",'seed' INTEGER NOT NULL,'part' TEXT NOT NULL";
        }
    }

    protected override string Fields
    {
        get
        {
            return base.Fields
                                    + ",seed,part";
        }
    }

    protected override string Values
    {
        get
        {
            // Seed is written as a bare number and part as quoted text.
            return base.Values
                                    + "," + string.Format("{0},", db_seed)
                                    + "\"" + db_part + "\"";
        }
    }

    protected override string toString()
    {
        return base.toString()
                                + "," + string.Format( "seed: {0},", db_seed)
                                + "part: " + db_part + ")";
    }

    public override int NumberOfEntries
    {
        get
        {
            return base.NumberOfEntries + 2;
        }
    }

    public int Seed
    {
        get
        {
            return db_seed;
        }
    }

    public eMapPart Part
    {
        get
        {
            // Enum.Parse is case-sensitive here and throws if the stored text is not an eMapPart
            // name.
            return (eMapPart)Enum.Parse(typeof(eMapPart), db_part);
        }
    }
    #endregion
}
