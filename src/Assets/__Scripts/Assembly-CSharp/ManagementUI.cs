/*
 * Drives the in-run management overlay: resource counters, the four-step time-of-day icons, the
 * map buttons, and the end-run, pause, adventurer-found and level-up screens. The resource widgets
 * read their values from DataManager save data, or from the act's starting amounts while the game
 * is still in pre-game scenes. The time-of-day strip is a small state machine. resetDayTimeUI or
 * startMovingDayTimeModule arms one transition, update feeds it the map party's progress, and each
 * finished transition advances m_iDayIconsLerp by one, wrapping after four. Event listeners and
 * the localization callback are registered in Awake and removed in OnDestroy.
 */
using Plugins.Animate_UI_Materials;
using System.Collections.Generic;
using UnityEngine;
using I2.Loc;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;


/// <summary>
/// Scene-wide singleton; other code reaches it through SceneSingleton&lt;ManagementUI&gt;.Instance,
/// as blinkResource does itself.
/// </summary>
public class ManagementUI : SceneSingleton<ManagementUI>
{
    public Light m_oMainMenuLight;
    [Header("Backgrounds")]
    public GameObject m_oPortraitsResourcesStripe;
    public GameObject m_oDarkBackGround;

    //RESOURCES MODULE
    public GameObject m_oResourcesModule;
    public ResourcesPopUp m_oGold;
    public ResourcesPopUp m_oFood;
    public ResourcesPopUp m_oBooze;
    public ResourcesPopUp m_oWood;
    public ResourcesPopUp m_oHerbs;
    public ResourcesPopUp m_oScrap;
    public ResourcesPopUp m_oEarthglassPieces;
    public ResourcesPopUp m_oStrandsOfTime;
    public GameObject m_oResourcesPositive;
    public GameObject m_oResourcesNegative;

    /// <summary>
    /// Kept as public strings so the inspector can rename the positive resource animation state;
    /// nothing in this class reads them.
    /// </summary>
    public string m_sResourcesAnimPositive = "positive";
    public string m_sResourcesAnimNegative = "negative";

    //TIME MODULE
    public GameObject m_oTimeModule;
    public TMPro.TMP_Text m_oDayText;
    public Transform m_oMorning;
    public Transform m_oNoon;
    public Transform m_oAfterNoon;
    public Transform m_oNight;
    public Image m_oMorningGlow;
    public Image m_oNoonGlow;
    public Image m_oAfterNoonGlow;
    public Image m_oNightGlow;
    /// <summary>
    /// Resting scale of a day-time icon; a transition lerps an icon between this and
    /// m_vScaleDayTimeMax.
    /// </summary>
    private Vector3 m_vScaleDayTimeBase = Vector3.one;
    /// <summary>
    /// Highlighted scale of a day-time icon. It is built from m_fCurrentScaleTime once in Awake, so
    /// changing that float later has no effect on it.
    /// </summary>
    private Vector3 m_vScaleDayTimeMax;
    /// <summary>
    /// Index (0 to 3) of the day-time transition that plays next. Case 0 brings in Morning, 1 Noon,
    /// 2 Afternoon and 3 Night, so the time shown on screen is the one brought in by the previous
    /// index.
    /// </summary>
    private byte m_iDayIconsLerp;
    /// <summary>
    /// Set by startMovingDayTimeModule and cleared when the transition reaches 1. While it is
    /// false, updateTimeModule ignores the party progress it receives.
    /// </summary>
    private bool m_bMovingTime;
    public bool m_oActivateFirstLight = true;
    private float m_fMovingTime_Time;
    public float m_fCurrentScaleTime = 1.5f;

    //Map Buttons
    public GameObject m_oButtons;
    public CursorTarget m_oTeamButton;
    public CursorTarget m_oCampButton;

    public GameObject m_oInventoryNewIcon;
    public GameObject m_oTeamScreenNewIcon;

    //End run screen
    public GameObject m_oEndRunInfo;
    public GameObject m_oEndRunCharacterTemplate;
    public GameObject m_oEndRunUnlockTemplate;
    public GameObject m_oCrystalJewelUnlock;
    public Transform m_oEndRunCrystalRoot;
    public Transform m_oEndRunUnlocksRoot;

    public CursorTarget m_oEndRunContinueButton;

    public TextMeshProUGUI m_oEndRunScreenTitle;
    public TextMeshProUGUI m_oEndRunTimePlayed;
    public TextMeshProUGUI m_oEndRunNodesCompleted;
    public TextMeshProUGUI m_oEndRunEnemiesDefeated;

    public TextMeshProUGUI m_oEndRunTimePlayedValue;
    public TextMeshProUGUI m_oEndRunNodesCompletedValue;
    public TextMeshProUGUI m_oEndRunEnemiesDefeatedValue;

    public TextMeshProUGUI m_oEndRunCrystalExperienceText;
    public TextMeshProUGUI m_oEndRunCrystalLevelText;
    public TextMeshProUGUI m_oEndRunEarthglassPiecesLeftText;

    public TextMeshProUGUI m_oEndRunContinueText;

    /// <summary>
    /// Shader float driven by updateCrystalExpBar; its value is mapped into
    /// m_oEndRunCrystalExpBarFillRange.
    /// </summary>
    public GraphicPropertyOverride<float> m_oEndRunCrystalExpBarFill;
    /// <summary>
    /// x is the property value for an empty bar and y the value for a full bar; both are used for
    /// any property passed to updateCrystalExpBar, not only the end-run bar.
    /// </summary>
    public Vector2 m_oEndRunCrystalExpBarFillRange;

    //Pause screen
    public CursorTarget m_oPauseContinueButton;
    public CursorTarget m_oPauseOptionsButton;
    public CursorTarget m_oPauseAbandonButton;
    public CursorTarget m_oPauseExitButton;

    public GameObject m_oPauseScreen;
    public GameObject m_oPauseCombatControls;
    
