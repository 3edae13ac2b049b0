// Stand-in for UnityEngine.JsonUtility: Unity's rules (public / [SerializeField] fields, lists, arrays, nested [Serializable] types, enums as numbers, no dictionaries).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    public static class JsonUtility
    {
        const int MAX_DEPTH = 10;
        const string TYPE_KEY = "$type";

        public static string ToJson(object _oObject) => ToJson(_oObject, false);

        public static string ToJson(object _oObject, bool _bPrettyPrint)
        {
            if (_oObject == null)
            {
                return "";
            }
            Type l_oType = _oObject.GetType();
            if (l_oType.IsPrimitive || l_oType.IsEnum || _oObject is string || _oObject is IList)
            {
                return "{}";
            }
            StringBuilder l_oBuilder = new StringBuilder();
            writeObject(l_oBuilder, _oObject, _bPrettyPrint, 0, false);
            return l_oBuilder.ToString();
        }

        public static T FromJson<T>(string _sJson) => (T)FromJson(_sJson, typeof(T));

        public static object FromJson(string _sJson, Type _oType)
        {
            if (string.IsNullOrEmpty(_sJson))
            {
                return null;
            }
            if (typeof(Object).IsAssignableFrom(_oType) && !typeof(ScriptableObject).IsAssignableFrom(_oType))
            {
                throw new ArgumentException("FromJson: cannot create a " + _oType.Name);
            }
            // A ScriptableObject type is created and filled here, unlike Unity, whose FromJson
            // throws an ArgumentException for every type derived from UnityEngine.Object.
            object l_oResult = typeof(ScriptableObject).IsAssignableFrom(_oType) ? ScriptableObject.CreateInstance(_oType) : create(_oType);
            using (JsonDocument l_oDocument = parse(_sJson))
            {
                return readObject(l_oDocument.RootElement, l_oResult, 0);
            }
        }

        public static void FromJsonOverwrite(string _sJson, object _oObjectToOverwrite)
        {
            if (string.IsNullOrEmpty(_sJson) || _oObjectToOverwrite == null)
            {
                return;
            }
            using (JsonDocument l_oDocument = parse(_sJson))
            {
                readObject(l_oDocument.RootElement, _oObjectToOverwrite, 0);
            }
        }

        static JsonDocument parse(string _sJson)
        {
            try
            {
                return JsonDocument.Parse(_sJson, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip });
            }
            catch (JsonException l_oException)
            {
                throw new ArgumentException(l_oException.Message, l_oException);
            }
        }

        static object create(Type _oType)
        {
            if (_oType.IsValueType)
            {
                return Activator.CreateInstance(_oType);
            }
            try
            {
                return Activator.CreateInstance(_oType, true);
            }
            catch (MissingMethodException)
            {
                return System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(_oType);
            }
        }

        static readonly HashSet<Type> ms_aoStopTypes = new HashSet<Type> { typeof(object), typeof(ValueType), typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(ScriptableObject) };
        static readonly Dictionary<Type, FieldInfo[]> ms_dFields = new Dictionary<Type, FieldInfo[]>();

        internal static FieldInfo[] serializedFields(Type _oType)
        {
            if (!ms_dFields.TryGetValue(_oType, out FieldInfo[] l_aoFields))
            {
                List<Type> l_aoChain = new List<Type>();
                for (Type l_oType = _oType; l_oType != null && !ms_aoStopTypes.Contains(l_oType); l_oType = l_oType.BaseType)
                {
                    l_aoChain.Insert(0, l_oType);
                }
                l_aoFields = l_aoChain.SelectMany(t => t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    .Where(f => !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false)
                        && (f.IsPublic || f.IsDefined(typeof(SerializeField), false) || f.IsDefined(typeof(SerializeReference), false))
                        && (f.IsDefined(typeof(SerializeReference), false) || isSerializable(f.FieldType)))
                    .ToArray();
                ms_dFields[_oType] = l_aoFields;
            }
            return l_aoFields;
        }

        static Type elementType(Type _oType)
        {
            if (_oType.IsArray && _oType.GetArrayRank() == 1)
            {
                return _oType.GetElementType();
            }
            if (_oType.IsGenericType && _oType.GetGenericTypeDefinition() == typeof(List<>))
            {
                return _oType.GetGenericArguments()[0];
            }
            return null;
        }

        static bool isSerializable(Type _oType)
        {
            if (_oType.IsPrimitive || _oType.IsEnum || _oType == typeof(string) || typeof(Object).IsAssignableFrom(_oType))
            {
                return true;
            }
            Type l_oElement = elementType(_oType);
            if (l_oElement != null)
            {
                return elementType(l_oElement) == null && isSerializable(l_oElement);
            }
            if (_oType.IsAbstract || _oType.IsInterface || typeof(Delegate).IsAssignableFrom(_oType) || (_oType.IsGenericType && _oType.Assembly == typeof(object).Assembly))
            {
                return false;
            }
            return _oType.Assembly == typeof(Object).Assembly ? _oType.IsValueType || _oType.IsDefined(typeof(SerializableAttribute), false) : _oType.IsDefined(typeof(SerializableAttribute), false) && _oType.Assembly != typeof(object).Assembly;
        }

        // Writing

        static void newline(StringBuilder _oBuilder, bool _bPretty, int _iIndent)
        {
            if (_bPretty)
            {
                _oBuilder.Append('\n').Append(' ', _iIndent * 4);
            }
        }

        static void writeObject(StringBuilder _oBuilder, object _oObject, bool _bPretty, int _iIndent, bool _bWithType)
        {
            if (_oObject is ISerializationCallbackReceiver l_oReceiver)
            {
                l_oReceiver.OnBeforeSerialize();
            }
            _oBuilder.Append('{');
            bool l_bFirst = true;
            if (_bWithType)
            {
                newline(_oBuilder, _bPretty, _iIndent + 1);
                _oBuilder.Append('"').Append(TYPE_KEY).Append(_bPretty ? "\": " : "\":");
                writeString(_oBuilder, _oObject.GetType().AssemblyQualifiedName);
                l_bFirst = false;
            }
            foreach (FieldInfo l_oField in serializedFields(_oObject.GetType()))
            {
                if (!l_bFirst)
                {
                    _oBuilder.Append(',');
                }
                l_bFirst = false;
                newline(_oBuilder, _bPretty, _iIndent + 1);
                _oBuilder.Append('"').Append(l_oField.Name).Append(_bPretty ? "\": " : "\":");
                writeValue(_oBuilder, l_oField.GetValue(_oObject), l_oField.FieldType, _bPretty, _iIndent + 1, l_oField.IsDefined(typeof(SerializeReference), false));
            }
            if (!l_bFirst)
            {
                newline(_oBuilder, _bPretty, _iIndent);
            }
            _oBuilder.Append('}');
        }

        static void writeValue(StringBuilder _oBuilder, object _oValue, Type _oType, bool _bPretty, int _iIndent, bool _bReference)
        {
            if (_oType == typeof(string))
            {
                writeString(_oBuilder, (string)_oValue ?? "");
            }
            else if (_oType == typeof(bool))
            {
                _oBuilder.Append((bool)_oValue ? "true" : "false");
            }
            else if (_oType.IsEnum)
            {
                _oBuilder.Append(Convert.ToInt64(_oValue, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture));
            }
            else if (_oType == typeof(float))
            {
                _oBuilder.Append(((float)_oValue).ToString("R", CultureInfo.InvariantCulture));
            }
            else if (_oType == typeof(double))
            {
                _oBuilder.Append(((double)_oValue).ToString("R", CultureInfo.InvariantCulture));
            }
            else if (_oType == typeof(char))
            {
                _oBuilder.Append(((int)(char)_oValue).ToString(CultureInfo.InvariantCulture));
            }
            else if (_oType.IsPrimitive)
            {
                _oBuilder.Append(Convert.ToString(_oValue, CultureInfo.InvariantCulture));
            }
            else if (typeof(Object).IsAssignableFrom(_oType))
            {
                Object l_oObject = _oValue as Object;
                _oBuilder.Append("{\"instanceID\":").Append(l_oObject != null ? l_oObject.GetInstanceID() : 0).Append('}');
            }
            else if (elementType(_oType) != null)
            {
                Type l_oElement = elementType(_oType);
                _oBuilder.Append('[');
                int l_iCount = 0;
                if (_oValue != null)
                {
                    foreach (object l_oItem in (IList)_oValue)
                    {
                        if (l_iCount++ > 0)
                        {
                            _oBuilder.Append(',');
                        }
                        newline(_oBuilder, _bPretty, _iIndent + 1);
                        writeValue(_oBuilder, l_oItem, l_oElement, _bPretty, _iIndent + 1, _bReference);
                    }
                }
                if (l_iCount > 0)
                {
                    newline(_oBuilder, _bPretty, _iIndent);
                }
                _oBuilder.Append(']');
            }
            else if (_bReference)
            {
                if (_oValue == null)
                {
                    _oBuilder.Append("null");
                }
                else
                {
                    writeObject(_oBuilder, _oValue, _bPretty, _iIndent, true);
                }
            }
            else if (_iIndent > MAX_DEPTH)
            {
                _oBuilder.Append("{}");
            }
            else
            {
                writeObject(_oBuilder, _oValue ?? create(_oType), _bPretty, _iIndent, false);
            }
        }

        static void writeString(StringBuilder _oBuilder, string _sText)
        {
            _oBuilder.Append('"');
            foreach (char l_cChar in _sText)
            {
                switch (l_cChar)
                {
                    case '"': _oBuilder.Append("\\\""); break;
                    case '\\': _oBuilder.Append("\\\\"); break;
                    case '\n': _oBuilder.Append("\\n"); break;
                    case '\r': _oBuilder.Append("\\r"); break;
                    case '\t': _oBuilder.Append("\\t"); break;
                    case '\b': _oBuilder.Append("\\b"); break;
                    case '\f': _oBuilder.Append("\\f"); break;
                    default:
                        if (l_cChar < ' ')
                        {
                            _oBuilder.Append("\\u").Append(((int)l_cChar).ToString("x4"));
                        }
                        else
                        {
                            _oBuilder.Append(l_cChar);
                        }
                        break;
                }
            }
            _oBuilder.Append('"');
        }

        // Reading

        static object readObject(JsonElement _oElement, object _oTarget, int _iDepth)
        {
            if (_oElement.ValueKind != JsonValueKind.Object)
            {
                return _oTarget;
            }
            foreach (FieldInfo l_oField in serializedFields(_oTarget.GetType()))
            {
                if (_oElement.TryGetProperty(l_oField.Name, out JsonElement l_oValue))
                {
                    try
                    {
                        l_oField.SetValue(_oTarget, readValue(l_oValue, l_oField.FieldType, l_oField.GetValue(_oTarget), _iDepth + 1, l_oField.IsDefined(typeof(SerializeReference), false)));
                    }
                    catch (Exception l_oException) when (l_oException is FormatException || l_oException is InvalidOperationException || l_oException is OverflowException)
                    {
                    }
                }
            }
            if (_oTarget is ISerializationCallbackReceiver l_oReceiver)
            {
                l_oReceiver.OnAfterDeserialize();
            }
            return _oTarget;
        }

        static object readValue(JsonElement _oElement, Type _oType, object _oCurrent, int _iDepth, bool _bReference)
        {
            if (_oType == typeof(string))
            {
                return _oElement.ValueKind == JsonValueKind.String ? _oElement.GetString() : _oElement.ValueKind == JsonValueKind.Null ? null : _oElement.GetRawText();
            }
            if (_oType == typeof(bool))
            {
                return _oElement.ValueKind == JsonValueKind.True || (_oElement.ValueKind == JsonValueKind.Number && _oElement.GetDouble() != 0);
            }
            if (_oType.IsEnum)
            {
                return _oElement.ValueKind == JsonValueKind.String ? Enum.Parse(_oType, _oElement.GetString()) : Enum.ToObject(_oType, _oElement.GetInt64());
            }
            if (_oType.IsPrimitive)
            {
                if (_oElement.ValueKind == JsonValueKind.True || _oElement.ValueKind == JsonValueKind.False)
                {
                    return Convert.ChangeType(_oElement.ValueKind == JsonValueKind.True ? 1 : 0, _oType);
                }
                string l_sNumber = _oElement.ValueKind == JsonValueKind.String ? _oElement.GetString() : _oElement.GetRawText();
                if (_oType == typeof(float) || _oType == typeof(double))
                {
                    return Convert.ChangeType(double.Parse(l_sNumber, NumberStyles.Float, CultureInfo.InvariantCulture), _oType);
                }
                if (_oType == typeof(char))
                {
                    return (char)long.Parse(l_sNumber, CultureInfo.InvariantCulture);
                }
                return Convert.ChangeType(decimal.Parse(l_sNumber, NumberStyles.Float, CultureInfo.InvariantCulture), _oType, CultureInfo.InvariantCulture);
            }
            if (typeof(Object).IsAssignableFrom(_oType))
            {
                int l_iId = _oElement.ValueKind == JsonValueKind.Object && _oElement.TryGetProperty("instanceID", out JsonElement l_oId) ? l_oId.GetInt32() : 0;
                return l_iId == 0 ? null : Object.liveObjects(_oType, true).FirstOrDefault(o => o.GetInstanceID() == l_iId);
            }
            Type l_oElementType = elementType(_oType);
            if (l_oElementType != null)
            {
                if (_oElement.ValueKind != JsonValueKind.Array)
                {
                    return _oCurrent;
                }
                IList l_aoItems = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(l_oElementType));
                foreach (JsonElement l_oItem in _oElement.EnumerateArray())
                {
                    l_aoItems.Add(readValue(l_oItem, l_oElementType, null, _iDepth + 1, _bReference));
                }
                if (_oType.IsArray)
                {
                    Array l_aoArray = Array.CreateInstance(l_oElementType, l_aoItems.Count);
                    l_aoItems.CopyTo(l_aoArray, 0);
                    return l_aoArray;
                }
                return l_aoItems;
            }
            if (_oElement.ValueKind == JsonValueKind.Null)
            {
                return _bReference ? null : _oCurrent;
            }
            Type l_oType = _oType;
            if (_bReference && _oElement.ValueKind == JsonValueKind.Object && _oElement.TryGetProperty(TYPE_KEY, out JsonElement l_oTypeName))
            {
                l_oType = Type.GetType(l_oTypeName.GetString()) ?? _oType;
            }
            if (l_oType.IsAbstract || l_oType.IsInterface)
            {
                return _oCurrent;
            }
            object l_oTarget = _oCurrent != null && l_oType.IsInstanceOfType(_oCurrent) && _oCurrent.GetType() == l_oType ? _oCurrent : create(l_oType);
            return readObject(_oElement, l_oTarget, _iDepth);
        }
    }
}
