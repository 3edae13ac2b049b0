// Stand-in for UnityEngine.Resources: there are no asset files here, so loads find nothing.
using System;

namespace UnityEngine
{
    public class ResourceRequest : AsyncOperation
    {
    }

    public static class Resources
    {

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
