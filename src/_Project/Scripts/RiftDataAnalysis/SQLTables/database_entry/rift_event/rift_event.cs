/*
 * Abstract base for analytics event rows that adds time, session id and two amplitude columns to
 * database_entry. An event is either captured from game state by the bool constructor or read back
 * from a row, and each level of the class chain reads its columns at an offset equal to its
 * parent's NumberOfEntries. Subclasses append to CreateTableStart, Fields and Values.
 */
using Mono.Data.Sqlite;
using RiftAnalytics;
using System;
using System.Data;
using UnityEngine;

[System.Serializable]
public abstract class rift_event : database_entry
{
	public const string session_id = ".session_id";
	public const string time = ".time";
	public const string amplitude_date = ".amplitude_date";
	public const string amplitude_id = ".amplitude_id";

	[SerializeField] protected float db_time;
	protected int db_session_guid;
	protected string db_amplitude_date;
	protected string db_amplitude_id;

	[SerializeField] protected string m_version;
	[SerializeField] protected string m_userGUID;
	[SerializeField] protected int m_run_id;
	[SerializeField] protected string m_session_guid;
	[SerializeField] protected string m_steam_nick;

	public rift_event() : base() {}	

	/// <summary>
	/// This records the current version, the user GUID, the run id, the session GUID, and the total
	/// time played as db_time; the Steam nick starts empty.
	/// </summary>
	public rift_event(bool _bEmptyArgument)
	{
		m_version = DataManager.Instance.CurrentVersion;
		m_userGUID = AnalyticsManager.Instance.getGUID();
		db_time = DataManager.SaveDataProgression.m_fTotalTimePlayed;
		m_run_id = AnalyticsManager.Instance.RunID;
		m_session_guid = GameplayManager.Instance.getSessionID();
		Deb.log("SEND Session ID: " + m_session_guid, eLogFlags.ANALYTICS);
		m_steam_nick = "";
	}

	public rift_event(IDataReader _oDataReader) : base(_oDataReader) 
	{ 
		// init is virtual, so this runs the most derived override, such as new_session.init, and
		// every level's columns are read before the subclass constructor body runs.
		init(_oDataReader, 0);
	}

	override public void init(IDataReader _oDataReader, int _iOffSet = 0)
	{
		base.init(_oDataReader, _iOffSet);

		int iTempOffset = base.NumberOfEntries + _iOffSet;

		db_time = _oDataReader.GetFloat(iTempOffset + 0);
		db_session_guid = _oDataReader.GetInt32(iTempOffset + 1);
		db_amplitude_date = _oDataReader.GetString(iTempOffset + 2);
		db_amplitude_id = _oDataReader.GetString(iTempOffset + 3);
	}

	protected override string toString()
	{
		return "time: " + db_time.ToString().Replace(",", ".") + "," +
			"session_id: " + m_session_guid + "," +
			"amplitude_date: " + db_amplitude_date + "," +
			"amplitude_id: " + db_amplitude_id;
	}

	protected override string CreateTableStart
	{
		get
		{
			return base.CreateTableStart +
						",'time' REAL NOT NULL," +
						"'session_id' INTEGER NOT NULL," +
						"'amplitude_date' TEXT," +
						"'amplitude_id' TEXT";
		}
	}

	protected override string CreateTableEnd
	{
		get
		{
			// This adds a foreign key from the id column to the new_sessions row that has the same
			// id.
			return base.CreateTableEnd + ",FOREIGN KEY('" + IDFieldName + "') REFERENCES 'new_sessions'('" + IDFieldName + "')";
		}
	}

	protected override string Fields
	{
		get
		{
			// The list does not begin with base.Fields, so the database_entry columns are left out
			// of the insert, and Values leaves them out in the same order.
			return "time,session_id,amplitude_date,amplitude_id";
		}
	}

	protected override string Values
	{
		get
		{
			// Float text depends on the culture, so commas are replaced: in a culture that writes
			// 12,5 the value becomes 12.5 and does not split into two SQL values.
			return db_time.ToString().Replace(",", ".") + "," +
				string.Format("{0},", db_session_guid) +
				"\"" + escapeSqlText(db_amplitude_date) + "\"," +
				"\"" + escapeSqlText(db_amplitude_id) + "\"";
		}
	}

	protected static string escapeSqlText(string _sValue)
	{
		// Each double quote is doubled, so a"b becomes a""b inside the quoted literal; null stays
		// null, and after concatenation it becomes an empty quoted value.
		return _sValue == null ? null : _sValue.Replace("\"", "\"\"");
	}

	public float Time
	{
		get { return db_time;  }
	}

	public string TimeString
	{
		get { return db_time.ToString().Replace(',', '.'); }
	}

	public string AmplitudeDate
	{
		get { return db_amplitude_date; }
		set	{ db_amplitude_date = value; }
	}

	public string AmplitudeID
	{
		get { return db_amplitude_id; }
		set	{ db_amplitude_id = value; }
	}

	public string UserGUID
	{
		get { return m_userGUID; }
	}

	public string SteamNick
    {
		get { return m_steam_nick; }
    }

	public int RunID
    {
		get { return m_run_id; }
    }

	public string SessionGUID
    {
		get { return m_session_guid; }
		set { m_session_guid = value; }
    }

	public int Session_id
    {
		get { return db_session_guid; }
		set { db_session_guid = value; }
	}

	public override int NumberOfEntries
	{
		// These are the four columns that init reads.
		get { return base.NumberOfEntries + 4; }
	}
}
