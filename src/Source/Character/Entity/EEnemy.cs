/*
 * Gives an enemy entity at most one demonic or blight status, chosen from its flags, and equips
 * its serialized starting weapon and robes. Calling setVariant before setBlight makes setBlight
 * read the variant flags instead of the base ones. Equipping clears the slot's old effects, adds
 * the new item, then refreshes modifiers, max life and visuals.
 */
using UnityEngine;

public class EEnemy : EComponent
{
	public bool                 m_bVariant;
	public eDemonicStatus        m_eVariantEntityDemonicStatus;
	public eDemonicStatus        m_eEntityDemonicStatus;

	public bool m_bAlwaysGetInterruptionOnFirstTurn = false;

	// initial items
	[SerializeField]
	private Equipment m_oInitialWeapon;
	[SerializeField]
	private Equipment m_oInitialRobes;
	[SerializeField]
	private Equipment m_oInitialArtifact;

	/// <summary>
	/// Flags are tested in priority order, so an entity with both DEMONIC and BLIGHTED gets only
	/// the demonic status; the variant branch has no TAINTED case.
	/// </summary>
	public void setBlight()
	{
		ImpassStatus oStatus = null;
		
		if (m_bVariant)
		{
			if (m_eVariantEntityDemonicStatus.HasFlag(eDemonicStatus.DEMONIC))
			{
				oStatus = GameEntity.m_oModifiers.addStatus(new ImpassStatus(eStatus.DemonicVariant));
			}
			else if (m_eVariantEntityDemonicStatus.HasFlag(eDemonicStatus.BLIGHTED))
			{
				oStatus = GameEntity.m_oModifiers.addStatus(new ImpassStatus(eStatus.BlightedVariant));
			}
		}
		else
		{
			if (m_eEntityDemonicStatus.HasFlag(eDemonicStatus.DEMONIC))
			{
				oStatus = GameEntity.m_oModifiers.addStatus(new ImpassStatus(eStatus.Demonic));
			}
			else if (m_eEntityDemonicStatus.HasFlag(eDemonicStatus.BLIGHTED))
			{
				oStatus = GameEntity.m_oModifiers.addStatus(new ImpassStatus(eStatus.Blighted));
			}
			else if (m_eEntityDemonicStatus.HasFlag(eDemonicStatus.TAINTED))
			{
				oStatus = GameEntity.m_oModifiers.addStatus(new ImpassStatus(eStatus.TaintedVariant));
			}
		}

		// When no flag matched, nothing was added; otherwise the status is also recorded as an
		// initial modifier.
		if (oStatus != null)
		{
			GameEntity.m_oModifiers.m_aoInitialModifiers.Add(oStatus);
		}
	}

	public void setVariant(eDemonicStatus _eDemonicStatus)
	{
		m_bVariant = true;
		m_eVariantEntityDemonicStatus = _eDemonicStatus;
	}

    /// <summary>
    /// A null slot is skipped, so its current equipment effects stay untouched.
    /// </summary>
    public void equipBasicItemsNonHero()
    {
        if (m_oInitialWeapon != null)
        {
            equipItemNonHero(emItem.Weapon, m_oInitialWeapon);
        }
        if (m_oInitialRobes != null)
        {
            equipItemNonHero(emItem.Robes, m_oInitialRobes);
        }
    }

    private void equipItemNonHero(emItem _iType, Item _oItem)
    {
        GameEntity.removeEquippedItemEffects(_iType);

		if (_oItem != null)
        {
            GameEntity.addItemEffectsAndVisual(_iType, _oItem, "", true);
        }

        // These refreshes follow the effect change so max life and the UI reflect the new item.
        GameEntity.m_oModifiers.updateModifiersUI();
        GameEntity.m_oCombat?.reCalculateMaxLife();

        GameEntity.m_oVisual.GameEntity.m_oVisual.updateFacing();
        GameEntity.m_oVisual.updateAvatarRenderers();
    }

	public eDemonicStatus getVariant()
	{
		return m_eVariantEntityDemonicStatus;
	}
}
