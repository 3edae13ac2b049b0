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

    private GameEntity m_oEntity;
    private string m_sName = "";
    private bool m_bInfoShown;
    private bool m_bInRenderTexture;
    private float m_fHeight;
    private float m_fFadeAmount = 1f;
    private readonly Dictionary<(bool, object), EntityStatusIconsUI> m_dStatusIcons = new Dictionary<(bool, object), EntityStatusIconsUI>();
    private int m_iPositiveEffects;
    private int m_iNegativeEffects;
    private int m_iPositivePreviewEffects;
    private int m_iNegativePreviewEffects;
    private bool m_bForcedPositive;
    private bool m_bForcedPositivePreview;

    public GameEntity Entity => m_oEntity;
    public bool IsInfoShown => m_bInfoShown;
    public bool IsInRenderTexture => m_bInRenderTexture;
    public float Height => m_fHeight;
    public float FadeAmount => m_fFadeAmount;
    public string Name => m_sName;

    public void initializeUI(GameEntity _oEntity)
    {
        m_oEntity = _oEntity;
        fillPoints(m_aoActionPoints, m_oActionPointContainer);
        fillPoints(m_aoConditionedPoints, m_oGenericActionPointContainer);
        fillPoints(m_aoSwiftPoints, m_oSwiftActionPointContainer);
        if (m_oStatusIconTemplate != null)
            m_oStatusIconTemplate.gameObject.SetActive(false);
        m_oCurrentPopupEntity = m_oPopupEntity;
        resetInfo();
    }

    private static void fillPoints(List<ActionPointUI> _aoPoints, Transform _oContainer)
    {
        if (_oContainer != null && _aoPoints.Count == 0)
            _aoPoints.AddRange(_oContainer.GetComponentsInChildren<ActionPointUI>(true));
    }

    public EntityStatusIconsUI getStatusIcon(eStatus _eStatus, bool _bPreview = false)
    {
        foreach (KeyValuePair<(bool, object), EntityStatusIconsUI> l_oPair in m_dStatusIcons)
        {
            if (l_oPair.Key.Item1 == _bPreview && l_oPair.Value != null && l_oPair.Value.m_eStatusIcon == _eStatus)
                return l_oPair.Value;
        }
        return null;
    }

    public int getStatusIconsCount()
    {
        return m_dStatusIcons.Count;
    }

    public void setStatus(ImpassStatus _oStatus, bool _bShow, bool _bPreview = false, float _fChance = 0f, bool _bSeparate = false)
    {
        if (_oStatus == null)
            return;
        (bool, object) l_oKey = (_bPreview, _bSeparate ? (object)_oStatus : _oStatus.m_eStatus);
        if (!_bShow)
        {
            removeStatusIcon((_bPreview, _oStatus));
            removeStatusIcon((_bPreview, _oStatus.m_eStatus));
            return;
        }
        if (_oStatus.m_bDontShowInUI)
            return;
        if (!m_dStatusIcons.TryGetValue(l_oKey, out EntityStatusIconsUI l_oIcon) || l_oIcon == null)
        {
            l_oIcon = createStatusIcon();
            if (l_oIcon == null)
                return;
            m_dStatusIcons[l_oKey] = l_oIcon;
        }
        int l_iDuration = _oStatus.isInfinite() ? -1 : _oStatus.m_iCurrentDuration;
        float l_fChance = _fChance > 0f ? _fChance : (_bPreview ? _oStatus.getChance(true) : 1f);
        l_oIcon.setIcons(_oStatus.m_eStatus, l_iDuration, Mathf.Max(1, _oStatus.getLevel()), l_fChance, _bPreview);
    }

    private EntityStatusIconsUI createStatusIcon()
    {
        if (m_oStatusIconTemplate == null)
            return null;
        Transform l_oParent = m_oStatusIconsContainer != null ? m_oStatusIconsContainer : m_oStatusIconTemplate.transform.parent;
        EntityStatusIconsUI l_oIcon = Instantiate(m_oStatusIconTemplate, l_oParent);
        l_oIcon.gameObject.SetActive(true);
        return l_oIcon;
    }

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
        foreach ((bool, object) l_oKey in new List<(bool, object)>(m_dStatusIcons.Keys))
            removeStatusIcon(l_oKey);
        m_iPositiveEffects = m_iNegativeEffects = m_iPositivePreviewEffects = m_iNegativePreviewEffects = 0;
        m_bForcedPositive = m_bForcedPositivePreview = false;
        updateImpassEffectsPositiveNegativeIcons();
    }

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

    public void setModifierPositive(bool _bPreview)
    {
        if (_bPreview) m_bForcedPositivePreview = true;
        else m_bForcedPositive = true;
        updateImpassEffectsPositiveNegativeIcons();
    }

    public void updateImpassEffectsPositiveNegativeIcons()
    {
        bool l_bPositive = m_iPositiveEffects > 0 || m_bForcedPositive;
        bool l_bNegative = m_iNegativeEffects > 0;
        setActive(m_oModifierPositive, l_bPositive);
        setActive(m_oModifierNegative, l_bNegative);
        setActive(m_oModifierPositivePreview, !l_bPositive && (m_iPositiveEffects + m_iPositivePreviewEffects > 0 || m_bForcedPositivePreview));
        setActive(m_oModifierNegativePreview, m_iNegativeEffects + m_iNegativePreviewEffects != m_iNegativeEffects || (!l_bNegative && m_iNegativeEffects + m_iNegativePreviewEffects > 0));
    }

    public bool isModifierPositiveShown()
    {
        return m_oModifierPositive != null && m_oModifierPositive.activeSelf;
    }

    public bool isModifierNegativeShown()
    {
        return m_oModifierNegative != null && m_oModifierNegative.activeSelf;
    }

    public void setRandomStatus()
    {
        setActive(m_oRandomIcon != null ? m_oRandomIcon.gameObject : null, true);
    }

    public void setInfo(string _sName)
    {
        m_sName = _sName ?? "";
        if (m_oNameText != null)
            m_oNameText.text = m_sName;
    }

    public void showInfo(bool _bShowPopup = true)
    {
        m_bInfoShown = true;
        if (m_oLifeBarNumbers != null)
            setActive(m_oLifeBarNumbers.gameObject, true);
        setActive(m_oInfoAboveLifebar, true);
        if (_bShowPopup && m_oCurrentPopupEntity != null)
            setActive(m_oCurrentPopupEntity.m_oPopupEntity, true);
    }

    public void resetInfo()
    {
        m_bInfoShown = false;
        if (m_oLifeBarNumbers != null)
            setActive(m_oLifeBarNumbers.gameObject, false);
        setActive(m_oRandomIcon != null ? m_oRandomIcon.gameObject : null, false);
        if (m_oCurrentPopupEntity != null)
        {
            setActive(m_oCurrentPopupEntity.m_oPopupEntity, false);
            setActive(m_oCurrentPopupEntity.m_oStatusContainer != null ? m_oCurrentPopupEntity.m_oStatusContainer.gameObject : null, false);
            setActive(m_oCurrentPopupEntity.m_oModifierContainer != null ? m_oCurrentPopupEntity.m_oModifierContainer.gameObject : null, false);
        }
        if (m_oNameText != null)
            m_oNameText.text = m_sName;
    }

    public void setCurrentPopupEntity()
    {
        if (m_oPopupEntity != null && m_oPopupEntity.m_oPopupEntity != null)
            m_oCurrentPopupEntity = m_oPopupEntity;
        else if (SceneSingleton<ManagementUI>.Instance != null)
            m_oCurrentPopupEntity = SceneSingleton<ManagementUI>.Instance.m_oEntityPopUp;
        if (m_oCurrentPopupEntity != null)
            setActive(m_oCurrentPopupEntity.m_oPopupEntity, true);
    }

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

    public void checkRightPopups()
    {
        if (m_oCurrentPopupEntity == null || m_oCurrentPopupEntity.m_oPopupEntity == null)
            return;
        foreach (RectTransform l_oRect in m_oCurrentPopupEntity.m_oPopupEntity.GetComponentsInChildren<RectTransform>(false))
            LayoutRebuilder.ForceRebuildLayoutImmediate(l_oRect);
    }

    public void setHeight(Shape _oShape, float _fHeight)
    {
        m_fHeight = _fHeight;
        if (m_oLife != null)
            m_oLife.transform.setLocalPositionY(_fHeight);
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

    public void setFadeAmount(float _fAlpha)
    {
        m_fFadeAmount = _fAlpha;
        CanvasGroup l_oGroup = GetComponent<CanvasGroup>();
        if (l_oGroup == null)
            l_oGroup = gameObject.AddComponent<CanvasGroup>();
        l_oGroup.alpha = _fAlpha;
    }

    public void setToRenderTexture()
    {
        m_bInRenderTexture = true;
        GameUtils.setLayer(transform, Layers.ms_iLayerMenu3D);
        setActive(m_oUIScreenDependant, false);
    }

    private static void setActive(GameObject _oObject, bool _bActive)
    {
        if (_oObject != null)
            _oObject.SetActive(_bActive);
    }
}
