/*
 * Runs the level-up choice screens for one party character in three modes: pick a new skill,
 * upgrade an owned skill, or enhance a stat. Each show method first hides all sub-screens, then
 * stores the character in m_oGameEntityCharacter, fills the name and portrait, builds a candidate
 * list, fills the item visuals and opens its screen through showScreen, which also sets that
 * mode's flag. Clicks on an offered item come back through pickedSkillOrStat or upgradeSkill,
 * which apply the reward, close the screen and defer popup handling to the next update. Reroll
 * clicks in update rebuild the current screen from the stored character and rarity, and "exit_run"
 * clears all state.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using UnityEngine.Events;
using RiftAnalytics;

/// <summary>
/// Listening to "exit_run" event, which is triggered when a run is exited
/// </summary>
public class LevelUpManager : SceneSingleton<LevelUpManager>
{
    /// <summary>
    /// These three properties read the lists from the ManagementUI singleton on every access, so
    /// they reflect whatever that instance holds at the time of the call.
    /// </summary>
    List<GameObject> m_aoItemVisuals => SceneSingleton<ManagementUI>.Instance.m_aoLevelUpItemVisualsObjects;
    List<SkillUpgrade> m_aoItemVisualsUpgrade => SceneSingleton<ManagementUI>.Instance.m_aoLevelUpItemVisualsUpgrade;
    List<GameObject> m_aoItemVisualsStat => SceneSingleton<ManagementUI>.Instance.m_aoLevelUpItemVisualsStatObjects;

    [Header("Configuration")]
    [SerializeField] private SkillProbabilityTable m_oSkillProbabilityTable;
    [Header("Settings")]
    [SerializeField] private int m_iSkillsBaseToShow = 3;

    /// <summary>
    /// Mode flags; isLevelingUp treats the first three as "a level-up screen is open", while the
    /// removal flag only changes what pickedSkillOrStat does with the chosen reward.
    /// </summary>
    bool m_bIsPickingSkill = false;
    bool m_bIsUpgradingSkill = false;
    bool m_bIsUpgradingStat = false;
    bool m_bIsRemovingSkill = false;
    /// <summary>
    /// Character whose rewards are being offered; set by every show method and reused by update for
    /// rerolls and by the pick handlers, so it must be set before any of those run.
    /// </summary>
    PartyCharacterData m_oGameEntityCharacter;

    /// <summary>
    /// In case the generation goes too fast so the nodes are not updated when we open the popup,wait till the next frame to update them
    /// </summary>
    bool m_bWaitToUpdatePopup = false;

    /// <summary>
    /// Serializable reward container where getRewards and getIDs cast the same m_aoRewards entries,
    /// so index i in both lists refers to the same component.
    /// </summary>
    [Serializable]
    public class LevelUpRewardList
    {
        [SerializeField] List<MonoBehaviour> m_aoRewards = new List<MonoBehaviour>(2);
        public List<ProbabilityPair<MonoBehaviour>> m_aaoRewards = new List<ProbabilityPair<MonoBehaviour>>();
        public bool m_bWeighted = false;
        /// <summary>
        /// Uses an "as" cast, so a component that is not an ILevelUpReward becomes a null entry
        /// instead of being skipped, which keeps indices aligned with getIDs.
        /// </summary>
        public List<ILevelUpReward> getRewards()
        {
            List<ILevelUpReward> aoRewards = new List<ILevelUpReward>();
            for (int i = 0; i < m_aoRewards.Count; i++)
            {
                ILevelUpReward oReward = m_aoRewards[i] as ILevelUpReward;
                aoRewards.Add(oReward);
            }
            return aoRewards;
        }
        List<IIdentifiable> getIDs()
        {
            List<IIdentifiable> aoRewards = new List<IIdentifiable>();
            for (int i = 0; i < m_aoRewards.Count; i++)
                aoRewards.Add(m_aoRewards[i] as IIdentifiable);
            return aoRewards;
        }

        /// <summary>
        /// Finds the index whose ID matches and returns the reward at that same index; each check
        /// rebuilds the ID list from m_aoRewards, and it returns null when no ID matches.
        /// </summary>
        public ILevelUpReward getRewardWithID(string _sID)
        {
            for (int i = 0; i < getIDs().Count; i++)
                if (getIDs()[i].ID.Equals(_sID))
                    return getRewards()[i];
            return null;
        }

        /// <summary>
        /// Matches on ID only, so a different instance carrying the same ID still counts as
        /// present.
        /// </summary>
        public bool hasSkill(IIdentifiable _o)
        {
            for (int i = 0; i < getIDs().Count; i++)
                if (getIDs()[i].ID == _o.ID)
                    return true;
            return false;
        }
    }

    protected override void Awake()
    {
        base.Awake();
        // Hides all three sub-screens at startup so none is left visible from the scene setup.
        resetLevelupScreens();
    }

    // Start listening when this is activated
    private void OnEnable()
    {
        Singleton<EventManager>.Instance.StartListening("exit_run", reset);
    }

    private void OnDisable()
    {
        // When no EventManager instance exists, the unsubscribe is skipped.
        if (Singleton<EventManager>.isNull()) return;
        Singleton<EventManager>.Instance.StopListening("exit_run", reset);
    }

    bool m_bLevelup = false;
    /// <summary>
    /// Rarity of the last upgrade or stat screen; reused by the reroll buttons so a reroll keeps
    /// the same limit as the screen it replaces.
    /// </summary>
    eSkillRarity m_eLastMaxRarityForLevelup = eSkillRarity.Common;

    public override void update()
    {
        base.update();
        // Set by the pick handlers, so the popup block and hide run one frame after a choice, once
        // node data has been updated.
        if (m_bWaitToUpdatePopup)
        {
            SceneSingleton<PopUpManager>.Instance.block(1);
            SceneSingleton<PopUpManager>.Instance.hidePopUp();
            m_bWaitToUpdatePopup = false;

        }
        if (isLevelingUp())
        {
            // Both pick-screen reroll buttons regenerate with the default count from
            // getPick3SkillsCount rather than the count of the screen currently shown.
            if (CursorManager.TargetClicked == SceneSingleton<ManagementUI>.Instance.m_oLevelUpSkillsRerollPick3
                || CursorManager.TargetClicked == SceneSingleton<ManagementUI>.Instance.m_oLevelUpSkillsRerollPick2)
            {
                // The reroll is consumed before the new candidates are built.
                GameCommon.CurrentRun.consumeReroll();
                showPick3Skills(m_oGameEntityCharacter);
            }
            else if (CursorManager.TargetClicked == SceneSingleton<ManagementUI>.Instance.m_oLevelUpUpgradeSkillsReroll)
            {
                GameCommon.CurrentRun.consumeReroll();
                showUpgradeSkills(m_oGameEntityCharacter, m_eLastMaxRarityForLevelup);
            }
            else if (CursorManager.TargetClicked == SceneSingleton<ManagementUI>.Instance.m_oLevelUpStatReroll)
            {
                GameCommon.CurrentRun.consumeReroll();
                // Stats reuse the stored rarity as an exact rarity, while skill upgrades treat the
                // same value as a maximum.
                showUpgradeStats(m_oGameEntityCharacter, m_eLastMaxRarityForLevelup);
            }
        }
    }

    public bool isLevelingUp()
    {
        return m_bIsPickingSkill || m_bIsUpgradingSkill || m_bIsUpgradingStat;
    }

    public bool isPickingSkill()
    {
        return m_bIsPickingSkill;
    }

    public bool isUpgradingSkill()
    {
        return m_bIsUpgradingSkill;
    }

    public bool isUpgradingStat()
    {
        return m_bIsUpgradingStat;
    }

    /// <summary>
    /// Gives the same result as isLevelingUp, because the other three checks read the same flags it
    /// already combines.
    /// </summary>
    public bool isAnyProcessRunning()
    {
        return isLevelingUp() || isPickingSkill() || isUpgradingSkill() || isUpgradingStat();
    }

    /// <summary>
    /// Checks the UI objects instead of the flags; activeInHierarchy also requires every parent,
    /// including the shared level-up screen, to be active.
    /// </summary>
    public bool anyLevelUpScreenActive()
    {
        ManagementUI ui = SceneSingleton<ManagementUI>.Instance;
        return ui.m_oPick3SkillScreen.activeInHierarchy || ui.m_oUpgradeSkillScreen.activeInHierarchy || ui.m_oEnhanceStatScreen.activeInHierarchy;
    }

    /// <summary>
    /// Closes the pick screen without adding a reward and clears the picking flag; the candidate
    /// visuals are left as they were.
    /// </summary>
    public void laterPressed()
    {
        showPick3Screen(false, 2);
    }

    void setupTexts()
    {
        // For the crystal, name comes from a translation key and class and level texts are
        // blanked; other characters get name and class only, and their level text is left as it
        // is.
        if (m_oGameEntityCharacter.isCrystal())
        {
            for (int i = 0; i < SceneSingleton<ManagementUI>.Instance.m_oLevelUpCharacterName.Length; i++)
                SceneSingleton<ManagementUI>.Instance.m_oLevelUpCharacterName[i].text = Utils.getTranslation("name_crystal", "UI");
            for (int i = 0; i < SceneSingleton<ManagementUI>.Instance.m_oLevelUpClassText.Length; i++)
                SceneSingleton<ManagementUI>.Instance.m_oLevelUpClassText[i].text = "";
            for (int i = 0; i < SceneSingleton<ManagementUI>.Instance.m_oLevelUpCharacterLevel.Length; i++)
                SceneSingleton<ManagementUI>.Instance.m_oLevelUpCharacterLevel[i].text = "";
        }
        else
        {
            for (int i = 0; i < SceneSingleton<ManagementUI>.Instance.m_oLevelUpCharacterName.Length; i++)
                SceneSingleton<ManagementUI>.Instance.m_oLevelUpCharacterName[i].text = m_oGameEntityCharacter.getName();
            for (int i = 0; i < SceneSingleton<ManagementUI>.Instance.m_oLevelUpClassText.Length; i++)
                SceneSingleton<ManagementUI>.Instance.m_oLevelUpClassText[i].text = GameUtils.translatedText(m_oGameEntityCharacter.EntityPrefab.m_oHero.m_eAdventurerClass);
        }
    }

    /// <summary>
    /// Configures the character portrait and its animation
    /// </summary>
    public void setCharacterUIInfo()
    {
        setupTexts();

        // First pass turns every class animation off; second pass turns on only entries whose
        // class matches, so objects shared between entries end up enabled when one matching entry
        // owns them.
        for (int i = 0; i < SceneSingleton<ManagementUI>.Instance.m_aoLevelUpCharacterAnimation.Length; i++)
        {
            ManagementUI.CharacterAnim anim = SceneSingleton<ManagementUI>.Instance.m_aoLevelUpCharacterAnimation[i];
            for (int j = 0; j < anim.m_aoGameobjects.Length; j++)
                anim.m_aoGameobjects[j].SetActive(false);
        }

        for (int i = 0; i < SceneSingleton<ManagementUI>.Instance.m_aoLevelUpCharacterAnimation.Length; i++)
        {
            ManagementUI.CharacterAnim anim = SceneSingleton<ManagementUI>.Instance.m_aoLevelUpCharacterAnimation[i];
            if (anim.m_eClass == m_oGameEntityCharacter.EntityPrefab.m_sClassKey)
                for (int j = 0; j < anim.m_aoGameobjects.Length; j++)
                    anim.m_aoGameobjects[j].setActive(true);
        }
    }

    /// <summary>
    /// Offers stat upgrades of exactly _eRarity; for example, seven upgrades of that rarity are
    /// shuffled, then random removals run until three remain, and at most m_iSkillsBaseToShow of
    /// them are displayed.
    /// </summary>
    public void showUpgradeStats(PartyCharacterData _oEntity, eSkillRarity _eRarity = eSkillRarity.Common)
    {

        resetLevelupScreens();
        m_oGameEntityCharacter = _oEntity;
        setCharacterUIInfo();

        SceneSingleton<ManagementUI>.Instance.m_oStatEnhanceCharacter.createVisualEntity(_oEntity, true);

        m_eLastMaxRarityForLevelup = _eRarity;
        List<ILevelUpReward> aoAvailableUpgrades = new List<ILevelUpReward>(SceneSingleton<CommonStats>.Instance.m_aoStatUpgrades);
        // Keeps only upgrades whose rarity equals the argument; others are dropped.
        aoAvailableUpgrades.RemoveAll(x => !(x.getRarity() == _eRarity));
        aoAvailableUpgrades.shuffle("RUN", "[LevelUpManager] Upgrade stats selection");
        while (aoAvailableUpgrades.Count > 3)
            aoAvailableUpgrades.Remove(aoAvailableUpgrades.getRandomElement("RUN", "[LevelUpManager] Remove skill"));

        showRewardsPick3(aoAvailableUpgrades, m_aoItemVisualsStat, m_iSkillsBaseToShow);
        showStatScreen(true);
    }

    /// <summary>
    /// Offers upgrades for rewards the character already owns, limited to rarities at or below
    /// _eMaxRarity.
    /// </summary>
    public void showUpgradeSkills(PartyCharacterData _oEntity, eSkillRarity _eMaxRarity = eSkillRarity.Epic)
    {

        resetLevelupScreens();
        m_oGameEntityCharacter = _oEntity;
        m_eLastMaxRarityForLevelup = _eMaxRarity;
        setCharacterUIInfo();

        SceneSingleton<ManagementUI>.Instance.m_oUpgradeTitleLevelUp.SetText((m_oGameEntityCharacter.isCrystal() ? Utils.getTranslation("ui_levelup_skillupgrade_title_crystal", "UI") : Utils.getTranslation("ui_levelup_levelup", "UI")) + " - " + Utils.getTranslation("ui_levelup_selectone", "UI"));

        List<ILevelUpReward> ownSkillupgrades = new List<ILevelUpReward>(m_oGameEntityCharacter.getObtainedRewards());
        ownSkillupgrades.AddRange(m_oGameEntityCharacter.getInitialRewards());
        // Drops rewards above the maximum by enum order, rewards with no upgraded version, and
        // anything listed among the stat upgrades, since those have their own screen.
        ownSkillupgrades.RemoveAll(x => (int)x.getRarity() > (int)_eMaxRarity || x.getUpgradedVersion() == null || SceneSingleton<CommonStats>.Instance.m_aoStatUpgrades.Exists(s => s.Equals(x)));
        ownSkillupgrades.shuffle("NODE", "[LevelUpManager] Upgrade skills selection");
        int iNumSkillsToShow = Mathf.Min(m_iSkillsBaseToShow, ownSkillupgrades.Count);
        for (int i = 0; i < iNumSkillsToShow; i++)
        {
            ILevelUpReward skillUp = ownSkillupgrades[i];
            // Grows the slot list by cloning slot 0 under the same parent, so at least one upgrade
            // visual must already exist in the UI.
            if (m_aoItemVisualsUpgrade.Count <= i)
                m_aoItemVisualsUpgrade.Add(Instantiate(m_aoItemVisualsUpgrade[0], m_aoItemVisualsUpgrade[0].transform.parent));
            m_aoItemVisualsUpgrade[i].setSkill(skillUp);
            if (skillUp.getUpgradedVersion() != null)
            {
                // Analytics records the ID of the version the player would get, not of the owned
                // reward.
                SceneSingleton<AnalyticsManager>.Instance.m_asSkillOptionsInLastChoise.Add(skillUp.getUpgradedVersion().getID());
            }
        }

        // Slots beyond the candidate count are hidden so clones from an earlier, larger offer do
        // not stay visible.
        for (int i = 0; i < m_aoItemVisualsUpgrade.Count; i++)
        {
            if (i < iNumSkillsToShow)
                m_aoItemVisualsUpgrade[i].gameObject.SetActive(true);
            else
                m_aoItemVisualsUpgrade[i].gameObject.SetActive(false);
        }


        SceneSingleton<ManagementUI>.Instance.m_oUpgradeCharacter.createVisualEntity(_oEntity, true);

        // With no candidates the screen is not opened; showUpgradeScreen(false) clears the flag
        // and re-enables the buttons instead.
        showUpgradeScreen(ownSkillupgrades.Count > 0);
    }

    public void showPick3Skills(PartyCharacterData _oEntity, float _fExtraLuck = 0)
    {
        showPick3Skills(_oEntity, SceneSingleton<GameCommon>.Instance.getPick3SkillsCount(), _fExtraLuck);
    }

    /// <summary>
    /// Builds candidates from the probability table via getRewards and opens the pick screen with a
    /// layout for _iSkillsToShow; m_eLastMaxRarityForLevelup is not changed here.
    /// </summary>
    public void showPick3Skills(PartyCharacterData _oEntity, int _iSkillsToShow, float _fExtraLuck = 0)
    {
        resetLevelupScreens();
        m_oGameEntityCharacter = _oEntity;
        setCharacterUIInfo();

        if (_iSkillsToShow == 2)
            SceneSingleton<ManagementUI>.Instance.m_oPick3CharacterPick3.createVisualEntity(_oEntity, true);
        else
            SceneSingleton<ManagementUI>.Instance.m_oPick3CharacterPick3.createVisualEntity(_oEntity, true);
        List<ILevelUpReward> aoSkillLevelUps = getRewards(_fExtraLuck);
        showRewardsPick3(aoSkillLevelUps, m_aoItemVisuals, _iSkillsToShow);
        showPick3Screen(true, _iSkillsToShow);
    }

    /// <summary>
    /// Only hides the sub-screens; the shared level-up container and button state are handled by
    /// showScreen.
    /// </summary>
    private void resetLevelupScreens()
    {
        ManagementUI oUI = SceneSingleton<ManagementUI>.Instance;
        oUI.m_oEnhanceStatScreen.SetActive(false);
        oUI.m_oPick3SkillScreen.SetActive(false);
        oUI.m_oUpgradeSkillScreen.SetActive(false);
    }
    /// <summary>
    /// Shows the given screen, locks the inputs and disables the other buttons
    /// </summary>
    private void showScreen(bool _bValue, GameObject _oScreen)
    {
        // Inputs are locked with an argument of 1f on both opening and closing.
        SceneSingleton<RewiredManager>.Instance.LockInputs(1f);
        ManagementUI ui = SceneSingleton<ManagementUI>.Instance;
        ui.m_oLevelUpScreen.setActive(_bValue);

        // Closing hides only the container and re-enables buttons; the sub-screen itself stays
        // active until the next resetLevelupScreens.
        if (_bValue)
        {
            _oScreen.setActive(true);
            ui.enableButtons(false);
        }
        else
        {
            ui.enableButtons(true);
        }
    }
    private void showPick3Screen(bool _bValue, int _iMaxSkills = 2)
    {

        m_bIsPickingSkill = _bValue;
        if (_bValue)
        {

            ManagementUI oUI = SceneSingleton<ManagementUI>.Instance;
            // A count of exactly 2 uses the two-item layout; any other count uses the three-item
            // layout.
            if (_iMaxSkills == 2)
            {
                oUI.m_oLevelUpScreenPickFor3.SetActive(false);
                oUI.m_oLevelUpScreenPickFor2.setActive(true);
            }
            else
            {
                oUI.m_oLevelUpScreenPickFor2.SetActive(false);
                oUI.m_oLevelUpScreenPickFor3.setActive(true);
            }
        }


        showScreen(_bValue, SceneSingleton<ManagementUI>.Instance.m_oPick3SkillScreen);
    }
    private void showUpgradeScreen(bool _bValue)
    {
        m_bIsUpgradingSkill = _bValue;
        showScreen(_bValue, SceneSingleton<ManagementUI>.Instance.m_oUpgradeSkillScreen);
    }
    private void showStatScreen(bool _bValue)
    {
        m_bIsUpgradingStat = _bValue;
        showScreen(_bValue, SceneSingleton<ManagementUI>.Instance.m_oEnhanceStatScreen);
    }

    /// <summary>
    /// Returns the candidate rewards for the pick screen, possibly fewer than three.
    /// </summary>
    List<ILevelUpReward> getRewards(float _fExtraLuck = 0)
    {
        List<ILevelUpReward> aoResult = new List<ILevelUpReward>();                          // The upgrades being chosen for the rewards
        // A crystal with no rewards obtained yet is offered the first skill of each initial jewel
        // skill, bypassing the probability table.
        if (m_oGameEntityCharacter.isCrystal() && m_oGameEntityCharacter.m_asLevelUpRewardsObtained.Count == 0)
        {
            foreach (ActivePassiveSkill oActPasSk in SceneSingleton<GameCommon>.Instance.InitialJewelSkill)
                aoResult.Add(oActPasSk.Skills[0] as ILevelUpReward);
        }
        else
        {
            // Shuffle rewards to make the random selection fair
            List<ILevelUpReward> aoAvailableRewards = new List<ILevelUpReward>();           // The raw rewards available to the character
            aoAvailableRewards.AddRange(m_oGameEntityCharacter.getAvailableRewards());
            aoAvailableRewards.shuffle("NODE", "[LevelUpManager] Level up rewards selection");

            // Get a base rarity and check the table for possible reward
            eSkillRarity eBaseRarity = m_oSkillProbabilityTable.getBaseRarity(m_oGameEntityCharacter, _fExtraLuck);
            // Always three draws regardless of how many will be displayed; a draw that returns
            // null is skipped, so for example one null draw leaves two candidates.
            for (int i = 0; i < 3; i++)
            {
                // Already chosen rewards are passed so the table can avoid offering them again.
                ILevelUpReward levUp = m_oSkillProbabilityTable.getSkill(m_oGameEntityCharacter, aoAvailableRewards.ToArray(), aoResult.ToArray(), _fExtraLuck, eBaseRarity);
                if (levUp != null)
                {
                    aoResult.Add(levUp);
                    // Removes the pick and its whole chain of previous and upgraded versions from
                    // the pool, so two versions of one skill are not offered together.
                    cleanOtherRaritySkillsFromList(aoAvailableRewards, levUp);
                }
            }
        }

        return aoResult;
    }

    void showRewardsPick3(List<ILevelUpReward> aoLevepUps, List<GameObject> _aoVisuals, int _iToShow)
    {
        // With no candidates nothing is shown and the visuals keep their previous state, yet
        // callers still open their screen afterwards.
        if (aoLevepUps.Count <= 0)
        {
            Deb.logWarning("No skills to level up");
            m_bLevelup = false;
            return;
        }

        int iActualShow = Mathf.Min(aoLevepUps.Count, _iToShow);

        // Slots at or beyond iActualShow are hidden, and the list must hold at least iActualShow
        // slots.
        for (int i = 0; i < _aoVisuals.Count; i++)
        {
            bool bActive = (i < iActualShow);
            _aoVisuals[i].gameObject.SetActive(bActive);

        }


        for (int i = 0; i < iActualShow; i++)
        {
            if (aoLevepUps.Count > 0)
            {
                SkillVisual skillVisual = _aoVisuals[i].GetComponentInChildren<SkillVisual>();

                // A LevelUpItem is added on first use and reused later, so each slot keeps one
                // component that carries the offered reward.
                if (skillVisual.gameObject.GetComponent<LevelUpItem>() == null)
                {
                    skillVisual.gameObject.AddComponent<LevelUpItem>();
                }
                
                LevelUpItem levelupItem = skillVisual.gameObject.GetComponent<LevelUpItem>();
                string skillid = getLevelUpRewardID(aoLevepUps[i]);
                // Each offered ID is appended to the analytics option list; this method does not
                // clear it.
                SceneSingleton<AnalyticsManager>.Instance.m_asSkillOptionsInLastChoise.Add(skillid);
                levelupItem.setInfo(aoLevepUps[i]);
                skillVisual.initialize(levelupItem, 1);
                skillVisual.gameObject.SetActive(true);
            }
        }
    }
    /// <summary>
    /// Recurses only when remove reports that the reward was in the list, which ends the walk when
    /// the chain links back, as in A upgrading to B whose previous version is A.
    /// </summary>
    void cleanOtherRaritySkillsFromList(List<ILevelUpReward> aoRewards, ILevelUpReward _oRew, bool _bPrevious = true, bool _bUpgraded = true)
    {
        if(aoRewards.remove(_oRew))
        {
            // The single & evaluates both operands; the two booleans let callers follow only one
            // direction of the chain.
            if(_oRew.getUpgradedVersion() != null & _bUpgraded)
                cleanOtherRaritySkillsFromList(aoRewards, _oRew.getUpgradedVersion(), _bPrevious, _bUpgraded);
            if (_oRew.getPreviousVersion() != null & _bPrevious)
                cleanOtherRaritySkillsFromList(aoRewards, _oRew.getPreviousVersion(), _bPrevious, _bUpgraded);
        }
    }

    /// <summary>
    /// Handles a click on a pick-screen or stat-screen item; _bPickSkillOrStat true means the skill
    /// pick screen.
    /// </summary>
    public void pickedSkillOrStat(ItemVisual _oItemVisual, bool _bPickSkillOrStat)
    {
        ILevelUpReward skill = (_oItemVisual.m_oItem as LevelUpItem).m_oReward;

        if (_bPickSkillOrStat)
            SceneSingleton<AnalyticsManager>.Instance.handleRiftEvent(new select_skill(m_oGameEntityCharacter, skill));
        else
            SceneSingleton<AnalyticsManager>.Instance.handleRiftEvent(new select_stat(m_oGameEntityCharacter, skill));

        // In removal mode the chosen reward is taken from the character and the mode ends;
        // otherwise it is added.
        if (m_bIsRemovingSkill)
        {
            m_bIsRemovingSkill = false;
            m_oGameEntityCharacter.removeFromObtainedRewards(skill);
        }
        else
        {
            m_oGameEntityCharacter.addReward(skill);
            m_bLevelup = false;
        }

        if(_bPickSkillOrStat)
            showPick3Screen(false, 2);
        else
            showStatScreen(false);

        // Popup blocking and hiding wait for the next update so character data is current first.
        m_bWaitToUpdatePopup = true;
    }

    /// <summary>
    /// Adds the reward carried by the clicked item's LevelUpItem, closes the upgrade screen and
    /// defers the popup update like a normal pick.
    /// </summary>
    public void upgradeSkill(ItemVisual _oItemVisual)
    {
        ILevelUpReward skillUp = (_oItemVisual.m_oItem as LevelUpItem).m_oReward;
        SceneSingleton<AnalyticsManager>.Instance.handleRiftEvent(new select_skill(m_oGameEntityCharacter, skillUp));
        m_oGameEntityCharacter.addReward(skillUp);
        m_bLevelup = false;
        showUpgradeScreen(false);
        m_bWaitToUpdatePopup = true;
    }

    /// <summary>
    /// Follows previous versions down to the first one; for C whose previous is B whose previous is
    /// A, it returns A, and a reward without a previous version returns itself.
    /// </summary>
    ILevelUpReward getBaseVersion(ILevelUpReward _oReward)
    {
        ILevelUpReward oPrevious = _oReward.getPreviousVersion();
        if (oPrevious == null)
            return _oReward;
        return getBaseVersion(oPrevious);
    }

    /// <summary>
    /// Reads the ID from the Skill cast first and otherwise from the PassiveSkill cast.
    /// </summary>
    string getLevelUpRewardID(ILevelUpReward oLevelUpReward)
    {
        Skill skill = oLevelUpReward as Skill;
        if (skill != null)
            return skill.ID;
        else
            return (oLevelUpReward as PassiveSkill).ID;
    }

    /// <summary>
    /// on exiting the run
    /// </summary>
    private void reset()
    {
        // Clears every mode flag and hides the three sub-screens directly, without calling
        // showScreen, so the input lock and button state are not changed here.
        m_bIsPickingSkill = false;
        m_bIsUpgradingSkill = false;
        m_bIsUpgradingStat = false;
        m_bIsRemovingSkill = false;
        m_bLevelup = false;

        ManagementUI oUI = SceneSingleton<ManagementUI>.Instance;
        oUI.m_oEnhanceStatScreen.setActive(false);
        oUI.m_oPick3SkillScreen.setActive(false);
        oUI.m_oUpgradeSkillScreen.setActive(false);
    }
}
