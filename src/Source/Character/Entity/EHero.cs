/*
 * Holds a hero's starting gear, class, portraits and blight, and keeps status effects in step with
 * the character's hunger, illness and blight. Each check method clears the related statuses and
 * adds back the one that matches the current state, so repeated calls do not stack. equipItem
 * swaps one slot's effects and visuals, and setEquippedItemsFromCharacter applies it to three
 * slots. addBlight reduces gains by resistance, then either previews the change or commits it
 * through setBlight.
 */
using UnityEngine;

public class EHero : EComponent
{
	public Equipment m_oInitialWeapon;
	public Equipment m_oInitialRobes;
	public Equipment m_oInitialArtifact;

	public eAdventurerClass m_eAdventurerClass;

	/// <summary>
	/// Blight on a 0 to 100 scale, kept in range by setBlight; reaching 100 triggers the
	/// OnBlight100 event skill.
	/// </summary>
	[HideInInspector]
	public float               m_fBlight;

	public Sprite m_oPrimaryPortraitSprite;
	public Sprite m_oSecondaryPortraitSprite;

	public override void afterInitialized()
	{
		base.afterInitialized();

		showBlightUI(false);
	}

    #region METHODS ITEM
    public void checkHungryStatus(bool _bShowFXs = false)
    {
        // Without character data there is no hunger state to read, so the existing statuses stay
        // untouched.
        if (GameEntity.m_oCharacter == null)
        {
            return;
        }

        // remove all first
        GameEntity.m_oModifiers.deleteStatus(eStatus.Hungry);
        GameEntity.m_oModifiers.deleteStatus(eStatus.Starving);

        // add
        if (GameEntity.m_oCharacter.m_eStatusHunger == eStatusHunger.HUNGRY)
        {
            GameEntity.m_oModifiers.addStatus(new ImpassStatus(eStatus.Hungry));
        }
        else if (GameEntity.m_oCharacter.m_eStatusHunger == eStatusHunger.STARVING)
        {
            GameEntity.m_oModifiers.addStatus(new ImpassStatus(eStatus.Starving));
        }
    }

    public void checkIllnessStatus(bool _bShowFXs = false)
    {
        if (GameEntity.m_oCharacter == null)
        {
            return;
        }

        // remove all first
        GameEntity.m_oModifiers.deleteStatus(eStatus.Delirium);
        GameEntity.m_oModifiers.deleteStatus(eStatus.Ill);
        GameEntity.m_oModifiers.deleteStatus(eStatus.Sick);

        // add
        if (GameEntity.m_oCharacter.m_eStatusIllness == eStatusIllness.SICK)
        {
            GameEntity.m_oModifiers.addStatus(new ImpassStatus(eStatus.Sick));
        }
        else if (GameEntity.m_oCharacter.m_eStatusIllness == eStatusIllness.ILL)
        {
            GameEntity.m_oModifiers.addStatus(new ImpassStatus(eStatus.Ill));
        }
        else if (GameEntity.m_oCharacter.m_eStatusIllness == eStatusIllness.DELIRIUM)
        {
            GameEntity.m_oModifiers.addStatus(new ImpassStatus(eStatus.Delirium));
        }
    }

    public void setEquippedItemsFromCharacter(bool _bTryMergeSprites = false)
    {
        // Slot order matters: only the last entry, the artifact, passes true for
        // _bCheckItemsStuff, so the modifiers UI and max life are recalculated once, after all
        // three slots.
        emItem[] aItems = new emItem[] { emItem.Weapon, emItem.Robes, emItem.Artifact };

        for (int i = 0; i < aItems.Length; i++)
        {
            emItem iType = aItems[i];
            ItemData oData = GameEntity.m_oCharacter.getEquipedItemInstance(iType);
            Item oItem = oData == null ? null : oData.Item;
            // An empty slot passes a null item, which equipItem treats as unequipping: the slot's
            // effects are removed and nothing is added.
            string sInstanceID = oData == null ? "" : oData.InstanceID;

            equipItem(iType, oItem, i + 1 == aItems.Length, sInstanceID, false);
        }

        if (_bTryMergeSprites)
        {
            // Sprites are merged once here rather than per slot, since each equipItem call above
            // passes false.
            this.GameEntity.m_oVisual.m_oAvatar.updateVisuals(_bTryMergeSprites);
        }
    }

