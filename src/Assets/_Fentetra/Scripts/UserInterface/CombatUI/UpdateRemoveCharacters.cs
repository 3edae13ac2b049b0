/*
 * Runs the screen where the player drops adventurers when the party is over capacity. If GameUtils
 * reports there are not too many people, activation ends at once. Otherwise it shows the screen,
 * builds one button per non-crystal character in the save data and allows skipping only when the
 * party is within MaxSize. Update handles either a skip or one character click. A click removes
 * that character from the party, the combat and the campfire, then finishes through end.
 * Deactivation hides the screen and destroys the remaining buttons.
 */
using System.Collections.Generic;
using UnityEngine;

public class UpdateRemoveCharacters : Behavior
{
    #region Variables
    [SerializeField] private State m_oOnEndState;
    private List<RemoveCharacter> m_aoRemoveAdventurersButtons = new List<RemoveCharacter>();
    #endregion

    #region Main Methods
    public override void activate()
	{
		base.activate();

        if (checkIfRemoveIsFinished())
            return;

        SceneSingleton<ManagementUI>.Instance.showRemoveAdventurerScreen(true);
        createRemoveAdventurersButtons();

        // Skipping is disabled while the character count exceeds MaxSize, forcing a removal. With
        // MaxSize 4, five characters disable it and four enable it.
        if(DataManager.SaveDataRun.m_aoCharacters.Count > GameCommon.CurrentRun.m_oParty.MaxSize)
        {
          SceneSingleton<ManagementUI>.Instance.m_oSkipRemoveCharacterTarget.disable();
        }
        else
        {
          SceneSingleton<ManagementUI>.Instance.m_oSkipRemoveCharacterTarget.enable(false);
        }
    }

    public override void deactivate()
	{
		base.deactivate();
        SceneSingleton<ManagementUI>.Instance.showRemoveAdventurerScreen(false);

        for (int i = 0; i < m_aoRemoveAdventurersButtons.Count; i++)
            Utils.destroy(m_aoRemoveAdventurersButtons[i].gameObject);

        m_aoRemoveAdventurersButtons.Clear();
    }
    
    public override void update()
	{
		base.update();

        if (SceneSingleton<CursorManager>.Instance.isClicked(SceneSingleton<ManagementUI>.Instance.m_oSkipRemoveCharacterTarget))
        {
            end();
            return;
        }

        RemoveCharacter oTargetClicked = getRemoveCharacterClicked();
        if (oTargetClicked != null)
        {
            onRemoveCharacterClicked(oTargetClicked);
            end();
            return;
        }
	}

    private RemoveCharacter getRemoveCharacterClicked()
    {
        // Returns the first button whose Target was clicked this frame, or null when none was.
        for (int i = 0; i < m_aoRemoveAdventurersButtons.Count; i++)
            if (CursorManager.TargetClicked == m_aoRemoveAdventurersButtons[i].Target)
                return m_aoRemoveAdventurersButtons[i];

        return null;
    }

    private void onRemoveCharacterClicked(RemoveCharacter _oButton)
    {
        GameCommon.CurrentRun.m_oParty.removeCharacter(_oButton.Entity.m_oCharacter);
        StateMachineSingleton<CombatManager>.Instance.destroyCharacterInGame(_oButton.Entity.m_oCharacter);
        
        if (SceneSingleton<GameplayManager>.Instance.isCamping())
        {
            // The index is taken before the button leaves the list. Because buttons skip crystals,
            // it counts only non-crystal characters.
            removeCampfireMemeber(m_aoRemoveAdventurersButtons.IndexOf(_oButton));
        }
        SceneSingleton<ManagementUI>.Instance.checkCrystalPopupsModule();

        Utils.destroy(_oButton.gameObject);

        m_aoRemoveAdventurersButtons.Remove(_oButton);

        // Removing one character settles one pending new recruit. end later sets this counter to
        // zero anyway.
        DataManager.SaveDataRun.m_iNewRecruitAdded -= 1;

        // actualizar la visualizacion de runas y bordes
        foreach (var remCharBtn in m_aoRemoveAdventurersButtons)
        {
            remCharBtn.CharacterUI.Entity.initializeCrystalRunesAndBounds();
        }
    }

    /// <summary>
    /// Finds the campfire member matching a button index by skipping crystals and followers and
    /// counting down until the count drops below zero. For index 1 with members [crystal, A,
    /// follower, B], A brings the count to 0 and B to -1, so B is removed. This matches the buttons
    /// only if the campfire keeps those members in the same order as the save data.
    /// </summary>
    private static void removeCampfireMemeber(int _iButtonIndex)
    {
        List<GameEntity> aoCampfireMembers = SceneSingleton<Campfire>.Instance.m_aoMembers;
        int iMembers = aoCampfireMembers.Count;
        int iNewRecruitDelta = _iButtonIndex;
        int i = 0;

        for (; i < iMembers; ++i)
        {
            if (aoCampfireMembers[i].isCrystal() || aoCampfireMembers[i].isFollower())
                continue;

            if (--iNewRecruitDelta < 0)
                break;
        }

        SceneSingleton<Campfire>.Instance.removeEntity(aoCampfireMembers[i]);
    }

    private bool checkIfRemoveIsFinished()
    {
        // Returns false, leaving the screen to be shown, only while there are too many people.
        // Otherwise it finishes immediately.
        if (GameUtils.areThereTooManyPeople())
            return false;

        end();
        return true;
    }

    /// <summary>
    /// Resets the recruit counter, restores the management buttons, announces the end through the
    /// event manager, marks the behavior finished and, when an end state is assigned, switches to
    /// it.
    /// </summary>
    private void end()
    {
        DataManager.SaveDataRun.m_iNewRecruitAdded = 0;
        SceneSingleton<ManagementUI>.Instance.enableButtons(true);
        Singleton<EventManager>.Instance.TriggerEvent("adventurer_to_remove_finish");
        m_bFinished = true;
        m_oOnEndState?.changeToMe();
    }

    public void createRemoveAdventurersButtons()
    {
        for (int i = 0; i < DataManager.SaveDataRun.m_aoCharacters.Count; ++i)
        {
            PartyCharacterData characterData = DataManager.SaveDataRun.m_aoCharacters[i];

            if (characterData.isCrystal())
                continue;

            // Each button is cloned from the ManagementUI template into the button container, and
            // its scale is reset to 1 below.
            RemoveCharacter oButton = Utils.clone(SceneSingleton<ManagementUI>.Instance.m_oRemoveCharacterButton, SceneSingleton<ManagementUI>.Instance.m_oRemoveCharactersButtonContainer, true, SceneSingleton<ManagementUI>.Instance.m_oRemoveCharactersButtonContainer);
            
            oButton.setLife(characterData);

            m_aoRemoveAdventurersButtons.Add(oButton);
            oButton.transform.localScale = new Vector3(1, 1, 1);
        }
    }
	#endregion
}
