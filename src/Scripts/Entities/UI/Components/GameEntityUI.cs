/*
 * Drives an entity's overlay UI: selection markers, name, life and blight bars, damage preview,
 * armor, action points, status icons and the info popup. Awake first builds, as child objects,
 * every widget the inspector left unassigned. initializeUI then gathers the action points, hides
 * the status template and resets the visible info. Status icons live in a dictionary keyed by the
 * preview flag plus either the status instance or its status enum. Four counters of positive and
 * negative effects, real and preview, decide which modifier indicators show.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GameEntityUI : MonoBehaviour
{
    [Serializable]
    public class PopupEntity
    {
        public GameObject m_oPopupEntity;
        public Transform m_oStatusContainer;
        public Transform m_oModifierContainer;
    }

    [Header("Markers")]
    public GameObject m_oMarkersContainer;
    public GameObject m_oDefault;
    public GameObject m_oTargeteable;
    public GameObject m_oHover;
    public GameObject m_oSelected;
    public GameObject m_oTarget;
    public GameObject m_oPossibleTarget;
    public GameObject m_oNextTurnTarget;
    public GameObject m_oHighLightedMark;
    public GameObject m_oXanderTowerPossibleTarget;

    [Header("Info")]
    public GameObject m_oUIScreenDependant;
    public GameObject m_oInfoAboveLifebar;
    public GameObject m_oHideOnDeath;
    public GameObject m_oHideUI;
    public GameObject m_oDeadIcon;
    public TextMeshProUGUI m_oNameText;
    public BoxCollider2D m_oSafeZonePopupCollider;
    public BoxCollider2D m_oSafeZoneHeadBarkCollider;
    public Transform m_oBarksPopUp;
    public PopupEntity m_oPopupEntity;
    /// <summary>
    /// This is the popup currently in use. initializeUI sets it to this object's own popup, and
    /// setCurrentPopupEntity may set it to a shared one. All popup show and hide calls go through
    /// it.
    /// </summary>
    [NonSerialized]
    public PopupEntity m_oCurrentPopupEntity;

    [Header("Life")]
    public GameObject m_oLife;
    public Image m_oLifeFrame;
    public RectTransform m_oLifeBarTransform;
    public TextMeshProUGUI m_oLifeBarNumbers;
    public TextMeshProUGUI m_oLifeInfo;
    public Slider[] m_aoLifesCurrentFills;
    public Slider m_oLifeGreenFill;
    public Slider m_oLifeRedFill;
    public Color m_oDefaultLifeColor = Color.white;
    public Color m_oMinusTentativeColor = Color.red;
    public Color m_oAddTentativeColor = Color.green;
    public GameObject m_oBlightBar;
    public Slider m_oBlightSlider;
    public TextMeshProUGUI m_oBlightNumber;

    [Header("Damage preview")]
    public GameObject m_oDamageData;
    public Animator m_oDamageDataAnimator;
    public GameObject m_oHitNot100;
    public TextMeshProUGUI m_oHitChance;
    public TextMeshProUGUI m_oCritChance;
    public GameObject m_oCritTextParent;
    public TextMeshProUGUI m_oDamageDone;
    public GameObject m_oDamageDoneParent;
    public TextMeshProUGUI m_oHealDone;
    public GameObject m_oHealDoneParent;

    [Header("Armor")]
    public GameObject m_oArmorRoot;
    public GameObject m_oArmorRootPreview;
    public GameObject m_oTemporaryArmorRoot;
    public GameObject m_oTemporaryArmorRootPreview;
    public GameObject m_oUnshredabbleArmorRoot;
    public GameObject m_oUnshredabbleArmorRootPreview;
    [NonSerialized] public List<ArmorUI> m_aoArmorSlots = new List<ArmorUI>();
    [NonSerialized] public List<ArmorUI> m_aoArmorSlotsPreview = new List<ArmorUI>();
    [NonSerialized] public List<ArmorUI> m_aoTemporaryArmorSlots = new List<ArmorUI>();
    [NonSerialized] public List<ArmorUI> m_aoTemporaryArmorSlotsPreview = new List<ArmorUI>();
    [NonSerialized] public List<ArmorUI> m_aoUnshredabbleArmorSlots = new List<ArmorUI>();
    [NonSerialized] public List<ArmorUI> m_aoUnshredabbleArmorSlotsPreview = new List<ArmorUI>();

    [Header("Action points")]
    public GameObject m_oActionPoints;
    public Transform m_oActionPointContainer;
    public Transform m_oGenericActionPointContainer;
    public Transform m_oSwiftActionPointContainer;
    public List<ActionPointUI> m_aoActionPoints = new List<ActionPointUI>();
    public List<ActionPointUI> m_aoConditionedPoints = new List<ActionPointUI>();
    public List<ActionPointUI> m_aoSwiftPoints = new List<ActionPointUI>();

    [Header("Orders and icons")]
    public UIOrder m_oMultiturnOrderUI;
    public UIOrder m_oTargetOrderUI;
    [NonSerialized]
    public UIInterruptionAttack m_oInterruptionAttackIcon;
    [NonSerialized]
    public Dictionary<string, UIGrabIcon> m_aoGrabbedChains = new Dictionary<string, UIGrabIcon>();

    [Header("Status")]
    public Transform m_oStatusIconsContainer;
    public EntityStatusIconsUI m_oStatusIconTemplate;
    public EntityStatusIconsUI m_oRandomIcon;
    public EntityStatusIconsUI m_oFallingHoleIcon;
    public EntityStatusIconsUI m_oFallingPrecipiceIcon;
    public GameObject m_oModifierPositive;
    public GameObject m_oModifierNegative;
    public GameObject m_oModifierPositivePreview;
    public GameObject m_oModifierNegativePreview;

    private string m_sName = "";
    /// <summary>
    /// The key is (preview, status instance) for separate icons or (preview, status enum) for
    /// shared ones. Because the preview flag is part of the key, real and preview icons of one
    /// status never collide.
    /// </summary>
    private readonly Dictionary<(bool, object), EntityStatusIconsUI> m_dStatusIcons = new Dictionary<(bool, object), EntityStatusIconsUI>();
    /// <summary>
    /// Net effect counts are changed only by checkEquivalentImpassEffect. The forced flags below
    /// are set by setModifierPositive. cleanModifiersUI is the only place that zeroes them.
    /// </summary>
    private int m_iPositiveEffects;
    private int m_iNegativeEffects;
    private int m_iPositivePreviewEffects;
    private int m_iNegativePreviewEffects;
    private bool m_bForcedPositive;
    private bool m_bForcedPositivePreview;

    /// <summary>
    /// Building in Awake makes the widgets exist before any component's Start runs.
    /// </summary>
    protected virtual void Awake()
    {
        buildMissingWidgets();
    }

    /// <summary>
    /// Creates a child under _oParent, or under this transform when that is null, only if the field
    /// is empty. The child is written back through ref, so an inspector-assigned object is returned
    /// untouched. _bActive is passed on to Utils.createChild.
    /// </summary>
    private GameObject makeObject(ref GameObject _oField, string _sName, Transform _oParent = null, bool _bActive = true)
    {
        if (_oField == null)
            _oField = Utils.createChild(_oParent != null ? _oParent : transform, _sName, _bActive).gameObject;
        return _oField;
    }

    /// <summary>
    /// A throwaway local ref means a fresh child object is always made for a missing component. The
    /// component, not the object, lands in the field.
    /// </summary>
    private T makeComponent<T>(ref T _oField, string _sName, Transform _oParent = null) where T : Component
    {
        if (_oField == null)
        {
            GameObject l_oObject = null;
            _oField = makeObject(ref l_oObject, _sName, _oParent).AddComponent<T>();
        }
        return _oField;
    }

    /// <summary>
    /// A missing armor root is created inactive, with one child carrying an ArmorUI.
    /// </summary>
    private GameObject makeArmorRoot(ref GameObject _oField, string _sName)
    {
        if (_oField == null)
        {
            makeObject(ref _oField, _sName, null, false);
            GameObject l_oSlot = null;
            makeObject(ref l_oSlot, "armorSlot", _oField.transform).AddComponent<ArmorUI>();
        }
        return _oField;
    }

    /// <summary>
    /// The marker is taken by value, so callers must store the returned object. A created marker is
    /// inactive and carries a LineRenderer.
    /// </summary>
    private GameObject makeMarker(GameObject _oMarker, string _sName, Transform _oParent)
    {
        if (_oMarker == null)
            makeObject(ref _oMarker, _sName, _oParent, false).AddComponent<LineRenderer>();
        return _oMarker;
    }

    /// <summary>
    /// Order matters here: each container is made before the widgets that use its transform, such
    /// as m_oBlightBar before m_oBlightSlider and m_oCritTextParent before m_oCritChance.
    /// Reordering these would dereference a null field.
    /// </summary>
    private void buildMissingWidgets()
    {
        Transform l_oMarkers = makeObject(ref m_oMarkersContainer, "markers").transform;
        m_oDefault = makeMarker(m_oDefault, "default", l_oMarkers);
        m_oTargeteable = makeMarker(m_oTargeteable, "targeteable", l_oMarkers);
        m_oHover = makeMarker(m_oHover, "hover", l_oMarkers);
        m_oSelected = makeMarker(m_oSelected, "selected", l_oMarkers);
        m_oTarget = makeMarker(m_oTarget, "target", l_oMarkers);
        m_oPossibleTarget = makeMarker(m_oPossibleTarget, "possibleTarget", l_oMarkers);
        m_oNextTurnTarget = makeMarker(m_oNextTurnTarget, "nextTurnTarget", l_oMarkers);
        makeObject(ref m_oHighLightedMark, "highlighted", l_oMarkers, false);
        makeObject(ref m_oXanderTowerPossibleTarget, "xanderTowerTarget", l_oMarkers, false);
        Transform l_oScreen = makeObject(ref m_oUIScreenDependant, "screenDependant").transform;
        makeObject(ref m_oInfoAboveLifebar, "infoAboveLifebar", l_oScreen);
        makeObject(ref m_oDeadIcon, "deadIcon", l_oScreen, false);
        makeObject(ref m_oHideUI, "hideUI", l_oScreen);
        makeComponent(ref m_oNameText, "name", l_oScreen);
        Transform l_oLife = makeObject(ref m_oLife, "life", l_oScreen).transform;
        makeComponent(ref m_oLifeFrame, "lifeFrame", l_oLife);
        makeComponent(ref m_oLifeBarTransform, "lifeBar", l_oLife);
        makeComponent(ref m_oLifeBarNumbers, "lifeBarNumbers", l_oLife);
        makeComponent(ref m_oLifeInfo, "lifeInfo", l_oLife);
        makeComponent(ref m_oLifeGreenFill, "lifeGreen", l_oLife);
        makeComponent(ref m_oLifeRedFill, "lifeRed", l_oLife);
        // The fill array is rebuilt only when it is null or empty. It then gets exactly two
        // sliders, current first and preview second.
        if (m_aoLifesCurrentFills == null || m_aoLifesCurrentFills.Length == 0)
        {
            Slider l_oFill = null, l_oFillPreview = null;
            m_aoLifesCurrentFills = new[] { makeComponent(ref l_oFill, "lifeCurrent", l_oLife), makeComponent(ref l_oFillPreview, "lifeCurrentPreview", l_oLife) };
        }
        makeObject(ref m_oBlightBar, "blightBar", l_oScreen, false);
        makeComponent(ref m_oBlightSlider, "blightSlider", m_oBlightBar.transform);
        makeComponent(ref m_oBlightNumber, "blightNumber", m_oBlightBar.transform);
        Transform l_oDamage = makeObject(ref m_oDamageData, "damageData", l_oScreen, false).transform;
        makeComponent(ref m_oDamageDataAnimator, "damageAnimator", l_oDamage);
        makeObject(ref m_oHitNot100, "hitNot100", l_oDamage, false);
        makeComponent(ref m_oHitChance, "hitChance", l_oDamage);
        makeObject(ref m_oCritTextParent, "crit", l_oDamage, false);
        makeComponent(ref m_oCritChance, "critChance", m_oCritTextParent.transform);
        makeObject(ref m_oDamageDoneParent, "damageDone", l_oDamage, false);
        makeComponent(ref m_oDamageDone, "damageDoneText", m_oDamageDoneParent.transform);
        makeObject(ref m_oHealDoneParent, "healDone", l_oDamage, false);
        makeComponent(ref m_oHealDone, "healDoneText", m_oHealDoneParent.transform);
        makeArmorRoot(ref m_oArmorRoot, "armor");
        makeArmorRoot(ref m_oArmorRootPreview, "armorPreview");
        makeArmorRoot(ref m_oTemporaryArmorRoot, "temporaryArmor");
        makeArmorRoot(ref m_oTemporaryArmorRootPreview, "temporaryArmorPreview");
        makeArmorRoot(ref m_oUnshredabbleArmorRoot, "unshredabbleArmor");
        makeArmorRoot(ref m_oUnshredabbleArmorRootPreview, "unshredabbleArmorPreview");
        makeObject(ref m_oActionPoints, "actionPoints", l_oScreen, false);
        // A separate local is needed because makeObject takes a GameObject ref while this field is
        // a Transform.
        if (m_oStatusIconsContainer == null)
        {
            GameObject l_oStatus = null;
            m_oStatusIconsContainer = makeObject(ref l_oStatus, "status", l_oScreen).transform;
        }
        if (m_oPopupEntity == null)
            m_oPopupEntity = new PopupEntity();
        // The status and modifier containers are created only together with a newly made popup
        // object. An existing popup keeps its containers as assigned, even when those are null.
        if (m_oPopupEntity.m_oPopupEntity == null)
        {
            Transform l_oPopup = makeObject(ref m_oPopupEntity.m_oPopupEntity, "popupEntity", l_oScreen, false).transform;
            GameObject l_oStatusContainer = null, l_oModifierContainer = null;
            m_oPopupEntity.m_oStatusContainer = makeObject(ref l_oStatusContainer, "statusContainer", l_oPopup, false).transform;
            m_oPopupEntity.m_oModifierContainer = makeObject(ref l_oModifierContainer, "modifierContainer", l_oPopup, false).transform;
        }
    }

    /// <summary>
    /// fillPoints skips lists that are already filled, so calling this again adds no duplicates.
    /// The template is hidden because createStatusIcon activates each clone on its own.
    /// </summary>
    public void initializeUI(GameEntity _oEntity)
    {
        fillPoints(m_aoActionPoints, m_oActionPointContainer);
        fillPoints(m_aoConditionedPoints, m_oGenericActionPointContainer);
        fillPoints(m_aoSwiftPoints, m_oSwiftActionPointContainer);
        if (m_oStatusIconTemplate != null)
            m_oStatusIconTemplate.gameObject.SetActive(false);
        m_oCurrentPopupEntity = m_oPopupEntity;
        resetInfo();
    }

    /// <summary>
    /// This collects inactive children too. A missing container or a non-empty list leaves the list
    /// as it is.
    /// </summary>
    private static void fillPoints(List<ActionPointUI> _aoPoints, Transform _oContainer)
    {
        if (_oContainer != null && _aoPoints.Count == 0)
            _aoPoints.AddRange(_oContainer.GetComponentsInChildren<ActionPointUI>(true));
    }

    /// <summary>
    /// Shows, updates or removes one status icon. Without _bSeparate, statuses with the same enum
    /// draw into one shared icon, and the last call sets its values. An instance that already owns
    /// an icon keeps using it.
    /// </summary>
    public void setStatus(ImpassStatus _oStatus, bool _bShow, bool _bPreview = false, float _fChance = 0f, bool _bSeparate = false)
    {
        if (_oStatus == null)
            return;
        (bool, object) l_oObjectKey = (_bPreview, _oStatus);
        (bool, object) l_oKey = _bSeparate || m_dStatusIcons.ContainsKey(l_oObjectKey) ? l_oObjectKey : (_bPreview, _oStatus.m_eStatus);
        // Hiding removes both possible keys for this preview flag, whichever one created the icon,
        // including the shared enum icon.
        if (!_bShow)
        {
            removeStatusIcon(l_oObjectKey);
            removeStatusIcon((_bPreview, _oStatus.m_eStatus));
            return;
        }
        // This check comes after the hide path, so statuses marked as hidden from the UI can still
        // be removed.
        if (_oStatus.m_bDontShowInUI)
            return;
        // The null check also catches an icon destroyed elsewhere, which a new one then replaces
        // under the same key.
        if (!m_dStatusIcons.TryGetValue(l_oKey, out EntityStatusIconsUI l_oIcon) || l_oIcon == null)
        {
            l_oIcon = createStatusIcon();
            if (l_oIcon == null)
                return;
            m_dStatusIcons[l_oKey] = l_oIcon;
        }
        // Infinite statuses pass -1 as their duration.
        int l_iDuration = _oStatus.isInfinite() ? -1 : _oStatus.m_iCurrentDuration;
        // A positive _fChance wins; otherwise previews ask the status for its chance and real
        // statuses show 1. Example: _fChance 0.4 gives 0.4 either way, while _fChance 0 with a
        // preview gives getChance(true).
        float l_fChance = _fChance > 0f ? _fChance : (_bPreview ? _oStatus.getChance(true) : 1f);
        // The level is raised to at least 1, so a level of 0 shows as 1.
        l_oIcon.setIcons(_oStatus.m_eStatus, l_iDuration, Mathf.Max(1, _oStatus.getLevel()), l_fChance, _bPreview);
    }

    /// <summary>
    /// Prefers cloning the inspector template, which must be activated since the template itself is
    /// hidden. Without a template it builds a minimal icon: a root, an icon container with one
    /// Image, then duration, stack and chance text children.
    /// </summary>
    private EntityStatusIconsUI createStatusIcon()
    {
        Transform l_oParent = m_oStatusIconsContainer != null ? m_oStatusIconsContainer : transform;
        if (m_oStatusIconTemplate != null)
        {
            EntityStatusIconsUI l_oCopy = Instantiate(m_oStatusIconTemplate, l_oParent);
            l_oCopy.gameObject.SetActive(true);
            return l_oCopy;
        }
        GameObject l_oRoot = null, l_oContainer = null, l_oImage = null;
        EntityStatusIconsUI l_oIcon = makeObject(ref l_oRoot, "statusIcon", l_oParent).AddComponent<EntityStatusIconsUI>();
        l_oIcon.m_oIconContainer = makeObject(ref l_oContainer, "icons", l_oRoot.transform).transform;
        makeObject(ref l_oImage, "icon", l_oIcon.m_oIconContainer).AddComponent<Image>();
        makeComponent(ref l_oIcon.m_oDurationText, "duration", l_oRoot.transform);
        makeComponent(ref l_oIcon.m_oStackNumberText, "stack", l_oRoot.transform);
        makeComponent(ref l_oIcon.m_oChanceText, "chance", l_oRoot.transform);
        return l_oIcon;
    }

    /// <summary>
    /// The entry is removed first, and a null or destroyed icon only loses its entry. A live icon
    /// is reset before it is destroyed.
    /// </summary>
    private void removeStatusIcon((bool, object) _oKey)
    {
        if (m_dStatusIcons.TryGetValue(_oKey, out EntityStatusIconsUI l_oIcon))
        {
            m_dStatusIcons.Remove(_oKey);
            if (l_oIcon != null)
            {
                l_oIcon.resetIcons();
                Destroy(l_oIcon.gameObject);
            }
        }
    }

    public void cleanModifiersUI()
    {
        // The keys are copied first because removeStatusIcon edits the dictionary, which would
        // break enumeration of its live key collection.
        foreach ((bool, object) l_oKey in new List<(bool, object)>(m_dStatusIcons.Keys))
            removeStatusIcon(l_oKey);
        // With all counters at zero and both forced flags off, the refresh hides all four modifier
        // indicators.
        m_iPositiveEffects = m_iNegativeEffects = m_iPositivePreviewEffects = m_iNegativePreviewEffects = 0;
        m_bForcedPositive = m_bForcedPositivePreview = false;
        updateImpassEffectsPositiveNegativeIcons();
    }

    /// <summary>
    /// Moves one of four counters by ±1, chosen by positivity and preview. It never refreshes the
    /// indicators, so callers must call updateImpassEffectsPositiveNegativeIcons afterwards. Counts
    /// are not clamped, so a removal with no matching add goes below zero.
    /// </summary>
    public void checkEquivalentImpassEffect(ImpassEffect _oEffect, bool _bPreview, bool _bAdding)
    {
        if (_oEffect == null)
            return;
        int l_iSign = _bAdding ? 1 : -1;
        if (_oEffect.isPositive())
        {
            if (_bPreview) m_iPositivePreviewEffects += l_iSign;
            else m_iPositiveEffects += l_iSign;
        }
        else
        {
            if (_bPreview) m_iNegativePreviewEffects += l_iSign;
            else m_iNegativeEffects += l_iSign;
        }
    }

    /// <summary>
    /// The forced flag stays set until cleanModifiersUI, whatever the counters do.
    /// </summary>
    public void setModifierPositive(bool _bPreview)
    {
        if (_bPreview) m_bForcedPositivePreview = true;
        else m_bForcedPositive = true;
        updateImpassEffectsPositiveNegativeIcons();
    }

    /// <summary>
    /// Example: 0 real positives and 2 preview positives show only the positive preview, while 1
    /// real positive hides the preview. For negatives, sum != real reduces to a nonzero preview
    /// count, and the second clause adds no further case. So 2 real and 1 preview negatives show
    /// both indicators.
    /// </summary>
    public void updateImpassEffectsPositiveNegativeIcons()
    {
        bool l_bPositive = m_iPositiveEffects > 0 || m_bForcedPositive;
        bool l_bNegative = m_iNegativeEffects > 0;
        GameUtils.setActive(m_oModifierPositive, l_bPositive);
        GameUtils.setActive(m_oModifierNegative, l_bNegative);
        GameUtils.setActive(m_oModifierPositivePreview, !l_bPositive && (m_iPositiveEffects + m_iPositivePreviewEffects > 0 || m_bForcedPositivePreview));
        GameUtils.setActive(m_oModifierNegativePreview, m_iNegativeEffects + m_iNegativePreviewEffects != m_iNegativeEffects || (!l_bNegative && m_iNegativeEffects + m_iNegativePreviewEffects > 0));
    }

    /// <summary>
    /// This only shows the random icon; resetInfo is what hides it again.
    /// </summary>
    public void setRandomStatus()
    {
        GameUtils.setActive(m_oRandomIcon != null ? m_oRandomIcon.gameObject : null, true);
    }

    /// <summary>
    /// The name is stored so resetInfo can write it back into the text. A null name becomes empty.
    /// </summary>
    public void setInfo(string _sName)
    {
        m_sName = _sName ?? "";
        if (m_oNameText != null)
            m_oNameText.text = m_sName;
    }

    /// <summary>
    /// The popup shows only when requested and a current popup is set. Its status and modifier
    /// containers keep their state.
    /// </summary>
    public void showInfo(bool _bShowPopup = true)
    {
        if (m_oLifeBarNumbers != null)
            GameUtils.setActive(m_oLifeBarNumbers.gameObject, true);
        GameUtils.setActive(m_oInfoAboveLifebar, true);
        if (_bShowPopup && m_oCurrentPopupEntity != null)
            GameUtils.setActive(m_oCurrentPopupEntity.m_oPopupEntity, true);
    }

    /// <summary>
    /// Hides the life numbers, the random icon, the popup and both of its containers, then restores
    /// the stored name.
    /// </summary>
    public void resetInfo()
    {
        if (m_oLifeBarNumbers != null)
            GameUtils.setActive(m_oLifeBarNumbers.gameObject, false);
        GameUtils.setActive(m_oRandomIcon != null ? m_oRandomIcon.gameObject : null, false);
        if (m_oCurrentPopupEntity != null)
        {
            GameUtils.setActive(m_oCurrentPopupEntity.m_oPopupEntity, false);
            GameUtils.setActive(m_oCurrentPopupEntity.m_oStatusContainer != null ? m_oCurrentPopupEntity.m_oStatusContainer.gameObject : null, false);
            GameUtils.setActive(m_oCurrentPopupEntity.m_oModifierContainer != null ? m_oCurrentPopupEntity.m_oModifierContainer.gameObject : null, false);
        }
        if (m_oNameText != null)
            m_oNameText.text = m_sName;
    }

    /// <summary>
    /// The own popup wins when its object exists; otherwise the ManagementUI popup is used. With
    /// neither available, the previous current popup is kept and activated again.
    /// </summary>
    public void setCurrentPopupEntity()
    {
        if (m_oPopupEntity != null && m_oPopupEntity.m_oPopupEntity != null)
            m_oCurrentPopupEntity = m_oPopupEntity;
        else if (SceneSingleton<ManagementUI>.Instance != null)
            m_oCurrentPopupEntity = SceneSingleton<ManagementUI>.Instance.m_oEntityPopUp;
        if (m_oCurrentPopupEntity != null)
            GameUtils.setActive(m_oCurrentPopupEntity.m_oPopupEntity, true);
    }

    /// <summary>
    /// Both container helpers need a current popup, set by initializeUI or setCurrentPopupEntity.
    /// Without one they do nothing.
    /// </summary>
    public void setStatusInfo()
    {
        if (m_oCurrentPopupEntity != null && m_oCurrentPopupEntity.m_oStatusContainer != null)
            m_oCurrentPopupEntity.m_oStatusContainer.gameObject.SetActive(true);
    }

    public void setModifiersInfo()
    {
        if (m_oCurrentPopupEntity != null && m_oCurrentPopupEntity.m_oModifierContainer != null)
            m_oCurrentPopupEntity.m_oModifierContainer.gameObject.SetActive(true);
    }

    /// <summary>
    /// Rebuilds the layout of each active RectTransform in the popup, skipping inactive ones, so
    /// sizes update at once rather than on the next layout pass.
    /// </summary>
    public void checkRightPopups()
    {
        if (m_oCurrentPopupEntity == null || m_oCurrentPopupEntity.m_oPopupEntity == null)
            return;
        foreach (RectTransform l_oRect in m_oCurrentPopupEntity.m_oPopupEntity.GetComponentsInChildren<RectTransform>(false))
            LayoutRebuilder.ForceRebuildLayoutImmediate(l_oRect);
    }

    /// <summary>
    /// The life bar and the info above it move to the same local Y.
    /// </summary>
    public void setHeight(Shape _oShape, float _fHeight)
    {
        setLifeHeight(_fHeight);
        if (m_oInfoAboveLifebar != null)
            m_oInfoAboveLifebar.transform.setLocalPositionY(_fHeight);
    }

    public void setLifeHeight(float _fHeight)
    {
        if (m_oLife != null)
            m_oLife.transform.setLocalPositionY(_fHeight);
    }

    public void setBarksPopUpHeight(float _fHeight)
    {
        if (m_oBarksPopUp != null)
            m_oBarksPopUp.setLocalPositionY(_fHeight);
    }

    /// <summary>
    /// A CanvasGroup is added on the first call if missing. Its alpha fades this whole UI
    /// hierarchy.
    /// </summary>
    public void setFadeAmount(float _fAlpha)
    {
        CanvasGroup l_oGroup = GetComponent<CanvasGroup>();
        if (l_oGroup == null)
            l_oGroup = gameObject.AddComponent<CanvasGroup>();
        l_oGroup.alpha = _fAlpha;
    }

    /// <summary>
    /// Switches this UI to the 3D menu layer via GameUtils.setLayer and hides the screen-dependent
    /// subtree. When built by buildMissingWidgets, that subtree holds the name, life, blight,
    /// damage, action point, status and popup widgets.
    /// </summary>
    public void setToRenderTexture()
    {
        GameUtils.setLayer(transform, Layers.ms_iLayerMenu3D);
        GameUtils.setActive(m_oUIScreenDependant, false);
    }
}
