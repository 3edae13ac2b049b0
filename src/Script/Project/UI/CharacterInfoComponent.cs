/*
 * Keeps one CharacterInUI visual for each party member, followers included, under one of four
 * anchor transforms picked by role. When a GameEntitySelected event arrives it shows the selected
 * member's visual and anchors, then fills the name, class, life, corruption and follower panels.
 * m_aoCharactersInUI is the shared pool that the init, update, add and destroy methods keep in
 * sync. m_oSelectedGameEntity links select, updateComponent and unselect. select must set it
 * before updateComponent or getSelectedCharacterInUI run, since both dereference it.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class CharacterInfoComponent : Behavior
{
	public GameObject m_oCharacterInfobox = null;
	public TMP_Text m_oName = null;
	public GameObject m_oCrystalInfobox = null;
	public TMP_Text m_oNameCrystal = null;
	public GameObject m_oClassRoot = null;
	public TMP_Text m_oClass = null;
	public ItemVisual m_oWeapon = null;
	public ItemVisual m_oRobes = null;
	public ItemVisual m_oArtifact = null;

	[SerializeField] TMP_Text m_oLevelTextComponent = null;

	public GameObject m_oLifeBar = null;
	public Slider m_oSliderLife = null;
	public TMP_Text m_oLifeText = null;

	public GameObject m_oLifeCrystalBar = null;
	public Slider m_oSliderLifeCrystal = null;
	public TMP_Text m_oLifeTextCrystal = null;

	public GameObject m_oCorruptionBar = null;
	public Slider m_oSliderCorruption = null;
	public TMP_Text m_oCorruptedText = null;

	public GameObject m_oFollowerInfo = null;
	public GameObject m_oFollowerBar = null;
	public TMP_Text m_oFollowerLife = null;
	public Slider m_oFollowerSliderLife = null;

	[SerializeField] Transform m_oCrystalPosition = null;
	[SerializeField] Transform m_oAdventurerPosition = null;
	[SerializeField] Transform m_oLeaderPosition = null;
	[SerializeField] Transform m_oFollowerPosition = null;

	//--------------------------------------------------//
	private GameEntity m_oSelectedGameEntity = null;


	/// <summary>
	/// Pool of created visuals; lookups match them by reference or by InstanceID, depending on the
	/// method.
	/// </summary>
	List<CharacterInUI> m_aoCharactersInUI = new List<CharacterInUI>();

	//---------------------------------------------------------------------------------/
	//																			  /
	//---------------------------------------------------------------------------------/
	public override void activate()
    {
        base.activate();
        Singleton<EventManager>.Instance.StartListening("GameEntitySelected", onSelectCharacter);
		this.initCharactersInUI();
    }

	public override void deactivate()
    {
        base.deactivate();
        Singleton<EventManager>.Instance.StopListening("GameEntitySelected", onSelectCharacter);
    }

	private void onSelectCharacter()
    {
		this.select(SceneSingleton<ManagementUI>.Instance.m_oTeamScreen.getSelectedGameEntity());
    }

	//---------------------------------------/
	public void initCharactersInUI(GameEntity _oEntity = null)
    {
		// Copies the team screen's list so that inserting followers does not change the source
		// list.
		List<PartyCharacterData> aoPartyCharacterData = new List<PartyCharacterData>(SceneSingleton<ManagementUI>.Instance.m_oTeamScreen.GameEntitiesUsed);
		for (int i = 0; i < aoPartyCharacterData.Count; ++i)
		{
			PartyCharacterData oPartyCharacterData = aoPartyCharacterData[i];
			if (oPartyCharacterData.hasFollowers())
			{
				for (int j = 0; j < oPartyCharacterData.m_aoSavedFollowers.Count; ++j)
				{
					// Followers are placed right after their leader and i moves past them. For a
					// leader L with followers A and B: A goes to index 1 (i=1), B to index 2
					// (i=2), and the loop's ++i resumes at 3.
					aoPartyCharacterData.Insert(i + 1, oPartyCharacterData.m_aoSavedFollowers[j]);
					++i;
				}
			}
		}

		int iIndex = 0;
		// The index advances only when nothing is removed, because RemoveAt shifts the next visual
		// into the current slot.
		while (iIndex < m_aoCharactersInUI.Count)
        {
			CharacterInUI oCharacterInUI = m_aoCharactersInUI[iIndex];
			// Visuals whose character is no longer in the flattened party list are destroyed.
			if(!aoPartyCharacterData.Contains(oCharacterInUI.Character))
            {
				Object.Destroy(oCharacterInUI.gameObject);
				m_aoCharactersInUI.RemoveAt(iIndex);
            }
			else
            {
				++iIndex;
            }
        }

		for (int i = 0; i < aoPartyCharacterData.Count; ++i)
        {
			PartyCharacterData oPartyCharacterData = aoPartyCharacterData[i];
			// Only missing entries get new visuals, so calling this again does not create
			// duplicates.
			if(!isCharacterAdded(oPartyCharacterData))
            {
				addCharacterInUI(aoPartyCharacterData[i]);
            }
        }
	}

	public void updateCharactersInUI()
    {
		// Iterates over a snapshot array, so changes to the list during the loop do not affect
		// iteration.
		foreach(PartyCharacterData oCharacter in DataManager.SaveDataRun.m_aoCharacters.ToArray())
        {
			CharacterInUI oCharacterInUI = getCharacterInUI(oCharacter);
			if (Utils.isNull(oCharacterInUI))
            {
				this.addCharacterInUI(oCharacter);
            }
			else
            {
				if (oCharacter.hasFollowers())
                {
					for (int i = 0; i < oCharacter.m_aoSavedFollowers.Count; ++i)
					{
						if (Utils.isNull(getCharacterInUI(oCharacter.m_aoSavedFollowers[i])))
						{
							this.addCharacterInUI(oCharacter.m_aoSavedFollowers[i]);
							// When a follower visual is added for an existing character, that
							// character's visual is moved under the leader anchor and its local
							// transform is reset.
							oCharacterInUI.transform.parent = this.m_oLeaderPosition;
							oCharacterInUI.transform.localPosition = Vector3.zero;
							oCharacterInUI.transform.localRotation = Quaternion.identity;
							oCharacterInUI.transform.localScale = Vector3.one;
						}
					}
				}
            }
        }
    }

	//-------------------------------------/
	public CharacterInUI addCharacterInUI(PartyCharacterData _oCharacter)
    {
		// Role precedence: crystal first, then any character with followers, then followers, then
		// plain adventurers.
		Transform oPositionParent;
		if(_oCharacter.isCrystal())
        {
			oPositionParent = this.m_oCrystalPosition;
        }
		else if(_oCharacter.hasFollowers())
        {
			oPositionParent = this.m_oLeaderPosition;
        }
		else if(_oCharacter.isFollower())
        {
			oPositionParent = this.m_oFollowerPosition;
		}
        else
        {
			oPositionParent = this.m_oAdventurerPosition;
		}
						
		// The object initializer sets the parent before the component is added, so the container
		// is created directly under the chosen anchor.
		CharacterInUI oCharacter = new GameObject($"Container: {_oCharacter.m_sKey}")
		{
			transform = { parent = oPositionParent }
		}.AddComponent<CharacterInUI>();

		oCharacter.createVisualEntity(_oCharacter);
		// The local transform is reset after the visual is built, so it sits exactly on the anchor
		// whatever it was created with.
		oCharacter.transform.localPosition = Vector3.zero;
		oCharacter.transform.localRotation = Quaternion.identity;
		oCharacter.transform.localScale = Vector3.one;

		// New visuals start hidden; select activates the one that is selected.
		oCharacter.gameObject.SetActive(false);

		m_aoCharactersInUI.Add(oCharacter);

		return oCharacter;
    }

	public bool isCharacterAdded(PartyCharacterData _oCharacter)
    {
		for (int i = 0; i < m_aoCharactersInUI.Count; ++i)
        {
			// Compares with == on the party data, unlike getCharacterInUI, which matches by
			// InstanceID.
			if (m_aoCharactersInUI[i].Character == _oCharacter)
            {
				return true;
            }
        }
		return false;
    }

	public void destroyCharacter()
    {

    }

	public void destroyCharacterInUI(PartyCharacterData _oCharacter)
    {
		for (int i = 0; i < m_aoCharactersInUI.Count; ++i)
        {
			CharacterInUI oCharacter = m_aoCharactersInUI[i];
			if (oCharacter.Character == _oCharacter)
            {
				Utils.destroy(oCharacter.gameObject);
				m_aoCharactersInUI.RemoveAt(i);
				// Stops at the first match, because RemoveAt would shift the remaining indices.
				break;
            }
        }

		// Only followers need the extra step of moving their leader's visual back.
		if(!_oCharacter.isFollower())
        {
			return;
        }

		string sInstanceIdToRemove = _oCharacter.InstanceID;
		CharacterInUI oParentCharacterInUI = null;
		for(int i = 0; i < m_aoCharactersInUI.Count; ++i)
        {
			CharacterInUI oMainCharacterInUI = m_aoCharactersInUI[i];
			if(oMainCharacterInUI.Character.hasFollowers())
            {
				string sInstanceIdCharacterInUI = "";
				// After this loop, the variable holds the matching ID if break was reached, or the
				// last follower's ID otherwise; the check below tells the two apart.
				for (int j = 0; j < oMainCharacterInUI.Character.m_aoSavedFollowers.Count; ++j)
                {
					sInstanceIdCharacterInUI = oMainCharacterInUI.Character.m_aoSavedFollowers[j].InstanceID;
					if(sInstanceIdCharacterInUI == sInstanceIdToRemove)
                    {
						break;
                    }
                }
				if(sInstanceIdCharacterInUI == sInstanceIdToRemove)
                {
					oParentCharacterInUI = oMainCharacterInUI;
					break;
				}
			}
        }

		if (oParentCharacterInUI != null && oParentCharacterInUI.transform != null)
		{
			// The leader's visual goes back to the plain adventurer anchor with a reset local
			// transform.
			oParentCharacterInUI.transform.SetParent(this.m_oAdventurerPosition);
			oParentCharacterInUI.transform.localPosition = Vector3.zero;
			oParentCharacterInUI.transform.localRotation = Quaternion.identity;
			oParentCharacterInUI.transform.localScale = Vector3.one;
		}
	}

	//-------------------------------------/
	//-------------------------------------/
	//-------------------------------------/
	public void select(GameEntity _oActor, bool _bForce = false)
    {
		// Selecting the current entity again without _bForce only refreshes the panels; any other
		// choice first unselects the previous entity.
		if(!Utils.isNull(m_oSelectedGameEntity))
        {
			if (m_oSelectedGameEntity == _oActor && !_bForce)
            {
				this.updateComponent();
				return;
            }
			else
            {
				this.unselect();
            }
        }

		m_oSelectedGameEntity = _oActor;

		CharacterInUI oCharacterInUI = this.getSelectedCharacterInUI();
		if (oCharacterInUI != null)
        {
			oCharacterInUI.gameObject.SetActive(true);
        }

		// Leaders also show their follower's visual.
		if(m_oSelectedGameEntity.m_oCharacter.hasFollowers())
        {
			this.getFollowerUI(m_oSelectedGameEntity).gameObject.SetActive(true);
		}

		// Exactly one anchor layout is active: crystal alone, leader and follower together, or
		// adventurer alone.
		if (m_oSelectedGameEntity.isCrystal())
        {
			this.m_oCrystalPosition.gameObject.SetActive(true);
			this.m_oAdventurerPosition.gameObject.SetActive(false);
			this.m_oLeaderPosition.gameObject.SetActive(false);
			this.m_oFollowerPosition.gameObject.SetActive(false);
		}
		else if (m_oSelectedGameEntity.m_oCharacter.hasFollowers())
        {
			this.m_oLeaderPosition.gameObject.SetActive(true);
			this.m_oFollowerPosition.gameObject.SetActive(true);
			this.m_oAdventurerPosition.gameObject.SetActive(false);
			this.m_oCrystalPosition.gameObject.SetActive(false);
		}
		else
        {
			this.m_oAdventurerPosition.gameObject.SetActive(true);
			this.m_oLeaderPosition.gameObject.SetActive(false);
			this.m_oFollowerPosition.gameObject.SetActive(false);
			this.m_oCrystalPosition.gameObject.SetActive(false);
		}

        // Not every entity has m_oSelectable; the null-conditional call skips those.
        m_oSelectedGameEntity.m_oSelectable?.setSelected(true);
		this.updateComponent();
    }

	public void updateComponent()
    {
		PartyCharacterData oCharacter = m_oSelectedGameEntity.m_oCharacter;
		bool bIsCrystal = m_oSelectedGameEntity.isCrystal();

		// The crystal and character panels are switched in opposite ways from the same bIsCrystal
		// flag.
		m_oCorruptionBar.SetActive(m_oSelectedGameEntity.canBeBlighted());
		m_oLifeBar.SetActive(!bIsCrystal);
		m_oCharacterInfobox.SetActive(!bIsCrystal);
		m_oCrystalInfobox.SetActive(bIsCrystal);
		m_oLifeCrystalBar.SetActive(bIsCrystal);

		if (bIsCrystal)
        {
			m_oNameCrystal.text = Utils.getTranslation("name_crystal", "UI", false);
			// The crystal slider uses current/max life from combat, e.g. 30/60 gives 0.5.
			m_oSliderLifeCrystal.value = m_oSelectedGameEntity.m_oCombat.m_fCurrentLife / m_oSelectedGameEntity.m_oCombat.m_fMaxLife;
			m_oLifeTextCrystal.text = m_oSelectedGameEntity.m_oCombat.m_fCurrentLife.ToString();
        }
		else
        {
			// Other characters use the stored life percentage; with max life 80 and 0.5 the text
			// shows the value Utils.customRound returns for 40.
			m_oSliderLife.value = oCharacter.m_fPercentageLife;
			m_oLifeText.text = Utils.customRound(m_oSelectedGameEntity.m_oCombat.m_fMaxLife * oCharacter.m_fPercentageLife, 0.495f).ToString();
			// Blight is divided by 100, so a blight of 50 fills half the slider.
			m_oSliderCorruption.value = oCharacter.m_fBlight / 100.0f;
			m_oCorruptedText.text = oCharacter.getCorruptionText();
			m_oName.text = oCharacter.getName();
			m_oClass.text = GameUtils.translatedText(oCharacter.EntityPrefab.m_oHero.m_eAdventurerClass);
        }

		m_oFollowerInfo.SetActive(oCharacter.hasFollowers());
		m_oFollowerBar.SetActive(oCharacter.hasFollowers());

		if (!Utils.isNullOrEmpty(oCharacter.m_aoSavedFollowers))
        {
			// Only the first saved follower is shown, paired with the first follower entity by the
			// same index 0.
			PartyCharacterData oFollower = oCharacter.m_aoSavedFollowers[0];
			GameEntity oFollowerEntity = m_oSelectedGameEntity.m_aoCurrentFollowersAdded[0];
			m_oFollowerLife.text = (oFollowerEntity.m_oCombat.m_fMaxLife * oFollower.m_fPercentageLife).ToString();
			m_oFollowerSliderLife.value = oFollower.m_fPercentageLife;
        }
	}

	public void unselect()
    {
		CharacterInUI oCharacterInUI = this.getSelectedCharacterInUI();
		// If no visual matches, the method returns before clearing m_oSelectedGameEntity.
		if(Utils.isNull(oCharacterInUI))
        {
			return;
        }

		oCharacterInUI.gameObject.SetActive(false);
		m_oSelectedGameEntity.m_oSelectable?.setSelected(false);

		if (m_oSelectedGameEntity.m_oCharacter.hasFollowers())
		{
			CharacterInUI oFollowerCharacterInUI = this.getFollowerUI(m_oSelectedGameEntity);
			if(oFollowerCharacterInUI != null)
            {
				oFollowerCharacterInUI.gameObject.SetActive(false);
				m_oSelectedGameEntity.m_oSelectable?.setSelected(false);
			}
		}

		m_oSelectedGameEntity = null;
    }

	/// <summary>
	/// Matches by InstanceID and returns the first visual found, or null.
	/// </summary>
	private CharacterInUI getCharacterInUI(PartyCharacterData _oCharacter)
    {
		string sInstanceId = _oCharacter.InstanceID;
		foreach (CharacterInUI oCharacterInUI in m_aoCharactersInUI)
		{
			if (oCharacterInUI.Character.InstanceID == sInstanceId)
			{
				return oCharacterInUI;
			}
		}
		return null;
	}

	/// <summary>
	/// Checks the followers in saved order and returns the first one that has a visual, matched
	/// through the visual's Entity InstanceID.
	/// </summary>
	private CharacterInUI getFollowerUI(GameEntity _oEntity)
	{
		for(int i = 0; i < _oEntity.m_oCharacter.m_aoSavedFollowers.Count; ++i)
        {
			string sInstanceId = _oEntity.m_oCharacter.m_aoSavedFollowers[i].InstanceID;
			foreach (CharacterInUI oCharacterInUI in m_aoCharactersInUI)
			{
				if (oCharacterInUI.Entity.InstanceID == sInstanceId)
				{
					return oCharacterInUI;
				}
			}
		}
		return null;
	}

	private CharacterInUI getSelectedCharacterInUI()
    {
		for (int i = 0; i < m_aoCharactersInUI.Count; ++i)
        {
			CharacterInUI oMainCharacterInUI = m_aoCharactersInUI[i];
			// Matches through each visual's Entity character InstanceID, so m_oSelectedGameEntity
			// must be set.
			if (m_oSelectedGameEntity.m_oCharacter.InstanceID == oMainCharacterInUI.Entity.m_oCharacter.InstanceID)
			{
				return oMainCharacterInUI;
			}
        }
		return null;
    }
}