    public Slider m_oPauseOptionsMusicSlider;
    public Slider m_oPauseOptionsSFXSlider;

    public CursorTarget m_oPauseOptionsBackButton;

    public GameObject m_oPauseOptionsScreen;

    //Adventurer found screen
    [SerializeField]
    private GameObject m_oAdventurerFoundScreen;
    [SerializeField]
    private CharacterInUI m_oAdventurerFoundCharacter;
    [SerializeField]
    private CursorTarget m_oAdventurerSkipButton;
    [SerializeField]
    private CursorTarget m_oAdventurerRecruitButton;
    [SerializeField]
    private GameObject[] m_aoAdventurerIlustration;
    [SerializeField]
    private TextMeshProUGUI m_oAdventurerName;
    [SerializeField]
    private TextMeshProUGUI m_oAdventurerClass;

    [SerializeField]
    private GameObject m_oAdventurerRemoveScreen;
    public Transform m_oRemoveCharactersButtonContainer;
    public CursorTarget m_oSkipRemoveCharacterTarget;

    public RemoveCharacter m_oRemoveCharacterButton;

    //Level up screen
	public GameObject m_oLevelUpScreen;
	public GameObject m_oLevelUpScreenPickFor2;
	public GameObject m_oLevelUpScreenPickFor3;
    
	public TMPro.TMP_Text m_oUpgradeTitleLevelUp;
	/// <summary>
	/// Per-class animation object sets for the level-up portraits; each entry pairs a class string
	/// with its objects.
	/// </summary>
	public CharacterAnim[] m_aoLevelUpCharacterAnimation;
    public TMP_Text[] m_oLevelUpCharacterName;
    public TMP_Text[] m_oLevelUpCharacterLevel;
    public TMP_Text[] m_oLevelUpClassText;
    public List<GameObject> m_aoLevelUpItemVisualsObjects;
    public List<GameObject> m_aoLevelUpItemVisualsStatObjects;
    public List<SkillUpgrade> m_aoLevelUpItemVisualsUpgrade;
    public CursorTarget m_oLevelUpSkillsRerollPick3;
    public CursorTarget m_oLevelUpSkillsRerollPick2;
    public CursorTarget m_oLevelUpUpgradeSkillsReroll;
    public CursorTarget m_oLevelUpStatReroll;

    //Colors Upgrades
    public Color m_oDefaultColor;
    public Color m_oCommonColor;
    public Color m_oRareColor;
    public Color m_oEpicColor;
    public Color m_oHeroicColor;
    public Color m_oLegendaryColor;

    //Normals Level Up Screen
    public GameObject m_oPick3SkillScreen;
    public GameObject m_oUpgradeSkillScreen;
    public GameObject m_oEnhanceStatScreen;
    public CharacterInUI m_oPick3CharacterPick3;
    public CharacterInUI m_oPick3CharacterPick2;
    public CharacterInUI m_oUpgradeCharacter;
    public CharacterInUI m_oStatEnhanceCharacter;

    public GameObject m_oNodePrizeScreen;
    public Transform m_oNodePrizeScreenParent;
    /// <summary>
    /// Pairs a special-loot popup object with the node prize type it represents.
    /// </summary>
    public PopupSpecialLoots[] m_aoStackedNodePrizeButtons;

    //Equipment Pick3 Screen
    public GameObject m_oEquipmentPick3Screen;
    public List<GameObject> m_aoEquipmentItemVisualsContainer;
    public GameObject m_oEquipmentLevelUpScreen;
    public Transform m_oInventoryRobesItems;
    public Transform m_oInventoryWeaponsItems;
    public Transform m_oInventoryItemDraggedParent;

    //Trinket Pick Popup
    public PickPopup m_oPickPopup;

    //Negative - Positive microS
    public GameObject m_oPositive;
    public GameObject m_oNegative;

    //SaveAnim
    [SerializeField]
    private GameObject m_oSavingPopUp;

    public GameObject m_oCursorLocked;

    public GameObject m_oWeatherUIRoot;
    /// <summary>
    /// Getter uses activeInHierarchy, so it reports false whenever a parent is inactive even if the
    /// root itself is active. The setter only toggles the root.
    /// </summary>
    public bool IsWeatherUIVisible
    {
        get { return m_oWeatherUIRoot.activeInHierarchy; }
        set { GameUtils.setActive(m_oWeatherUIRoot, value); }
    }

    [Space(5)]
    public TextMeshProUGUI m_oName;
    [Header("Life")]
    public GameObject m_oBossLifeBar;
    public TextMeshProUGUI m_oLifeInfoText;
    public Slider[] m_aoCurrentFillsSliders;
    public Slider m_oLifeGreenSlider;
    public Slider m_oLifeRedSlider;
    public TextMeshProUGUI m_oCurrentLifeText;
    public TextMeshProUGUI m_oMaxLifeText;
    [Header("Armor")]
    public GameObject m_oArmorRoot;
    public GameObject m_oArmorRootPreview;
    public GameObject m_oTemporaryArmorRoot;
    public GameObject m_oTemporaryArmorRootPreview;
    public GameObject m_oUnshredabbleArmorRoot;
    public GameObject m_oUnshredabbleArmorRootPreview;
    [Header("Status")]
    public GameEntityUI.PopupEntity m_oEntityPopUp;
    public GameObject m_oIconsStatus;
    public GameObject m_oStatusContainer;
    public GameObject m_oStatusContainerPreview;
    public EntityStatusIconsUI m_oRandomIcon;
    public EntityStatusIconsUI m_oFallingHoleIcon;
    public EntityStatusIconsUI m_oFallingPrecipiceIcon;
    [Header("Modifiers")]
    public GameObject m_oIconsModifier;
    public GameObject m_oModifierPositive;
    public GameObject m_oModifierNegative;
    public GameObject m_oModifierPositivePreview;
    public GameObject m_oModifierNegativePreview;
    [Header("Events")]
    public GameObject m_onBossHitted;
    public GameObject m_onWinBossBattle;
    public GameObject m_onBossDead;
    [Header("Animators")]
    public GameObject m_oBossIntro;
    public TextMeshProUGUI m_oBossIntroName; 
    public GameObject m_oBossLetterBox;
    public GameObject m_oBossObjectsParent;
    [Space(50)]
    public UpdateTeamScreenInventory m_oInventoryScreen;
    public TeamScreenNS m_oTeamScreen;
    public TransmutationStoneScreen m_oTransmutationStoneScreen;