    public void equipItem(emItem _iType, Item _oItem, bool _bCheckItemsStuff, string _sInstanceID, bool _bTryMergeSprites = true)
    {
        if (_oItem != null && !GameUtils.isInPreGameScenes())
        {
            DataManager.SaveDataRun.addEquippedItem(_oItem);
        }
        
        // remove
        GameEntity.removeEquippedItemEffects(_iType);

        // add
        if (_oItem != null)
        {
            // The slot's previous effects were removed just above, so re-equipping the same item
            // does not double its effects.
            GameEntity.addItemEffectsAndVisual(_iType, _oItem, _sInstanceID, _bTryMergeSprites);
        }

        if (_bCheckItemsStuff)
        {
            GameEntity.m_oModifiers.updateModifiersUI();
            GameEntity.m_oCombat?.reCalculateMaxLife();
        }
        
        // refresh visuals
        this.GameEntity.m_oVisual.GameEntity.m_oVisual.updateFacing();
        // Facing and renderers are refreshed after every slot change, even when sprites are not
        // merged.
        this.GameEntity.m_oVisual.updateAvatarRenderers();

        // save data for char select
        GameEntity.m_oCharacter.m_oAvatarSaveData = GameEntity.m_oVisual.m_oAvatar.m_oLastVisualSaveData;
    }
    #endregion METHODS ITEM


    #region METHODS BLIGHT
    /// <summary>
    /// Turns a raw gain into what is left after resistance. Flat BlightResistance, with negatives
    /// treated as 0, is subtracted first, then a share set by BlightResistance100 is removed. For
    /// example, raw 20 with flat 5 and 0.4 gives (20-5)*0.6 = 9, while raw 4 with flat 5 gives 0.
    /// </summary>
    private float adjustBlightGain(float rawValue)
    {

        if (rawValue <= 0f)
            return 0f;

        // 1) Flat blight resistance
        float resFlat = GameEntity.m_oModifiers.getEffectValue(eModifierStat.BlightResistance);
        if (resFlat < 0f)
            resFlat = 0f;

        // 2) Percentage blight resistance, clamped to a 0-1 fraction
        float resPct100 = GameEntity.m_oModifiers.getEffectValue(eModifierStat.BlightResistance100);

        // The percentage stat is read as a fraction: 0.25 removes a quarter, and anything at or
        // above 1 blocks the gain entirely.
        resPct100 = Mathf.Clamp01(resPct100);

        // First apply flat resistance
        float valueAfterFlat = rawValue - resFlat;
        if (valueAfterFlat <= 0f)
            return 0f;

        // If 100% or more resistance, then no blight at all
        if (resPct100 >= 1f)
            return 0f;

        // 3) Apply percentage resistance
        float finalValue = valueAfterFlat * (1f - resPct100);

        return finalValue;
    }

    public void addBlight(float _fValue, bool _bPreview = false)
    {
		if (!GameEntity.canBeBlighted())
		{
			return;
		}

        // apply BlightResistance first before rounding
        bool bIncreasing = _fValue > 0;
        if (bIncreasing)
        {
            // Only gains go through resistance; losses pass through unchanged.
            _fValue = adjustBlightGain(_fValue);
        }
        // Rounding comes after resistance, so the reductions act on the unrounded amount.
        _fValue = Utils.customRoundInt(_fValue);


        // adjust blight
        if (_bPreview)
        {
            // Preview leaves m_fBlight unchanged: AIManager receives the amount, and statuses are
            // checked against current blight plus the change, with the preview flag set.
            SceneSingleton<AIManager>.Instance.takeBlight(GameEntity, _fValue);
            // Reaching 100 previews the OnBlight100 skill instead of a status change; unlike
            // setBlight, this sum is not clamped.
            if (m_fBlight + _fValue >= 100f)
            {
                GameEntity.m_oSkills.calculateOrPreviewEventSkill(eOnEventSkillType.OnBlight100);
            }
            else
            {
                checkBlightStatus(_fValue, true);
            }
        }
        else
        {
            // setBlight clamps the result, so a loss never drops blight below 0 and a gain never
            // lifts it above 100.
            setBlight(m_fBlight + _fValue);

            // The Blighted status effect plays only for a positive gain that survived resistance.
            if (bIncreasing && _fValue > 0)
            {
                SceneSingleton<DamageManager>.Instance.doStatus(GameEntity, _fValue, eStatus.Blighted);
            }            

            // Fires whenever a change leaves blight at 100, including a zero gain while blight is
            // already at 100.
            if (m_fBlight >= 100)
            {
                GameEntity.m_oSkills.checkOnEventSkill(eOnEventSkillType.OnBlight100);
            }
        }
    }

