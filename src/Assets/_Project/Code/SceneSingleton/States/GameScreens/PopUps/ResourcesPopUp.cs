/*
 * Displays one resource's count and animates changes to it. animate plays the ManagementUI
 * positive or negative animation and spawns a floating number just below the widget. Only gains
 * also play the resource sound, and zero does nothing. The count is stored only in the text, so
 * getQuantity parses it back. getItem maps the resource kind to the matching LootManager item. The
 * Animator is fetched lazily, so any method can be the first one called.
 */
using UnityEngine;
using TMPro;

public class ResourcesPopUp : MonoBehaviour
{
	public emItem m_oResource;

	public TMP_Text m_oText;

	private Animator m_oAnimator;

	void Awake()
	{
		// With this setting the Animator keeps its current state, such as a blink, when the object
		// is disabled and enabled again.
		getAnimator().keepAnimatorStateOnDisable = true;
	}

	public void animate(int _iCount)
	{
		if(_iCount > 0)
		{
			Utils.play(getAnimator(), SceneSingleton<ManagementUI>.Instance.m_sResourcesAnimPositive);
			NumbersUI oSingleResourceNumberParticle = Instantiate(SceneSingleton<ManagementUI>.Instance.m_oResourcesPositive, transform.position - Vector3.up * 0.5f, Quaternion.identity, transform).GetComponent<NumbersUI>();
			// Gains get an explicit "+" prefix, so 5 shows as "+5".
			oSingleResourceNumberParticle.setNumbers("+" + _iCount, "");
			oSingleResourceNumberParticle.start();

			SceneSingleton<SoundManager>.Instance.playAddingResource(m_oResource);
		}
		else if(_iCount < 0)
		{
			Utils.play(getAnimator(), SceneSingleton<ManagementUI>.Instance.m_sResourcesAnimNegative);
			NumbersUI oSingleResourceNumberParticle = Instantiate(SceneSingleton<ManagementUI>.Instance.m_oResourcesNegative, transform.position - Vector3.up * 0.5f, Quaternion.identity, transform).GetComponent<NumbersUI>();
			// Losses already carry the minus sign from ToString, so -3 shows as "-3".
			oSingleResourceNumberParticle.setNumbers(_iCount.ToString(), "");
			oSingleResourceNumberParticle.start();
		}
	}

	public void animateBlink(bool _bBlinkOrNot)
	{
		if(_bBlinkOrNot)
		{
			// The blink is played with the extra true argument. Turning it off returns to the
			// "default" state.
			Utils.play(getAnimator(), "blink", true);
		}
		else
		{
			Utils.play(getAnimator(), "default");
		}
	}

	private Animator getAnimator()
	{
		// Looked up once and then cached. The lookup also runs again after the cached component is
		// destroyed, because Unity reports a destroyed object as null.
		if(m_oAnimator == null)
		{
			m_oAnimator = GetComponent<Animator>();
		}

		return m_oAnimator;
	}

	public void setQuantity(int _iQ)
	{
		m_oText.text = _iQ.ToString();
	}

	public int getQuantity()
	{
		// Empty text reads as 0. Any other text must be a plain integer like the ones setQuantity
		// writes, or int.Parse throws.
		if (!Utils.isNullOrEmpty(m_oText.text))
			return int.Parse(m_oText.text);
		
		return 0;
	}

	public Item getItem()
	{
		switch(m_oResource)
		{
			case emItem.Gold:
				return SceneSingleton<LootManager>.Instance.m_oGoldItem;

			case emItem.Food:
				return SceneSingleton<LootManager>.Instance.m_oFoodItem;

			case emItem.Booze:
				return SceneSingleton<LootManager>.Instance.m_oBoozeItem;

			case emItem.Wood:
				return SceneSingleton<LootManager>.Instance.m_oWoodItem;

			case emItem.Herbs:
				return SceneSingleton<LootManager>.Instance.m_oHerbsItem;

			case emItem.Scrap:
				return SceneSingleton<LootManager>.Instance.m_oScrapItem;

			case emItem.EarthglassPieces:
				return SceneSingleton<LootManager>.Instance.m_oEarthglassPiecesItem;
			
			case emItem.StrandsOfTime:
				return SceneSingleton<LootManager>.Instance.m_oStrandsOfTime;

			// Resource kinds without a case return null, so callers must handle a missing item.
			default:
				return null;
		}
	}
}
