/*
 * Scene singleton that holds the compendium's marker and navigation-button helpers and a crystal
 * body cache keyed by GameObject, created with size 4. Awake initializes the markers after the
 * base setup. clear resets only the navigation buttons, and the cache is disposed when this object
 * is destroyed.
 */
using UnityEngine;

public class CompendiumManager : SceneSingleton<CompendiumManager>
{
    private const int ms_iCrystalBodyCacheSize = 4;

    [SerializeField] private CompendiumMarkersManager m_oMarkersManager = new CompendiumMarkersManager();
    [SerializeField] private CompendiumNavigationButtonsManager m_oNavigationButtonsManager = new CompendiumNavigationButtonsManager();
    private CompendiumCache<GameObject, CrystalBodyCacheEntry> m_oCrystalBodyCache = new CompendiumCache<GameObject, CrystalBodyCacheEntry>(ms_iCrystalBodyCacheSize);

    public CompendiumMarkersManager MarkersManager
    {
        get { return m_oMarkersManager; }
    }

    public CompendiumNavigationButtonsManager NavigationButtonsManager
    {
        get { return m_oNavigationButtonsManager; }
    }

    public CompendiumCache<GameObject, CrystalBodyCacheEntry> CrystalBodyCache
    {
        get { return m_oCrystalBodyCache; }
    }

    protected override void Awake()
    {
        base.Awake();
        m_oMarkersManager.initialize();
    }

    public void clear()
    {
        m_oNavigationButtonsManager.clear();
    }

    private void OnDestroy()
    {
        m_oCrystalBodyCache.Dispose();
    }
}
