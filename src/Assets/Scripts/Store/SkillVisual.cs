/*
 * Shows a level-up reward, either an active Skill or a passive, on an item card. initializeReward
 * activates the one rarity panel and the one container matching the reward's rarity from four
 * inspector arrays and hides all the others. It then repoints the inherited image, frame and
 * action-point container fields at the chosen container before filling texts and action-point
 * pips. The chosen panel and container are remembered so that mouse click, enter and exit events
 * can be forwarded to them. initialize reads the reward from a LevelUpItem on the same GameObject.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class SkillVisual : ItemVisual, SelectableTarget
{


    [Header("Skill Base")]
    public Transform m_oActionsPointsContainer;
    public Transform m_oSwiftActionPointContainer;
    /// <summary>
    /// Panels for active skills, matched by m_eRarity. If several entries share a rarity, all of
    /// them are shown and the last one becomes current.
    /// </summary>
    [SerializeField] RarityUI[] m_aoSkillRarities;
    [SerializeField] RarityUI[] m_aoPassiveRarities;
    [SerializeField] SkillContainerUI[] m_aoSkillContainerRarities;
    [SerializeField] SkillContainerUI[] m_aoPassiveContainerRarities;

    /// <summary>
    /// Read once in Awake and may be null, so mouseClick tests it before use.
    /// </summary>
    private PickButton m_oPick;
    /// <summary>
    /// Set by the rarity checks. It stays null when no panel matches, and setupTexts and the mouse
    /// handlers then skip it.
    /// </summary>
    private RarityUI m_oCurrentRarityUI;
    private SkillContainerUI m_oCurrentContainerUI;
    /// <summary>
    /// Marked NonSerialized so that Unity does not serialize the runtime reward.
    /// </summary>
    [NonSerialized] public ILevelUpReward m_oReward;


    void Awake()
    {
        m_oPick = GetComponent<PickButton>();
    }

    public override void initialize(Item _oItem, int _iQuantity = 1)
    {
        base.initialize(_oItem, _iQuantity);

        // Expects a LevelUpItem on the same GameObject, whose reward drives the display.
        LevelUpItem oItem = GetComponent<LevelUpItem>();
        initializeReward(oItem.m_oReward);
        
    }

    /// <summary>
    /// Shows each skill entry only when _bIsSkill is true and its rarity matches. With false, every
    /// skill panel and container is hidden.
    /// </summary>
    private void checkSkillRarities(eSkillRarity _eRarity, bool _bIsSkill)
    {
        for  (int i = 0; i < m_aoSkillRarities.Length; ++i)
        {
            RarityUI ui = m_aoSkillRarities[i];

            if (_bIsSkill && ui.m_eRarity == _eRarity)
            {
                ui.gameObject.SetActive(true);
                ui.transform.parent.gameObject.gameObject.SetActive(true);
                m_oCurrentRarityUI = ui;
            }
            else
            {
                ui.gameObject.SetActive(false);
                ui.transform.parent.gameObject.gameObject.SetActive(false);
            }
        }

        for (int i = 0; i < m_aoSkillContainerRarities.Length; ++i)
        {
            SkillContainerUI uiSkill = m_aoSkillContainerRarities[i];

            if (_bIsSkill && uiSkill.m_eRarity == _eRarity)
            {
                m_oCurrentContainerUI = uiSkill;
                uiSkill.gameObject.SetActive(true);
                // Repoints the inherited image and frame and the pip containers at this
                // container's children, so the pip code in initializeReward draws into the visible
                // card.
                m_oImage = uiSkill.m_oImage;
                m_oDefaultFrame = uiSkill.m_oDefaultFrame;
                m_oActionsPointsContainer = uiSkill.m_oActionsPointsContainer;
                m_oSwiftActionPointContainer = uiSkill.m_oSwiftActionPointContainer;
            }
            else
            {
                uiSkill.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Mirrors checkSkillRarities for passives and selects entries only when _bIsSkill is false.
    /// </summary>
    private void checkPassiveRarities(eSkillRarity _eRarity, bool _bIsSkill)
    {
        for (int i = 0; i < m_aoPassiveRarities.Length; ++i)
        {
            RarityUI ui = m_aoPassiveRarities[i];

            if (!_bIsSkill && ui.m_eRarity == _eRarity)
            {
                ui.gameObject.SetActive(true);
                ui.transform.parent.gameObject.gameObject.SetActive(true);
                m_oCurrentRarityUI = ui;
            }
            else
            {
                ui.gameObject.SetActive(false);
                ui.transform.parent.gameObject.gameObject.SetActive(false);
            }
        }

        for (int i = 0; i < m_aoPassiveContainerRarities.Length; ++i)
        {
            SkillContainerUI uiSkill = m_aoPassiveContainerRarities[i];

            if (!_bIsSkill && uiSkill.m_eRarity == _eRarity)
            {
                m_oCurrentContainerUI = uiSkill;
                uiSkill.gameObject.SetActive(true);
                m_oImage = uiSkill.m_oImage;
                m_oDefaultFrame = uiSkill.m_oDefaultFrame;
                m_oActionsPointsContainer = uiSkill.m_oActionsPointsContainer;
                m_oSwiftActionPointContainer = uiSkill.m_oSwiftActionPointContainer;
            }
            else
            {
                uiSkill.gameObject.SetActive(false);
            }
        }
    }

    public void initializeReward(ILevelUpReward _oReward)
    {
        if (m_oPopupContainer == null)
        {
            // Created only on the first call; later calls reuse the existing container.
            m_oPopupContainer = Instantiate<PopupContainers>(PopUpManager.Instance.m_oPopupContainerTemplate, transform);
        }

        m_oReward = _oReward;
        // Cleared so that a reward whose rarity matches no panel does not keep the panel from an
        // earlier reward.
        m_oCurrentRarityUI = null;

        // Any reward that is not a Skill takes the passive path.
        Skill skill = m_oReward as Skill;

        eSkillRarity eDisplayingRarity = m_oReward.getRarity();

        // Both checks always run: one shows the matching entries, and the other hides all of its
        // own. This clears a card that last showed the other kind of reward.
        checkSkillRarities(eDisplayingRarity, skill != null);
        checkPassiveRarities(eDisplayingRarity, skill != null);

        setupTexts(m_oCurrentRarityUI, m_oReward);

        // If no container matched, these fields keep the values they held before, from the
        // inspector or an earlier container.
        if (m_oActionsPointsContainer != null && m_oSwiftActionPointContainer != null)
        {
            // Every pip is hidden first, so a reward with fewer points than the previous one
            // leaves no stale pips.
            for (int i = 0; i < m_oActionsPointsContainer.childCount; ++i)
            {
                m_oActionsPointsContainer.GetChild(i).gameObject.SetActive(false);
            }
            for (int i = 0; i < m_oSwiftActionPointContainer.childCount; ++i)
            {
                m_oSwiftActionPointContainer.GetChild(i).gameObject.SetActive(false);
            }
            m_oSwiftActionPointContainer.gameObject.SetActive(false);
            m_oActionsPointsContainer.gameObject.SetActive(false);

            if (skill != null)
            {
                // Swift pips are tinted by color, while regular pips swap sprites. For example, a
                // non-swift skill with m_iActionPoints 3 that is not an end action shows children
                // 0 to 2 with the green sprite.
                if (skill.isSwift())
                {
                    m_oSwiftActionPointContainer.gameObject.SetActive(true);
                    for (int i = 0; i < skill.m_iActionPoints; ++i)
                    {
                        Image oImage = Utils.getOrCreateChild(m_oSwiftActionPointContainer, i).gameObject.GetComponent<Image>();
                        oImage.gameObject.SetActive(true);
                        oImage.color = skill.isEndAction() ? Color.red : Color.yellow;
                    }
                }
                else
                {
                    m_oActionsPointsContainer.gameObject.SetActive(true);
                    for (int i = 0; i < skill.m_iActionPoints; ++i)
                    {
                        Image oImage = Utils.getOrCreateChild(m_oActionsPointsContainer, i).gameObject.GetComponent<Image>();
                        oImage.gameObject.SetActive(true);
                        oImage.sprite = skill.isEndAction() ? CombatUI.Instance.m_oSpriteRed : CombatUI.Instance.m_oSpriteGreen;
                    }
                }
            }
        }

        // The popup info is enabled once a reward has been assigned.
        if (TryGetComponent<PopUpInfo>(out PopUpInfo _info))
        {
            _info.m_bEnabled = true;
        }
    }

    private static void setupTexts(RarityUI _oRarityUI, ILevelUpReward _oReward)
    {
        // Uses Unity's object truth test, which is false for null or destroyed objects.
        if (_oRarityUI)
        {
            string skillPropertiesText;
            Skill skill = _oReward as Skill;
            // Skills list their properties and passives get a translated label. Any other reward
            // gets an empty string.
            if (skill != null)
                skillPropertiesText = skill.getSkillProperties();
            else if (_oReward is PassiveSkill)
                skillPropertiesText = Utils.getTranslation("ui_passiveSkill", "UI");
            else
                skillPropertiesText = "";

            _oRarityUI.setInfo(_oReward.getName(), GameUtils.getTranslatedDescription(_oReward), skillPropertiesText, _oReward.getIcon());
        }
    }

    /// <summary>
    /// Forwards the click to the panel, then the container, then the pick button, and afterwards
    /// enables the popup info.
    /// </summary>
    public void mouseClick()
    {
        if (m_oCurrentRarityUI != null)
        {
            m_oCurrentRarityUI.mouseClick();
        }
        if (m_oCurrentContainerUI != null)
        {
            m_oCurrentContainerUI.mouseClick();
        }
        if (m_oPick)
        {
            m_oPick.mouseClick();
        }
        if (TryGetComponent<PopUpInfo>(out PopUpInfo _info))
        {
            _info.m_bEnabled = true;
        }
    }

    public void mouseEnter()
    {
        if (m_oCurrentRarityUI != null)
        {
            m_oCurrentRarityUI.mouseEnter();
        }
        if (m_oCurrentContainerUI != null)
        {
            m_oCurrentContainerUI.mouseEnter();
        }
    }

    public void mouseExit()
    {
        if (m_oCurrentRarityUI != null)
        {
            m_oCurrentRarityUI.mouseExit();
        }
        if (m_oCurrentContainerUI != null)
        {
            m_oCurrentContainerUI.mouseExit();
        }
    }
}
