/*
 * Fills and places an info pop-up for a game entity. Awake caches the skill visuals found under
 * two optional parents. setUpPopUp activates the object and moves it over the entity by mapping
 * the entity's position from the combat camera, through screen space, into the management camera's
 * world. It then picks a setter by m_eType to fill the texts and skill slots. The open and close
 * checks read the active state and the canvas animation's disabling flag, and
 * isMouseInsideCollider tests the cursor against a 2D polygon.
 */
using UnityEngine;
using UnityEngine.UI;

using TMPro;
using System.Collections.Generic;
using Rewired;

public class XanderTowerCharacterInfoPopUp : MonoBehaviour
{
    public enum eType
    {
        Hero,
        Follower,
        Crystal,
        NPC
    }

    /// <summary>
    /// Chooses which setter setUpPopUp calls. It is set in the inspector and exposed read-only
    /// through Type.
    /// </summary>
    [SerializeField]
    private eType m_eType;


    [SerializeField]
    private CanvasAnimationComponent m_oCanvasAnimation;

    [SerializeField]
    private PolygonCollider2D m_oCollider;


    // Skills
    [SerializeField]
    private Transform m_oSkillsParent;

    [SerializeField]
    private Transform m_oCampfireSkillsParent;


    [SerializeField]
    private TextMeshProUGUI m_oNameText;

    [SerializeField]
    private TextMeshProUGUI m_oClassText;

    [SerializeField]
    private TextMeshProUGUI m_oLifeText;

    /// <summary>
    /// Cached once in Awake. Each array stays null if its parent is unassigned, and setHeroPopUp
    /// iterates both.
    /// </summary>
    private SkillVisual[] m_aoSkillVisuals;
    private SkillVisual[] m_aoCampfireSkillVisuals;

    private void Awake()
    {
        if (m_oSkillsParent)
        {
            m_aoSkillVisuals = m_oSkillsParent.GetComponentsInChildren<SkillVisual>();
        }

        if (m_oCampfireSkillsParent)
        {
            m_aoCampfireSkillVisuals = m_oCampfireSkillsParent.GetComponentsInChildren<SkillVisual>();
        }
    }

    public void setUpPopUp(GameEntity _oEntity)
    {
        GameUtils.setActive(gameObject, true, true, false);

        Vector3 oPositionInCombatLayer = _oEntity.transform.position;
        // Going through screen space lets the pop-up, drawn by the management camera, sit over an
        // entity drawn by the combat camera. The z is kept from the pop-up so its depth does not
        // change.
        Vector3 oPositionInScreen = SceneSingleton<GameplayManager>.Instance.m_oCombatCamera.WorldToScreenPoint(oPositionInCombatLayer);
        Vector3 oPositionInWorld = SceneSingleton<GameplayManager>.Instance.m_oManagementCamera.ScreenToWorldPoint(oPositionInScreen);
        oPositionInWorld.z = transform.position.z;
        transform.position = oPositionInWorld;

        switch (m_eType)
        {
            case eType.Hero:
                setHeroPopUp(_oEntity);
                break;

            case eType.Follower:
                setFollowerPopUp(_oEntity);
                break;

            case eType.Crystal:
                setCrystalUp(_oEntity);
                break;

            case eType.NPC:
                setNPCPopUp(_oEntity);
                break;
        }
    }

    public void setHeroPopUp(GameEntity _oEntity)
    {
        m_oNameText.text = _oEntity.getName();
        m_oClassText.text = _oEntity.getName(true);
        m_oLifeText.text = _oEntity.m_oCombat.m_fMaxLife.ToString();


        

        List<ILevelUpReward> aoSkills = _oEntity.m_oSkills.m_aoInitialSkills.getRewards();

        // iSkillIndex advances apart from the slot index i, so the escape-grab skill is skipped
        // without leaving a gap. Example: rewards [A, escape, B] with three slots: slot 0 gets A,
        // slot 1 skips to B, slot 2 is hidden.
        int iSkillIndex = -1;
        for (int i = 0; i < m_aoSkillVisuals.Length; i++)
        {
            iSkillIndex++;
            while (iSkillIndex < aoSkills.Count && aoSkills[iSkillIndex].getID() == StateMachineSingleton<CombatManager>.Instance.m_oEscapeGrabSkill.getID())
            {
                iSkillIndex++;
            }

            // Once the rewards run out, every remaining slot is hidden.
            bool bActive = iSkillIndex < aoSkills.Count;
            m_aoSkillVisuals[i].gameObject.SetActive(bActive);

            if (!bActive)
            {
                continue;
            }

            m_aoSkillVisuals[i].initializeReward(aoSkills[iSkillIndex]);
        }

        aoSkills = _oEntity.m_oSkills.m_aoInitialCampfireSkills.getRewards();

        // Campfire rewards are not filtered: slot i shows reward i, and extra slots are hidden.
        for (int i = 0; i < m_aoCampfireSkillVisuals.Length; i++)
        {
            bool bActive = i < aoSkills.Count;
            m_aoCampfireSkillVisuals[i].gameObject.SetActive(bActive);

            if (!bActive)
            {
                continue;
            }

            m_aoCampfireSkillVisuals[i].initializeReward(aoSkills[i]);
        }
    }

    public void setFollowerPopUp(GameEntity _oEntity)
    {
        m_oNameText.text = _oEntity.getName();
        m_oLifeText.text = _oEntity.m_oCombat.m_fMaxLife.ToString();
    }

    public void setCrystalUp(GameEntity _oEntity)
    {
        m_oNameText.text = _oEntity.getName();
        m_oLifeText.text = _oEntity.m_oCombat.m_fMaxLife.ToString();
    }

    public void setNPCPopUp(GameEntity _oEntity)
    {
        m_oNameText.text = _oEntity.getName();
    }

    public bool isMouseInsideCollider()
    {
        // Converted with the management camera, the same space the pop-up was moved into, so the
        // collider test matches what is drawn.
        Vector3 oMousePosition = SceneSingleton<GameplayManager>.Instance.m_oManagementCamera.ScreenToWorldPoint(CursorManager.Instance.getScreenCursorPosition());
        return m_oCollider.OverlapPoint(oMousePosition);
    }

    public bool canBeOpened()
    {
        // Opening is allowed only while the pop-up is inactive in the hierarchy.
        return !gameObject.activeInHierarchy;
    }

    public bool canBeClosed()
    {
        // A pop-up still playing its disable animation counts as already closing, so it cannot be
        // closed a second time.
        return gameObject.activeInHierarchy && !m_oCanvasAnimation.IsBeingDisabled;
    }

    /// <summary>
    /// True for every type except NPC, matching the setters that write m_oLifeText.
    /// </summary>
    private bool showLifeText()
    {
        return m_eType == eType.Hero || m_eType == eType.Crystal || m_eType == eType.Follower;
    }

    public eType Type
    {
        get
        {
            return m_eType;
        }
    }
}
