/*
 * Parses one raw text record with fixed string searches and offsets, not a JSON parser. It
 * extracts ID, index, data and event name, plus date, device ID and insert ID for remote records.
 * The constructor flag selects between the local and remote layouts. Fragments can later be copied
 * with or without data and index, have data appended, and have a marker sequence removed from
 * their data.
 */
using UnityEngine;

namespace RiftAnalytics
{
	public class Fragment
	{
		private string m_sID;
		private int m_iIndex;
		private string m_sData;
		private string m_sEventName;
		private string m_sDate;
		private string m_sDeviceID;
		private string m_sInsertID;

		public Fragment(string _sText, bool _bIsLocal)
		{
			// Every field starts empty, so a remote text without event_data yields a fragment with
			// blank fields and index 0.
			m_sData = "";
			m_sID = "";
			m_iIndex = 0;
			m_sEventName = "";
			m_sDate = "";
			m_sDeviceID = "";
			m_sInsertID = "";

			int l_iStringPos, l_iLinePos, l_iEndLinePos;
			string l_sText, l_sID, l_sIndex;

			if (!_bIsLocal)
			{
				l_iStringPos = _sText.IndexOf("event_data");
				if (l_iStringPos == -1)
					return;

				// The braces after event_data hold the ID and index; the end position reaches two
				// characters past the closing brace.
				l_iStringPos = _sText.IndexOf("{", l_iStringPos);
				l_iEndLinePos = _sText.IndexOf("}", l_iStringPos + 1) + 2;

				l_sText = _sText.Substring(l_iStringPos, l_iEndLinePos - l_iStringPos);

				l_iLinePos = l_sText.IndexOf(",") - 4;

				l_sID = l_sText.Substring(4, l_iLinePos);
				// An ID that is "0", empty or lacks an underscore becomes "error"; local records
				// use the same rule.
				m_sID = (l_sID == "0" || Utils.isNullOrEmpty(l_sID) || !l_sID.Contains("_")) ? "error" : l_sID;

				l_iStringPos = l_sText.IndexOf("index:") + 6;
				l_iLinePos = l_sText.Length - 2;

				l_sIndex = l_sText.Substring(l_iStringPos, l_iLinePos - l_iStringPos);
				m_iIndex = int.Parse(l_sIndex);

				l_iStringPos = _sText.IndexOf("event_data");
				l_iStringPos = _sText.IndexOf("{", l_iStringPos);
				l_iStringPos = _sText.IndexOf("}", l_iStringPos + 1) + 2;

				l_iEndLinePos = _sText.IndexOf("event_time", l_iStringPos) - 4;

				// Data runs from two characters after that closing brace to four characters before
				// event_time, and escaped quotes are unescaped.
				m_sData = _sText.Substring(l_iStringPos, l_iEndLinePos - l_iStringPos);
				m_sData = m_sData.Replace("\\\"", "\"");

				l_iStringPos = _sText.IndexOf("client_upload_time");
				l_iStringPos = _sText.IndexOf(":", l_iStringPos) + 2;
				l_iEndLinePos = _sText.IndexOf("\"", l_iStringPos);

				m_sDate = _sText.Substring(l_iStringPos, l_iEndLinePos - l_iStringPos);

				setEventName(_sText);

				// Device and insert IDs are each taken as 36 characters, starting 12 characters
				// after the key name.
				l_iStringPos = _sText.IndexOf("device_id") + 12;
				l_iEndLinePos = l_iStringPos + 36;

				m_sDeviceID = _sText.Substring(l_iStringPos, l_iEndLinePos - l_iStringPos);

				l_iStringPos = _sText.IndexOf("insert_id") + 12;
				l_iEndLinePos = l_iStringPos + 36;

				m_sInsertID = _sText.Substring(l_iStringPos, l_iEndLinePos - l_iStringPos);

				return;
			}

			// For local records, the event name lies between the first underscore and the next
			// one, so a prefix "x_my-event_" gives "my_event".
			int l_iStart = _sText.IndexOf("_") + 1;
			int l_iEnd = _sText.IndexOf("_", l_iStart + 1);
			m_sEventName = _sText.Substring(l_iStart, l_iEnd - l_iStart).Replace("-", "_");
			m_sEventName = m_sEventName.Replace("(", "");

			// The index is read from after "index:" up to the first closing brace, and the data is
			// everything after the second comma.
			l_iStart = _sText.IndexOf("index:") + 6;
			l_iEnd = _sText.IndexOf("}");

			l_sIndex = _sText.Substring(l_iStart, l_iEnd - l_iStart);
			m_iIndex = int.Parse(l_sIndex);

			l_iStart = _sText.IndexOf(",", _sText.IndexOf(",") + 1) + 1;
			l_iEnd = _sText.Length - 1;

			m_sData = _sText.Substring(l_iStart, l_iEnd - l_iStart + 1);
			m_sData = m_sData.Replace("\\\"", "\"");

			l_sID = _sText.Substring(4, _sText.IndexOf(",") - 4);
			m_sID = (l_sID == "0" || Utils.isNullOrEmpty(l_sID) || !l_sID.Contains("_")) ? "error" : l_sID;
		}

		public Fragment(
			Fragment _oFragment,
			bool _bCopyData,
			bool _bCopyIndex)
		{
			m_sID = _oFragment.ID;
			m_sEventName = _oFragment.EventName;
			// Index and data reset to 0 and empty when not copied, while the identity fields are
			// always copied.
			m_iIndex = _bCopyIndex ? _oFragment.Index : 0;
			m_sData = _bCopyData ? _oFragment.Data : "";
			m_sDate = _oFragment.m_sDate;
			m_sDeviceID = _oFragment.m_sDeviceID;
			m_sInsertID = _oFragment.InsertID;
		}

		private void setEventName(string _sText)
		{
			int l_iStringPos = _sText.IndexOf("\"event_type\"");
			int l_iEndLinePos = l_iStringPos + "\"event_type\"".Length;

			l_iStringPos = _sText.IndexOf("\"", l_iEndLinePos + 1) + 1;
			l_iEndLinePos = _sText.IndexOf("\"", l_iStringPos + 1);

			// Keeps the last dot-separated segment of the event_type value, cut at any quote, with
			// dashes turned into underscores, so "a.b.my-event" gives "my_event". An empty result
			// falls back to the raw value.
			m_sEventName = _sText.Substring(l_iStringPos, l_iEndLinePos - l_iStringPos).Split(".")[^1].Split("\"")[0].Replace("-", "_");

			if (Utils.isNullOrEmpty(m_sEventName))
			{
				m_sEventName = _sText.Substring(l_iStringPos, l_iEndLinePos - l_iStringPos);
			}

			m_sEventName = m_sEventName.Replace("(", "");
		}

		public void combineData(string _sData)
		{
			m_sData += _sData;
		}

		public void correctFragment()
		{
			m_sData = m_sData.Replace("**\"", "\"");
		}

		public string ID
		{
			get { return m_sID; }
		}

		public int Index
		{
			get { return m_iIndex; }
		}

		public string Data
		{
			get { return m_sData; }
		}

		public string EventName
		{
			get { return m_sEventName; }
		}

		public string Date
		{
			get { return m_sDate; }
		}

		public string DeviceID
		{
			get { return m_sDeviceID; }
		}

		public string InsertID
		{
			get { return m_sInsertID; }
		}
	}
}
