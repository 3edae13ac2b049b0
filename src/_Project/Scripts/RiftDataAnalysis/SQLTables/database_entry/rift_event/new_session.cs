/*
 * Row type for the new_sessions table, which adds a run id, a version and a locally generated GUID
 * to the columns of rift_event. A row is either built from live game state by the three-argument
 * constructor or read from a query result through init. CreateTableStart, Fields and Values each
 * add to the strings built by the base class, so the schema and the insert text grow level by
 * level.
 */
using Mono.Data.Sqlite;
using RiftAnalytics;
using System.Data;
using UnityEngine;

[System.Serializable]
public class new_session : rift_event
{
	/// <summary>
	/// These constants hide the inherited ones and give column names qualified by the table, such
	/// as new_sessions.run_id.
	/// </summary>
	new public const string _sTableName = "new_sessions";

	new public const string entry_id = _sTableName + ".entry_id";
	new public const string time = _sTableName + ".time";
	new public const string session_id = _sTableName + ".session_id";
	public const string run_id = _sTableName + ".run_id";
	public const string version = _sTableName + ".version";
	public const string local_generated_guid = _sTableName + ".local_generated_guid";

	int db_run_id;
	string db_version;
	[SerializeField] string db_local_generated_guid;
	
	new public static new_session deserialize(string _sData)
	{
		return JSONSerializationManager.deserialize<new_session>(_sData);
	}

	public new_session() : base() { }

	public new_session(IDataReader _oDataReader) : base(_oDataReader) { }

	/// <summary>
	/// base(true) fills the shared event fields from the managers, and then this body sets the
	/// three columns this table adds; the GUID comes from _sID.
	/// </summary>
	public new_session(bool _bEmptyArgument, bool _bOverrideRunID, string _sID): base(true)
	{
		db_run_id = AnalyticsManager.Instance.RunID;
		db_version = DataManager.Instance.CurrentVersion;
		db_local_generated_guid = _sID;
	}

	override public void init(IDataReader _oDataReader, int _iOffSet = 0)
	{
		base.init(_oDataReader, _iOffSet);

		// These reads start after the parent's columns: with offset 0, and N columns from
		// database_entry, rift_event reads N..N+3 and this method reads N+4..N+6.
		int iTempOffset = base.NumberOfEntries + _iOffSet;

		db_run_id = _oDataReader.GetInt32(iTempOffset + 0);
		db_version = _oDataReader.GetString(iTempOffset + 1);
		db_local_generated_guid = _oDataReader.GetString(iTempOffset + 2);
	}

	protected override string CreateTableStart
	{
		get
		{
			return base.CreateTableStart +
			",'run_id' INTEGER NOT NULL, " +
			"'version' STRING NOT NULL, " +
			"'local_generated_guid' STRING NOT NULL, " +
			"FOREIGN KEY('run_id') REFERENCES 'runs'('" + IDFieldName +"')";
		}
	}

	protected override string Fields
	{
		get
		{
			return base.Fields + "," +
			"run_id," +
			"version," +
			"local_generated_guid";
		}
	}

	/// <summary>
	/// The run id and version written here come from the m_ fields filled by the rift_event(bool)
	/// constructor; the Run_id setter updates both run id fields.
	/// </summary>
	protected override string Values
	{
		get
		{
			return base.Values + "," + string.Format("{0},", m_run_id)
				+ "\"" + escapeSqlText(m_version) + "\","
				+ "\"" + escapeSqlText(db_local_generated_guid) + "\"";
		}
	}

	protected override string toString()
	{
		return base.toString() + "," + string.Format("run_id: {0},", m_run_id)
			+ "version: " + m_version + "," + "local_generated_guid: " + db_local_generated_guid;
	}

	public override string TableName
    {
		get { return _sTableName; }
	}

	public override int NumberOfEntries
    {
		// This adds three to the parent's count, one for each read in init, and any subclass would
		// start its own reads after this count.
		get { return base.NumberOfEntries + 3; }
	}


	public int Run_id
    {
		get { return db_run_id; }
		set { db_run_id = value; m_run_id = value; }
    }

	public string Version
    {
		get { return db_version; }
    }

	public string Session_GUID
	{
		get { return db_local_generated_guid; }
		set { db_local_generated_guid = value; }
	}
}
