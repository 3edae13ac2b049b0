/*
 * Tracks where the player is in the game and drives the moves between the map, node scenes, the
 * inventory and the campfire, saving the game after each map or node change. The stored location
 * is refined on read: an open inventory, the tower flag, an active store or a running combat can
 * override it. Node scenes load through LoadingManager when one exists, or additively through
 * SceneManager otherwise, and the previous node scene is unloaded first. Time of day lives in the
 * run save data and steps Morning, Noon, Evening, Night, which also drives the campfire count.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameplayManager : SceneSingleton<GameplayManager>
{
    [Header("Cameras")]
    public Camera m_oManagementCamera;
    public Camera m_oCombatCamera;
    public Transform m_oCombatCameraTransform;
    public Transform m_oCombatCameraShake;
    public Light m_oSun;
    [Header("Store templates")]
    public GameObject m_oStoreItemVisualTemplate;
    public GameObject m_oStoreSkillVisualTemplate;
    public GameObject m_oStoreRecruitmentVisualTemplate;
    [Header("Named objects")]
    public List<GameObject> m_aoNamedGameObjects = new List<GameObject>();

    [NonSerialized] public bool m_bInNodeScene;
    [NonSerialized] public bool m_bInXanderTower;
    /// <summary>
    /// m_bExitRun and m_bAbandonRun are read by toMap to pick the map state; they are reset only
    /// when toMap is reached from Loading, MainMenu or XanderTower.
    /// </summary>
    [NonSerialized] public bool m_bExitRun;
    [NonSerialized] public bool m_bAbandonRun;
    [NonSerialized] public int m_iRunsPlayedInThisSession;
    [NonSerialized] public List<(eArc, eArcTriggerEvent)> m_aoArcsToTriggerOnStartNewRun = new List<(eArc, eArcTriggerEvent)>();

    /// <summary>
    /// Starts as Loading, so isInventoryButtonAvailable returns false until a location is set.
    /// </summary>
    private eGameLocation m_eLocation = eGameLocation.Loading;
    /// <summary>
    /// Written by toInventory and restored by toBack.
    /// </summary>
    private eGameLocation m_eLocationBeforeInventory = eGameLocation.Loading;
    private bool m_bInventoryOpen;
    private bool m_bCamping;
    private string m_sNodeScene;
    private string m_sSessionID;

    /// <summary>
    /// Falls back to Morning when no run save exists, so campfire queries still work outside a run.
    /// </summary>
    private static eTimeOfDay TimeOfDay
    {
        get { return DataManager.SaveDataRun != null ? DataManager.SaveDataRun.m_eTimeOfDay : eTimeOfDay.Morning; }
    }

    /// <summary>
    /// Priority order matters: an open inventory hides everything else, and Store or Combat are
    /// reported only while the stored location is Node.
    /// </summary>
    public eGameLocation getGameLocation()
    {
        if (isInventoryOpen())
        {
            return eGameLocation.Inventory;
        }
        if (m_bInXanderTower)
        {
            return eGameLocation.XanderTower;
        }
        if (m_eLocation == eGameLocation.Node)
        {
            if (isInStore())
            {
                return eGameLocation.Store;
            }
            CombatManager l_oCombat = StateMachineSingleton<CombatManager>.Instance;
            if (l_oCombat != null && l_oCombat.isInCombat())
            {
                return eGameLocation.Combat;
            }
        }
        return m_eLocation;
    }

    public void setGameLocation(eGameLocation _eLocation)
    {
        m_eLocation = _eLocation;
    }

    /// <summary>
    /// A new GUID is made only when forced or when none exists yet; getSessionID uses the lazy
    /// path, so it never returns an empty ID.
    /// </summary>
    public void initSessionID(bool _bForce)
    {
        if (_bForce || string.IsNullOrEmpty(m_sSessionID))
        {
            m_sSessionID = Guid.NewGuid().ToString();
        }
    }

    public string getSessionID()
    {
        initSessionID(false);
        return m_sSessionID;
    }

    /// <summary>
    /// An empty scene name is ignored and leaves all state untouched. Camping and inventory flags
    /// are cleared before the save so the saved state matches the node being entered.
    /// </summary>
    public void loadNode(string _sScene)
    {
        if (string.IsNullOrEmpty(_sScene))
        {
            return;
        }
        unloadNodeScene();
        m_sNodeScene = _sScene;
        m_bCamping = false;
        m_bInventoryOpen = false;
        m_eLocation = eGameLocation.Node;
        if (DataManager.SaveDataRun != null)
        {
            DataManager.SaveDataRun.m_bInMapOrNode = false;
        }
        // The save runs before the scene load is started.
        SceneSingleton<DataManager>.Instance.saveGame(false, false, true);
        if (StateMachineSingleton<LoadingManager>.Instance != null)
        {
            StateMachineSingleton<LoadingManager>.Instance.loadScene(_sScene);
        }
        else
        {
            SceneManager.LoadSceneAsync(_sScene, LoadSceneMode.Additive);
        }
    }

    /// <summary>
    /// Through LoadingManager, its exitScene does the unloading and fires its exit callbacks;
    /// otherwise the scene is unloaded directly.
    /// </summary>
    private void unloadNodeScene()
    {
        if (StateMachineSingleton<LoadingManager>.Instance != null)
        {
            StateMachineSingleton<LoadingManager>.Instance.exitScene();
        }
        else if (!string.IsNullOrEmpty(m_sNodeScene))
        {
            Scene l_oScene = SceneManager.GetSceneByName(m_sNodeScene);
            // Requiring more than one loaded scene keeps the last remaining scene from being
            // unloaded.
            if (l_oScene.IsValid() && SceneManager.sceneCount > 1)
            {
                SceneManager.UnloadSceneAsync(l_oScene);
            }
        }
        m_sNodeScene = null;
    }

    public void toMap()
    {
        // The previous location is captured before it is overwritten, because it decides below
        // whether a new run begins.
        eGameLocation l_ePrevious = m_eLocation;
        unloadNodeScene();
        m_bInNodeScene = false;
        m_bCamping = false;
        m_bInventoryOpen = false;
        m_bInXanderTower = false;
        m_eLocation = eGameLocation.Map;
        // Arriving from Loading, MainMenu or XanderTower counts as a new run, so the counter
        // increments and the exit and abandon flags are cleared, which sends the map to changeToMe
        // below.
        if (l_ePrevious == eGameLocation.Loading || l_ePrevious == eGameLocation.MainMenu || l_ePrevious == eGameLocation.XanderTower)
        {
            m_iRunsPlayedInThisSession++;
            m_bExitRun = false;
            m_bAbandonRun = false;
        }
        if (DataManager.SaveDataRun != null)
        {
            DataManager.SaveDataRun.m_bInMapOrNode = true;
        }
        SceneSingleton<DataManager>.Instance.saveGame(false, false, true);
        MapManager l_oMap = StateMachineSingleton<MapManager>.Instance;
        // Exit takes precedence over abandon; with neither flag set the map simply becomes the
        // active state. Nothing happens here when no MapManager exists, though the save above
        // still ran.
        if (l_oMap != null && m_bExitRun)
        {
            l_oMap.toSaveAndExitState();
        }
        else if (l_oMap != null && m_bAbandonRun)
        {
            l_oMap.toEndRunState();
        }
        else if (l_oMap != null)
        {
            l_oMap.changeToMe();
        }
    }

    /// <summary>
    /// During combat the button is available only on the adventurers' turn; with no combat manager
    /// or no combat it is available anywhere except Loading and MainMenu.
    /// </summary>
    public bool isInventoryButtonAvailable()
    {
        if (isInventoryOpen() || m_eLocation == eGameLocation.Loading || m_eLocation == eGameLocation.MainMenu)
        {
            return false;
        }
        CombatManager l_oCombat = StateMachineSingleton<CombatManager>.Instance;
        return l_oCombat == null || !l_oCombat.isInCombat() || l_oCombat.IsAdventurersTurn();
    }

    public void toInventory()
    {
        if (isInventoryOpen())
        {
            return;
        }
        // m_eLocation itself is not changed; getGameLocation reports Inventory from the open flag
        // alone.
        m_eLocationBeforeInventory = m_eLocation;
        m_bInventoryOpen = true;
        ManagementUI l_oUI = SceneSingleton<ManagementUI>.Instance;
        if (l_oUI != null && l_oUI.m_oTeamScreen != null && !l_oUI.m_oTeamScreen.isActiveAndEnabled)
        {
            // DataManager.SaveDataRun is read without a null check, so a run must be loaded before
            // the inventory opens.
            l_oUI.m_oTeamScreen.setGameEntitiesUsed(DataManager.SaveDataRun.m_aoCharacters);
            l_oUI.m_oTeamScreen.changeToMe();
        }
    }

    public void toBack()
    {
        if (!isInventoryOpen())
        {
            return;
        }
        m_bInventoryOpen = false;
        // Restores the location remembered by toInventory, undoing anything set while the
        // inventory was open.
        m_eLocation = m_eLocationBeforeInventory;
        ManagementUI l_oUI = SceneSingleton<ManagementUI>.Instance;
        if (l_oUI != null && l_oUI.m_oTeamScreen != null && l_oUI.m_oTeamScreen.isActiveAndEnabled)
        {
            l_oUI.m_oTeamScreen.deactivate();
        }
    }

    // The team screen also closes itself (the gamepad's cancel, its close button, the pause's quit)
    private bool isInventoryOpen()
    {
        // The flag counts only while the team screen is active; with no UI or no team screen the
        // flag alone decides. If the screen closed itself, the flag stays set but this returns
        // false, and toBack then does nothing.
        ManagementUI l_oUI = SceneSingleton<ManagementUI>.Instance;
        return m_bInventoryOpen && (l_oUI == null || l_oUI.m_oTeamScreen == null || l_oUI.m_oTeamScreen.isActiveAndEnabled);
    }

    public void startCampfire()
    {
        m_bCamping = true;
        m_eLocation = eGameLocation.Campfire;
    }

    public bool isCamping()
    {
        return m_bCamping;
    }

    public bool isCampingTime()
    {
        // Camping time is only Night.
        return TimeOfDay == eTimeOfDay.Night;
    }

    /// <summary>
    /// With _bToCamp the time jumps straight to Night; otherwise it steps one phase but stops at
    /// Night, for example Evening becomes Night and Night stays Night.
    /// </summary>
    public void advanceTimeOfDay(bool _bToCamp)
    {
        SaveDataRun l_oRun = DataManager.SaveDataRun;
        if (l_oRun == null)
        {
            return;
        }
        if (_bToCamp)
        {
            l_oRun.m_eTimeOfDay = eTimeOfDay.Night;
        }
        else if (l_oRun.m_eTimeOfDay != eTimeOfDay.Night)
        {
            l_oRun.m_eTimeOfDay = nextTimeOfDay(l_oRun.m_eTimeOfDay);
        }
    }

    /// <summary>
    /// Night, and any value not listed, wraps to Morning.
    /// </summary>
    private static eTimeOfDay nextTimeOfDay(eTimeOfDay _eTime)
    {
        switch (_eTime)
        {
            case eTimeOfDay.Morning: return eTimeOfDay.Noon;
            case eTimeOfDay.Noon: return eTimeOfDay.Evening;
            case eTimeOfDay.Evening: return eTimeOfDay.Night;
            default: return eTimeOfDay.Morning;
        }
    }

    /// <summary>
    /// Simulates _iColumns steps of time: each Night met counts one campfire and restarts the day,
    /// which then advances within the same column. Starting at Noon with 3 columns: Noon to
    /// Evening, Evening to Night, then Night counts 1 and becomes Noon, giving 1. Zero or negative
    /// columns give 0.
    /// </summary>
    public int getCampfiresLeft(int _iColumns)
    {
        int l_iCampfires = 0;
        eTimeOfDay l_eTime = TimeOfDay;
        for (int i = 0; i < _iColumns; ++i)
        {
            if (l_eTime == eTimeOfDay.Night)
            {
                l_iCampfires++;
                l_eTime = eTimeOfDay.Morning;
            }
            l_eTime = nextTimeOfDay(l_eTime);
        }
        return l_iCampfires;
    }

    public bool isInStore()
    {
        return Store.m_oCurrent != null;
    }

    /// <summary>
    /// False when no node info exists; otherwise true only for the first boss, second boss and
    /// final boss node types.
    /// </summary>
    public bool isInBossScene()
    {
        NodeInfoSO l_oNode = NodeInfo.NodeInfoMap;
        if (l_oNode == null)
        {
            return false;
        }
        return l_oNode.m_eMapNodeType == eMapNodeType.Combat_First_Boss || l_oNode.m_eMapNodeType == eMapNodeType.Combat_Second_Boss || l_oNode.m_eMapNodeType == eMapNodeType.Final_Boss;
    }

    /// <summary>
    /// False after an abandon, with no map manager, or before the last node; at the last node it is
    /// true unless a combat manager reports a defeat.
    /// </summary>
    public bool isRunCompleted()
    {
        if (m_bAbandonRun)
        {
            return false;
        }
        MapManager l_oMap = StateMachineSingleton<MapManager>.Instance;
        if (l_oMap == null || !l_oMap.isRunLastNode())
        {
            return false;
        }
        CombatManager l_oCombat = StateMachineSingleton<CombatManager>.Instance;
        return l_oCombat == null || !l_oCombat.isCombatEndDefeat();
    }

    /// <summary>
    /// Three lookups in order, first match wins: the inspector list, then a depth-first search
    /// under this transform, then GameObject.Find, which only sees active objects.
    /// </summary>
    public GameObject getGameobject(string _sName)
    {
        for (int i = 0; i < m_aoNamedGameObjects.Count; ++i)
        {
            if (m_aoNamedGameObjects[i] != null && m_aoNamedGameObjects[i].name == _sName)
            {
                return m_aoNamedGameObjects[i];
            }
        }
        Transform l_oFound = findChild(transform, _sName);
        if (l_oFound != null)
        {
            return l_oFound.gameObject;
        }
        return GameObject.Find(_sName);
    }

    /// <summary>
    /// Depth-first and pre-order: a child is checked before its own children and before its later
    /// siblings.
    /// </summary>
    private static Transform findChild(Transform _oParent, string _sName)
    {
        for (int i = 0; i < _oParent.childCount; ++i)
        {
            Transform l_oChild = _oParent.GetChild(i);
            if (l_oChild.name == _sName)
            {
                return l_oChild;
            }
            Transform l_oFound = findChild(l_oChild, _sName);
            if (l_oFound != null)
            {
                return l_oFound;
            }
        }
        return null;
    }

    /// <summary>
    /// Recruitment and skill items get their own template only when that template is set; a null
    /// item or a missing template falls back to the generic item template.
    /// </summary>
    public GameObject getItemVisualStoreTemplate(Item _oItem)
    {
        if (_oItem != null && _oItem.m_iType == emItem.Character && m_oStoreRecruitmentVisualTemplate != null)
        {
            return m_oStoreRecruitmentVisualTemplate;
        }
        if (_oItem != null && _oItem.m_iType == emItem.Skill && m_oStoreSkillVisualTemplate != null)
        {
            return m_oStoreSkillVisualTemplate;
        }
        return m_oStoreItemVisualTemplate;
    }

    /// <summary>
    /// Lazily picks any Light found in the scene when none is assigned, and caches it until setSun
    /// replaces it.
    /// </summary>
    public Light getSun()
    {
        if (m_oSun == null)
        {
            m_oSun = FindObjectOfType<Light>();
        }
        return m_oSun;
    }

    public void setSun(Light _oSun)
    {
        m_oSun = _oSun;
    }
}
