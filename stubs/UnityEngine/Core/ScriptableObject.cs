// Stand-in for UnityEngine.ScriptableObject: a data object; CreateInstance runs Awake and OnEnable.
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static ScriptableObject CreateInstance(Type _oType)
        {
            if (_oType == null || !typeof(ScriptableObject).IsAssignableFrom(_oType) || _oType.IsAbstract)
            {
                return null;
            }
            ScriptableObject l_oInstance = (ScriptableObject)Activator.CreateInstance(_oType, true);
            Cloner.fillSerializedDefaults(l_oInstance);
            EngineLoop.callMessage(l_oInstance, "Awake");
            EngineLoop.callMessage(l_oInstance, "OnEnable");
            return l_oInstance;
        }

        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)CreateInstance(typeof(T));
        }
    }
}
