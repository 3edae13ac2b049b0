/*
 * Records, as a log event, the save version, game version and change version involved in a version
 * change. The values arrive from GameVersion values in a constructor, from a database row through
 * init, or from JSON through deserialize. Each SQL-building property adds this type's three
 * columns after the base class's columns in the same order: save, game, change. This keeps the
 * table schema, field list, value list, column count and the reads in init lined up.
 */
using System;
using System.Data;
using UnityEngine;
using RiftAnalytics;

public class apply_version_change : rift_event
{
    public const string _sTableName = "apply_version_changes";

    [SerializeField]
    string db_save_version;
    [SerializeField]
    string db_game_version;
    [SerializeField]
    string db_change_version;

    public static database_entry deserialize(string _sData) {
        return JSONSerializationManager.deserialize<apply_version_change>(_sData);
    }

    public apply_version_change() {

    }

    public apply_version_change(IDataReader _oDataReader) : base(_oDataReader) {
        init(_oDataReader);
    }

    public apply_version_change(GameVersion _iSaveVersion, GameVersion _iGameVersion, GameVersion _iChangeVersion)
        : base(true) {
        db_save_version = _iSaveVersion.ToString();
        db_game_version = _iGameVersion.ToString();
        db_change_version = _iChangeVersion.ToString();
    }

    public override void init(IDataReader _oDataReader, int _iOffSet = 0) {
        base.init(_oDataReader, _iOffSet);
        // Reads start after the base class's columns, so base.NumberOfEntries is used rather than
        // this type's own count, which already includes the three added here. For example, with a
        // base count of 4 and an offset of 0, save_version is read from column 4, game_version
        // from 5 and change_version from 6.
        int iCount = base.NumberOfEntries + _iOffSet;

        db_save_version = _oDataReader.GetString(iCount);
        db_game_version = _oDataReader.GetString(iCount + 1);
        db_change_version = _oDataReader.GetString(iCount + 2);


    }

    public override string TableName {
        get {
            return apply_version_change._sTableName;
        }
    }

    protected override string CreateTableStart {
        get {
            return base.CreateTableStart + ",'save_version' TEXT NOT NULL"
                                         + ",'game_version' TEXT NOT NULL"
                                         + ",'change_version' TEXT NOT NULL";
        }
    }

    protected override string Fields {
        get {
            return base.Fields + ",save_version,game_version,change_version";
        }
    }

    protected override string Values {
        get {
            // Each value sits inside double quotes, so escape doubles any embedded quote, turning
            // a"b into "a""b". A null value passes through escape and concatenates as an empty
            // string.
            return base.Values + ",\"" + escape(db_save_version) + "\",\"" + escape(db_game_version) + "\",\"" + escape(db_change_version) + "\"";
        }
    }

    static string escape(string _sValue) {
        return _sValue == null ? _sValue : _sValue.Replace("\"", "\"\"");
    }

    protected override string toString() {
        return "save_version: " + db_save_version + ",game_version: " + db_game_version + ",change_version: " + db_change_version;
    }

    public override int NumberOfEntries {
        get {
            // The three added here must match the three columns in CreateTableStart and Fields and
            // the three reads in init.
            return base.NumberOfEntries + 3;
        }
    }
}