    public void setBlight(float _fValue)
    {
        m_fBlight = Mathf.Clamp(_fValue, 0, 100);
        checkBlightStatus();
        updateBlightBar();
    }

    /// <summary>
    /// Checks current blight plus _iExtraBlight against the CommonStats thresholds from highest to
    /// lowest to pick a single status. It removes every other blight status, and adds the chosen
    /// one only if it is missing. For example, with thresholds of 30, 60 and 90, a value of 65
    /// gives Deranged and removes Tainted or Fractured.
    /// </summary>
    public void checkBlightStatus(float _iExtraBlight = 0f, bool _bPreview = false)
    {
        float fBlightToCheck = m_fBlight + _iExtraBlight;

        // always sore from most to less severe
        eStatus? eStatusBlight = null;
        if (fBlightToCheck >= SceneSingleton<CommonStats>.Instance.MinToStatusInsane)
        {
            eStatusBlight = eStatus.Fractured;
        }
        else if (fBlightToCheck >= SceneSingleton<CommonStats>.Instance.MinToStatusMad)
        {
            eStatusBlight = eStatus.Deranged;
        }
        else if (fBlightToCheck >= SceneSingleton<CommonStats>.Instance.MinToStatusTainted)
        {
            eStatusBlight = eStatus.Tainted;
        }


        // remove existing status if not needed
        bool bHasTainted = GameEntity.m_oModifiers.hasStatus(eStatus.Tainted);
        bool bHasDeranged = GameEntity.m_oModifiers.hasStatus(eStatus.Deranged);
        bool bHasFractured = GameEntity.m_oModifiers.hasStatus(eStatus.Fractured);
        if (eStatusBlight == null)
        {
            if (bHasTainted)
            {
                GameEntity.m_oModifiers.deleteStatus(eStatus.Tainted, _bPreview);
            }
            if (bHasDeranged)
            {
                GameEntity.m_oModifiers.deleteStatus(eStatus.Deranged, _bPreview);
            }
            if (bHasFractured)
            {
                GameEntity.m_oModifiers.deleteStatus(eStatus.Fractured, _bPreview);
            }
            return;
        }
        else
        {
            if (eStatusBlight != eStatus.Tainted && bHasTainted)
            {
                GameEntity.m_oModifiers.deleteStatus(eStatus.Tainted, _bPreview);
            }
            if (eStatusBlight != eStatus.Deranged && bHasDeranged)
            {
                GameEntity.m_oModifiers.deleteStatus(eStatus.Deranged, _bPreview);
            }
            if (eStatusBlight != eStatus.Fractured && bHasFractured)
            {
                GameEntity.m_oModifiers.deleteStatus(eStatus.Fractured, _bPreview);
            }
        }


        // add only the most severe one
        bool bAddTainted = eStatusBlight == eStatus.Tainted && !bHasTainted;
        bool bAddMad = eStatusBlight == eStatus.Deranged && !bHasDeranged;
        bool bAddInsane = eStatusBlight == eStatus.Fractured && !bHasFractured;
        if (bAddTainted || bAddMad || bAddInsane)
        {
            GameEntity.m_oModifiers.addStatus(new ImpassStatus((eStatusBlight ?? default(eStatus))), _bPreview);
        }
    }

    public void showBlightUI(bool _bValue)
    {
        GameEntityUI.m_oBlightBar.SetActive(_bValue);

        // reset
        GameEntityUI.m_oBlightNumber.gameObject.SetActive(false);
    }

    public void updateBlightBar()
    {
        // The slider runs from 0 to 1, so a blight of 45 becomes 0.45.
        GameEntityUI.m_oBlightSlider.value = m_fBlight * 0.01f;

        // update texts
        GameEntityUI.m_oBlightNumber.text = Mathf.RoundToInt(m_fBlight).ToString();
    }
    #endregion METHODS BLIGHT

    public Sprite getPortraitImage(PartyCharacterData _oChar)
    {
        // Characters from the initial party get the primary portrait; null data or any other
        // character gets the secondary one.
        if (_oChar != null && _oChar.m_bIsFromInitialParty == true)
        {
            return m_oPrimaryPortraitSprite;
        }
        else
        {
            return m_oSecondaryPortraitSprite;
        }
    }
}
