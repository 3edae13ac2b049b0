/*
 * Builds the hub tests' scene in code: the booted intro scene with its managers, hero and crystal
 * prefabs registered with the content manager, the Xander Tower state machine with its buttons and
 * formation, and in-game cinematics. The builders create GameObjects directly and wire private
 * fields by reflection (get here, GameTest.set elsewhere). Many objects start inactive, so their
 * components do not run until a test activates them. boot must run first, since it loads the scene
 * and lets its callback add prefabs while the content manager is still inactive. Tests then
 * advance frames through EngineLoop, and click and runUntil stand in for input and waiting.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

// What the hub scene and its prefabs hold, built for the hub tests
public static class HubScene
{
    /// <summary>
    /// Looks the field up on the runtime type of _oTarget, public or not; with these flags,
    /// reflection does not return private fields declared on a base class, so such a name yields a
    /// null FieldInfo and GetValue then throws.
    /// </summary>
    public static object get(object _oTarget, string _sField)
    {
        return _oTarget.GetType().GetField(_sField, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(_oTarget);
    }

    /// <summary>
    /// The active state is set before AddComponent, so on an inactive object T's Awake and OnEnable
    /// wait until the object or its parent is activated; with _oParent null the object stays at the
    /// scene root.
    /// </summary>
    public static T add<T>(string _sName, Component _oParent = null, bool _bActive = true) where T : Component
    {
        GameObject l_oObject = new GameObject(_sName);
        l_oObject.SetActive(_bActive);
        if (_oParent != null)
        {
            l_oObject.transform.SetParent(_oParent.transform);
        }
        return l_oObject.AddComponent<T>();
    }

    /// <summary>
    /// Same as add but returns the bare GameObject; _oParent is dereferenced without a check, so it
    /// must not be null.
    /// </summary>
    public static GameObject child(string _sName, Component _oParent, bool _bActive = true)
    {
        GameObject l_oObject = new GameObject(_sName);
        l_oObject.SetActive(_bActive);
        l_oObject.transform.SetParent(_oParent.transform);
        return l_oObject;
    }

    // The intro scene (intro, consent and the main menu hub) after boot: the kept managers with an empty save, the cursor and the HUD
    // _oContent fills the content (its prefabs) before the save is loaded
    public static void boot(System.Action _oContent = null)
    {
        // One frame lets the scene load finish, so every object created after it belongs to the
        // loaded scene.
        UnityEngine.SceneManagement.SceneManager.LoadScene("intro_scene");
        EngineLoop.runFrame();
        GameObject l_oSystem = new GameObject("SystemManager");
        // The system object stays inactive while both managers are added and _oContent runs, so
        // the content prefabs already exist when these managers wake.
        l_oSystem.SetActive(false);
        l_oSystem.AddComponent<ContentManager>();
        l_oSystem.AddComponent<SystemManager>();
        _oContent?.Invoke();
        l_oSystem.SetActive(true);
        GameObject l_oManagers = new GameObject("managers");
        l_oManagers.AddComponent<RiftAnalytics.AnalyticsManager>();
        l_oManagers.AddComponent<RewiredManager>();
        // A single act, eActs.First, so index 0 exists; the tests read m_aoActs[0] and look up arc
        // triggers for eActs.First.
        l_oManagers.AddComponent<ActManager>().m_aoActs.Add(new ActManager.ActClass { m_eAct = eActs.First });
        GameplayManager l_oGameplay = l_oManagers.AddComponent<GameplayManager>();
        // Both cameras sit at the scene root; click and pointAt cast their rays from the
        // management camera.
        l_oGameplay.m_oManagementCamera = add<Camera>("managementCamera");
        l_oGameplay.m_oCombatCamera = add<Camera>("combatCamera");
        CursorManager l_oCursor = l_oManagers.AddComponent<CursorManager>();
        // The gamepad cursor shapes are plain empty objects that only need to exist.
        l_oCursor.m_oGamepadCursorDefault = new GameObject("default");
        l_oCursor.m_oGamepadCursorWarning = new GameObject("warning");
        l_oCursor.m_oGamepadCursorForbid = new GameObject("forbid");
        l_oCursor.m_oGamepadCursorShadow = new GameObject("shadow");
        l_oCursor.m_oGamepadCursorHeight = new GameObject("height");
        // These managers only need to exist, so they are created inactive and none of their
        // components run.
        add<CombatManager>("combat", null, false);
        add<TutorialManager>("tutorial", null, false);
        add<Raycast>("raycast", null, false);
        add<CommonStats>("commonStats", null, false);
        add<WeatherManager>("weather", null, false);
        add<PathfindingManager>("pathfinding", null, false);
        // Left active, unlike the managers above it.
        add<UnityEngine.EventSystems.EventSystem>("eventSystem");
        // The HUD and pop-up managers stay inactive as the scene keeps them until shown
        PopUpManager l_oPopUps = add<PopUpManager>("popUps", null, false);
        l_oPopUps.m_oPopSpecialClickFX = add<NumbersUI>("clickFX", null, false);
        l_oPopUps.m_oPopupContainerTemplate = add<PopupContainers>("popupContainer", null, false);
        ManagementUI l_oUI = add<ManagementUI>("managementUI", null, false);
        // Each resource field gets its own child from resource(), each with an Animator and a text
        // component.
        l_oUI.m_oGold = resource(l_oUI);
        l_oUI.m_oFood = resource(l_oUI);
        l_oUI.m_oBooze = resource(l_oUI);
        l_oUI.m_oWood = resource(l_oUI);
        l_oUI.m_oHerbs = resource(l_oUI);
        l_oUI.m_oScrap = resource(l_oUI);
        l_oUI.m_oEarthglassPieces = resource(l_oUI);
        l_oUI.m_oStrandsOfTime = resource(l_oUI);
        l_oUI.m_oResourcesNegative = add<NumbersUI>("negative", null, false).gameObject;
        l_oUI.m_oResourcesPositive = add<NumbersUI>("positive", null, false).gameObject;
        add<SoundManager>("sound", null, false);
        // A second frame lets the active managers added since the first frame run before the test
        // builds anything more.
        EngineLoop.runFrame();
    }

    /// <summary>
    /// The child is parented under _oParent, so under the inactive ManagementUI it stays inactive
    /// in the hierarchy even though it is active itself.
    /// </summary>
    private static ResourcesPopUp resource(Component _oParent)
    {
        ResourcesPopUp l_oResource = add<ResourcesPopUp>("resource", _oParent);
        l_oResource.gameObject.AddComponent<Animator>();
        l_oResource.m_oText = l_oResource.gameObject.AddComponent<TMPro.TextMeshProUGUI>();
        return l_oResource;
    }

    // A button under the pointer, clicked with the accept action: the states see the click the frame after
    public static void click(CursorTarget _oButton)
    {
        // The button is moved 5 units along the ray through the mouse position, e.g. origin
        // (0,0,-10) and direction (0,0,1) give (0,0,-5), and put on the selectable layer so it
        // counts as under the pointer.
        Ray l_oRay = SceneSingleton<GameplayManager>.Instance.m_oManagementCamera.ScreenPointToRay(Input.mousePosition);
        _oButton.gameObject.layer = Layers.ms_iLayerSelectable;
        _oButton.transform.position = l_oRay.origin + l_oRay.direction * 5f;
        // An existing BoxCollider is reused, so repeated clicks on one button do not stack
        // colliders.
        BoxCollider l_oCollider = _oButton.GetComponent<BoxCollider>() ?? _oButton.gameObject.AddComponent<BoxCollider>();
        Physics.standInHits.Clear();
        Physics.standInHits.Add(l_oCollider);
        EngineLoop.hold("UISubmit");
        EngineLoop.runFrames(2);
        // Clearing after the two frames means later frames no longer see the button under the
        // pointer.
        Physics.standInHits.Clear();
    }

    // Runs frames until the condition holds, at most the given number
    public static bool runUntil(System.Func<bool> _oCondition, int _iMaxFrames = 600)
    {
        // The condition is checked before each frame, so one that already holds runs no frame;
        // with _iMaxFrames 200 at most 200 frames run, and false means it still failed after the
        // last one.
        for (int i = 0; i < _iMaxFrames && !_oCondition(); i++)
        {
            EngineLoop.runFrame();
        }
        return _oCondition();
    }

    // Prefabs are kept under an inactive holder: their copies are the live ones
    public static GameObject prefabs()
    {
        GameObject l_oPrefabs = GameObject.Find("prefabs");
        if (l_oPrefabs == null)
        {
            l_oPrefabs = new GameObject("prefabs");
            l_oPrefabs.SetActive(false);
        }
        return l_oPrefabs;
    }

    // An entity prefab with its skills, visual, selectable components and its UI
    public static GameEntity entityPrefab(string _sID, eEntityType _eType)
    {
        GameEntity l_oEntity = entity(_sID);
        l_oEntity.transform.SetParent(prefabs().transform);
        // The prefab itself is set active but stays asleep under the inactive holder, so copies
        // made from it start active.
        l_oEntity.gameObject.SetActive(true);
        l_oEntity.ID = _sID;
        l_oEntity.m_eEntityType = _eType;
        // The components container is a private field set in entity(); every component object
        // below is created under it.
        Transform l_oComponents = (Transform)get(l_oEntity, "m_oComponentsContainer");
        l_oEntity.m_oCharacterVisual = child("characterVisual", l_oEntity).transform;
        l_oEntity.m_oItemsRoot = child("items", l_oEntity).transform;
        child("avatar", l_oEntity.m_oCharacterVisual).AddComponent<Avatar>();
        ESkills l_oSkills = add<ESkills>("skills", l_oComponents);
        // Three empty reward lists, so the entity starts with no initial, passive or campfire
        // skills.
        l_oSkills.m_aoInitialSkills = new LevelUpManager.LevelUpRewardList();
        l_oSkills.m_aoInitialPassiveSkills = new LevelUpManager.LevelUpRewardList();
        l_oSkills.m_aoInitialCampfireSkills = new LevelUpManager.LevelUpRewardList();
        l_oEntity.m_oSkills = l_oSkills;
        l_oEntity.m_oVisual = add<EVisual>("visual", l_oComponents);
        l_oEntity.m_oShapeC = add<EShape>("shape", l_oComponents);
        l_oEntity.m_oShapeC.m_oShape = new ShapeRadius();
        l_oEntity.m_oModifiers = add<EModifiers>("modifiers", l_oComponents);
        l_oEntity.m_oCombat = add<ECombat>("combat", l_oComponents);
        // Base life 10 is what the drag test reads back as the life text "10" in the hero pop-up.
        GameTest.set(l_oEntity.m_oCombat, "m_fBaseLife", 10f);
        l_oEntity.m_oMachine = add<EMachine>("machine", l_oComponents);
        ESelectable l_oSelectable = add<ESelectable>("selectable", l_oComponents);
        // The cursor target is a direct child of the entity, not of the container, and points back
        // at the selectable's object.
        l_oSelectable.m_oCursorTarget = add<CursorTarget>("cursorTarget", l_oEntity);
        l_oSelectable.m_oCursorTarget.m_goSelectableTarget = l_oSelectable.gameObject;
        l_oEntity.m_oSelectable = l_oSelectable;
        return l_oEntity;
    }

    public static GameEntity crystalPrefab()
    {
        // Needs the content manager from boot, so it is called from boot's callback; the crystal
        // gets a visual with an Animator and a sprite body with the default sprite shader as its
        // only level entry.
        GameEntity l_oCrystal = entityPrefab("crystal", eEntityType.CRYSTAL);
        ECrystal l_oComponent = add<ECrystal>("crystal", (Transform)get(l_oCrystal, "m_oComponentsContainer"));
        l_oCrystal.m_oCrystal = l_oComponent;
        GameObject l_oVisual = child("crystalVisual", l_oCrystal.m_oCharacterVisual);
        l_oVisual.AddComponent<Animator>();
        CrystalBody l_oBody = add<CrystalBody>("body", l_oVisual.transform);
        l_oBody.m_oRender = add<SpriteRenderer>("render", l_oVisual.transform);
        l_oBody.m_oRender.sharedMaterial = new Material(Shader.Find("Sprites/Default"));
        l_oComponent.m_aoCrystalVisual.Add(new ECrystal.CrystalLevels { m_iLevel = 99, m_oVisualPrefabInGame = l_oVisual });
        // Registered as the content manager's crystal, which the tests expect first in every party
        // and run save.
        SceneSingleton<ContentManager>.Instance.m_oCrystal = l_oCrystal;
        return l_oCrystal;
    }

    public static GameEntity heroPrefab(string _sID, eAdventurerClass _eClass)
    {
        // Each hero joins both the initial party and the full adventurer list; the drag test
        // removes the rogue from the initial party to leave it in the tower only.
        GameEntity l_oHero = entityPrefab(_sID, eEntityType.CHARACTER);
        l_oHero.m_oHero = add<EHero>("hero", (Transform)get(l_oHero, "m_oComponentsContainer"));
        l_oHero.m_oHero.m_eAdventurerClass = _eClass;
        l_oHero.m_sClassKey = _sID;
        SceneSingleton<ContentManager>.Instance.m_aoInitialParty.Add(l_oHero);
        SceneSingleton<ContentManager>.Instance.m_aoAllAdventurers.Add(l_oHero);
        return l_oHero;
    }

    // The main menu: Xander Tower (its buttons, its formation of the chosen party, its idle state) and the run's first state, all inactive until activated
    public static HubScreenState hub(out State _oStartRun)
    {
        // A fresh root transform for the formation rotation, set on the GameCommon instance before
        // any formation runs.
        SceneSingleton<GameCommon>.Instance.m_oFormationRotation = new GameObject("formationRotation").transform;
        // The whole menu stays inactive until a test activates this state machine (the tower's
        // parent); the tower and startRun are sibling states under it, and towerIdle is a child of
        // the tower.
        StateMachine l_oMenu = add<StateMachine>("mainMenu", null, false);
        HubScreenState l_oTower = add<HubScreenState>("xanderTower", l_oMenu);
        _oStartRun = add<State>("startRun", l_oMenu);
        State l_oIdle = add<State>("towerIdle", l_oTower);
        // The prepare event is pointed back at the tower state it belongs to.
        GameTest.set(l_oTower.gameObject.AddComponent<MainMenuPrepareHubTimedEvent>(), "m_oHUBState", l_oTower);
        // Each button is a CursorTarget child of the tower, named after the field it fills, so
        // tests fetch it back with get.
        foreach (string l_sButton in new[] { "m_oStartRunButton", "m_oJewelButton", "m_oCrystalRunesButton", "m_oAyanurCraftsButton" })
        {
            GameTest.set(l_oTower, l_sButton, add<CursorTarget>(l_sButton, l_oTower));
        }
        // The tower's update sits on the idle state and gets a back button and the hover times
        // (activate after 1, deactivate after 0.5).
        UpdateXanderTower l_oUpdate = l_oIdle.gameObject.AddComponent<UpdateXanderTower>();
        GameTest.set(l_oUpdate, "m_oBackToMainMenuCursotTarget", add<CursorTarget>("backButton", l_oTower));
        GameTest.set(l_oUpdate, "m_fHoveredTimeToActivate", 1f);
        GameTest.set(l_oUpdate, "m_fHoveredTimeToDeactivate", 0.5f);
        GameTest.set(l_oUpdate, "m_fHoveredTimeToActivate", 1f);
        // The notification icons start inactive; the jewel test waits for m_oNewJewelIcon to turn
        // active.
        foreach (string l_sIcon in new[] { "m_oNewJewelIcon", "m_oAvailableRuneIcon", "m_oAyanurCraftsAvailableToBuyIcon" })
        {
            GameTest.set(l_oTower, l_sIcon, child(l_sIcon, l_oTower, false));
        }
        // No entities to spawn by default; the drag test replaces this list.
        GameTest.set(l_oTower, "m_aoEntitiesToSpawn", new GameEntity[0]);
        // An empty child as cinematics parent; towerCinematic replaces it with its own state.
        GameTest.set(l_oTower, "m_oCinematicsParent", child("cinematics", l_oTower).transform);
        GameTest.set(l_oTower, "m_oStartRunState", _oStartRun);
        // The formation sits on the idle state, so GetComponent<State>() on it returns towerIdle;
        // it takes its characters from the progression save.
        FormationComponent l_oFormation = l_oIdle.gameObject.AddComponent<FormationComponent>();
        GameTest.set(l_oFormation, "m_eGetCharactersFrom", FormationComponent.eOrigin.Progression);
        GameTest.set(l_oFormation, "m_bIsInUI", false);
        l_oFormation.m_oFormationRoot = child("formationRoot", l_oTower).transform;
        GameTest.set(l_oFormation, "m_oFormationRing", child("ring", l_oTower));
        GameTest.set(l_oTower, "m_oFormationComponent", l_oFormation);
        return l_oTower;
    }

    // An in-game cinematic of the hub: a fade to black and back, each waiting for the fade manager
    public static InGameCinematic cinematic(string _sID, Component _oParent)
    {
        // The fades are added in order HideScreen then ShowScreen, 0.5 each, so a cinematic takes
        // 1 in total; _sID is the name recorded in the progression save once it is seen.
        InGameCinematic l_oCinematic = add<InGameCinematic>(_sID, _oParent);
        l_oCinematic.m_aoComponents = new List<Component>();
        GameTest.set(l_oCinematic, "m_oIdentifier", new Identifier(_sID));
        foreach (CinematicFade.eFade l_eFade in new[] { CinematicFade.eFade.HideScreen, CinematicFade.eFade.ShowScreen })
        {
            CinematicFade l_oFade = l_oCinematic.gameObject.AddComponent<CinematicFade>();
            GameTest.set(l_oFade, "m_eFade", l_eFade);
            GameTest.set(l_oFade, "m_fDuration", 0.5f);
            GameTest.set(l_oFade, "m_oColor", Color.black);
            GameTest.set(l_oFade, "m_eEntities", CinematicFade.eEntities.All);
        }
        return l_oCinematic;
    }

    // The tower opens with its in-game cinematics (fading its heroes in), then goes to _oNext; counted by the cinematics parent
    public static PlayInGameCinematicState towerCinematic(HubScreenState _oTower, State _oNext)
    {
        // Each call adds a new active fade manager, which the cinematic fades rely on.
        fadeManager();
        PlayInGameCinematicState l_oCinematics = add<PlayInGameCinematicState>("cinematics", _oTower);
        // Sibling index 0 puts the cinematics state before towerIdle and the buttons in the
        // tower's child order.
        l_oCinematics.transform.SetSiblingIndex(0);
        l_oCinematics.m_aoComponents = new List<Component>();
        cinematic("first_visit", l_oCinematics);
        GameTest.set(l_oCinematics, "m_oTransitionTo", _oNext);
        // Pointing the tower at this state makes it count these cinematics, including any added
        // later by the tests.
        GameTest.set(_oTower, "m_oCinematicsParent", l_oCinematics.transform);
        return l_oCinematics;
    }

    public static FadeManager fadeManager()
    {
        // Created inactive so the overlay image is in place before the fade manager wakes, then
        // activated.
        FadeManager l_oFade = add<FadeManager>("fade", null, false);
        l_oFade.m_oOverlayImage = add<UnityEngine.UI.Image>("overlay", l_oFade);
        l_oFade.gameObject.SetActive(true);
        return l_oFade;
    }

    // A hub entity prefab: its UI with the barks pop-up and the components container
    public static GameEntity entity(string _sName)
    {
        // The entity object stays inactive while its container and UI are built, so GameEntity
        // does not run until entityPrefab activates it.
        GameObject l_oObject = new GameObject(_sName);
        l_oObject.SetActive(false);
        GameEntity l_oEntity = l_oObject.AddComponent<GameEntity>();
        GameTest.set(l_oEntity, "m_oComponentsContainer", child("components", l_oEntity).transform);
        // The UI is created at the root and then moved under the entity; its barks pop-up is an
        // inactive child holding one text.
        l_oEntity.m_oElementUI = add<GameEntityUI>("ui");
        l_oEntity.m_oElementUI.transform.SetParent(l_oEntity.transform);
        l_oEntity.m_oElementUI.m_oBarksPopUp = child("barks", l_oEntity.m_oElementUI, false).transform;
        add<TMPro.TextMeshProUGUI>("text", l_oEntity.m_oElementUI.m_oBarksPopUp);
        return l_oEntity;
    }
}
