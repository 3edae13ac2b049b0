/*
 * Base for rows stored in SQLite. Each subclass supplies a table name and comma-joined column
 * definitions, field names and values, and this class joins them into CREATE TABLE, INSERT and
 * DROP statements. Reading runs the other way. init takes a data reader and an offset, and each
 * override calls the base init first. It then reads its own columns from offset plus the base's
 * NumberOfEntries, so the column order in a query must follow the chain of CreateTableStart
 * definitions. Query failures are caught and logged, not thrown.
 */
using UnityEngine;
using System.Data;
using System;

[Serializable]
public abstract class database_entry
{
    public const string _sTableName = "";
    public const string _sEntryIDFieldName = "";

    public const string entry_id = _sTableName + ".entry_id";

    /// <summary>
    /// Row id, taken from column _iOffset in init, or after an insert from the largest entry_id in
    /// the table.
    /// </summary>
    protected int db_entry_id;

    protected abstract string toString();

    public abstract string TableName { get; }
    protected abstract string Fields { get; }
    protected abstract string Values { get; }



    public database_entry()
    {

    }

    /// <summary>
    /// init is virtual, so a subclass override runs here before the subclass constructor body
    /// starts.
    /// </summary>
    public database_entry(IDataReader _oDataReader)
    {
        init(_oDataReader);
    }

    public virtual string serialize()
    {
        return RiftAnalytics.JSONSerializationManager.serialize(this);
    }

    public virtual void init(IDataReader _oDataReader, int _iOffset = 0)
    {
        // The entry id is always the first column of this entry's block; subclasses read their
        // columns after it.
        db_entry_id = _oDataReader.GetInt32(_iOffset);
    }

    public void createTable(IDbConnection _oDatabaseConnection)
    {
        IDbCommand oQuery = _oDatabaseConnection.CreateCommand();
        // When CreateTableEnd is empty, no trailing comma is added. With the defaults, the
        // statement reads CREATE TABLE IF NOT EXISTS 'name'('entry_id' INTEGER NOT NULL
        // UNIQUE,PRIMARY KEY('entry_id' AUTOINCREMENT)).
        string sEnd = Utils.isNullOrEmpty(CreateTableEnd) ? "" : "," + CreateTableEnd;
        oQuery.CommandText = "CREATE TABLE IF NOT EXISTS '" + TableName + "'(" + CreateTableStart + sEnd + ");";
        try
        {
            oQuery.ExecuteNonQuery();
        }
        catch
        {
            Debug.Log("Query ERROR: " + oQuery.CommandText);
        }
    }

    /// <summary>
    /// Static and takes the name directly, so a table can be dropped without building an entry.
    /// </summary>
    public static void dropTable(IDbConnection _oDatabaseConnection, string _sTableName)
    {
        IDbCommand oQuery = _oDatabaseConnection.CreateCommand();
        oQuery.CommandText = "DROP TABLE IF EXISTS " + _sTableName;
        try
        {
            oQuery.ExecuteNonQuery();
        }
        catch
        {
            Debug.Log("Query ERROR: " + oQuery.CommandText);
        }
    }

    public bool createEntry(IDbConnection _oDatabaseConnection, IDbTransaction _oTransaction = null)
    {
        IDbCommand oQuery = _oDatabaseConnection.CreateCommand();
        if (_oTransaction != null)
        {
            oQuery.Transaction = _oTransaction;
        }
        // Fields and Values must list columns in the same order, with each subclass appending its
        // part after the base's part.
        oQuery.CommandText = "INSERT INTO " + TableName + " (" + Fields + ") VALUES (" + Values + ")";

        try
        {
            oQuery.ExecuteNonQuery();
            // The same command object is reused, so the id lookup runs inside the given
            // transaction, if there is one.
            oQuery.CommandText = "SELECT MAX(" + IDFieldName + ") FROM " + TableName;
            db_entry_id = Convert.ToInt32(oQuery.ExecuteScalar().ToString());
            return true;
        }
        catch
        {
            // The text logged is whichever statement was assigned last, the INSERT or the SELECT.
            // On failure db_entry_id keeps its old value.
            Debug.LogError("Query ERROR: " + oQuery.CommandText);
            return false;
        }
    }

    public override string ToString()
    {
        return "(" + toString() + ")";
    }

    protected virtual string CreateTableStart
    {
        get { return "'entry_id' INTEGER NOT NULL UNIQUE"; }
    }

    protected virtual string CreateTableEnd
    {
        get
        {
            return @"PRIMARY KEY('entry_id' AUTOINCREMENT)";
        }
    }

    /// <summary>
    /// Number of columns this level reads in init. Each subclass adds its own count, so the next
    /// level knows where its columns start.
    /// </summary>
    public virtual int NumberOfEntries
    {
        get { return 1; }
    }

    protected string IDFieldName
    {
        get { return "entry_id"; }
    }

    public int ID
    {
        get { return db_entry_id; }
    }
}
