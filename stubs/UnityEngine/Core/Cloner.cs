// Instantiate's machinery (no public Unity counterpart): clones a GameObject hierarchy or an object, copying fields and remapping references inside the clone.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        static readonly HashSet<Type> ms_aoCoreTypes = new HashSet<Type> { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform), typeof(ScriptableObject), typeof(GameObject) };

        internal static Object clone(Object _oOriginal, Transform _oParent, bool _bWorldSpace, Vector3 _vPosition, Quaternion _qRotation, bool _bSetPose)
        {
            if (_oOriginal == null)
            {
                throw new ArgumentException("Instantiate: no original");
            }
            GameObject l_oSource = _oOriginal as GameObject ?? (_oOriginal as Component)?.gameObject;
            Dictionary<object, object> l_dMap = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            if (l_oSource == null)
            {
                Object l_oCopy = (Object)createInstance(_oOriginal.GetType());
                l_dMap[_oOriginal] = l_oCopy;
                copyFields(_oOriginal, l_oCopy, l_dMap);
                l_oCopy.name = _oOriginal.name + "(Clone)";
                if (l_oCopy is ScriptableObject)
                {
                    EngineLoop.callMessage(l_oCopy, "Awake");
                    EngineLoop.callMessage(l_oCopy, "OnEnable");
                }
                return l_oCopy;
            }
            EngineLoop.ms_iSuppressLifecycle++;
            GameObject l_oRoot;
            try
            {
                l_oRoot = cloneTree(l_oSource, l_dMap);
                foreach (KeyValuePair<object, object> l_oPair in new List<KeyValuePair<object, object>>(l_dMap))
                {
                    if (l_oPair.Key is Component)
                    {
                        copyFields(l_oPair.Key, l_oPair.Value, l_dMap);
                    }
                }
                l_oRoot.name = l_oSource.name + "(Clone)";
                if (_oParent != null)
                {
                    l_oRoot.m_oTransform.attach(_oParent, -1);
                    if (_bWorldSpace)
                    {
                        l_oRoot.m_oTransform.position = l_oSource.transform.position;
                        l_oRoot.m_oTransform.rotation = l_oSource.transform.rotation;
                    }
                }
                if (_bSetPose)
                {
                    l_oRoot.m_oTransform.position = _vPosition;
                    l_oRoot.m_oTransform.rotation = _qRotation;
                }
            }
            finally
            {
                EngineLoop.ms_iSuppressLifecycle--;
            }
            EngineLoop.activateClone(l_oRoot);
            return (Object)l_dMap[_oOriginal];
        }

        static object createInstance(Type _oType)
        {
            try
            {
                return Activator.CreateInstance(_oType, true);
            }
            catch (MissingMethodException)
            {
                return RuntimeHelpers.GetUninitializedObject(_oType);
            }
        }

        static GameObject cloneTree(GameObject _oSource, Dictionary<object, object> _dMap)
        {
            GameObject l_oClone = new GameObject(_oSource.name, true, _oSource.m_oTransform.GetType());
            l_oClone.m_bActiveSelf = _oSource.m_bActiveSelf;
            l_oClone.tag = _oSource.tag;
            l_oClone.layer = _oSource.layer;
            l_oClone.isStatic = _oSource.isStatic;
            l_oClone.hideFlags = _oSource.hideFlags;
            l_oClone.m_oTransform.copyLocalFrom(_oSource.m_oTransform);
            _dMap[_oSource] = l_oClone;
            _dMap[_oSource.m_oTransform] = l_oClone.m_oTransform;
            foreach (Component l_oComponent in _oSource.m_aoComponents)
            {
                if (l_oComponent is Transform || l_oComponent.m_bDestroyed)
                {
                    continue;
                }
                Component l_oCopy = (Component)createInstance(l_oComponent.GetType());
                l_oCopy.m_oGameObject = l_oClone;
                if (l_oCopy is Behaviour l_oBehaviour)
                {
                    l_oBehaviour.m_bEnabled = ((Behaviour)l_oComponent).m_bEnabled;
                }
                l_oClone.m_aoComponents.Add(l_oCopy);
                _dMap[l_oComponent] = l_oCopy;
                EngineLoop.componentAdded(l_oCopy);
            }
            foreach (Transform l_oChild in _oSource.m_oTransform.m_aoChildren)
            {
                cloneTree(l_oChild.m_oGameObject, _dMap).m_oTransform.attach(l_oClone.m_oTransform, -1);
            }
            return l_oClone;
        }

        // What Unity's serializer does to a new component or asset: serialized lists, arrays, strings and [Serializable] classes are never null.
        internal static void fillSerializedDefaults(object _oTarget, int _iDepth = 0)
        {
            // Nesting deeper than depth 7 is left null here, while Unity's serializer fills nested
            // data down to a depth limit of ten.
            if (_iDepth > 7)
            {
                return;
            }
            for (Type l_oType = _oTarget.GetType(); l_oType != null && !ms_aoCoreTypes.Contains(l_oType) && l_oType != typeof(object); l_oType = l_oType.BaseType)
            {
                foreach (FieldInfo l_oField in l_oType.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!isSerialized(l_oField) || l_oField.IsDefined(typeof(SerializeReference), true) || l_oField.IsInitOnly || l_oField.GetValue(_oTarget) != null)
                    {
                        continue;
                    }
                    Type l_oFieldType = l_oField.FieldType;
                    object l_oValue = null;
                    if (l_oFieldType == typeof(string))
                    {
                        l_oValue = "";
                    }
                    else if (l_oFieldType.IsArray && l_oFieldType.GetArrayRank() == 1)
                    {
                        l_oValue = Array.CreateInstance(l_oFieldType.GetElementType(), 0);
                    }
                    else if (l_oFieldType.IsGenericType && l_oFieldType.GetGenericTypeDefinition() == typeof(List<>))
                    {
                        l_oValue = Activator.CreateInstance(l_oFieldType);
                    }
                    else if (l_oFieldType.IsClass && !l_oFieldType.IsAbstract && !typeof(Object).IsAssignableFrom(l_oFieldType) && l_oFieldType.IsSerializable && !typeof(Delegate).IsAssignableFrom(l_oFieldType) && l_oFieldType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                    {
                        l_oValue = Activator.CreateInstance(l_oFieldType, true);
                        fillSerializedDefaults(l_oValue, _iDepth + 1);
                    }
                    if (l_oValue != null)
                    {
                        l_oField.SetValue(_oTarget, l_oValue);
                    }
                }
            }
        }

        static bool isSerialized(FieldInfo _oField)
        {
            return !_oField.IsDefined(typeof(NonSerializedAttribute), false) && (_oField.IsPublic || _oField.IsDefined(typeof(SerializeField), true) || _oField.IsDefined(typeof(SerializeReference), true));
        }

        static void copyFields(object _oSource, object _oTarget, Dictionary<object, object> _dMap)
        {
            (_oSource as ISerializationCallbackReceiver)?.OnBeforeSerialize();
            for (Type l_oType = _oSource.GetType(); l_oType != null && !ms_aoCoreTypes.Contains(l_oType) && l_oType != typeof(object); l_oType = l_oType.BaseType)
            {
                foreach (FieldInfo l_oField in l_oType.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (typeof(Delegate).IsAssignableFrom(l_oField.FieldType))
                    {
                        continue;
                    }
                    // Every field except delegates is copied, including non-serialized ones, which
                    // are shared rather than deep-copied. Unity's Instantiate copies serialized
                    // fields only, and its clone's other fields keep their initial values.
                    l_oField.SetValue(_oTarget, copyValue(l_oField.GetValue(_oSource), _dMap, isSerialized(l_oField)));
                }
            }
            (_oTarget as ISerializationCallbackReceiver)?.OnAfterDeserialize();
        }

        static bool isPlain(Type _oType)
        {
            return _oType.IsPrimitive || _oType.IsEnum || _oType == typeof(string) || _oType == typeof(decimal) || _oType.IsPointer;
        }

        static object copyValue(object _oValue, Dictionary<object, object> _dMap, bool _bDeep)
        {
            if (_oValue == null)
            {
                return null;
            }
            Type l_oType = _oValue.GetType();
            if (isPlain(l_oType) || _oValue is Delegate || _oValue is Type || _oValue is MemberInfo)
            {
                return _oValue;
            }
            if (_oValue is Object l_oObject)
            {
                return _dMap.TryGetValue(l_oObject, out object l_oMapped) ? l_oMapped : _oValue;
            }
            if (l_oType.IsValueType)
            {
                if ((l_oType.Assembly == typeof(object).Assembly && !l_oType.IsGenericType) || l_oType.Assembly == typeof(Object).Assembly)
                {
                    return _oValue;
                }
                object l_oBoxed = RuntimeHelpers.GetUninitializedObject(l_oType);
                copyAllFields(_oValue, l_oBoxed, _dMap, _bDeep);
                return l_oBoxed;
            }
            if (_dMap.TryGetValue(_oValue, out object l_oDone))
            {
                return l_oDone;
            }
            if (_oValue is Array l_aoArray)
            {
                Array l_aoCopy = (Array)l_aoArray.Clone();
                _dMap[_oValue] = l_aoCopy;
                if (!isPlain(l_oType.GetElementType()) && l_aoArray.Rank == 1)
                {
                    for (int i = 0; i < l_aoArray.Length; i++)
                    {
                        l_aoCopy.SetValue(copyValue(l_aoArray.GetValue(i), _dMap, _bDeep), i);
                    }
                }
                return l_aoCopy;
            }
            if (l_oType.IsGenericType && l_oType.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList l_aoCopy = (IList)Activator.CreateInstance(l_oType);
                _dMap[_oValue] = l_aoCopy;
                foreach (object l_oItem in (IList)_oValue)
                {
                    l_aoCopy.Add(copyValue(l_oItem, _dMap, _bDeep));
                }
                return l_aoCopy;
            }
            // Dictionaries, hash sets, queues and stacks are copied with their items here. Unity
            // does not serialize these types, so its clone would not carry their contents over.
            if (l_oType.IsGenericType && l_oType.Namespace == "System.Collections.Generic")
            {
                Type l_oEnumerable = typeof(IEnumerable<>).MakeGenericType(l_oType.GetGenericArguments().Length == 2 ? typeof(KeyValuePair<,>).MakeGenericType(l_oType.GetGenericArguments()) : l_oType.GetGenericArguments()[0]);
                ConstructorInfo l_oConstructor = l_oType.GetConstructor(new[] { l_oEnumerable });
                if (l_oConstructor != null)
                {
                    object l_oSource = _oValue;
                    if (l_oType.Name.StartsWith("Stack`"))
                    {
                        object[] l_aoItems = ((IEnumerable)_oValue).Cast<object>().Reverse().ToArray();
                        Array l_aoTyped = Array.CreateInstance(l_oEnumerable.GetGenericArguments()[0], l_aoItems.Length);
                        Array.Copy(l_aoItems, l_aoTyped, l_aoItems.Length);
                        l_oSource = l_aoTyped;
                    }
                    object l_oCopy = l_oConstructor.Invoke(new[] { l_oSource });
                    _dMap[_oValue] = l_oCopy;
                    return l_oCopy;
                }
                return _oValue;
            }
            if (_bDeep && l_oType.IsDefined(typeof(SerializableAttribute), false) && l_oType.Assembly != typeof(object).Assembly)
            {
                object l_oCopy = createInstance(l_oType);
                // The map lets two serialized fields that share one [Serializable] object share
                // one copy in the clone. Unity serializes such objects by value unless
                // SerializeReference is used, so its clone holds separate copies.
                _dMap[_oValue] = l_oCopy;
                copyAllFields(_oValue, l_oCopy, _dMap, true);
                return l_oCopy;
            }
            return _oValue;
        }

        static void copyAllFields(object _oSource, object _oTarget, Dictionary<object, object> _dMap, bool _bDeep)
        {
            for (Type l_oType = _oSource.GetType(); l_oType != null && l_oType != typeof(object) && l_oType != typeof(ValueType); l_oType = l_oType.BaseType)
            {
                foreach (FieldInfo l_oField in l_oType.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!typeof(Delegate).IsAssignableFrom(l_oField.FieldType) && !l_oField.IsDefined(typeof(NonSerializedAttribute), false))
                    {
                        l_oField.SetValue(_oTarget, copyValue(l_oField.GetValue(_oSource), _dMap, _bDeep));
                    }
                }
            }
        }
    }
}
