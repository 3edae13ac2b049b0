/*
 * Base class for save data that serializes every instance field declared by it and its subclasses,
 * found by reflection, skipping [NonSerialized] ones. For ISerializable formatters it writes
 * fields by name and restores those that still match. For JsonUtility, dictionary fields are
 * copied into SavedDictionary text lists before serialization and rebuilt afterwards from the
 * field's generic argument types. toText and fromText turn keys and values into text and back,
 * handling enums, tuples, strings and other convertibles, and using JSON for everything else.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using UnityEngine;

[Serializable]
public abstract class AutoSerializableData : ISerializable, ISerializationCallbackReceiver
{
    /// <summary>
    /// Holds dictionary copies only around serialization; getFields excludes this field by name, so
    /// it never copies itself.
    /// </summary>
    [SerializeField] private List<SavedDictionary> m_aoSavedDictionaries = new List<SavedDictionary>();

    public AutoSerializableData() { }

    public AutoSerializableData(SerializationInfo _oInfo, StreamingContext _oContext)
    {
        foreach (SerializationEntry l_oEntry in _oInfo)
        {
            FieldInfo l_oField = findField(l_oEntry.Name);
            // Entries with no matching field, or a value of the wrong type, are ignored, so a
            // renamed or retyped field keeps its default instead of throwing; null values are
            // assigned.
            if (l_oField != null && (l_oEntry.Value == null || l_oField.FieldType.IsInstanceOfType(l_oEntry.Value)))
            {
                l_oField.SetValue(this, l_oEntry.Value);
            }
        }
    }

    public void GetObjectData(SerializationInfo _oInfo, StreamingContext _oContext)
    {
        foreach (FieldInfo l_oField in getFields())
        {
            _oInfo.AddValue(l_oField.Name, l_oField.GetValue(this), l_oField.FieldType);
        }
    }

    // JsonUtility skips dictionaries: they travel as text pairs
    public void OnBeforeSerialize()
    {
        // The list is rebuilt on every pass, so entries from an earlier pass are not written
        // twice.
        m_aoSavedDictionaries = new List<SavedDictionary>();
        foreach (FieldInfo l_oField in getFields())
        {
            // Fields that are not dictionaries, and null dictionaries, are left to the normal
            // serializer.
            IDictionary l_dValue = l_oField.GetValue(this) as IDictionary;
            if (l_dValue == null)
            {
                continue;
            }
            SavedDictionary l_oSaved = new SavedDictionary();
            l_oSaved.m_sField = l_oField.Name;
            foreach (DictionaryEntry l_oEntry in l_dValue)
            {
                l_oSaved.m_asKeys.Add(toText(l_oEntry.Key));
                l_oSaved.m_asValues.Add(toText(l_oEntry.Value));
            }
            m_aoSavedDictionaries.Add(l_oSaved);
        }
    }

    public void OnAfterDeserialize()
    {
        if (m_aoSavedDictionaries == null)
        {
            m_aoSavedDictionaries = new List<SavedDictionary>();
        }
        foreach (SavedDictionary l_oSaved in m_aoSavedDictionaries)
        {
            FieldInfo l_oField = findField(l_oSaved.m_sField);
            // An entry naming a field that no longer exists, or is no longer a dictionary, is
            // dropped.
            if (l_oField == null || !typeof(IDictionary).IsAssignableFrom(l_oField.FieldType))
            {
                continue;
            }
            // The field's type must have two generic arguments (key, then value) and a
            // parameterless constructor for Activator.
            Type[] l_aoTypes = l_oField.FieldType.GetGenericArguments();
            IDictionary l_dValue = (IDictionary)Activator.CreateInstance(l_oField.FieldType);
            // When the key and value lists differ in length, pairs past the shorter list are
            // dropped; a repeated key keeps its last value.
            for (int i = 0; i < l_oSaved.m_asKeys.Count && i < l_oSaved.m_asValues.Count; i++)
            {
                l_dValue[fromText(l_oSaved.m_asKeys[i], l_aoTypes[0])] = fromText(l_oSaved.m_asValues[i], l_aoTypes[1]);
            }
            l_oField.SetValue(this, l_dValue);
        }
        // Cleared after restoring, so the text copies are not kept beside the live dictionaries.
        m_aoSavedDictionaries.Clear();
    }

    private FieldInfo findField(string _sName)
    {
        foreach (FieldInfo l_oField in getFields())
        {
            if (l_oField.Name == _sName)
            {
                return l_oField;
            }
        }
        return null;
    }

    private IEnumerable<FieldInfo> getFields()
    {
        // Walks from the runtime type up the base chain with DeclaredOnly at each level, so
        // private base fields are included and derived fields come first; findField therefore
        // prefers a derived field when names repeat.
        for (Type l_oType = GetType(); l_oType != null && l_oType != typeof(object); l_oType = l_oType.BaseType)
        {
            foreach (FieldInfo l_oField in l_oType.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (!l_oField.IsDefined(typeof(NonSerializedAttribute), false) && l_oField.Name != "m_aoSavedDictionaries")
                {
                    yield return l_oField;
                }
            }
        }
    }

    /// <summary>
    /// Tuple parts are joined with the ASCII unit-separator control character.
    /// </summary>
    private const char TUPLE_SEPARATOR = '\u001f';

    private static string toText(object _oValue)
    {
        if (_oValue == null)
        {
            // Null becomes empty text, which fromText turns back into null for types read through
            // JSON.
            return "";
        }
        // Tuples are flattened part by part, recursively; for example, (3, "a") becomes "3", the
        // separator, then "a".
        if (_oValue is ITuple l_oTuple)
        {
            string[] l_asParts = new string[l_oTuple.Length];
            for (int i = 0; i < l_oTuple.Length; i++)
            {
                l_asParts[i] = toText(l_oTuple[i]);
            }
            return string.Join(TUPLE_SEPARATOR.ToString(), l_asParts);
        }
        if (_oValue is IConvertible)
        {
            // The invariant culture writes 1.5 with a dot whatever the player's locale, matching
            // the parse in fromText.
            return Convert.ToString(_oValue, CultureInfo.InvariantCulture);
        }
        return JsonUtility.ToJson(_oValue);
    }

    private static object fromText(string _sText, Type _oType)
    {
        if (_oType.IsEnum)
        {
            // Enums are tested first because Convert.ChangeType cannot build an enum from text;
            // they are parsed by name, which is what Convert.ToString wrote.
            return Enum.Parse(_oType, _sText);
        }
        if (typeof(ITuple).IsAssignableFrom(_oType))
        {
            Type[] l_aoTypes = _oType.GetGenericArguments();
            string[] l_asParts = _sText.Split(TUPLE_SEPARATOR);
            object[] l_aoValues = new object[l_aoTypes.Length];
            for (int i = 0; i < l_aoTypes.Length; i++)
            {
                // Missing parts are read from empty text; for example, a saved "3" for a two-part
                // tuple fills the second part from "".
                l_aoValues[i] = fromText(i < l_asParts.Length ? l_asParts[i] : "", l_aoTypes[i]);
            }
            return Activator.CreateInstance(_oType, l_aoValues);
        }
        if (_oType == typeof(string))
        {
            // Strings are returned as they are, before the IConvertible branch.
            return _sText;
        }
        if (typeof(IConvertible).IsAssignableFrom(_oType))
        {
            return Convert.ChangeType(_sText, _oType, CultureInfo.InvariantCulture);
        }
        // Empty text for a type read through JSON yields null.
        return string.IsNullOrEmpty(_sText) ? null : JsonUtility.FromJson(_sText, _oType);
    }

    [Serializable]
    private class SavedDictionary
    {
        public string m_sField;
        public List<string> m_asKeys = new List<string>();
        public List<string> m_asValues = new List<string>();
    }
}
