/*
 * Drives the price, currency icon, quantity label and feedback event hooks of one store item card.
 * setStoreItem picks the currency sprite and the base or sale price, applyStoreDiscount can then
 * scale m_iPrice in place, and setTextPrice paints the price, coloring it by affordability and by
 * comparison with the item's base price. The text's starting color is captured once, on the first
 * paint, so later repaints can restore it.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class StoreItemVisual : ItemVisual
{	
	[Header("Store")]
	public Image m_oBG;
	public Image	m_oGoldIcon;
	public Sprite	m_oGoldSprite;
	public Sprite	m_oEarthglassPiecesSprite;
	public TMP_Text m_oPrice;
	public GameObject	m_oSaleVisual;
	public TMP_Text	m_oQuantity;

	[System.NonSerialized]
	public int m_iPrice;
	Color m_oInitialColor;
	public GameObject m_oOnBuy;
	public GameObject m_oOnSell;
	public GameObject m_oOnNoMoreItemsSell;
	public GameObject m_oOnNoMoreItemsBuy;
	public GameObject m_oOnFailBuy;
	public GameObject m_oOnEmpty;
	bool m_bInitialColorSet = false;

	public override void initialize(Item _oItem, int _iQuantity = 1)
	{
		base.initialize(_oItem, _iQuantity);
		updateQuantity();
		showNewIcon(false);
	}

	public virtual void onBuy()
	{
		HOCUtils.playHOCEvents(m_oOnBuy);
	}

	public void setStoreItem(bool _bSalePrice)
	{		
		if(m_oItem.m_oPrice.getResource() == emItem.Gold)
		{
			m_oGoldIcon.sprite = m_oGoldSprite;
		}
		else if(m_oItem.m_oPrice.getResource() == emItem.EarthglassPieces)
		{
			m_oGoldIcon.sprite = m_oEarthglassPiecesSprite;
		}

		// Sale mode passes false to setTextPrice, so selling never gets affordability or discount
		// coloring.
		m_iPrice = _bSalePrice ? GameUtils.getSalePrice(m_oItem) : GameUtils.getPrice(m_oItem);
		setTextPrice(!_bSalePrice);
	}

	bool showQuantity()
	{
		if(m_oItem != null)
		{
			if(m_oItem.isResource())
			{
				return true;
			}
			if(m_oItem.isSkill())
			{
				return true;
			}
			if(m_oItem.isSpecial())
			{				
				return true;
			}
		}
		return false;
	}

	public void updateQuantity()
	{
		// A quantity of int.MaxValue hides the label instead of showing a count.
		if(m_iQuantity == int.MaxValue)
		{
			m_oQuantity.gameObject.SetActive(false);
			return;
		}

		if(showQuantity())
		{
			if(m_oQuantity != null)
			{
				m_oQuantity.text = "x "+m_iQuantity.ToString();
			}
		}
		else
		{
			if(m_oQuantity != null)
			{
				m_oQuantity.text = "";				
			}
		}	
	}

	public void applyStoreDiscount(float _fDiscount)
	{
		// E.g. price 10 with discount 0.2 gives 8; price 1 with discount 0.6 rounds 0.4 to 0,
		// which is raised to 1. A discount of 1 or more, or a zero price, keeps the rounded
		// result, so the item can become free.
		int iDiscountedValue = Mathf.RoundToInt(m_iPrice * (1 - _fDiscount));
		if (iDiscountedValue < 1 && m_iPrice != 0 && _fDiscount < 1)
		{
			m_iPrice = 1;
		}
		else
		{
			m_iPrice = iDiscountedValue;
		}
	}

	public void setTextPrice(bool _bToBuy)
	{
		// Must run before any recoloring so the captured color is the unmodified one.
		setInitialColor();
		if(m_iQuantity > 0 && m_oPrice != null)
		{
			if(m_oSaleVisual != null)
			{
				m_oSaleVisual.SetActive(false);
			}

			m_oPrice.text = m_iPrice.ToString();
			if(_bToBuy)
			{
				// Unaffordability wins over the cheaper or dearer colors; the sale badge below
				// still depends only on the price.
				if(!GameCommon.CurrentRun.hasEnoughMaterials(m_oItem.getItemTypePrice(), m_iPrice))
				{
					m_oPrice.color = SceneSingleton<CombatUI>.Instance.m_oNotEnoughGoldColor;
				}
				else if(m_iPrice < GameUtils.getPrice(m_oItem))
				{
					m_oPrice.color = SceneSingleton<CombatUI>.Instance.m_oPositiveColor;
				}
				else if(m_iPrice > GameUtils.getPrice(m_oItem))
				{
					m_oPrice.color = SceneSingleton<CombatUI>.Instance.m_oNegativeColor;
				}
				else
				{
					m_oPrice.color = m_oInitialColor;
				}

				if(m_iPrice < GameUtils.getPrice(m_oItem) && m_oSaleVisual != null)
				{
					m_oSaleVisual.SetActive(true);
				}
			}
			else
			{
				m_oPrice.color = m_oInitialColor;
			}

			GameUtils.refreshLayoutGroupsImmediateAndRecursive(m_oPrice.GetComponent<RectTransform>());

		}
	}

	void setInitialColor()
	{
		if(!m_bInitialColorSet)
		{
			m_bInitialColorSet = true;
			if(m_oPrice != null)
			{
				m_oInitialColor = m_oPrice.color;
			}
		}
	}

}
