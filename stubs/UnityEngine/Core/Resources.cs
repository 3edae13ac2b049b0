// Stand-in for UnityEngine.Resources: there are no asset files here, so loads find nothing.
using System;

namespace UnityEngine
{
    public class ResourceRequest : AsyncOperation
    {
        public Object asset => null;
    }

    public static class Resources
    {
        public static Object Load(string _sPath) => null;
        public static Object Load(string _sPath, Type _oType) => null;
        public static T Load<T>(string _sPath) where T : Object => null;
        public static Object[] LoadAll(string _sPath) => new Object[0];
        public static Object[] LoadAll(string _sPath, Type _oType) => new Object[0];
        public static T[] LoadAll<T>(string _sPath) where T : Object => new T[0];
        public static T GetBuiltinResource<T>(string _sPath) where T : Object => null;
        public static Object[] FindObjectsOfTypeAll(Type _oType) => Object.FindObjectsOfType(_oType, true);
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.FindObjectsOfType<T>(true);
        public static void UnloadAsset(Object _oAsset) { }

        public static ResourceRequest LoadAsync(string _sPath, Type _oType = null)
        {
            ResourceRequest l_oRequest = new ResourceRequest();
            l_oRequest.finish();
            return l_oRequest;
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            AsyncOperation l_oOperation = new AsyncOperation();
            l_oOperation.finish();
            return l_oOperation;
        }
    }
}
