/*
 * Records the end of a campfire node: the skills used there and the combat actions, each flattened
 * to one string. The bool constructor captures live state from AnalyticsManager and
 * CombatReplayManager. It then clears the skill list, so each row holds only the skills used since
 * the previous campfire row was built. init restores the two strings from the columns after
 * end_node's, and Array_actions turns the stored text back into actions.
 */
using System;
using System.Data;
using UnityEngine.SceneManagement;
using RiftAnalytics;
using UnityEngine;

[Serializable]
public class end_campfire : end_node
{
    public const string _sTableName = "end_campfires";

    public const string entry_id = _sTableName + ".entry_id";
    public const string session_id = _sTableName + "session_id";
    public const string time = _sTableName + ".time";
    public const string scene = _sTableName + ".scene";
    public const string adventurer_stats = _sTableName + ".adventurer_stats";
    public const string array_loot = _sTableName + ".array_loot";
    public const string node_number = _sTableName + ".node_number";
    public const string array_missions_used = _sTableName + ".array_missions_used";
    public const string array_skills_used = _sTableName + ".array_skills_used";
    public const string array_actions = _sTableName + ".array_actions";

    [SerializeField] private string db_array_skills_used;

    [SerializeField]
    private string db_array_actions;

    public static database_entry deserialize(string _sData)
    {
        return JSONSerializationManager.deserialize<end_campfire>(_sData);
    }
    
    public end_campfire()
    {

    }

    /// <summary>
    /// The base constructor already dispatches to this class's init, and init runs again here.
    /// </summary>
    public end_campfire(IDataReader _oDataReader) : base(_oDataReader)
    {
        init(_oDataReader);
    }

    public end_campfire( bool _bEmptyArgument) : base( true )
    {
        // The list is copied before the Clear below. If the order were reversed, an empty list
        // would be stored.
        db_array_skills_used = DatabaseUtils.toStringArray<string>(AnalyticsManager.Instance.m_asSkillsUsedInLastCampfire.ToArray());

        db_array_actions = DatabaseUtils.toStringArray(RiftAnalytics.CombatReplayManager.Instance.Actions);

        AnalyticsManager.Instance.m_asSkillsUsedInLastCampfire.Clear();
    }

    public override void init(IDataReader _oDataReader, int _iOffSet = 0)
    {
        base.init(_oDataReader, _iOffSet);
        // The two strings follow the inherited columns. If end_node reported 5 and the offset were
        // 0, they would be read from columns 5 and 6.
        int iNextEntry = _iOffSet + base.NumberOfEntries;
        db_array_skills_used = _oDataReader.GetString(iNextEntry++);
        db_array_actions = _oDataReader.GetString(iNextEntry++);
    }
    #region database_table

    public override string TableName
    {
        get { return _sTableName; }
    }

    protected override string CreateTableStart
    {
        // The column order here must match Fields, Values and the reads in init.
        get { return base.CreateTableStart + ',' +
                "\"array_skills_used\" TEXT"
                + ",\"array_actions\" TEXT"; }
    }

    protected override string Fields
    {
        get { return base.Fields + ",array_skills_used,array_actions"; }
    }

    protected override string Values
    {
        // Each string goes between double quotes as it is, in the same order as Fields.
        get { return base.Values + ",\"" + db_array_skills_used + "\",\"" + db_array_actions + "\""; }
    }

    protected override string toString()
    {
        return base.toString() + ",array_skills_used: " + db_array_skills_used;
    }

    /// <summary>
    /// This value is added to end_node's count, so a level reading after this one starts past these
    /// columns.
    /// </summary>
    public override int NumberOfEntries
    {
        get { return base.NumberOfEntries + 3; }
    }

    /// <summary>
    /// The stored string is decoded on every access; nothing is cached.
    /// </summary>
    public RiftAnalytics.Action[] Array_actions
    {
        get
        {
            return DatabaseUtils.fromStringArray(db_array_actions);
        }
    }

    #endregion
}
