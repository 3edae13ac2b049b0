/*
 * Store card for recruiting an adventurer: builds a character preview with its animator off before
 * the base card setup, and adds a triumph bark on purchase.
 */
using UnityEngine;
using TMPro;

public class StoreRecruitmentVisual : StoreItemVisual
{
		
	[Header("Recruitment")]
	[SerializeField] CharacterInUI m_oCharacterInUI;

	public override void initialize(Item _oItem, int _iQuantity = 1)
	{		
		Adventurer oAd = _oItem as Adventurer;
		if(oAd == null)
		{
			oAd = (_oItem as UnlockedNotInPartyAdventurerItem).getAdventurer();
			// The unwrapped adventurer, not the wrapper, is what the card and its base setup work
			// with.
			m_oItem = oAd;
		}
		PartyCharacterData oPCD = oAd.createGameCharacter();
		m_oCharacterInUI.createVisualEntity(oPCD, true);
		m_oCharacterInUI.Entity.m_oVisual.enableAnimator(false);

		base.initialize(oAd, _iQuantity);		
	}

	public override void onBuy()
	{
		base.onBuy();
		SceneSingleton<SoundManager>.Instance.playBarkSound("triumph",m_oCharacterInUI.Entity);
	}
}
