/*
 * Unity component that opens the SQLite connection while it is enabled and forwards each public
 * call unchanged to the static MySQLiteManager.
 */
using UnityEngine;
using Mono.Data.Sqlite;

public class MySQLiteManager_Mono : MonoBehaviour
{
	/// <summary>
	/// The connection is opened here and closed in OnDisable, so it stays open for the whole time
	/// the component is active.
	/// </summary>
	void OnEnable()
	{
		MySQLiteManager.openDatabase();
	}

	void OnDisable()
	{
		MySQLiteManager.closeDatabase();
	}

	public void deleteAndCreateDatabase(eDatabaseType _eType)
	{
		MySQLiteManager.deleteAndCreateDatabase(_eType);
	}

	public void handleData(bool _bIsLocalData, eDatabaseType _eType)
	{
		MySQLiteManager.handleData(_bIsLocalData, _eType);
	}

	public void debugStats(string _sVersion)
	{
		MySQLiteManager.debugStats(_sVersion);
	}

	public void debugStatErrors(string _sVersion)
	{
		MySQLiteManager.debugStatErrors(_sVersion);
	}

	public void debugErrors(string _sVersion)
	{
		MySQLiteManager.debugErrors(_sVersion);
	}

	public void debugErrorsController(string _sVersion)
	{
		MySQLiteManager.debugErrorsController(_sVersion);
	}
}
