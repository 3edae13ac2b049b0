/*
 * Stores a caught error as a row. The row holds an exception description tagged with the current
 * game location, the message, and a version string kept in m_version from rift_event. The
 * two-string constructor builds the row from live state, while the reader constructor and init
 * restore it from a query row, where the three columns follow rift_event's. Values rewrites quote
 * characters before insertion so the text fits inside the double-quoted literals.
 */
using Mono.Data.Sqlite;
using System;
using System.Data;
using UnityEngine;
using RiftAnalytics;

[Serializable]
public class error : rift_event
{
    public const string _sTableName = "errors";

    public const string entry_id = _sTableName + ".entry_id";
    public const string session_id = _sTableName + ".session_id";
    public const string time = _sTableName + ".time";
    public const string amplitude_date = _sTableName + ".amplitude_date";
    public const string amplitude_id = _sTableName + ".amplitude_id";
    public const string exception = _sTableName + ".exception";
    public const string message = _sTableName + ".message";
    public const string version = _sTableName + ".version";

    [SerializeField]
    private string db_exception;

    [SerializeField]
    private string db_message;

    public static database_entry deserialize(string _sData)
    {
        return JSONSerializationManager.deserialize<error>(_sData);
    }

    public error()
    {

    }

    public error(IDataReader _oDataReader) : base(_oDataReader)
    {
        init(_oDataReader);
    }

    public error(string _sException, string _sMessage) : base( true )
    {
        // For example, the type NullReferenceException in a location that formats as Town gives
        // [Type, NullReferenceException][GameLocation, Town].
        db_exception = "[Type, " + _sException + "]" + string.Format("[GameLocation, {0}]", SceneSingleton<GameplayManager>.Instance.getGameLocation());
        db_message = _sMessage;
    }

    public override void init(IDataReader _oDataReader, int _iOffSet = 0)
    {
        base.init(_oDataReader, _iOffSet);
        int iNextEntry = base.NumberOfEntries + _iOffSet;
        // The read order is exception, message, version, the same order as Fields and
        // CreateTableStart.
        db_exception = _oDataReader.GetString(iNextEntry++);
        db_message = _oDataReader.GetString(iNextEntry++);
        m_version = _oDataReader.GetString(iNextEntry++);
    }

    protected override string toString()
    {
        return base.toString() + ",(exception: " + db_exception + ", message: " + db_message + ", version: " + m_version;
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
            // exception and message are NOT NULL, so both must be set before an insert. version
            // may be left empty.
            return base.CreateTableStart + ',' +
                    "'exception' TEXT NOT NULL,"
                    + "'message' TEXT NOT NULL,"
                    + "'version' TEXT";
        }
    }

    protected override string Fields
    {
        get { return base.Fields + ",exception,message,version"; }
    }

    protected override string Values
    {
        // Single quotes become newlines and double quotes are doubled, so a message like He said
        // "hi" is stored as He said ""hi"". m_version is inserted without this rewriting.
        get { return base.Values + ",\"" + db_exception.Replace("'", "\n").Replace("\"", "\"\"") + "\",\"" + db_message.Replace("'","\n").Replace("\"", "\"\"") + "\",\"" + m_version + "\""; }
    }

    public string Exception
    {
        get
        {
            return db_exception; 
        }
    }

    public string Message
    {
        get { return db_message; }
    }

    public string Version
    {
        get { return m_version; }
    }

    /// <summary>
    /// Adds three for the exception, message and version columns.
    /// </summary>
    public override int NumberOfEntries
    {
        get { return base.NumberOfEntries + 3; }
    }

    #endregion
}
