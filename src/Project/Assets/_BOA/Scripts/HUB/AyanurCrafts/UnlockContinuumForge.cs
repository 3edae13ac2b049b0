/*
 * Confirmation popup for buying access to the forge. activate shows it and fills the unlock price
 * into its localized message, refilling the message whenever the localization updates it. update
 * either cancels, or on accept spends the strands, sets the save flag and hides the hub's
 * availability icon before transitioning.
 */
using UnityEngine;

//--------------------------------------------------------------
public class UnlockContinuumForge : Behavior
{
	[Header("Pop Up")]
	[SerializeField] private GameObject m_oPopUp		    = null;
	[SerializeField] private CursorTarget m_oAcceptBuy		= null;
	[SerializeField] private CursorTarget m_oCancelBuy		= null;	
	[SerializeField] private BasicLocalize m_oMessageLocalize	= null;

	[Header("States")]
	[SerializeField] private State m_oTransitionToOnBuy 	= null;
	[SerializeField] private State m_oTransitionToOnCancel 	= null;
	    
	//--------------------------------------------------------------
	private HubScreenState m_oHub = null;

	//--------------------------------------------------------------
	public override void	activate()
	{
		base.activate();

		// Shows the popup each time the state activates; deactivate hides it again.
		GameUtils.setActive(m_oPopUp.gameObject, true, true, false);
		if(m_oHub == null)
		{
			// The hub state is looked up once and then kept for later activations.
			m_oHub	= SceneSingleton<GameCommon>.Instance.getHubScreenState();
		}

		updateText();
		// Added on each activate and removed on deactivate, so only one subscription is live while
		// the popup is open.
		m_oMessageLocalize.m_oOnUpdateText.AddListener(updateText);
	}

    //--------------------------------------------------------------
	private void OnDestroy()
	{
		// Also removed on destroy, in case the object is destroyed while the state is still
		// active.
		m_oMessageLocalize.m_oOnUpdateText.RemoveListener(updateText);
	}

	//--------------------------------------------------------------
    public override void update()
	{
		base.update();

		if (m_oCancelBuy.isClickedThisFrame())
		{
			m_oTransitionToOnCancel.changeToMe();
		}
		else if (m_oAcceptBuy.isClickedThisFrame())
		{
			// The price is read again at click time and checked against the strands currently
			// held; a shortfall only shows the popup message.
			int iUnlockPrice = SceneSingleton<GameCommon>.Instance.getAyanurCraftsUnlockPrice();
			if (DataManager.SaveDataProgression.getStrandsOfTime() >= iUnlockPrice)
			{
				DataManager.SaveDataProgression.m_bHasAyanurCraftsBeenBought = true;
				DataManager.SaveDataProgression.m_iStrandsOfTime -= iUnlockPrice;
				SceneSingleton<ManagementUI>.Instance.updateTexts();
				SceneSingleton<ManagementUI>.Instance.m_oStrandsOfTime.animate(-iUnlockPrice);

				// The hub's "available to buy" icon is hidden once the forge has been bought.
				GameUtils.setActive(m_oHub.getAyanurCraftsAvailableToBuyIcon(), false, true);
				m_oTransitionToOnBuy.changeToMe();
			}
			else
			{
				PopUpManager.instantiatePopUpMessage(Utils.getTranslation("cantBuyMessage", "forge"));
			}
		}
	}

	//--------------------------------------------------------------
	public override void deactivate()
	{
		base.deactivate();

		m_oMessageLocalize.m_oOnUpdateText.RemoveListener(updateText);
		GameUtils.setActive(m_oPopUp.gameObject, false, true);
	}
	
	//--------------------------------------------------------------	
	public void updateText()
	{
		// The localized text is fetched again and its tag replaced with the current unlock price,
		// so a language change keeps the number.
		string localize = m_oMessageLocalize.getText();
		string tag = SceneSingleton<GameCommon>.Instance.getAyanurCraftsUnlockPrice().ToString();
		GameUtils.substituteTag(ref localize, new[] {tag});
		m_oMessageLocalize.setText(localize);
	}
}
