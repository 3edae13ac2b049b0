/*
 * One purchasable craft card. init sets the price and icon, setupTexts sets the title and
 * description, and update works out the state from the save, the total strands spent and the
 * current strands. The controller reads canBeBought and hasBeenBoughtThisFrame to process clicks.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

//----------------------------------------------------------------
public class ContinuumFogeUIItem : MonoBehaviour
{
	public enum eState
	{
		Bought,
		Available,
		Unavailable,
		Locked
	}

	[SerializeField] private Image				m_oIcon;
	[SerializeField] private TextMeshProUGUI	m_oTitleText;
	[SerializeField] private TextMeshProUGUI	m_oDescriptionText;
	[SerializeField] private TextMeshProUGUI	m_oPriceText;
	[SerializeField] private CursorTarget		m_oBuyButton;
	[SerializeField] private GameObject m_oOnBought;
	[SerializeField] private GameObject m_oOnAvailable;
	[SerializeField] private GameObject m_oOnUpgrade;
	[SerializeField] private GameObject m_oOnUnavailable;
	[SerializeField] private GameObject m_oOnLocked;

	private AyanurCraft m_oCraft	= null;
	private eState m_eState;

	//----------------------------------------------------------------
	public void init(AyanurCraft _oCraft, int _iTotalStrandsOfTimeSpend)
	{
		m_oCraft						= _oCraft;
		m_oPriceText.text				= string.Format("{0} <sprite name=\"strandsSmall\">", m_oCraft.getPrice());
		m_oIcon.sprite					= m_oCraft.getIcon();
		update(_iTotalStrandsOfTimeSpend);
	}

	//----------------------------------------------------------------
	private void OnEnable()
	{
		// setupTexts needs m_oCraft set; the controller calls init before activating the pooled
		// card.
		setupTexts();
	}

	//----------------------------------------------------------------
	public void setupTexts()
	{
		m_oTitleText.text				= m_oCraft.getName() + " " + Utils.toRoman(m_oCraft.getLevel());
		m_oDescriptionText.text			= m_oCraft.getDescription() ?? "";
		
		// The GameObject is renamed to the title, for example a name plus " II" for level 2.
		this.name						= m_oTitleText.text;
	}

	//----------------------------------------------------------------
	public void update(int _iTotalStrandsOfTimeSpend)
	{
		string rCraftID = m_oCraft.ID;
		// Bought with no further upgrade is the final state. The method returns without touching
		// the buy button.
		if (DataManager.SaveDataProgression.m_asAyanurCraftsBought.Contains(rCraftID) && !m_oCraft.hasUpgrade())
		{
			HOCUtils.playHOCEvents(m_oOnBought);
			m_eState = eState.Bought;
			return;
		}

		// Availability depends on total strands spent, not on the strands currently held.
		if (m_oCraft.isUnlocked(_iTotalStrandsOfTimeSpend))
		{
			bool bCanAfford	= DataManager.SaveDataProgression.getStrandsOfTime() >= m_oCraft.getPrice();

			// Crafts without a previous tier play the available events; later tiers play the
			// upgrade events.
			if (!m_oCraft.hasPrevious())
			{
				HOCUtils.playHOCEvents(m_oOnAvailable);
			}
			else
			{
				HOCUtils.playHOCEvents(m_oOnUpgrade);
			}

			// When unlocked but unaffordable, the unavailable events play as well and the state
			// becomes Unavailable.
			if (bCanAfford)
			{
				m_eState = eState.Available;
			}
			else
			{
				HOCUtils.playHOCEvents(m_oOnUnavailable);
				m_eState = eState.Unavailable;
			}

			// The button is enabled even when the craft is unaffordable, so the controller can
			// show its cannot-buy popup.
			m_oBuyButton.enable();
		}
		else
		{
			m_oBuyButton.disable();
			HOCUtils.playHOCEvents(m_oOnLocked);
			m_eState = eState.Locked;
		}
	}

	//----------------------------------------------------------------
	public bool canBeBought()
	{
		// Only Available counts, so the Unavailable, Locked and Bought states all refuse a
		// purchase.
		return m_eState == eState.Available;
	}
	
	//----------------------------------------------------------------
	public bool hasBeenBoughtThisFrame()
	{
		return m_oBuyButton.isClickedThisFrame();
	}
	
	//----------------------------------------------------------------
	public AyanurCraft getCraft()
	{
        return m_oCraft;
	}
}
