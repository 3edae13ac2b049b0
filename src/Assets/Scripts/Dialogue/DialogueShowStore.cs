/*
 * Opens the referenced store when activated and drives its update from this behavior, finishing
 * once the store's component is no longer active and enabled.
 */
using UnityEngine;

public class DialogueShowStore : Behavior {
	
	//-------------------------------------------------------------------
	// Members
	//-------------------------------------------------------------------
	public Store m_oStore = null;

	public float m_fDiscount = 0f;

	//-------------------------------------------------------------------
	// Behavior
	//-------------------------------------------------------------------
	public override void activate()
	{
		base.activate();
		m_oStore.activate();
		m_oStore.startStore(getDiscount());
	}
	//-------------------------------------------------------------------
	public override void update()
	{
		base.update();

		m_oStore.update();

		if(!m_oStore.isActiveAndEnabled){
			m_bFinished = true;
		}
	}

	//-------------------------------------------------------------------
	private float getDiscount() {
		// Adds the global store discount modifier to the local value: 10 here plus 15 from
		// modifiers starts the store with 25.
		return m_fDiscount + SceneSingleton<GameCommon>.Instance.getTotalModifierValue(eModifierStat.StoreDiscount100);
	}
}
