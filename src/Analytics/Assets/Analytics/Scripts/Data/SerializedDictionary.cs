/*
 * Wraps a Dictionary with parallel key and value arrays that Unity can serialize. The arrays are
 * rebuilt after each change and before serialization, and the dictionary is rebuilt from them
 * after deserialization.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RiftAnalytics
{

	[Serializable]
	public class SerializableDictionary<TKey, TValue> : ISerializationCallbackReceiver
	{
		[SerializeField] private TKey[] m_oKeys;
		[SerializeField] private TValue[] m_oValues;

		private Dictionary<TKey, TValue> m_dDictionary;

		public SerializableDictionary()
		{
			m_dDictionary = new Dictionary<TKey, TValue>();
		}

		/// <summary>
		/// Adding an existing key overwrites its value instead of throwing.
		/// </summary>
		public void Add(TKey oKey, TValue oValue)
		{
			if (m_dDictionary.ContainsKey(oKey))
			{
				m_dDictionary[oKey] = oValue;
			}
			else
			{
				m_dDictionary.Add(oKey, oValue);
			}

			SyncArrays();
		}

		public bool Remove(TKey oKey)
		{
			if (m_dDictionary.ContainsKey(oKey))
			{
				m_dDictionary.Remove(oKey);
				SyncArrays();

				return true;
			}

			return false;
		}

		public TValue Get(TKey oKey)
		{
			return m_dDictionary[oKey];
		}

		public bool ContainsKey(TKey oKey)
		{
			return m_dDictionary.ContainsKey(oKey);
		}

		public void OnBeforeSerialize()
		{
			SyncArrays();
		}

		public void OnAfterDeserialize()
		{
			m_dDictionary = new Dictionary<TKey, TValue>();

			// Keys are assigned by index, so a key that appears twice in the arrays keeps its last
			// value.
			for (int i = 0; i < m_oKeys.Length; i++)
			{
				m_dDictionary[m_oKeys[i]] = m_oValues[i];
			}
		}

		private void SyncArrays()
		{
			int l_iCount = m_dDictionary.Count;

			// The arrays are reallocated only when the count changes; otherwise they are
			// overwritten in dictionary enumeration order.
			if (m_oKeys == null || m_oKeys.Length != l_iCount)
			{
				m_oKeys = new TKey[l_iCount];
				m_oValues = new TValue[l_iCount];
			}

			int l_iIndex = 0;
			foreach (KeyValuePair<TKey, TValue> l_oPair in m_dDictionary)
			{
				m_oKeys[l_iIndex] = l_oPair.Key;
				m_oValues[l_iIndex] = l_oPair.Value;

				l_iIndex++;
			}
		}

		/// <summary>
		/// Returns null until a change or a serialization first fills the arrays.
		/// </summary>
		public TKey[] getKeys()
		{
			return m_oKeys;
		}

		public TValue[] getValues()
		{
			return m_oValues;
		}
	}
}