    /// <summary>
    /// I2 Localization category passed with every translation key in this class.
    /// </summary>
    public const string CATEGORY_I2_MENUS = "UI";
    public const string I2_ENDRUN = "end_run_";

    /// <summary>
    /// The day-icon scales must be set here, before any resetDayTimeUI or transition uses them. The
    /// level-up screen and saving popup start hidden whatever their state in the scene.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        m_vScaleDayTimeBase = Vector3.one;
        m_vScaleDayTimeMax = Utils.addValueToAllAxis(Vector3.zero, m_fCurrentScaleTime);

        // Dialogues and treasure-map events disable the team button while they are open and
        // re-enable it when they close. Exiting a run clears the "new" badges and the dark
        // background.
        Singleton<EventManager>.Instance.StartListening("exit_run", resetUIFromExitRun);
        Singleton<EventManager>.Instance.StartListening("open_dialogue", disableButtons);
        Singleton<EventManager>.Instance.StartListening("close_dialogue", enableButtons);
        Singleton<EventManager>.Instance.StartListening("start_treasure_map_event", disableButtons);
        Singleton<EventManager>.Instance.StartListening("finish_treasure_map_event", enableButtons);

        m_oLevelUpScreen.SetActive(false);
        m_oInventoryScreen.initialize();
        showSavingScreen(false);

