/*
 * Boots the persistent managers. The first SystemManager keeps its GameObject across scenes, makes
 * sure ContentManager, GameCommon and DataManager exist in the scene or on itself, then loads
 * saved data. A later duplicate destroys its own GameObject.
 */
using UnityEngine;

public class SystemManager : MonoBehaviour
{
    // Reached as SystemManager.DataManager by some files: same statics as the global DataManager
    public class DataManager : global::DataManager { }

    private void Awake()
    {
        if (FindObjectsOfType<SystemManager>().Length > 1)
        {
            Destroy(gameObject);
            return;
        }
        if (GetComponent<global::DontDestroyOnLoad>() == null)
        {
            gameObject.AddComponent<global::DontDestroyOnLoad>();
        }
        DontDestroyOnLoad(gameObject);
        getOrCreate<ContentManager>();
        getOrCreate<GameCommon>();
        // Loading runs last, after the content and common managers are in place.
        getOrCreate<global::DataManager>().load();
    }

    private T getOrCreate<T>() where T : Component
    {
        T l_oManager = FindObjectOfType<T>();
        return l_oManager != null ? l_oManager : gameObject.AddComponent<T>();
    }
}
