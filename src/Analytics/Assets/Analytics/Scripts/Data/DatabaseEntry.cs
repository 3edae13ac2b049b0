/*
 * Base for entries that round-trip through JSON via JSONSerializationManager, carry an integer ID,
 * and convert to a database_entry through createEntry.
 */
using System;
using UnityEngine;

namespace RiftAnalytics
{
	[Serializable]
	public abstract class DatabaseEntry
	{
		[SerializeField] protected int m_iID;

		public abstract database_entry createEntry();

		public static DatabaseEntry deserialize(string _sRawData)
		{
			return JSONSerializationManager.deserialize<DatabaseEntry>(_sRawData);
		}

		public virtual string serialize()
		{
			return JSONSerializationManager.serialize(this);
		}

		/// <summary>
		/// Ignores the current instance and returns a new object parsed from the text, the same as
		/// the static deserialize.
		/// </summary>
		public DatabaseEntry deserializeInstance(string _sRawData)
		{
			return JSONSerializationManager.deserialize<DatabaseEntry>(_sRawData);
		}

		public int ID
		{
			get { return m_iID; }
			set { m_iID = value; }
		}
	}
}