        // A language change re-runs setDay, so the day label is rebuilt with the new translation
        // of "ui_day".
        LocalizationManager.OnLocalizeEvent += setDay;
        m_oPositive.SetActive(false);
        m_oNegative.SetActive(false);
    }

    /// <summary>
    /// Unsubscribes everything Awake registered. The static localization event would otherwise keep
    /// calling a destroyed component.
    /// </summary>
    private void OnDestroy()
    {
        LocalizationManager.OnLocalizeEvent -= setDay;
        // The event manager can already be gone during scene teardown, so listeners are only
        // removed when it still exists.
        if (!Singleton<EventManager>.isNull())
        {
            Singleton<EventManager>.Instance.StopListening("exit_run", resetUIFromExitRun);
            Singleton<EventManager>.Instance.StopListening("open_dialogue", disableButtons);
            Singleton<EventManager>.Instance.StopListening("close_dialogue", enableButtons);
            Singleton<EventManager>.Instance.StopListening("start_treasure_map_event", disableButtons);
            Singleton<EventManager>.Instance.StopListening("finish_treasure_map_event", enableButtons);
        }
    }

    /// <summary>
    /// Called by the singleton base each frame. While the map party walks, its progress (0 to 1) is
    /// the clock of any armed day-time transition, so the icons cross-fade in step with the walk.
    /// </summary>
    public override void update()
    {
        base.update();

        if (StateMachineSingleton<MapManager>.Instance.m_oMapParty.isMoving())
            updateTimeModule(false, StateMachineSingleton<MapManager>.Instance.m_oMapParty.m_fProgress);
    }

    /// <summary>
    /// Shows the positive and negative crystal badges. Only entries that are ImpassEffect count;
    /// other modifiers are skipped. For [positive, positive, negative] both flags are true at the
    /// third entry, and the loop stops early once both are set. An empty list hides both badges.
    /// </summary>
    public void checkCrystalPopupsModule()
    {
        bool bThereIsAPositive = false;
        bool bThereIsAnegative = false;
        List<ImpassModifier> alActive = SceneSingleton<GameCommon>.Instance.getAllCrystalModifiersAvailable();

        for(int i = 0; i < alActive.Count; i++)
        {
            ImpassEffect oEffect = alActive[i] as ImpassEffect;
            if (oEffect != null)
            {
                // Each flag only latches from false to true, so later effects of the other sign
                // cannot clear it.
                if (!bThereIsAPositive)
                    bThereIsAPositive = oEffect.isPositive();

                if (!bThereIsAnegative)
                    bThereIsAnegative = !oEffect.isPositive();

                if (bThereIsAnegative & bThereIsAPositive)
                    break;
            }
        }

        m_oPositive.SetActive(bThereIsAPositive);
        m_oNegative.SetActive(bThereIsAnegative);
    }

    public void showDarkBackground(bool _bShow, bool _bIgnoreCanvasAnimation = false)
    {
        GameUtils.setActive(m_oDarkBackGround, _bShow, !_bIgnoreCanvasAnimation, false);
    }

    public void showTopUIHeader(bool _bValue)
    {
        m_oPortraitsResourcesStripe.SetActive(_bValue);
    }

    /// <summary>
    /// Sets every resource counter without animation. Before a run starts (pre-game scenes, not
    /// loading) it previews the act's starting amounts plus the RunExtraResources modifier,
    /// truncated to int. For example, initial gold 100 with a modifier of 20.7 shows 120. During a
    /// run it shows the save's current amounts.
    /// </summary>
    public void updateTexts()
    {
        bool bShowStartingResources = GameUtils.isInPreGameScenes() && SceneSingleton<GameplayManager>.Instance.getGameLocation() != eGameLocation.Loading;
        eActs eCurrentAct = DataManager.SaveDataProgression.m_eCurrentAct;

        int iModifierExtraResources = (int)SceneSingleton<GameCommon>.Instance.getTotalModifierValue(eModifierStat.RunExtraResources);
        
        int iNewGold = bShowStartingResources ? SceneSingleton<ActManager>.Instance.getActClass(eCurrentAct).m_iInitialGold + iModifierExtraResources : DataManager.SaveDataRun.m_iGold;
        m_oGold.setQuantity(iNewGold);

        iNewGold = bShowStartingResources ? SceneSingleton<ActManager>.Instance.getActClass(eCurrentAct).m_iInitialFood + iModifierExtraResources : DataManager.SaveDataRun.m_iFood;
        m_oFood.setQuantity(iNewGold);

        iNewGold = bShowStartingResources ? SceneSingleton<ActManager>.Instance.getActClass(eCurrentAct).m_iInitialBooze + iModifierExtraResources : DataManager.SaveDataRun.m_iBooze;
        m_oBooze.setQuantity(iNewGold);

        iNewGold = bShowStartingResources ? SceneSingleton<ActManager>.Instance.getActClass(eCurrentAct).m_iInitialWood + iModifierExtraResources : DataManager.SaveDataRun.m_iWood;
        m_oWood.setQuantity(iNewGold);

        iNewGold = bShowStartingResources ? SceneSingleton<ActManager>.Instance.getActClass(eCurrentAct).m_iInitialHerbs + iModifierExtraResources : DataManager.SaveDataRun.m_iHerbs;
        m_oHerbs.setQuantity(iNewGold);

        iNewGold = bShowStartingResources ? SceneSingleton<ActManager>.Instance.getActClass(eCurrentAct).m_iInitialScrap + iModifierExtraResources : DataManager.SaveDataRun.m_iScrap;
        m_oScrap.setQuantity(iNewGold);
        
        // There are no earthglass pieces before a run, so the preview shows 0.
        iNewGold = bShowStartingResources ? 0 : DataManager.SaveDataRun.m_iEarthglassPieces;
        m_oEarthglassPieces.setQuantity(iNewGold);

        // Strands of Time always include the progression total; during a run the run's own count
        // is added on top.
        iNewGold = bShowStartingResources ? DataManager.SaveDataProgression.getStrandsOfTime() : DataManager.SaveDataRun.m_iStrandsOfTime + DataManager.SaveDataProgression.getStrandsOfTime();
        m_oStrandsOfTime.setQuantity(iNewGold);
    }

    /// <summary>
    /// Same value rules as updateTexts, but a counter changes only when its value differs, and
    /// animate receives the signed difference. For example, gold going from 50 to 80 calls
    /// animate(30), and 80 to 65 calls animate(-15). A repeated call with unchanged data leaves
    /// every counter untouched, so animations are not replayed.
    /// </summary>
    public void updateTextsAnimated()
    {
        bool bShowStartingResources = GameUtils.isInPreGameScenes() && SceneSingleton<GameplayManager>.Instance.getGameLocation() != eGameLocation.Loading;

        eActs eCurrentAct = DataManager.SaveDataProgression.m_eCurrentAct;

        int iModifierExtraResources = (int)SceneSingleton<GameCommon>.Instance.getTotalModifierValue(eModifierStat.RunExtraResources);

        int iOldValue = m_oGold.getQuantity();
        int iNewValue = bShowStartingResources ? SceneSingleton<ActManager>.Instance.getActClass(eCurrentAct).m_iInitialGold + iModifierExtraResources : DataManager.SaveDataRun.m_iGold;
        int iBalanceValue = iNewValue - iOldValue;
        if (iBalanceValue != 0)
        {
            m_oGold.setQuantity(iNewValue);
            m_oGold.animate(iBalanceValue);
        }

        iOldValue = m_oFood.getQuantity();
        iNewValue = bShowStartingResources ? SceneSingleton<ActManager>.Instance.getActClass(eCurrentAct).m_iInitialFood + iModifierExtraResources : DataManager.SaveDataRun.m_iFood;
        iBalanceValue = iNewValue - iOldValue;
        if (iBalanceValue != 0)
        {
            m_oFood.setQuantity(iNewValue);
            m_oFood.animate(iBalanceValue);
        }

        iOldValue = m_oBooze.getQuantity();
        iNewValue = bShowStartingResources ? SceneSingleton<ActManager>.Instance.getActClass(eCurrentAct).m_iInitialBooze + iModifierExtraResources : DataManager.SaveDataRun.m_iBooze;
        iBalanceValue = iNewValue - iOldValue;
        if (iBalanceValue != 0)
        {
            m_oBooze.setQuantity(iNewValue);
            m_oBooze.animate(iBalanceValue);
        }

        iOldValue = m_oWood.getQuantity();
        iNewValue = bShowStartingResources ? SceneSingleton<ActManager>.Instance.getActClass(eCurrentAct).m_iInitialWood + iModifierExtraResources : DataManager.SaveDataRun.m_iWood;
        iBalanceValue = iNewValue - iOldValue;
        if (iBalanceValue != 0)
        {
            m_oWood.setQuantity(iNewValue);
            m_oWood.animate(iBalanceValue);
        }

        iOldValue = m_oHerbs.getQuantity();
        iNewValue = bShowStartingResources ? SceneSingleton<ActManager>.Instance.getActClass(eCurrentAct).m_iInitialHerbs + iModifierExtraResources : DataManager.SaveDataRun.m_iHerbs;
        iBalanceValue = iNewValue - iOldValue;
        if (iBalanceValue != 0)
        {
            m_oHerbs.setQuantity(iNewValue);
            m_oHerbs.animate(iBalanceValue);
        }

        iOldValue = m_oScrap.getQuantity();
        iNewValue = bShowStartingResources ? SceneSingleton<ActManager>.Instance.getActClass(eCurrentAct).m_iInitialScrap + iModifierExtraResources : DataManager.SaveDataRun.m_iScrap;
        iBalanceValue = iNewValue - iOldValue;
        if (iBalanceValue != 0)
        {
            m_oScrap.setQuantity(iNewValue);
            m_oScrap.animate(iBalanceValue);
        }

        iOldValue = m_oEarthglassPieces.getQuantity();
        iNewValue = bShowStartingResources ? 0 : DataManager.SaveDataRun.m_iEarthglassPieces;
        iBalanceValue = iNewValue - iOldValue;
        if (iBalanceValue != 0)
        {
            m_oEarthglassPieces.setQuantity(iNewValue);
            m_oEarthglassPieces.animate(iBalanceValue);
        }

        iOldValue = m_oStrandsOfTime.getQuantity();
        iNewValue = bShowStartingResources ? DataManager.SaveDataProgression.getStrandsOfTime() : DataManager.SaveDataRun.m_iStrandsOfTime + DataManager.SaveDataProgression.getStrandsOfTime();
        iBalanceValue = iNewValue - iOldValue;
        if (iBalanceValue != 0)
        {
            m_oStrandsOfTime.setQuantity(iNewValue);
            m_oStrandsOfTime.animate(iBalanceValue);
        }
    }

    public void showButtons(bool _bValue)
    {
        m_oButtons.SetActive(_bValue);
    }

    public void showBGButtons(bool _bValue)
    {
        m_oTeamButton.gameObject.SetActive(_bValue);
    }

    public void setButtonsToMenuManager()
    {
        List<MenuButton> aoListToSet = new List<MenuButton>();

        if (m_oTeamButton.gameObject.activeSelf && m_oTeamButton.enabled)
            aoListToSet.Add(m_oTeamButton.GetComponentInChildren<MenuButton>());
    }

    /// <summary>
    /// Applies one flag to all four button groups.
    /// </summary>
    public void enableButtons(bool _bValue)
    {
        enableButtons(_bValue, _bValue, _bValue, _bValue);
    }

    public void enableButtons(bool _bMap, bool _bTeam, bool _bInventory, bool _bStore)
    {
        m_oTeamButton.GetComponentInChildren<CursorTarget>().enabled = _bTeam;
    }

    /// <summary>
    /// Strands of Time stay hidden until the crafts are unlocked and as long as the save still
    /// holds tutorial data.
    /// </summary>
    public void checkStrandsOfTimeVisibility()
    {
        bool bUnlocked = SceneSingleton<GameCommon>.Instance.areAyanurCraftsUnlocked() && !SceneSingleton<TutorialManager>.Instance.isTutorialInSaveData();
        m_oStrandsOfTime.gameObject.SetActive(bUnlocked);
    }

    /// <summary>
    /// Goes through the singleton instance rather than this object. Items other than the eight
    /// listed resources are ignored.
    /// </summary>
    public void blinkResource(emItem _eResource, bool _bBlinkOrNot)
    {
        switch (_eResource)
        {
            case emItem.Gold:
                SceneSingleton<ManagementUI>.Instance.m_oGold.animateBlink(_bBlinkOrNot);
                break;
            case emItem.Food:
                SceneSingleton<ManagementUI>.Instance.m_oFood.animateBlink(_bBlinkOrNot);
                break;
            case emItem.Booze:
                SceneSingleton<ManagementUI>.Instance.m_oBooze.animateBlink(_bBlinkOrNot);
                break;
            case emItem.Wood:
                SceneSingleton<ManagementUI>.Instance.m_oWood.animateBlink(_bBlinkOrNot);
                break;
            case emItem.Herbs:
                SceneSingleton<ManagementUI>.Instance.m_oHerbs.animateBlink(_bBlinkOrNot);
                break;
            case emItem.Scrap:
                SceneSingleton<ManagementUI>.Instance.m_oScrap.animateBlink(_bBlinkOrNot);
                break;
            case emItem.EarthglassPieces:
                SceneSingleton<ManagementUI>.Instance.m_oEarthglassPieces.animateBlink(_bBlinkOrNot);
                break;

            case emItem.StrandsOfTime:
                SceneSingleton<ManagementUI>.Instance.m_oStrandsOfTime.animateBlink(_bBlinkOrNot);
                break;
        }
    }

    /// <summary>
    /// Turns off blinking on all eight resource counters.
    /// </summary>
    public void resetBlinks()
    {
        blinkResource(emItem.Gold, false);
        blinkResource(emItem.Food, false);
        blinkResource(emItem.Booze, false);
        blinkResource(emItem.Wood, false);
        blinkResource(emItem.Herbs, false);
        blinkResource(emItem.Scrap, false);
        blinkResource(emItem.EarthglassPieces, false);

        blinkResource(emItem.StrandsOfTime, false);
    }

    /// <summary>
    /// The team-screen badge covers both new items and a change in party size; the inventory badge
    /// reflects new items only.
    /// </summary>
    public void checkInventoryNewIcon()
    {
        bool bUpdateInventory = SceneSingleton<GameCommon>.Instance.anyNewItem();
        bool bChangeCharacters = GameCommon.CurrentRun.m_oParty.hasPartySizeChanged();
        m_oTeamScreenNewIcon.SetActive(bUpdateInventory || bChangeCharacters);
        m_oInventoryNewIcon.SetActive(bUpdateInventory);
    }

    public void showCampButton(bool _bValue)
    {
        m_oCampButton.gameObject.SetActive(_bValue);
    }

    /// <summary>
    /// Runs the team button's click handler directly, as if the player had clicked it.
    /// </summary>
    public void simulateTeamScreenButtonPressed()
    {
        m_oTeamButton.onMouseClick();
    }

    /// <summary>
    /// Lights the jewel marker when any crystal-skill unlock has a crystal-level requirement equal
    /// to the current crystal level. The inner break leaves only the requirement loop, and the flag
    /// stays true once set.
    /// </summary>
    public void updateCrystalJewelUnlockMarker()
    {
        Unlockable[] aoJewels = SceneSingleton<ContentManager>.Instance.getAllUnlocks(eUnlock.CRYSTAL_SKILL);
        bool bIsAtLevel = false;
        foreach (var jewel in aoJewels)
        {
            foreach (Unlockable.UnlockRequirement requirement in jewel.m_aoRequirements)
            {
                if (requirement.m_eUnlockNeed == eUnlockableNeed.CRYSTAL_LEVEL && requirement.m_iCost == DataManager.SaveDataProgression.m_iCrystalLevel)
                {
                    bIsAtLevel = true;
                    break;
                }
            }
        }

        m_oCrystalJewelUnlock.SetActive(bIsAtLevel);
    }

    public void updateEndrunCrystalExpBar(float _fExpValue)
    {
        updateCrystalExpBar(_fExpValue, m_oEndRunCrystalExpBarFill);
    }

    /// <summary>
    /// Maps experience over the next level's requirement into the property's range. With a range of
    /// (0.2, 0.8), 50 exp and 200 needed, the ratio is 0.25 and the value is 0.2 + 0.25 × 0.6 =
    /// 0.35. At max crystal level the bar is set full and the ratio is skipped. The ratio is not
    /// clamped.
    /// </summary>
    public void updateCrystalExpBar(float _fExpValue, Plugins.Animate_UI_Materials.GraphicPropertyOverride<float> _oProperty)
    {
        if (SceneSingleton<GameCommon>.Instance.isCrystalMaxLevel())
        {
            _oProperty.PropertyValue = m_oEndRunCrystalExpBarFillRange.y;
            return;
        }

        float exp = _fExpValue / SceneSingleton<GameCommon>.Instance.CrystalNextLevelExp;
        float range = m_oEndRunCrystalExpBarFillRange.y - m_oEndRunCrystalExpBarFillRange.x;
        float finalValue = m_oEndRunCrystalExpBarFillRange.x + exp * range;

        _oProperty.PropertyValue = finalValue;
    }

    public void showSavingScreen(bool _bValue)
    {
        m_oSavingPopUp.SetActive(_bValue);
    }

    void disableButtons()
    {
        m_oTeamButton.enabled = false;
    }

    public void enableButtons()
    {
        m_oTeamButton.enabled = true;
    }

    /// <summary>
    /// Listener for "exit_run": clears the "new" badges and fades out the dark background, so the
    /// next run starts without leftover overlays.
    /// </summary>
    void resetUIFromExitRun()
    {
        m_oTeamScreenNewIcon.gameObject.SetActive(false);
        m_oInventoryNewIcon.gameObject.SetActive(false);

        showDarkBackground(false);
    }

    /// <summary>
    /// Does nothing without run save data. Otherwise the label is the translated "ui_day" word, a
    /// space, and the day passed through Utils.toRoman.
    /// </summary>
    void setDay(int _iDay)
    {
        if (DataManager.SaveDataRun != null)
            m_oDayText.text = Utils.getTranslation("ui_day", CATEGORY_I2_MENUS) + " " + Utils.toRoman(_iDay);
    }

    /// <summary>
    /// Cross-fades the icons for the transition selected by m_iDayIconsLerp at progress _fTime (0
    /// to 1). The incoming icon's glow alpha goes 0→1 and its scale goes base→max, the outgoing
    /// icon does the reverse, and the other two glows are forced to 0.
    /// </summary>
    void updateDayTimeModule(float _fTime)
    {
        switch (m_iDayIconsLerp)
        {
            //MO
            case 0:
                Utils.setAlpha(m_oMorningGlow, _fTime);
                m_oMorning.localScale = Vector3.Lerp(m_vScaleDayTimeBase, m_vScaleDayTimeMax, _fTime);

                Utils.setAlpha(m_oNoonGlow, 0);
                Utils.setAlpha(m_oAfterNoonGlow, 0);
                // Night is only faded out once the first node has started, so at the very start of
                // a run the night icon is left as it is.
                if (StateMachineSingleton<MapManager>.Instance.hasFirstNodeStarted())
                {
                    Utils.setAlpha(m_oNightGlow, 1 - _fTime);
                    m_oNight.localScale = Vector3.Lerp(m_vScaleDayTimeMax, m_vScaleDayTimeBase, _fTime);
                }
                break;
            //NO
            case 1:
                Utils.setAlpha(m_oMorningGlow, 1 - _fTime);
                m_oMorning.localScale = Vector3.Lerp(m_vScaleDayTimeMax, m_vScaleDayTimeBase, _fTime);

                Utils.setAlpha(m_oNoonGlow, _fTime);
                m_oNoon.localScale = Vector3.Lerp(m_vScaleDayTimeBase, m_vScaleDayTimeMax, _fTime);

                Utils.setAlpha(m_oAfterNoonGlow, 0);

                Utils.setAlpha(m_oNightGlow, 0);
                break;
            //AN
            case 2:
                Utils.setAlpha(m_oMorningGlow, 0);

                Utils.setAlpha(m_oNoonGlow, 1 - _fTime);
                m_oNoon.localScale = Vector3.Lerp(m_vScaleDayTimeMax, m_vScaleDayTimeBase, _fTime);

                Utils.setAlpha(m_oAfterNoonGlow, _fTime);
                m_oAfterNoon.localScale = Vector3.Lerp(m_vScaleDayTimeBase, m_vScaleDayTimeMax, _fTime);

                Utils.setAlpha(m_oNightGlow, 0);
                break;
            //ON
            case 3:
                Utils.setAlpha(m_oMorningGlow, 0);
                Utils.setAlpha(m_oNoonGlow, 0);

                Utils.setAlpha(m_oAfterNoonGlow, 1 - _fTime);
                m_oAfterNoon.localScale = Vector3.Lerp(m_vScaleDayTimeMax, m_vScaleDayTimeBase, _fTime);

                Utils.setAlpha(m_oNightGlow, _fTime);
                m_oNight.localScale = Vector3.Lerp(m_vScaleDayTimeBase, m_vScaleDayTimeMax, _fTime);
                break;
        }
    }

    public void setDay()
    {
        if (DataManager.SaveDataRun != null)
            setDay(DataManager.SaveDataRun.m_iDay);
    }

    /// <summary>
    /// Shows the day after the saved one, so the label can change ahead of the save.
    /// </summary>
    public void setDayPlusOne()
    {
        if (DataManager.SaveDataRun != null)
            setDay(DataManager.SaveDataRun.m_iDay + 1);
    }

    /// <summary>
    /// Needs run save data, because m_eTimeOfDay is read without a null check. The index is set to
    /// the saved time's own transition, all glows and scales are cleared, and that transition then
    /// plays instantly. For Night: the index becomes 3, the shown time is Evening, which differs,
    /// so case 3 runs at 1 and lights Night, and the index wraps to 0.
    /// </summary>
    public void resetDayTimeUI()
    {
        switch (DataManager.SaveDataRun.m_eTimeOfDay)
        {
            case eTimeOfDay.Morning:
                m_iDayIconsLerp = 0;
                break;
            case eTimeOfDay.Noon:
                m_iDayIconsLerp = 1;
                break;
            case eTimeOfDay.Evening:
                m_iDayIconsLerp = 2;
                break;
            case eTimeOfDay.Night:
                m_iDayIconsLerp = 3;
                break;
        }

        Utils.setAlpha(m_oMorningGlow, 0);
        Utils.setAlpha(m_oNightGlow, 0);
        Utils.setAlpha(m_oAfterNoonGlow, 0);
        Utils.setAlpha(m_oNoonGlow, 0);

        m_oMorning.localScale = m_vScaleDayTimeBase;
        m_oNoon.localScale = m_vScaleDayTimeBase;
        m_oAfterNoon.localScale = m_vScaleDayTimeBase;
        m_oNight.localScale = m_vScaleDayTimeBase;

        // For the four handled times the shown value is always one step behind right after the
        // switch, so this comparison holds and the saved time gets lit.
        if (DataManager.SaveDataRun.m_eTimeOfDay != timeOfDayBeingShown())
            startMovingDayTimeModule(true);

        setDay();
    }

    /// <summary>
    /// The time currently on screen is the one brought in by the previous transition, so index 1
    /// means Morning and index 0 means Night.
    /// </summary>
    public eTimeOfDay timeOfDayBeingShown()
    {
        switch(m_iDayIconsLerp)
        {
            case 1:
                return eTimeOfDay.Morning;
            case 2:
                return eTimeOfDay.Noon;
            case 3:
                return eTimeOfDay.Evening;
            case 0:
                return eTimeOfDay.Night;
        }

        return eTimeOfDay.Morning;
    }

    /// <summary>
    /// True when the save is exactly one step ahead of the icons. For example, save Noon with
    /// Morning shown (index 1) means the next transition, case 1, will animate Morning to Noon.
    /// </summary>
    public bool isTimeOfDayIconOneStepBehind()
    {
        eTimeOfDay eShow = timeOfDayBeingShown();
        eTimeOfDay eSave = DataManager.SaveDataRun.m_eTimeOfDay;

        return (eSave == eTimeOfDay.Morning && eShow == eTimeOfDay.Night)
               || (eSave == eTimeOfDay.Noon && eShow == eTimeOfDay.Morning)
               || (eSave == eTimeOfDay.Evening && eShow == eTimeOfDay.Noon)
               || (eSave == eTimeOfDay.Night && eShow == eTimeOfDay.Evening);
    }

    /// <summary>
    /// Arms the next transition. With _bInstant the transition also runs to completion in this
    /// call; otherwise it waits for update to feed it party progress.
    /// </summary>
    public void startMovingDayTimeModule(bool _bInstant = false)
    {
        m_bMovingTime = true;
        m_fMovingTime_Time = _bInstant ? 1.0f : StateMachineSingleton<MapManager>.Instance.m_oMapParty.m_fProgress;
        
        if (_bInstant)
            updateTimeModule(true,  StateMachineSingleton<MapManager>.Instance.m_oMapParty.m_fProgress);
    }

    /// <summary>
    /// Progress above 1, or an instant request, is clamped to 1. Only at 1 does the transition
    /// finish: the index advances, 3 wraps to 0, and the module disarms, so a walk that stops short
    /// of 1 leaves the transition pending.
    /// </summary>
    public void updateTimeModule(bool _bInstant, float _fTime)
    {
        if (m_bMovingTime)
        {
			m_fMovingTime_Time = _fTime;

            if (m_fMovingTime_Time > 1.0f | _bInstant)
                m_fMovingTime_Time = 1.0f;

            updateDayTimeModule(m_fMovingTime_Time);

            if (m_fMovingTime_Time == 1.0f)
            {
                ++m_iDayIconsLerp;
                if (m_iDayIconsLerp == 4)
                    m_iDayIconsLerp = 0;

                m_bMovingTime = false;
            }
        }
    }

    /// <summary>
    /// Only fills the screen; passing false changes nothing. The title comes from whether the run
    /// was completed, and the three statistics come from the run save. The portrait shows the first
    /// initially chosen character, so that array must not be empty.
    /// </summary>
    public void showEndRunScreen(bool _bValue)
    {
        if (_bValue)
        {
            string sTitle = "";

            if (SceneSingleton<GameplayManager>.Instance.isRunCompleted())
                sTitle = Utils.getTranslation("end_run_won", CATEGORY_I2_MENUS);
            else
                sTitle = Utils.getTranslation("end_run_defeat", CATEGORY_I2_MENUS);

            m_oEndRunScreenTitle.text = sTitle;

            m_oEndRunTimePlayed.text = Utils.getTranslation("end_run_time", CATEGORY_I2_MENUS);
            m_oEndRunTimePlayedValue.text = Utils.toStringTime(DataManager.SaveDataRun.m_fTimePlayedThisRun);

            m_oEndRunEnemiesDefeated.text = Utils.getTranslation("end_run_enemies", CATEGORY_I2_MENUS);
            m_oEndRunEnemiesDefeatedValue.text = DataManager.SaveDataRun.m_iEnemiesKilled.ToString();

            m_oEndRunNodesCompleted.text = Utils.getTranslation("end_run_nodes", CATEGORY_I2_MENUS);
            m_oEndRunNodesCompletedValue.text = DataManager.SaveDataRun.m_iNodesCompleted.ToString();

            m_oEndRunCrystalRoot.GetComponentInChildren<CharacterInUI>().createVisualEntity(DataManager.SaveDataProgression.m_aoInitialCharactersChosen[0]);
        }
    }

    /// <summary>
    /// Polled each frame by callers; true only on the frame the cursor reports this button as
    /// clicked. The other is...Pressed methods work the same way.
    /// </summary>
    public bool isEndRunContinuePressed()
    {
        return CursorManager.TargetClicked == m_oEndRunContinueButton;
    }

    /// <summary>
    /// True when every child of the unlock root reports opened; an empty root gives true. Children
    /// hidden by createUnlocks are still checked.
    /// </summary>
    public bool noUnlocksToOpen()
    {
        for (int i = 0; i < m_oEndRunUnlocksRoot.childCount; i++)
        {
            if (!m_oEndRunUnlocksRoot.GetChild(i).GetComponent<EndRunUnlock>().isOpened())
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Reuses the existing child entries as a pool. Missing entries are instantiated, and
    /// Instantiate appends them as the last child, so GetChild(i) finds them. Surplus entries are
    /// hidden. With 3 existing and 5 unlocks, two are created; with 3 existing and 2 unlocks, child
    /// 2 is hidden.
    /// </summary>
    public void createUnlocks(bool _bForce = false)
    {
        List<Unlockable> aolUnlockedsInCurrentRun = new List<Unlockable>();

        aolUnlockedsInCurrentRun.AddRange(SceneSingleton<GameCommon>.Instance.getUnlockedsOnThisRun(_bForce));

        int iCreatedUnlocks = m_oEndRunUnlocksRoot.childCount;

        for (int i = 0; i < aolUnlockedsInCurrentRun.Count; i++)
        {
            if (iCreatedUnlocks <= i)
                Instantiate(m_oEndRunUnlockTemplate, m_oEndRunUnlocksRoot);

            m_oEndRunUnlocksRoot.GetChild(i).GetComponent<EndRunUnlock>().initialize(aolUnlockedsInCurrentRun[i]);
        }

        for (int i = aolUnlockedsInCurrentRun.Count; i < iCreatedUnlocks; i++)
        {
            m_oEndRunUnlocksRoot.GetChild(i).gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Shows "exp/needed" (for example "50/200"), or the translated max-level label, and the run's
    /// remaining earthglass pieces.
    /// </summary>
    public void updateEndRunCrystalExperienceBarText(float _fExperienceValue)
    {
        m_oEndRunCrystalExperienceText.text = SceneSingleton<GameCommon>.Instance.isCrystalMaxLevel() ? Utils.getTranslation("ui_maxlevel", CATEGORY_I2_MENUS) : string.Format("{0}/{1}", _fExperienceValue, SceneSingleton<GameCommon>.Instance.CrystalNextLevelExp);
        m_oEndRunEarthglassPiecesLeftText.text = DataManager.SaveDataRun.m_iEarthglassPieces.ToString();
    }

    public bool isPauseContinuePressed()
    {
        return CursorManager.TargetClicked == m_oPauseContinueButton;
    }

    public bool isPauseOptionsPressed()
    {
        return CursorManager.TargetClicked == m_oPauseOptionsButton;
    }

    public bool isAbandonGamePressed()
    {
        return CursorManager.TargetClicked == m_oPauseAbandonButton;
    }

    public bool isPauseExitPressed()
    {
        return CursorManager.TargetClicked == m_oPauseExitButton;
    }

    public bool isPauseOptionsBackPressed()
    {
        return CursorManager.TargetClicked == m_oPauseOptionsBackButton;
    }

    /// <summary>
    /// When showing, _oItem must be an Adventurer. The illustration index is log2 of the class flag
    /// minus one: flag 4 gives 1 and flag 2 gives 0. Only the matching illustration is active, and
    /// an index outside the array hides them all.
    /// </summary>
    public void showAdventurerFoundScreen(bool _bValue, Item _oItem = null)
    {
        m_oAdventurerFoundScreen.SetActive(_bValue);

        if (_bValue)
        {
            PartyCharacterData oCharacter = (_oItem as Adventurer).createGameCharacter();
            m_oAdventurerName.text = oCharacter.getName();
            m_oAdventurerClass.text = Utils.getTranslation("name_" + oCharacter.EntityPrefab.m_sClassKey, CATEGORY_I2_MENUS);

            int iIndex = (int)Mathf.Log((int)oCharacter.EntityPrefab.m_oHero.m_eAdventurerClass, 2) - 1;
            for (int i = 0; i < m_aoAdventurerIlustration.Length; i++)
            {
                bool bActive = iIndex == i;
                m_aoAdventurerIlustration[i].SetActive(bActive);
            }

            m_oAdventurerFoundCharacter.createVisualEntity(oCharacter);
        }
    }

    public bool isAdventurerSkipPressed()
    {
        return CursorManager.TargetClicked == m_oAdventurerSkipButton;
    }

    public bool isAdventurerRecruitPressed()
    {
        return CursorManager.TargetClicked == m_oAdventurerRecruitButton;
    }

    public void showRemoveAdventurerScreen(bool _bValue)
    {
        GameUtils.setActive(m_oAdventurerRemoveScreen, _bValue);
    }

    /// <summary>
    /// Serializable so it can be filled in the inspector for the level-up portraits.
    /// </summary>
    [System.Serializable]
    public class CharacterAnim
    {
        public string m_eClass;
        public GameObject[] m_aoGameobjects; 
    }

    /// <summary>
    /// Serializable pair used by m_aoStackedNodePrizeButtons.
    /// </summary>
    [System.Serializable]
    public struct PopupSpecialLoots
    {
        public GameObject m_oSpecialLootObj;
        public eNodePrize m_ePrizeType;
    }
}
