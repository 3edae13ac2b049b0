/*
 * Hub state showing details for the entity selected in the parent HubScreenState: skills, name and
 * visual, plus companion visuals for leaders. Close or UICancel returns to m_oStateToGoBackTo.
 */
using UnityEngine;
using TMPro;

public class CharacterHUBInfoState : State
{
	[SerializeField] private State m_oStateToGoBackTo = null;
	[SerializeField] private CharacterSkillDisplayComponent m_oSkillDisplayComponent = null;
	[SerializeField] private CursorTarget m_oCloseButton = null;
	[SerializeField] private TextMeshProUGUI m_oName = null;
	[SerializeField] private CharacterInstantiatePositionData[] m_oPositionData = null;
	[SerializeField] private CharacterInUI m_oCharacterInUIAdventurer = null;
	[SerializeField] private CharacterInUI m_oCharacterInUICompanion = null;

	//-----------------------------------------------------
	private HubScreenState m_oXanderTower;

	//-----------------------------------------------------
	//-----------------------------------------------------
	//-----------------------------------------------------
	//-----------------------------------------------------
	//-----------------------------------------------------
	//-----------------------------------------------------
	public override void Awake()
    {
		base.Awake();
		// Cached once here; activate reads SelectedEntity from it, so this state must sit below a
		// HubScreenState.
		this.m_oXanderTower = GetComponentInParent<HubScreenState>();
    }

	public override void activate(bool _bActivateChildren = true)
    {
		base.activate(_bActivateChildren);

		GameEntity oEntity = this.m_oXanderTower.SelectedEntity;
		this.m_oSkillDisplayComponent.showSkills(oEntity);
		this.m_oName.text = oEntity.getName();

		// The entity visual is placed at the position entry that matches its ID.
		CharacterInstantiatePositionData oPositionData = this.getPositionData(oEntity);
		this.m_oCharacterInUIAdventurer.createVisualEntity(oEntity.m_oCharacter);
		this.m_oCharacterInUIAdventurer.transform.position = oPositionData.Position;

		bool bIsLeader = oEntity.isLeader();
		// The companion visual is shown only for leaders.
		this.m_oCharacterInUICompanion.gameObject.SetActive(bIsLeader);

		if (bIsLeader)
		{
			for (int i = 0; i < oEntity.m_aoCurrentFollowersAdded.Count; ++i)
			{
				// The same companion visual is rebuilt on each pass, so after the loop it shows
				// the last follower at that follower's position. CompanionPositions needs at least
				// as many entries as there are followers.
				this.m_oCharacterInUICompanion.createVisualEntity(oEntity.m_aoCurrentFollowersAdded[i].m_oCharacter);
				this.m_oCharacterInUICompanion.transform.position = oPositionData.CompanionPositions[i].position;
			}
		}
	}

	public override void update()
    {
        base.update();

        // Either the close button or the UICancel action from any player leaves the state.
        if (SceneSingleton<CursorManager>.Instance.isClicked(m_oCloseButton) ||
            SceneSingleton<RewiredManager>.Instance.GetActionDownAnyPlayer("UICancel"))
        {
            m_oStateToGoBackTo.changeToMe();
        }
    }



	//-----------------------------------------
	private CharacterInstantiatePositionData getPositionData(GameEntity _oEntity)
    {
		for(int i = 0; i < this.m_oPositionData.Length; ++i)
        {
			CharacterInstantiatePositionData oData = this.m_oPositionData[i];
			// Entries without an Entity are skipped.
			if(!Utils.isNull(oData.Entity) && oData.Entity.ID == _oEntity.ID)
            {
				return oData;
            }
        }
		// Falls back to the first entry, so the array must not be empty.
		return this.m_oPositionData[0];
    }
}
