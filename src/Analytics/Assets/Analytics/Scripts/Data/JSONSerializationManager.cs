/*
 * Converts objects to and from JSON through Unity's JsonUtility: writing can log a pretty-printed
 * copy, generic reading logs failures and returns a default, and runtime-typed reading fills a new
 * instance.
 */
using UnityEngine;

namespace RiftAnalytics
{

	public class JSONSerializationManager
	{
		public static string serialize(object _oRawData, bool _bDebug = false)
		{
			string l_sSerializedString = JsonUtility.ToJson(_oRawData);

			// The logged copy is serialized a second time with pretty-printing, while the compact
			// string is returned.
			if (_bDebug)
				Debug.Log("Serialized JSON: " + JsonUtility.ToJson(_oRawData, true));

			return l_sSerializedString;
		}

		public static T deserialize<T>(string _sRawData)
		{
			try
			{
				return JsonUtility.FromJson<T>(_sRawData);
			}
			catch (System.Exception l_oException)
			{
				Deb.logError(string.Format("[Analytics] Failed to generate a {0} class instance | Error: {1} Message: {2} | Data: {3}", typeof(T), l_oException.GetType(), l_oException.Message, _sRawData));
				// For reference types this is null, so callers must check the result.
				return default;
			}
		}

		public static object deserialize(string _sRawData, System.Type _oType)
		{
			// This needs a parameterless constructor, and exceptions here propagate, unlike in the
			// generic overload.
			object l_oInstance = System.Activator.CreateInstance(_oType);

			JsonUtility.FromJsonOverwrite(_sRawData, l_oInstance);

			return l_oInstance;
		}
	}
}
