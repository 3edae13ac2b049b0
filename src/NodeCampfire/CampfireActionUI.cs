/*
 * Campfire-phase skill button that draws a skill's point cost and cooldown from the campfire's own
 * remaining action, swift and generic points rather than the values callers pass in. setAction
 * hands those campfire counts and a running shortcut index to the base ActionUI, decides
 * m_bEnabled, refreshes the button, then increments the shared Campfire.m_iTotalShortcutNumbers so
 * the next button set up gets the following shortcut. Mouse enter and exit toggle m_bMouseOver and
 * refresh the button. A click records a skill-selection action for replay when it is valid, and
 * plays an error sound otherwise.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CampfireActionUI : ActionUI, SelectableTarget
{
    [Header("Action Points")]
    [SerializeField] private Transform m_oActionPointContainer = null;
    [SerializeField] private Transform m_oSwiftActionPointContainer = null;

    [Header("Other")]
    [SerializeField] private TextMeshProUGUI m_oCooldownTurns = null;
    [SerializeField] private TextMeshProUGUI m_oShortcutNumber = null;
    [SerializeField] private GameObject m_oShortcutNumberParent = null;

    /// <summary>
    /// Holds the point dots shown for generic campfire skills.
    /// </summary>
    [Header("Action Points")]
    public Transform m_oGenericActionPointContainer = null;

    private void OnEnable()
    {
        this.updateButton();
    }

    /// <summary>
    /// _iAPLeft, _iSPLeft and _iShortcut are ignored. Example: with m_iTotalShortcutNumbers at 2
    /// and a move shortcut number of 1, this button gets shortcut 3 and the counter becomes 3.
    /// </summary>
    public override void setAction(Skill _oSkill, int _iAPLeft = 99, int _iSPLeft = 99, int _iShortcut = -1, bool _bOtherSkills = false)
    {
        base.setAction(_oSkill,
                       SceneSingleton<Campfire>.Instance.ActionPointsLeftCampfire,
                       SceneSingleton<Campfire>.Instance.SwiftActionPointsLeftCampfire,
                       Campfire.m_iTotalShortcutNumbers + SceneSingleton<CombatUI>.Instance.getMoveActionShortcutNumber(),
                       _bOtherSkills);

        // Set after base.setAction so this is the value updateButton sees: only generic campfire
        // skills are enabled, and only while generic campfire points remain above zero.
        m_bEnabled = m_oSkill.isGenericCampfire() && SceneSingleton<Campfire>.Instance.GenericActionPointsLeftCampfire > 0;

        this.updateButton();

        ++Campfire.m_iTotalShortcutNumbers;
    }

    #region SelectableTarget
    void SelectableTarget.mouseClick()
    {
        RiftAnalytics.SelectSkillAction aoSelectSkillAction = new RiftAnalytics.SelectSkillAction(m_oSkill.Performer, m_oSkill);

        // Only a valid selection triggers the rarity click and the replay record.
        if (aoSelectSkillAction.isValid())
        {
            if (m_oCurrentRarity != null)
            {
                m_oCurrentRarity.mouseClick();
            }

            SceneSingleton<RiftAnalytics.CombatReplayManager>.Instance.AddAction(aoSelectSkillAction);
        }
        else
        {
            SceneSingleton<SoundManager>.Instance.m_oSkillError.play();
        }
    }

    void SelectableTarget.mouseEnter()
    {
        m_bMouseOver = true;
        this.updateButton();
    }

    void SelectableTarget.mouseExit()
    {
        m_bMouseOver = false;
        this.updateButton();
    }
    #endregion

    /// <summary>
    /// The parameters are overwritten with the campfire's counts. Every dot and all three
    /// containers are hidden first, so dots left over from a costlier skill never stay visible.
    /// Exactly one container is then shown: generic for generic campfire skills, swift for swift
    /// skills while swift points remain, otherwise the normal one. For example, a swift skill with
    /// 0 swift points left falls back to the normal container.
    /// </summary>
    public override void updatePoints(int _iAPLeft = 0, int _iSPLeft = 0)
    {
        _iSPLeft = SceneSingleton<Campfire>.Instance.SwiftActionPointsLeftCampfire;
        _iAPLeft = SceneSingleton<Campfire>.Instance.ActionPointsLeftCampfire;

        int iGenericActionPoints = SceneSingleton<Campfire>.Instance.GenericActionPointsLeftCampfire;

        foreach (Transform _oChild in m_oActionPointContainer)
        {
            _oChild.gameObject.SetActive(false);
        }

        foreach (Transform _oChild in m_oSwiftActionPointContainer)
        {
            _oChild.gameObject.SetActive(false);
        }

        foreach (Transform _oChild in m_oGenericActionPointContainer)
        {
            _oChild.gameObject.SetActive(false);
        }

        m_oSwiftActionPointContainer.gameObject.SetActive(false);
        m_oActionPointContainer.gameObject.SetActive(false);
        m_oGenericActionPointContainer.gameObject.SetActive(false);
        // The cooldown label appears only while the skill has turns left.
        if (m_oSkill.TurnsLeft > 0)
        {
            m_oCooldownTurns.gameObject.SetActive(true);
            m_oCooldownTurns.text = m_oSkill.TurnsLeft.ToString();
        }
        else
        {
            m_oCooldownTurns.gameObject.SetActive(false);
        }

        if (m_oSkill.isGenericCampfire())
        {
            m_oGenericActionPointContainer.gameObject.SetActive(true);
            // Activates one child per action point; a 3-point skill lights children 0 to 2, and
            // any higher children stay hidden from the reset above.
            for (int i = 0; i < m_oSkill.m_iActionPoints; ++i)
            {
                GameObject oChildPoint = Utils.getOrCreateChild(m_oGenericActionPointContainer, i);
                oChildPoint.GetComponent<Image>().gameObject.SetActive(true);
            }
        }
        else if (m_oSkill.isSwift() && _iSPLeft > 0)
        {
            m_oSwiftActionPointContainer.gameObject.SetActive(true);
            for (int i = 0; i < m_oSkill.m_iActionPoints; ++i)
            {
                GameObject oChildPoint = Utils.getOrCreateChild(m_oSwiftActionPointContainer, i);
                oChildPoint.GetComponent<Image>().gameObject.SetActive(true);
            }
        }
        else
        {
            m_oActionPointContainer.gameObject.SetActive(true);
            for (int i = 0; i < m_oSkill.m_iActionPoints; ++i)
            {
                GameObject oChildPoint = Utils.getOrCreateChild(m_oActionPointContainer, i);
                oChildPoint.GetComponent<Image>().gameObject.SetActive(true);
            }
        }
    }
}
