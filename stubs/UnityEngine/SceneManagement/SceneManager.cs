// Stand-in for UnityEngine.SceneManagement (Scene, SceneManager, LoadSceneMode): scenes have names but no content; loading destroys the old scene's objects.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene : IEquatable<Scene>
    {
        internal int m_iHandle;
        internal string m_sName;

        public string name => m_sName;
        public bool isLoaded => IsValid() && (m_iHandle == SceneManager.ms_oDontDestroyScene.m_iHandle || SceneManager.ms_aoScenes.Contains(this));
        public bool IsValid() => m_iHandle != 0;

        public GameObject[] GetRootGameObjects()
        {
            Scene l_oThis = this;
            return EngineLoop.rootTransforms().Select(t => t.gameObject).Where(g => g.scene == l_oThis).ToArray();
        }

        public void GetRootGameObjects(List<GameObject> _aoResults)
        {
            _aoResults.Clear();
            _aoResults.AddRange(GetRootGameObjects());
        }

        public bool Equals(Scene _oOther) => m_iHandle == _oOther.m_iHandle;
        public override bool Equals(object _oOther) => _oOther is Scene l_oScene && Equals(l_oScene);
        public override int GetHashCode() => m_iHandle;
        public static bool operator ==(Scene _oA, Scene _oB) => _oA.m_iHandle == _oB.m_iHandle;
        public static bool operator !=(Scene _oA, Scene _oB) => _oA.m_iHandle != _oB.m_iHandle;
    }

    public static class SceneManager
    {
        public const string FIRST_SCENE = "Main";
        internal static List<Scene> ms_aoScenes = new List<Scene>();
        internal static Scene ms_oDontDestroyScene = new Scene { m_iHandle = -1, m_sName = "DontDestroyOnLoad" };
        static Scene ms_oActive;
        static int ms_iNextHandle;
        static List<(string, LoadSceneMode, AsyncOperation)> ms_aoPending = new List<(string, LoadSceneMode, AsyncOperation)>();

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        static SceneManager()
        {
            reset();
        }

        internal static void reset()
        {
            ms_aoPending.Clear();
            ms_aoScenes.Clear();
            ms_oActive = new Scene { m_iHandle = ++ms_iNextHandle, m_sName = FIRST_SCENE };
            ms_aoScenes.Add(ms_oActive);
        }

        public static int sceneCount => ms_aoScenes.Count;
        public static Scene GetActiveScene() => ms_oActive;
        public static Scene GetSceneAt(int _iIndex) => ms_aoScenes[_iIndex];
        public static Scene GetSceneByName(string _sName) => ms_aoScenes.FirstOrDefault(s => s.m_sName == _sName);

        public static bool SetActiveScene(Scene _oScene)
        {
            if (!ms_aoScenes.Contains(_oScene))
            {
                return false;
            }
            ms_oActive = _oScene;
            return true;
        }

        public static void LoadScene(string _sName) => LoadSceneAsync(_sName, LoadSceneMode.Single);

        public static AsyncOperation LoadSceneAsync(string _sName, LoadSceneMode _eMode = LoadSceneMode.Single)
        {
            AsyncOperation l_oOperation = new AsyncOperation();
            // Any name is queued and later loads as an empty scene, while Unity refuses a scene
            // that is not in the build; nothing changes until processPending runs.
            ms_aoPending.Add((System.IO.Path.GetFileNameWithoutExtension(_sName), _eMode, l_oOperation));
            return l_oOperation;
        }

        public static AsyncOperation UnloadSceneAsync(Scene _oScene)
        {
            if (!ms_aoScenes.Contains(_oScene) || ms_aoScenes.Count == 1)
            {
                return null;
            }
            AsyncOperation l_oOperation = new AsyncOperation();
            // The scene is unloaded at once and the operation returned already finished, whereas
            // Unity unloads over later frames.
            unload(_oScene);
            if (ms_oActive == _oScene)
            {
                SetActiveScene(ms_aoScenes[0]);
            }
            l_oOperation.finish();
            return l_oOperation;
        }

        static void unload(Scene _oScene)
        {
            foreach (GameObject l_oRoot in _oScene.GetRootGameObjects())
            {
                EngineLoop.destroyNow(l_oRoot);
            }
            ms_aoScenes.Remove(_oScene);
        }

        internal static int activeHandle => ms_oActive.m_iHandle;

        internal static void processPending()
        {
            while (ms_aoPending.Count > 0)
            {
                (string l_sName, LoadSceneMode l_eMode, AsyncOperation l_oOperation) = ms_aoPending[0];
                ms_aoPending.RemoveAt(0);
                if (!l_oOperation.allowSceneActivation)
                {
                    ms_aoPending.Add((l_sName, l_eMode, l_oOperation));
                    return;
                }
                Scene l_oScene = new Scene { m_iHandle = ++ms_iNextHandle, m_sName = l_sName };
                if (l_eMode == LoadSceneMode.Single)
                {
                    foreach (Scene l_oOld in ms_aoScenes.ToArray())
                    {
                        unload(l_oOld);
                    }
                    EngineLoop.destroySceneObjects();
                    ms_aoScenes.Add(l_oScene);
                    ms_oActive = l_oScene;
                }
                else
                {
                    ms_aoScenes.Add(l_oScene);
                }
                sceneLoaded?.Invoke(l_oScene, l_eMode);
                l_oOperation.finish();
            }
        }
    }
}
