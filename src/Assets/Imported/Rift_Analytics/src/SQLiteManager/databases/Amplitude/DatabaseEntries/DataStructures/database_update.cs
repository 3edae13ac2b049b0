/*
 * Records one timestamp row in the database_update table as UTC text that joins a British
 * long-date string and a long-time string. The constructor that takes a DateTime builds the text.
 * Fields and Values supply it for an insert, init reads it back one column past the base class's
 * columns, and Date passes the stored text to Date.createFromDatabaseDate.
 */
using Mono.Data.Sqlite;
using RiftAnalytics;
using System;
using System.Data;
using System.Globalization;

[Serializable]
public class database_update : database_entry
{
    public const string _sTableName = "database_update";

    public const string entry_id = _sTableName + ".entry_id";

    private string db_date;

    public database_update()
    {

    }

    public database_update(DateTime _oDateTime)
    {
        // Both halves use UTC. The date uses the en-GB long date pattern, but ToLongTimeString
        // follows the current thread culture, so the time part can differ between machines.
        db_date = _oDateTime.ToUniversalTime().ToString("D", new CultureInfo("en-GB")) + " | " + _oDateTime.ToUniversalTime().ToLongTimeString();
    }

    public override string TableName
    {
        get { return _sTableName; }
    }

    protected override string CreateTableStart
    {
        get { return base.CreateTableStart + ",'date' TEXT"; }
    }

    protected override string Fields
    {
        get { return "date"; }
    }

    protected override string Values
    {
        get { return "\"" + db_date + "\""; }
    }

    public override void init(IDataReader _oDataReader, int _iOffset = 0)
    {
        base.init(_oDataReader, _iOffset);
        int iNextEntry = base.NumberOfEntries + _iOffset; db_date = _oDataReader.GetString(iNextEntry);
    }

    protected override string toString()
    {
        return "date : " + db_date;
    }

    public override int NumberOfEntries
    {
        get { return base.NumberOfEntries + 1; }
    }

    public Date Date
    {
        get 
        {
            return Date.createFromDatabaseDate(db_date);
        }
    }
}
