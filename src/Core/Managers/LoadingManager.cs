/*
 * Loads scenes on request and remembers only the last one it loaded, unloading it before the next
 * load. Callbacks registered with subscribeOnExitedScene fire once, at the next exit that actually
 * had a current scene, and are then dropped. Duplicate and null callbacks are rejected.
 */
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

public class LoadingManager : StateMachineSingleton<LoadingManager>
{
    private readonly List<Action> m_aoOnExitedScene = new List<Action>();
    private string m_sCurrentScene;

    public void subscribeOnExitedScene(Action _oCallback)
    {
        if (_oCallback != null && !m_aoOnExitedScene.Contains(_oCallback))
        {
            m_aoOnExitedScene.Add(_oCallback);
        }
    }

    public void loadScene(string _sScene, bool _bAdditive = true)
    {
        exitScene();
        m_sCurrentScene = _sScene;
        SceneManager.LoadSceneAsync(_sScene, _bAdditive ? LoadSceneMode.Additive : LoadSceneMode.Single);
    }

    public void exitScene()
    {
        if (string.IsNullOrEmpty(m_sCurrentScene))
        {
            return;
        }
        Scene l_oScene = SceneManager.GetSceneByName(m_sCurrentScene);
        // The sceneCount check keeps the last remaining scene from being unloaded; the name is
        // cleared and callbacks still fire even if no unload happened.
        if (l_oScene.IsValid() && SceneManager.sceneCount > 1)
        {
            SceneManager.UnloadSceneAsync(l_oScene);
        }
        m_sCurrentScene = null;
        // The list is copied and cleared before invoking, so a callback that subscribes again is
        // kept for the next exit instead of being run or removed now.
        Action[] l_aoCallbacks = m_aoOnExitedScene.ToArray();
        m_aoOnExitedScene.Clear();
        for (int i = 0; i < l_aoCallbacks.Length; ++i)
        {
            l_aoCallbacks[i]();
        }
    }
}
