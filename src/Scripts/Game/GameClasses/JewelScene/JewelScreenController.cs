/*
 * Fills the jewel screen's skill slots from game data and saved progress, and reports when the
 * player backs out. prepareJewelScreen caches the slot components once and then rebuilds every
 * slot on each call. Initial slots take one entry each. Unlocked slots are hidden first and then
 * filled with default skills followed by unlocked ones, sharing one running slot index. initSkills
 * needs the slot arrays that prepareJewelScreen caches.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class JewelScreenController : MonoBehaviour
{
    [SerializeField]
    private CursorTarget m_oBackButton;

    [SerializeField]
    private Transform m_oInitialJewelsParent;

    [SerializeField]
    private Transform m_oUnlockedJewelsParent;

    private JewelSkillUIComponent[] m_aoInitialJewelSkillsUI;

    private JewelSkillUIComponent[] m_aoUnlockedJewelSkillsUI;

    bool m_bHasBeenInitialized = false;

    public void prepareJewelScreen()
    {
        if (!m_bHasBeenInitialized)
        {
            m_bHasBeenInitialized = true;
            // Passing true also collects slots on inactive objects, which hideAllUnlockedJewels
            // leaves inactive.
            m_aoInitialJewelSkillsUI = m_oInitialJewelsParent.GetComponentsInChildren<JewelSkillUIComponent>(true);
            m_aoUnlockedJewelSkillsUI = m_oUnlockedJewelsParent.GetComponentsInChildren<JewelSkillUIComponent>(true);
        }

        initSkills();
    }

    public void initSkills()
    {
        hideAllUnlockedJewels();
        initInitialSkills();
        // Default skills start at slot 0, and the returned index is where unlockable skills
        // continue; for example, two defaults fill slots 0 and 1 and return 2.
        int l_iIndex = initDefaultSkills(0);
        initUnlockableSkills(l_iIndex);
    }

    public bool checkBackButtonClicked()
    {
        int count = DataManager.SaveDataProgression.m_asJewelSkillUnlockedIDs.Count;
        // True on a cursor click on the back button, or on the cancel input while a gamepad is in
        // use.
        return SceneSingleton<CursorManager>.Instance.isClicked(m_oBackButton) || (RewiredManager.USING_GAMEPAD && GameUtils.cancelButton());
    }

    private void initInitialSkills()
    {
        // The loop runs over the UI slots, so InitialJewelSkill needs at least as many entries as
        // there are slots.
        for (int i = 0; i < m_aoInitialJewelSkillsUI.Length; i++)
        {
            ILevelUpReward[] skills = SceneSingleton<GameCommon>.Instance.InitialJewelSkill[i].Skills;
            m_aoInitialJewelSkillsUI[i].init(skills, true);
        }
    }

    private int initDefaultSkills(int _iInitialindex)
    {
        int index = _iInitialindex;
        for (int i = 0; i < SceneSingleton<GameCommon>.Instance.DefaultJewelSkills.Length; i++)
        {
            ILevelUpReward[] skills = SceneSingleton<GameCommon>.Instance.DefaultJewelSkills[i].Skills;
            m_aoUnlockedJewelSkillsUI[index].init(skills, true);
            index++;
        }
        return index;
    }

    private void initUnlockableSkills(int _iInitialindex)
    {
        int l_iIndex = _iInitialindex;
        for (int i = 0; i < SceneSingleton<GameCommon>.Instance.UnlockableJewelSkills.Length; i++)
        {
            ILevelUpReward[] skills = SceneSingleton<GameCommon>.Instance.UnlockableJewelSkills[i].Skills;
            // Only skills whose lowest version's ID is in the saved unlocked list take a slot. The
            // unlocked slots must therefore number at least the default skills plus the unlocked
            // ones.
            if (DataManager.SaveDataProgression.m_asJewelSkillUnlockedIDs.Contains(SceneSingleton<GameCommon>.Instance.UnlockableJewelSkills[i].LowestVersionSkill.getID()))
            {
                m_aoUnlockedJewelSkillsUI[l_iIndex].init(skills, false);
                l_iIndex++;
            }
        }
    }

    private void hideAllUnlockedJewels()
    {
        // Slots that neither filling loop reaches stay inactive.
        for (int i = 0; i < m_aoUnlockedJewelSkillsUI.Length; i++)
        {
            m_aoUnlockedJewelSkillsUI[i].gameObject.SetActive(false);
        }
    }
}
