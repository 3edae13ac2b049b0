/*
 * Keeps every status, stat effect and on-event skill applied to one game entity, in separate lists
 * by source (runtime, initial, party save, projectile, crystal bound, knowledge and preview), and
 * applies or reverses each one's effect on combat, skills, visuals and UI. addModifier sends each
 * kind to addStatus or addEffect. Those duplicate the template onto the entity, store the copy,
 * then call checkStatus or checkEffect with adding set; deletion runs the same check with adding
 * cleared. In preview mode, adds go to m_aoModifiersPreview and removals are only marked in
 * m_aoModifiersRemovedInPreview, which queries subtract and removeModifiersPreviewComponents
 * clears. Type queries gather modifiers from every source, including equipment and passive skills.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class EModifiers : EComponent
{
	/// <summary>
	/// Moves the modifiers set on the component into m_aoInitialModifiers and empties the runtime
	/// list, so addInitialModifiers can later add and apply them. Without the clear they would sit
	/// in m_aoModifiers without their side effects having run, and would end up in it twice.
	/// </summary>
	public override void initialize()
	{
		base.initialize();
		this.m_aoInitialModifiers.AddRange(this.m_aoModifiers);
		this.m_aoModifiers.Clear();
	}

	public override void afterInitialized()
	{
		base.afterInitialized();
		this.addInitialModifiers();
	}

	/// <summary>
	/// Applies each initial modifier in place: the stored objects themselves, not duplicates, are
	/// initialized against the entity's GameObject and run through their add-side checks. Statuses
	/// also show a damage-manager status popup with their level, and event skills create their
	/// skill with the entity as both source and target. Modifiers of any other type get no side
	/// effect but are still appended.
	/// </summary>
	public void addInitialModifiers()
	{
		for (int i = 0; i < this.m_aoInitialModifiers.Count; i++)
		{
			this.m_aoInitialModifiers[i].initialize(base.GameEntity.gameObject);
			ImpassEffect impassEffect = this.m_aoInitialModifiers[i] as ImpassEffect;
			if (impassEffect != null)
			{
				this.checkEffect(impassEffect, false, true);
			}
			else
			{
				ImpassStatus impassStatus = this.m_aoInitialModifiers[i] as ImpassStatus;
				if (impassStatus != null)
				{
					this.checkStatus(impassStatus, false, true);
					SceneSingleton<DamageManager>.Instance.doStatus(base.GameEntity, 0f, impassStatus.m_eStatus, impassStatus.getLevel(), true);
				}
				else
				{
					ImpassOnEventSkill impassOnEventSkill = this.m_aoInitialModifiers[i] as ImpassOnEventSkill;
					if (impassOnEventSkill != null)
					{
						impassOnEventSkill.createEventSkill(base.GameEntity, base.GameEntity, true, null);
					}
				}
			}
		}
		// Appended after the loop, so during the loop's checks the initial modifiers are not yet
		// visible to this component's queries.
		this.m_aoModifiers.AddRange(this.m_aoInitialModifiers);
	}

	/// <summary>
	/// Rebuilds the entity's modifier state from scratch. The runtime, knowledge and party lists
	/// are deleted, each modifier running its removal side effects. Then the initial,
	/// crystal-rune/bound, saved party and weather modifiers are applied again in that order. Hero
	/// hunger, illness and blight checks and the enemy blight run once the modifiers exist, and APs
	/// are reset last, after every AP-changing effect has been added again.
	/// </summary>
	public void resetModifiers()
	{
		// Deleting m_aoModifiers also removes the initial modifiers, since addInitialModifiers
		// appended them there; the next call applies them again.
		this.deleteModifiers(this.m_aoModifiers);
		this.deleteModifiers(this.m_aoModifiersKnowledge);
		this.deleteModifiers(this.m_aoModifiersParty);
		this.addInitialModifiers();
		base.GameEntity.initializeCrystalRunesAndBounds(null);
		this.addPartyDataModifiers();
		this.setSituationalModifiers();
		base.GameEntity.m_oHero?.checkHungryStatus(false);
		base.GameEntity.m_oHero?.checkIllnessStatus(false);
		base.GameEntity.m_oHero?.checkBlightStatus(0f, false);
		base.GameEntity.m_oEnemy?.setBlight();
		base.GameEntity.m_oCombat.resetAPs();
	}

	/// <summary>
	/// Weather modifiers are only checked when the entity holds a modifiers component reference;
	/// the weather manager receives the entity itself.
	/// </summary>
	private void setSituationalModifiers()
	{
		if (base.GameEntity.m_oModifiers != null)
		{
			SceneSingleton<WeatherManager>.Instance.checkWeather(base.GameEntity);
		}
	}

	/// <summary>
	/// Adds duplicates of the character's saved modifiers into m_aoModifiersParty; entities without
	/// a character component get none.
	/// </summary>
	public void addPartyDataModifiers()
	{
		if (base.GameEntity.m_oCharacter == null)
		{
			return;
		}
		List<ImpassModifier> allSavedModifiers = base.GameEntity.m_oCharacter.getAllSavedModifiers();
		for (int i = 0; i < allSavedModifiers.Count; i++)
		{
			// Effects are added with _bCheck false, so their stat side effects are not applied
			// here, while statuses still go through addStatus and its checks. The new instance's
			// m_iCurrentDuration is then set to the saved entry's, so a saved status with 2 turns
			// left keeps 2.
			ImpassModifier impassModifier = this.addModifier(allSavedModifiers[i], false, true, this.m_aoModifiersParty);
			if (impassModifier != null)
			{
				impassModifier.m_iCurrentDuration = allSavedModifiers[i].m_iCurrentDuration;
			}
		}
	}

	/// <summary>
	/// Applies the reward of each knowledge entry the controller returns for this entity that
	/// isCompleted reports as done for it; other entries are skipped.
	/// </summary>
	private void addKnowledgeModifiers()
	{
		foreach (EntityKnowledge entityKnowledge in SceneSingleton<GameCommon>.Instance.EntityKnowledgeController.getEntityKnowledge(base.GameEntity, false))
		{
			if (entityKnowledge.isCompleted(base.GameEntity))
			{
				entityKnowledge.applyReward(base.GameEntity);
			}
		}
	}

	/// <summary>
	/// Runs the removal side effects of every projectile-sourced modifier, then empties that list.
	/// </summary>
	public void deleteAllProjectileModifiers()
	{
		this.deleteModifiers(this.m_aoModifiersProjectiles);
	}

	/// <summary>
	/// Copies only the ImpassEffect entries from the colliding entity's m_aoModifiersFromCollider
	/// into this entity's projectile list; statuses and event skills there are ignored. _bCheck is
	/// false, so the effects are stored and queryable but their stat side effects are not applied.
	/// </summary>
	public void addModifiersFromProjectileCollider(GameEntity _oCollider, bool _bPreview)
	{
		List<ImpassModifier> aoModifiersFromCollider = _oCollider.m_oModifiers.m_aoModifiersFromCollider;
		for (int i = 0; i < aoModifiersFromCollider.Count; i++)
		{
			ImpassEffect impassEffect = aoModifiersFromCollider[i] as ImpassEffect;
			if (impassEffect != null)
			{
				this.addEffect(impassEffect, _bPreview, false, this.m_aoModifiersProjectiles);
			}
		}
	}

	/// <summary>
	/// Clears the previous bound modifiers before adding the current one, so repeated calls leave
	/// at most one entry in m_aoModifiersBounded instead of stacking.
	/// </summary>
	public void initializeCrystalBoundModifiers()
	{
		this.deleteModifiers(this.m_aoModifiersBounded);
		ImpassModifier adventurersBoundModifier = SceneSingleton<GameCommon>.Instance.getAdventurersBoundModifier();
		if (adventurersBoundModifier != null)
		{
			this.addModifier(adventurersBoundModifier, false, true, this.m_aoModifiersBounded);
		}
	}

	/// <summary>
	/// Returns false when this entity is immune to the link status, has STATUSIMMUNE, or a link of
	/// that status already exists in either direction. That is, this entity already links to _oE,
	/// or _oE, if it has a modifiers component, already links back. Only non-preview statuses are
	/// checked.
	/// </summary>
	public bool canBeLinkedWith(GameEntity _oE, eStatus _eStatus)
	{
		if (this.isImmuneTo(_eStatus, false))
		{
			return false;
		}
		if (base.GameEntity.hasAttribute(eEntityAttributes.STATUSIMMUNE))
		{
			return false;
		}
		List<GameEntity> linkedEntities = this.getLinkedEntities(false, _eStatus);
		for (int i = 0; i < linkedEntities.Count; i++)
		{
			if (linkedEntities[i] == _oE)
			{
				return false;
			}
		}
		if (_oE.hasModifiersComponent())
		{
			linkedEntities = _oE.m_oModifiers.getLinkedEntities(false, _eStatus);
			for (int j = 0; j < linkedEntities.Count; j++)
			{
				if (linkedEntities[j] == base.GameEntity)
				{
					return false;
				}
			}
		}
		return true;
	}

	/// <summary>
	/// Gathers m_oLinkedEntity from each status of the given link type in the runtime list, or the
	/// preview list when _bPreview is set. There is one entry per status, so the same entity
	/// appears twice if two statuses link to it.
	/// </summary>
	public List<GameEntity> getLinkedEntities(bool _bPreview = false, eStatus _eStatus = eStatus.VitalLink)
	{
		List<GameEntity> list = new List<GameEntity>();
		List<ImpassStatus> addedStatusOnGameplayOfType = this.getAddedStatusOnGameplayOfType(_eStatus, _bPreview);
		for (int i = 0; i < addedStatusOnGameplayOfType.Count; i++)
		{
			list.Add(addedStatusOnGameplayOfType[i].m_oLinkedEntity);
		}
		return list;
	}

	/// <summary>
	/// Removes the first link status of this type that points at _oLinkedEntity. Unless this is
	/// already the mirrored call or the link is Taunted, it then asks the linked entity to remove
	/// its link back. Passing false on the mirrored call keeps the two entities from calling each
	/// other without end; Taunted is cleared on this side only.
	/// </summary>
	public void removeLinkedStatusWithEntity(GameEntity _oLinkedEntity, bool _bPreview, eStatus _eLinkStatus, bool _bRepeat = true)
	{
		List<ImpassStatus> addedStatusOnGameplayOfType = this.getAddedStatusOnGameplayOfType(_eLinkStatus, _bPreview);
		for (int i = 0; i < addedStatusOnGameplayOfType.Count; i++)
		{
			if (addedStatusOnGameplayOfType[i].m_oLinkedEntity == _oLinkedEntity)
			{
				this.deleteStatus(addedStatusOnGameplayOfType[i], _bPreview, true);
				break;
			}
		}
		if (_bRepeat && _eLinkStatus != eStatus.Taunted)
		{
			_oLinkedEntity.m_oModifiers.removeLinkedStatusWithEntity(base.GameEntity, _bPreview, _eLinkStatus, false);
		}
	}

	public ImpassStatus getLinkStatusFromEntity(GameEntity _oLinkedEntity, bool _bPreview = false, eStatus _eLinkStatus = eStatus.VitalLink)
	{
		List<ImpassStatus> list = new List<ImpassStatus>();
		list.AddRange(this.getAddedStatusOnGameplayOfType(_eLinkStatus, _bPreview));
		for (int i = 0; i < list.Count; i++)
		{
			if (list[i].m_oLinkedEntity == _oLinkedEntity)
			{
				return list[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Deletes the first status of this type found, counting preview-added ones when _bPreview is
	/// set; does nothing when there is none.
	/// </summary>
	public void deleteStatus(eStatus _eStatus, bool _bPreview = false, bool _bDeleteFromChar = true)
	{
		if (this.hasStatus(_eStatus, _bPreview))
		{
			this.deleteStatus(this.getStatus(_eStatus, _bPreview), _bPreview, _bDeleteFromChar);
		}
	}

	/// <summary>
	/// In preview the status is only marked as removed: queries skip it, and
	/// removeModifiersPreviewComponents drops the mark again. A real removal first runs the
	/// removal-side checkStatus, which deletes perks tagged with the status's extra ID and undoes
	/// visuals or links. Then the UI entry and spawned FX objects go, and the status leaves
	/// m_aoModifiers and, if asked, the character's saved data.
	/// </summary>
	public void deleteStatus(ImpassStatus _oStatus, bool _bPreview = false, bool _bDeleteFromChar = true)
	{
		if (_bPreview)
		{
			this.m_aoModifiersRemovedInPreview.Add(_oStatus);
			return;
		}
		this.checkStatus(_oStatus, _bPreview, false);
		if (!_bPreview)
		{
			base.GameEntityUI.setStatus(_oStatus, false, false, 0f, false);
			for (int i = 0; i < _oStatus.m_aoSpawnedParticleSystem.Count; i++)
			{
				if (_oStatus.m_aoSpawnedParticleSystem[i] != null)
				{
					base.GameEntity.m_oVisual?.removeGameObject(_oStatus.m_aoSpawnedParticleSystem[i], false);
					UnityEngine.Object.Destroy(_oStatus.m_aoSpawnedParticleSystem[i]);
				}
			}
			this.m_aoModifiers.remove(_oStatus);
			if (base.GameEntity.m_oCharacter != null && _bDeleteFromChar)
			{
				base.GameEntity.m_oCharacter.deleteSavedEntityEffectIfAny(_oStatus);
			}
		}
	}

	/// <summary>
	/// Removes up to _iRemove levels from the status and returns how many it removed, lowering
	/// _iRemove by the same amount so a caller can spread the rest over further statuses. Example:
	/// level 3 with _iRemove 5 loops three times, returns 3, leaves _iRemove at 2 and deletes the
	/// now empty status. Level 4 with _iRemove 1 leaves level 3 and refreshes the UI. In preview
	/// the level field is lowered directly rather than through addLevel.
	/// </summary>
	public int decreaseStatusStack(ImpassStatus _oStatus, ref int _iRemove, bool _bPreview)
	{
		int num = 0;
		while (_oStatus.m_iLevel > 0 && _iRemove > 0)
		{
			if (_bPreview)
			{
				_oStatus.m_iLevel--;
			}
			else
			{
				_oStatus.addLevel(-1);
			}
			_iRemove--;
			num++;
		}
		if (_oStatus.getLevel() <= 0)
		{
			this.deleteStatus(_oStatus, _bPreview, true);
		}
		else
		{
			base.GameEntityUI.setStatus(_oStatus, true, false, 0f, false);
		}
		return num;
	}

	/// <summary>
	/// Applies (_bAdding true) or reverses a status's side effects. Adding creates the status's
	/// perks from CommonStats and tags each with the status's m_sExtraID. Removing deletes each
	/// modifier in getAllModifiers whose m_sID equals that ID, which is how the perks are found
	/// again. The early returns keep Concealed, Sinking and the link statuses from reaching the
	/// shared visual block at the end.
	/// </summary>
	public void checkStatus(ImpassStatus _oStatus, bool _bPreview, bool _bAdding = false)
	{
		if (_bAdding)
		{
			List<ImpassModifier> statusPerks = SceneSingleton<CommonStats>.Instance.getStatusPerks(_oStatus.m_eStatus);
			ImpassModifier impassModifier = null;
			for (int i = 0; i < statusPerks.Count; i++)
			{
				// Perks are added with _bCheck false, and checkEffect is called below only after
				// the per-level multiplier is set. So a level 3 status whose perks multiply per
				// level applies its perk effect with m_iValueMultiplier 3.
				impassModifier = this.addModifier(statusPerks[i], _bPreview, false, null);
				ImpassEffect impassEffect = impassModifier as ImpassEffect;
				if (impassEffect != null)
				{
					if (SceneSingleton<CommonStats>.Instance.doesStatusMultiplyPerLevel(_oStatus.m_eStatus))
					{
						impassEffect.m_iValueMultiplier = _oStatus.getLevel();
					}
					this.checkEffect(impassEffect, _bPreview, _bAdding);
				}
				else
				{
					ImpassOnEventSkill impassOnEventSkill = impassModifier as ImpassOnEventSkill;
					if (impassOnEventSkill != null && SceneSingleton<CommonStats>.Instance.doesStatusChangeSkilLActionValuePerLevel(_oStatus.m_eStatus))
					{
						// For on-event skill perks of statuses that scale skill actions per level,
						// every action value in the main skill and in each pooled instance that
						// carries a Skill component is set to the status level; level 2 sets each
						// m_fValue to 2.
						List<Skill> list = new List<Skill>();
						list.Add(impassOnEventSkill.getSkill());
						for (int j = 0; j < impassOnEventSkill.m_oSkillPool.getAllInstantiatedObjects().Count; j++)
						{
							if (impassOnEventSkill.m_oSkillPool.getAllInstantiatedObjects()[j].GetComponent<Skill>() != null)
							{
								list.Add(impassOnEventSkill.m_oSkillPool.getAllInstantiatedObjects()[j].GetComponent<Skill>());
							}
						}
						for (int k = 0; k < list.Count; k++)
						{
							SkillAction[] skillActions = list[k].getSkillActions();
							for (int l = 0; l < skillActions.Length; l++)
							{
								for (int m = 0; m < skillActions[l].m_aoActions.Count; m++)
								{
									skillActions[l].m_aoActions[m].m_fValue = (float)_oStatus.getLevel();
								}
							}
						}
					}
				}
				if (impassModifier != null)
				{
					// The tag is set only on perks actually created; a null result, such as a
					// refused status or an event skill in preview, is skipped.
					impassModifier.setID(_oStatus.m_sExtraID);
				}
			}
			if (!_bPreview)
			{
				if (_oStatus.m_eStatus == eStatus.Concealed)
				{
					base.GameEntity.m_eSituations |= eSituations.Concealed;
					base.GameEntity.m_oVisual?.conceal(true);
					return;
				}
				if (_oStatus.m_eStatus == eStatus.Sinking)
				{
					// Adding Sinking halts the entity's movement and skills in progress.
					base.GameEntity.stopMoveAndSkills(true, true, true);
					return;
				}
			}
		}
		else
		{
			// getAllModifiers covers the preview (when _bPreview is set), runtime, projectile and
			// party lists, so perks are matched by ID only in those lists.
			List<ImpassModifier> allModifiers = this.getAllModifiers(_bPreview);
			for (int n = 0; n < allModifiers.Count; n++)
			{
				if (allModifiers[n].m_sID == _oStatus.m_sExtraID)
				{
					ImpassStatus impassStatus = allModifiers[n] as ImpassStatus;
					if (impassStatus != null)
					{
						this.deleteStatus(impassStatus, _bPreview, true);
					}
					else
					{
						ImpassEffect impassEffect2 = allModifiers[n] as ImpassEffect;
						if (impassEffect2 != null)
						{
							this.deleteEffect(impassEffect2, _bPreview, true);
						}
						else
						{
							ImpassOnEventSkill impassOnEventSkill2 = allModifiers[n] as ImpassOnEventSkill;
							if (impassOnEventSkill2 != null)
							{
								base.GameEntity.m_oSkills.deleteOnEventSkill(impassOnEventSkill2, _bPreview, false);
							}
						}
					}
				}
			}
			if (!_bPreview)
			{
				if (_oStatus.m_eStatus == eStatus.Concealed)
				{
					base.GameEntity.m_eSituations &= ~eSituations.Concealed;
					base.GameEntity.m_oVisual?.conceal(false);
					return;
				}
				// Removing a link status also drops the combat manager's link between this entity
				// and the status's linked entity.
				if (_oStatus.m_eStatus == eStatus.Taunted || _oStatus.m_eStatus == eStatus.VitalLink || _oStatus.m_eStatus == eStatus.DemonLink)
				{
					StateMachineSingleton<CombatManager>.Instance.removeLink(base.GameEntity, _oStatus.m_oLinkedEntity);
					return;
				}
			}
		}
		// Runs for both adding and removing: Stunned updates APs, and each visual status pair
		// switches its visual on or off through _bAdding.
		if (!_bPreview)
		{
			if (_oStatus.m_eStatus == eStatus.Stunned)
			{
				base.GameEntity.m_oCombat.updateAPs();
				return;
			}
			if (_oStatus.m_eStatus == eStatus.Tainted || _oStatus.m_eStatus == eStatus.TaintedVariant)
			{
				base.GameEntity.m_oVisual?.showTainted(_bAdding);
				return;
			}
			if (_oStatus.m_eStatus == eStatus.Blighted || _oStatus.m_eStatus == eStatus.BlightedVariant)
			{
				base.GameEntity.m_oVisual?.showBlighted(_bAdding);
				return;
			}
			if (_oStatus.m_eStatus == eStatus.Demonic || _oStatus.m_eStatus == eStatus.DemonicVariant)
			{
				base.GameEntity.m_oVisual?.showDemonic(_bAdding);
				return;
			}
			if (_oStatus.m_eStatus == eStatus.Deranged)
			{
				base.GameEntity.m_oVisual?.showDeranged(_bAdding);
				return;
			}
			if (_oStatus.m_eStatus == eStatus.Fractured)
			{
				base.GameEntity.m_oVisual?.showFractured(_bAdding);
			}
		}
	}

	/// <summary>
	/// Adds a copy of _oStatusToAdd and returns it, or returns null if it was refused. After
	/// canStatusBeAdded, the status's adding type decides how it meets an existing status of the
	/// same type. Greater replaces it only when the new one isBetter; IncreaseLevel replaces it and
	/// carries its level over; StackIfEqualTurn merges with one whose remaining duration matches;
	/// DontAddIfAny refuses. Any other type adds another instance. Zone adds skip these rules and
	/// are refused only if the status is already present, preview included.
	/// </summary>
	public ImpassStatus addStatus(ImpassStatus _oStatusToAdd, bool _bPreview = false, bool _bFromZone = false, eStatusAddingType _eForceAddingType = eStatusAddingType.Default, List<ImpassModifier> _oContainer = null)
	{
		if (!this.canStatusBeAdded(_oStatusToAdd, _bPreview, _oStatusToAdd.m_bIsFromZone))
		{
			return null;
		}
		bool flag = true;
		bool flag2 = false;
		int iLevel = 0;
		if (_bFromZone)
		{
			if (this.hasStatus(_oStatusToAdd.m_eStatus, true))
			{
				flag = false;
			}
		}
		else
		{
			// Non-zone adds first hand the status to the zone manager's propagation check for this
			// entity.
			SceneSingleton<ZoneManager>.Instance.checkZonesPropagatingStatus(_oStatusToAdd, base.GameEntity, _bPreview);
			if (_oStatusToAdd.isAddingType(eStatusAddingType.Greater) || _eForceAddingType == eStatusAddingType.Greater)
			{
				// In preview, the real status is compared first and, if there is none, one already
				// added in preview. Deleting either in preview only marks it, so a real status
				// comes back once the preview is cleared.
				if (_bPreview)
				{
					ImpassStatus status = this.getStatus(_oStatusToAdd.m_eStatus, false);
					if (status != null)
					{
						if (_oStatusToAdd.isBetter(status))
						{
							this.deleteStatus(status, true, true);
						}
						else
						{
							flag = false;
						}
					}
					else
					{
						status = this.getStatus(_oStatusToAdd.m_eStatus, true);
						if (status != null)
						{
							if (_oStatusToAdd.isBetter(status))
							{
								this.deleteStatus(status, true, true);
							}
							else
							{
								flag = false;
							}
						}
					}
				}
				else
				{
					ImpassStatus status = this.getStatus(_oStatusToAdd.m_eStatus, false);
					if (status != null)
					{
						if (_oStatusToAdd.isBetter(status))
						{
							this.deleteStatus(status, false, true);
						}
						else
						{
							flag = false;
						}
					}
				}
			}
			else if (_oStatusToAdd.isAddingType(eStatusAddingType.IncreaseLevel))
			{
				// The old level is kept in iLevel and added to the new copy below; an existing
				// level 2 plus a new copy at level 1 ends at level 3.
				if (_bPreview)
				{
					ImpassStatus status = this.getStatus(_oStatusToAdd.m_eStatus, false);
					if (status != null)
					{
						iLevel = status.getLevel();
						this.deleteStatus(status, true, true);
					}
					else
					{
						status = this.getStatus(_oStatusToAdd.m_eStatus, true);
						if (status != null)
						{
							iLevel = status.getLevel();
							this.deleteStatus(status, true, true);
						}
					}
				}
				else
				{
					ImpassStatus status = this.getStatus(_oStatusToAdd.m_eStatus, false);
					if (status != null)
					{
						iLevel = status.getLevel();
						this.deleteStatus(status, false, true);
					}
				}
			}
			else if (_oStatusToAdd.isAddingType(eStatusAddingType.StackIfEqualTurn))
			{
				// flag2 is passed as the last setStatus argument and stays true only for a fresh
				// entry; a merge clears it. A stack matches only when status type, duration type
				// and its current duration all equal the incoming status's base duration. So an
				// existing entry with 3 turns left merges with a new one of duration 3, while one
				// with 2 left gets a separate entry.
				flag2 = true;
				if (_bPreview)
				{
					List<ImpassStatus> allStatus = this.getAllStatus(false);
					GameUtils.checkListWithLambda<ImpassStatus>(allStatus, (ImpassStatus x) => x.m_eStatus == _oStatusToAdd.m_eStatus && x.m_eDurationType == _oStatusToAdd.m_eDurationType && x.m_iCurrentDuration == _oStatusToAdd.m_iDuration);
					if (allStatus.Count > 0)
					{
						ImpassStatus impassStatus = allStatus[0];
						iLevel = impassStatus.getLevel();
						this.deleteStatus(impassStatus, true, true);
						flag2 = false;
					}
					else
					{
						allStatus = this.getAllStatus(true);
						GameUtils.checkListWithLambda<ImpassStatus>(allStatus, (ImpassStatus x) => x.m_eStatus == _oStatusToAdd.m_eStatus && x.m_eDurationType == _oStatusToAdd.m_eDurationType && x.m_iCurrentDuration == _oStatusToAdd.m_iDuration);
						if (allStatus.Count > 0)
						{
							ImpassStatus impassStatus2 = allStatus[0];
							iLevel = impassStatus2.getLevel();
							this.deleteStatus(impassStatus2, true, true);
							flag2 = false;
						}
					}
				}
				else
				{
					List<ImpassStatus> allStatus = this.getAllStatus(false);
					GameUtils.checkListWithLambda<ImpassStatus>(allStatus, (ImpassStatus x) => x.m_eStatus == _oStatusToAdd.m_eStatus && x.m_eDurationType == _oStatusToAdd.m_eDurationType && x.m_iCurrentDuration == _oStatusToAdd.m_iDuration);
					if (allStatus.Count > 0)
					{
						ImpassStatus impassStatus3 = allStatus[0];
						iLevel = impassStatus3.getLevel();
						this.deleteStatus(impassStatus3, false, true);
						flag2 = false;
					}
				}
			}
			else if (_oStatusToAdd.isAddingType(eStatusAddingType.DontAddIfAny) && this.hasStatus(_oStatusToAdd.m_eStatus, _bPreview))
			{
				flag = false;
			}
		}
		if (!flag)
		{
			return null;
		}
		// The template is duplicated onto this entity's GameObject, and only the copy is stored.
		// The copy goes to _oContainer only for real adds, to the preview list in preview even
		// when a container is given, and otherwise to m_aoModifiers.
		ImpassStatus impassStatus4 = (ImpassStatus)_oStatusToAdd.duplicate(base.GameEntity.gameObject);
		if (_oContainer != null && !_bPreview)
		{
			_oContainer.Add(impassStatus4);
		}
		else if (_bPreview)
		{
			this.m_aoModifiersPreview.Add(impassStatus4);
		}
		else
		{
			this.m_aoModifiers.Add(impassStatus4);
		}
		// The carried-over level is added before checkStatus, so per-level perk multipliers see
		// the merged level.
		impassStatus4.addLevel(iLevel);
		this.checkStatus(impassStatus4, _bPreview, true);
		// Preview adds mark the entity as used in preview and tell the AI manager. Real adds show
		// the level popup for statuses with visible numbers, spawn the status FX plus the status's
		// own m_aoSpawnFX, register each with the entity visual and add the UI entry. The spawned
		// list stays on the status so deleteStatus can destroy it.
		if (_bPreview)
		{
			base.GameEntity.usedInPreview();
			SceneSingleton<AIManager>.Instance.takeStatus(base.GameEntity, impassStatus4);
		}
		else
		{
			if (ImpassStatus.areUINumbersVisible(impassStatus4.m_eStatus))
			{
				SceneSingleton<DamageManager>.Instance.doStatus(base.GameEntity, 0f, impassStatus4.m_eStatus, impassStatus4.getLevel(), true);
			}
			impassStatus4.m_aoSpawnedParticleSystem = StateMachineSingleton<CombatManager>.Instance.spawnStatusFX(_oStatusToAdd.m_eStatus, base.GameEntity);
			impassStatus4.m_aoSpawnedParticleSystem.AddRange(GameUtils.setFXOnEntity(base.GameEntity, impassStatus4.m_aoSpawnFX, eHitDirection.Zero, Vector2.zero));
			for (int i = 0; i < impassStatus4.m_aoSpawnedParticleSystem.Count; i++)
			{
				this.GameEntity.m_oVisual.addGameObject(impassStatus4.m_aoSpawnedParticleSystem[i], false, false, false);
			}
			base.GameEntityUI.setStatus(impassStatus4, true, false, 0f, flag2);
		}
		return impassStatus4;
	}

	/// <summary>
	/// Checks the refusal rules in order, and can change state along the way. Dead entities,
	/// STATUSIMMUNE entities, resisted statuses and statuses named by an Immune effect are refused,
	/// with an immune or resist popup outside preview. Then opposing element statuses cancel each
	/// other, and Resilient swaps Confused or Stunned for Slowed.
	/// </summary>
	private bool checkStatusCanBeAdded(ImpassStatus _oStatus, bool _bPreview, bool _bIsFromZone)
	{
		if (this.GameEntity.m_oCombat != null && this.GameEntity.m_oCombat.isDead(_bPreview))
		{
			return false;
		}
		eStatus eStatus = _oStatus.m_eStatus;
		if (((base.GameEntity.m_eEntityAttributes & eEntityAttributes.STATUSIMMUNE) == eEntityAttributes.STATUSIMMUNE))
		{
			if (!_bPreview)
			{
				SceneSingleton<DamageManager>.Instance.doImmuneStatus(base.GameEntity, eStatus);
			}
			return false;
		}
		if (this.checkResistanceToStatus(_oStatus, _bPreview))
		{
			if (!_bPreview)
			{
				SceneSingleton<DamageManager>.Instance.doResistanceStatus(base.GameEntity, _oStatus.m_eStatus);
			}
			return false;
		}
		if (this.getImmuneStatus(eModifierStat.Immune, false, _bPreview).Contains(eStatus))
		{
			if (!_bPreview)
			{
				SceneSingleton<DamageManager>.Instance.doImmuneStatus(base.GameEntity, eStatus);
			}
			return false;
		}
		bool flag = true;
		// Wet blocks Oiled and Burning. Outside rain, the Wet statuses for which
		// isStatusFromEntityInZone is false are also removed, so they are used up; in rain they
		// stay.
		if (eStatus == eStatus.Oiled || eStatus == eStatus.Burning)
		{
			if (this.hasStatus(eStatus.Wet, _bPreview))
			{
				flag = false;
				if (!SceneSingleton<WeatherManager>.Instance.isRainy())
				{
					List<ImpassStatus> addedStatusOnGameplayOfType = this.getAddedStatusOnGameplayOfType(eStatus.Wet, _bPreview);
					for (int i = 0; i < addedStatusOnGameplayOfType.Count; i++)
					{
						if (!addedStatusOnGameplayOfType[i].isStatusFromEntityInZone(this.GameEntity))
						{
							this.deleteStatus(addedStatusOnGameplayOfType[i], _bPreview, true);
						}
					}
				}
			}
		}
		else if (eStatus == eStatus.Wet && this.hasStatus(eStatus.Burning, _bPreview))
		{
			// Wet is refused on a Burning or Oiled entity and removes that status's non-zone
			// instances, whatever the weather.
			flag = false;
			List<ImpassStatus> addedStatusOnGameplayOfType2 = this.getAddedStatusOnGameplayOfType(eStatus.Burning, _bPreview);
			for (int j = 0; j < addedStatusOnGameplayOfType2.Count; j++)
			{
				if (!addedStatusOnGameplayOfType2[j].isStatusFromEntityInZone(this.GameEntity))
				{
					this.deleteStatus(addedStatusOnGameplayOfType2[j], _bPreview, true);
				}
			}
		}
		else if (eStatus == eStatus.Wet && this.hasStatus(eStatus.Oiled, _bPreview))
		{
			flag = false;
			List<ImpassStatus> addedStatusOnGameplayOfType3 = this.getAddedStatusOnGameplayOfType(eStatus.Oiled, _bPreview);
			for (int k = 0; k < addedStatusOnGameplayOfType3.Count; k++)
			{
				if (!addedStatusOnGameplayOfType3[k].isStatusFromEntityInZone(this.GameEntity))
				{
					this.deleteStatus(addedStatusOnGameplayOfType3[k], _bPreview, true);
				}
			}
		}
		// On a Resilient entity, Confused or Stunned is refused and Slowed is added instead.
		// Slowed keeps the original duration only when the status is team-turned; otherwise it
		// uses the single-argument constructor.
		if ((eStatus == eStatus.Confused || eStatus == eStatus.Stunned) && this.hasStatus(eStatus.Resilient, _bPreview))
		{
			flag = false;
			if (_oStatus.isTeamTurned())
			{
				this.addStatus(new ImpassStatus(eStatus.Slowed, _oStatus.m_iDuration), _bPreview, false, eStatusAddingType.Default, null);
			}
			else
			{
				this.addStatus(new ImpassStatus(eStatus.Slowed), _bPreview, false, eStatusAddingType.Default, null);
			}
		}
		return flag;
	}

	/// <summary>
	/// conditionsMet is tested first with !_bPreview, and through &amp;&amp; the checks with side
	/// effects run only when the status's own conditions hold.
	/// </summary>
	private bool canStatusBeAdded(ImpassStatus _oStatus, bool _bPreview, bool _bIsFromZone)
	{
		return _oStatus.conditionsMet(!_bPreview) && this.checkStatusCanBeAdded(_oStatus, _bPreview, _bIsFromZone);
	}

	/// <summary>
	/// Goes through getAllStatus, so equipment and passive-skill statuses count and statuses marked
	/// removed in preview do not; getStatus below returns the first match the same way.
	/// </summary>
	public bool hasStatus(eStatus _eStatus, bool _bAddPreview = false)
	{
		List<ImpassStatus> allStatus = this.getAllStatus(_bAddPreview);
		for (int i = 0; i < allStatus.Count; i++)
		{
			if (allStatus[i].m_eStatus == _eStatus)
			{
				return true;
			}
		}
		return false;
	}

	public ImpassStatus getStatus(eStatus _eStatus, bool _bAddPreview)
	{
		List<ImpassStatus> allStatus = this.getAllStatus(_bAddPreview);
		for (int i = 0; i < allStatus.Count; i++)
		{
			if (allStatus[i].m_eStatus == _eStatus)
			{
				return allStatus[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Counts separate instances of one status type; two Burning entries with different remaining
	/// durations give 2.
	/// </summary>
	public int getAllStatusCount(eStatus _eStatus, bool _bPreview)
	{
		List<ImpassStatus> allStatus = this.getAllStatus(_bPreview);
		int num = 0;
		for (int i = 0; i < allStatus.Count; i++)
		{
			if (allStatus[i].m_eStatus == _eStatus)
			{
				num++;
			}
		}
		return num;
	}

	/// <summary>
	/// Looks only at statuses carried by equipment under m_oItemsRoot.
	/// </summary>
	public bool hasItemsStatus(eStatus _eStatus)
	{
		List<ImpassModifier> itemModifiers = this.getItemModifiers();
		base.GameEntity.m_oItemsRoot.GetComponentsInChildren<Equipment>();
		for (int i = 0; i < itemModifiers.Count; i++)
		{
			ImpassStatus impassStatus = itemModifiers[i] as ImpassStatus;
			if (impassStatus != null && impassStatus.m_eStatus == _eStatus)
			{
				return true;
			}
		}
		return false;
	}

	public bool isImmuneTo(eStatus _eStatus, bool _bPreview = false)
	{
		return this.isImmuneTo(new List<eStatus>(1)
			{
				_eStatus
			}, _bPreview);
	}

	/// <summary>
	/// True when any Immune effect that does not affect others and whose conditions are met names
	/// any of the requested statuses; an empty list gives false.
	/// </summary>
	public bool isImmuneTo(List<eStatus> _aeStatus, bool _bPreview)
	{
		List<ImpassEffect> effectsOfType = this.getEffectsOfType(eModifierStat.Immune, false, _bPreview, true);
		if (effectsOfType.Count > 0)
		{
			for (int i = 0; i < effectsOfType.Count; i++)
			{
				for (int j = 0; j < effectsOfType[i].m_eStatus.Count; j++)
				{
					for (int k = 0; k < _aeStatus.Count; k++)
					{
						if (effectsOfType[i].m_eStatus[j] == _aeStatus[k])
						{
							return true;
						}
					}
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Joins the status lists of all effects of the given stat type, duplicates included.
	/// </summary>
	public List<eStatus> getImmuneStatus(eModifierStat _eType, bool _bAffectOthers, bool _bPreview)
	{
		List<eStatus> list = new List<eStatus>();
		List<ImpassEffect> effectsOfType = this.getEffectsOfType(_eType, _bAffectOthers, _bPreview, true);
		for (int i = 0; i < effectsOfType.Count; i++)
		{
			list.AddRange(effectsOfType[i].m_eStatus);
		}
		return list;
	}

	/// <summary>
	/// Filters a fresh list from getAddedStatusOnGameplay, so removing in place touches no stored
	/// list; i is stepped back after each removal so the element that shifts into slot i is still
	/// checked.
	/// </summary>
	public List<ImpassStatus> getAddedStatusOnGameplayOfType(eStatus _eStatus, bool _bPreview)
	{
		List<ImpassStatus> addedStatusOnGameplay = this.getAddedStatusOnGameplay(_bPreview);
		for (int i = 0; i < addedStatusOnGameplay.Count; i++)
		{
			if (addedStatusOnGameplay[i].m_eStatus != _eStatus)
			{
				addedStatusOnGameplay.RemoveAt(i);
				i--;
			}
		}
		return addedStatusOnGameplay;
	}

	public List<ImpassStatus> getUIStatus(bool _bPreview = false)
	{
		return GameUtils.checkListWithLambda<ImpassStatus>(this.getAllStatus(_bPreview), (ImpassStatus target) => !target.m_bDontShowInUI);
	}

	public List<ImpassStatus> getAllStatus(bool _bPreview = false)
	{
		return this.getAllImpassModifiersOfType<ImpassStatus>(_bPreview);
	}

	/// <summary>
	/// Only statuses added at runtime (m_aoModifiers) or in preview (m_aoModifiersPreview), not
	/// both, minus those marked removed in preview. Equipment, party, bound and passive-skill
	/// statuses are left out.
	/// </summary>
	public List<ImpassStatus> getAddedStatusOnGameplay(bool _bPreview)
	{
		List<ImpassModifier> list = ((!_bPreview) ? this.m_aoModifiers : this.m_aoModifiersPreview);
		List<ImpassStatus> list2 = new List<ImpassStatus>(list.Count);
		EModifiers.addItemsOfType<ImpassModifier, ImpassStatus>(list, list2);
		EModifiers.removeItemsOfType<ImpassModifier, ImpassStatus>(this.m_aoModifiersRemovedInPreview, list2);
		return list2;
	}

	/// <summary>
	/// Returns false for statuses that are not resistible. For a resistible one, the first
	/// Resistance effect naming its type resists it and adds the status's resisted perks from
	/// CommonStats, if any, before returning true.
	/// </summary>
	public bool checkResistanceToStatus(ImpassStatus _oStatus, bool _bPreview)
	{
		if (_oStatus.isResistible())
		{
			List<ImpassEffect> effectsOfType = this.getEffectsOfType(eModifierStat.Resistance, false, _bPreview, true);
			for (int i = 0; i < effectsOfType.Count; i++)
			{
				for (int j = 0; j < effectsOfType[i].m_eStatus.Count; j++)
				{
					if (effectsOfType[i].m_eStatus[j] == _oStatus.m_eStatus)
					{
						List<ImpassModifier> statusResistedPerks = SceneSingleton<CommonStats>.Instance.getStatusResistedPerks(_oStatus.m_eStatus);
						if (!Utils.isNullOrEmpty<ImpassModifier>(statusResistedPerks))
						{
							for (int k = 0; k < statusResistedPerks.Count; k++)
							{
								this.addModifier(statusResistedPerks[k], _bPreview, true, null);
							}
						}
						return true;
					}
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Only entities with the UNMODIFIABLE attribute refuse effects; neither argument changes the
	/// result.
	/// </summary>
	public bool canEffectBeAdded(ImpassEffect _oModifier, bool _bPreview)
	{
		return (base.GameEntity.m_eEntityAttributes & eEntityAttributes.UNMODIFIABLE) != eEntityAttributes.UNMODIFIABLE;
	}

	/// <summary>
	/// Applies (_bAdding) or reverses an effect's gameplay impact. Preview touches only the three
	/// armor stats, passing true as the preview flag and refreshing the info panel. Real adds grant
	/// APs, swift APs, armor only when conditions are met, max-life recalculation, campfire APs,
	/// skills and skill variants. Real removals subtract the same values, and armor removal has no
	/// condition. An Armor effect worth 4 calls addArmor(4) on add and addArmor(-4) on remove.
	/// </summary>
	public void checkEffect(ImpassEffect _oEffect, bool _bPreview, bool _bAdding = false)
	{
		if (_bPreview)
		{
			if (_bAdding)
			{
				if (_oEffect.isStat())
				{
					if (_oEffect.m_eStat == eModifierStat.Armor)
					{
						this.GameEntity.m_oCombat.addArmor(_oEffect.getValueAsInt(false), true);
						this.GameEntityUI.showInfo(false);
						return;
					}
					if (_oEffect.m_eStat == eModifierStat.TemporaryArmor)
					{
						this.GameEntity.m_oCombat.addTemporaryArmor(_oEffect.getValueAsInt(false), true);
						this.GameEntityUI.showInfo(false);
						return;
					}
					if (_oEffect.m_eStat == eModifierStat.UnshredabbleArmor)
					{
						this.GameEntity.m_oCombat.addUnshredabbleArmor(_oEffect.getValueAsInt(false), true);
						this.GameEntityUI.showInfo(false);
						return;
					}
				}
				else
				{
					_oEffect.addsSkill();
				}
				return;
			}
			if (_oEffect.isStat())
			{
				if (_oEffect.m_eStat == eModifierStat.Armor)
				{
					this.GameEntity.m_oCombat.addArmor(-_oEffect.getValueAsInt(false), true);
					this.GameEntityUI.showInfo(false);
					return;
				}
				if (_oEffect.m_eStat == eModifierStat.TemporaryArmor)
				{
					this.GameEntity.m_oCombat.addTemporaryArmor(-_oEffect.getValueAsInt(false), true);
					this.GameEntityUI.showInfo(false);
					return;
				}
				if (_oEffect.m_eStat == eModifierStat.UnshredabbleArmor)
				{
					this.GameEntity.m_oCombat.addUnshredabbleArmor(-_oEffect.getValueAsInt(false), true);
					this.GameEntityUI.showInfo(false);
					return;
				}
			}
		}
		else if (_bAdding)
		{
			if (_oEffect.isStat())
			{
				if (_oEffect.m_eStat == eModifierStat.ActionPoints)
				{
					// Effects with an m_oAPsCondition grant conditional APs through addCAPs
					// instead of plain APs; removal follows the same split.
					if (_oEffect.m_oAPsCondition == null)
					{
						this.GameEntity.m_oCombat.addAPs(_oEffect.getValueAsInt(false));
						return;
					}
					this.GameEntity.m_oCombat.addCAPs(_oEffect.getValueAsInt(false));
					return;
				}
				else if (_oEffect.m_eStat == eModifierStat.SwiftActionPoints)
				{
					this.GameEntity.m_oCombat.addSAPs(_oEffect.getValueAsInt(false));
					return;
				}
				else if (_oEffect.m_eStat == eModifierStat.Armor)
				{
					if (_oEffect.conditionsMet(false))
					{
						this.GameEntity.m_oCombat.addArmor(_oEffect.getValueAsInt(false), false);
						return;
					}
				}
				else if (_oEffect.m_eStat == eModifierStat.TemporaryArmor)
				{
					if (_oEffect.conditionsMet(false))
					{
						this.GameEntity.m_oCombat.addTemporaryArmor(_oEffect.getValueAsInt(false), false);
						return;
					}
				}
				else if (_oEffect.m_eStat == eModifierStat.UnshredabbleArmor)
				{
					if (_oEffect.conditionsMet(false))
					{
						this.GameEntity.m_oCombat.addUnshredabbleArmor(_oEffect.getValueAsInt(false), false);
						return;
					}
				}
				else
				{
					if (_oEffect.m_eStat == eModifierStat.LifePoints100 || _oEffect.m_eStat == eModifierStat.LifePoints)
					{
						this.GameEntity.m_oCombat.reCalculateMaxLife();
						return;
					}
					if (_oEffect.m_eStat == eModifierStat.CampfireActions)
					{
						// Campfire actions are granted only while camping.
						if (SceneSingleton<GameplayManager>.Instance.isCamping())
						{
							SceneSingleton<Campfire>.Instance.addCampfireAPs(_oEffect.getValueAsInt(false));
						}
						return;
					}
				}
			}
			else if (_oEffect.addsSkill())
			{
				// Skill-granting effects flagged just-in-campfire are skipped unless camping.
				// Generic campfire skills go to the Campfire instead of the entity; other skills
				// are initialized on the entity and activated at once when m_bExecuteDirectly is
				// set.
				if (!_oEffect.m_bJustInCampfire || SceneSingleton<GameplayManager>.Instance.isCamping())
				{
					if (_oEffect.m_bGenericCampfireSkill)
					{
						SceneSingleton<Campfire>.Instance.setGenericSkill(_oEffect.m_oSkill);
						return;
					}
					Skill skill = this.GameEntity.m_oSkills.initializeSkill(_oEffect.m_oSkill, base.GameEntity, true);
					if (_oEffect.m_bExecuteDirectly)
					{
						this.GameEntity.m_oSkills.activateSkill(skill, false);
						return;
					}
				}
			}
			else if (_oEffect.isSkillVariant())
			{
				this.GameEntity.m_oSkills.m_aoSkillVariants.Add(_oEffect);
				this.GameEntity.m_oSkills.setVariants();
				return;
			}
		}
		else
		{
			if (_oEffect.isStat())
			{
				if (_oEffect.m_eStat == eModifierStat.ActionPoints)
				{
					if (_oEffect.m_oAPsCondition == null)
					{
						this.GameEntity.m_oCombat.addAPs(-_oEffect.getValueAsInt(false));
						return;
					}
					this.GameEntity.m_oCombat.addCAPs(-_oEffect.getValueAsInt(false));
					return;
				}
				else if (_oEffect.m_eStat == eModifierStat.SwiftActionPoints)
				{
					this.GameEntity.m_oCombat.addSAPs(-_oEffect.getValueAsInt(false));
					return;
				}
				else if (_oEffect.m_eStat == eModifierStat.Armor)
				{
					this.GameEntity.m_oCombat.addArmor(-_oEffect.getValueAsInt(false), false);
					return;
				}
				else if (_oEffect.m_eStat == eModifierStat.TemporaryArmor)
				{
					this.GameEntity.m_oCombat.addTemporaryArmor(-_oEffect.getValueAsInt(false), false);
					return;
				}
				else if (_oEffect.m_eStat == eModifierStat.UnshredabbleArmor)
				{
					this.GameEntity.m_oCombat.addUnshredabbleArmor(-_oEffect.getValueAsInt(false), false);
					return;
				}
				else if (_oEffect.m_eStat == eModifierStat.LifePoints100 || _oEffect.m_eStat == eModifierStat.LifePoints)
				{
					this.GameEntity.m_oCombat.reCalculateMaxLife();
					return;
				}
			}
			else if (!_oEffect.isSkillVariant() && _oEffect.addsSkill())
			{
				// The skill to remove is found by the effect's skill ID; skill variants are not
				// removed in this branch.
				this.GameEntity.m_oSkills.removeSkill(this.GameEntity.getSkillByID(_oEffect.m_oSkill.ID));
			}
		}
	}

	/// <summary>
	/// Returns null only for UNMODIFIABLE entities. The copy goes to _oContainer if given, even in
	/// preview, else to the preview or runtime list. The AI manager is told in every case, and
	/// checkEffect runs only when _bCheck is set.
	/// </summary>
	public ImpassEffect addEffect(ImpassEffect _oEffect, bool _bPreview, bool _bCheck = true, List<ImpassModifier> _oContainer = null)
	{
		if (!this.canEffectBeAdded(_oEffect, _bPreview))
		{
			return null;
		}
		ImpassEffect impassEffect = (ImpassEffect)_oEffect.duplicate(base.GameEntity.gameObject);
		if (_oContainer != null)
		{
			_oContainer.Add(impassEffect);
		}
		else if (_bPreview)
		{
			this.m_aoModifiersPreview.Add(impassEffect);
		}
		else
		{
			this.m_aoModifiers.Add(impassEffect);
		}
		SceneSingleton<AIManager>.Instance.takeEffect(base.GameEntity, impassEffect);
		if (_bCheck)
		{
			this.checkEffect(impassEffect, _bPreview, true);
		}
		return impassEffect;
	}

	/// <summary>
	/// The reversal runs before the preview check, so a preview deletion still undoes the effect's
	/// preview armor change before it is marked removed. Real deletions reset the info UI, then
	/// remove the effect from m_aoModifiers and, if asked, from the character's saved data.
	/// </summary>
	public void deleteEffect(ImpassEffect _oEffect, bool _bPreview = false, bool _bDeleteFromChar = true)
	{
		this.checkEffect(_oEffect, _bPreview, false);
		if (_bPreview)
		{
			this.m_aoModifiersRemovedInPreview.Add(_oEffect);
			return;
		}
		this.GameEntityUI.resetInfo();
		this.m_aoModifiers.remove(_oEffect);
		if (base.GameEntity.m_oCharacter != null && _bDeleteFromChar)
		{
			base.GameEntity.m_oCharacter.deleteSavedEntityEffectIfAny(_oEffect);
		}
	}

	public void deleteModifiers(List<ImpassEffect> _aoEffects, bool _bPreview)
	{
		for (int i = 0; i < _aoEffects.Count; i++)
		{
			this.deleteEffect(_aoEffects[i], _bPreview, true);
		}
	}

	/// <summary>
	/// Deletes only the first matching effect; the loop returns after one pass.
	/// </summary>
	public void deleteFirstModifierOfType(eModifierStat _eType, bool _bPreview, bool _bOnlyEnabled = true)
	{
		List<ImpassEffect> effectsOfType = this.getEffectsOfType(_eType, false, _bPreview, _bOnlyEnabled);
		for (int i = 0; i < effectsOfType.Count; i++)
		{
			this.deleteEffect(effectsOfType[i], _bPreview, true);
			return;
		}
	}

	/// <summary>
	/// Sums getValue over the matching effects; Armor effects worth 3 and 2 give 5, and no match
	/// gives 0.
	/// </summary>
	public float getEffectValue(eModifierStat _eType, bool _bAffectOthers = false, bool _bPreview = false, bool _bOnlyEnabled = true)
	{
		float num = 0f;
		List<ImpassEffect> effectsOfType = this.getEffectsOfType(_eType, _bAffectOthers, _bPreview, _bOnlyEnabled);
		for (int i = 0; i < effectsOfType.Count; i++)
		{
			num += effectsOfType[i].getValue(false);
		}
		return num;
	}

	public int getEffectValueAsInt(eModifierStat _eType, bool _bAffectOthers, bool _bPreview)
	{
		int num = 0;
		List<ImpassEffect> effectsOfType = this.getEffectsOfType(_eType, _bAffectOthers, _bPreview, true);
		for (int i = 0; i < effectsOfType.Count; i++)
		{
			num += effectsOfType[i].getValueAsInt(false);
		}
		return num;
	}

	public bool hasEffectOfType(eModifierStat _eType, bool _bAffectOthers = false, bool _bPreview = false)
	{
		return this.getEffectsOfType(_eType, _bAffectOthers, _bPreview, true).Count > 0;
	}

	/// <summary>
	/// An effect counts when its damage type holds all flags of _eDmgType or holds ALL; a Fire|Ice
	/// effect counts for a Fire query. By HasFlag's rules, a NONE query matches every effect.
	/// </summary>
	public float getEffectsDamageTypeValue(eModifierStat _eType, eDamageType _eDmgType, bool _bAffectOthers, bool _bPreview, bool _bOnlyEnabled = true)
	{
		float num = 0f;
		List<ImpassEffect> effectsOfType = this.getEffectsOfType(_eType, _bAffectOthers, _bPreview, _bOnlyEnabled);
		for (int i = 0; i < effectsOfType.Count; i++)
		{
			if (effectsOfType[i].m_eDamageType.HasFlag(_eDmgType) || effectsOfType[i].m_eDamageType.HasFlag(eDamageType.ALL))
			{
				num += effectsOfType[i].getValue(false);
			}
		}
		return num;
	}

	public eDamageType getEffectsDamagesTypes(eModifierStat _eType, bool _bAffectOthers, bool _bPreview, bool _bOnlyEnabled = true)
	{
		eDamageType eDamageType = eDamageType.NONE;
		List<ImpassEffect> effectsOfType = this.getEffectsOfType(_eType, _bAffectOthers, _bPreview, _bOnlyEnabled);
		for (int i = 0; i < effectsOfType.Count; i++)
		{
			eDamageType |= effectsOfType[i].m_eDamageType;
		}
		return eDamageType;
	}

	/// <summary>
	/// AddDamageType effects whose source type lies within _eDmgType add their m_eNewDamageType.
	/// Then the types of every Damage effect are ORed in with no test. The same list instance is
	/// cleared and refilled for the second pass.
	/// </summary>
	public eDamageType getExtraEffectsDamageType(eDamageType _eDmgType, bool _bAffectOthers = false, bool _bPreview = false)
	{
		eDamageType eDamageType = eDamageType.NONE;
		List<ImpassEffect> effectsOfType = this.getEffectsOfType(eModifierStat.AddDamageType, _bAffectOthers, _bPreview, true);
		for (int i = 0; i < effectsOfType.Count; i++)
		{
			if (_eDmgType.HasFlag(effectsOfType[i].m_eDamageType) || effectsOfType[i].m_eDamageType.HasFlag(eDamageType.ALL))
			{
				eDamageType |= effectsOfType[i].m_eNewDamageType;
			}
		}
		effectsOfType.Clear();
		effectsOfType.AddRange(this.getEffectsOfType(eModifierStat.Damage, _bAffectOthers, _bPreview, true));
		for (int j = 0; j < effectsOfType.Count; j++)
		{
			eDamageType |= effectsOfType[j].m_eDamageType;
		}
		return eDamageType;
	}

	/// <summary>
	/// Keeps stat effects whose type matches, whose affect-others flag equals _bAffectOthers
	/// exactly, and whose conditions are met; effects marked to affect others are left out unless
	/// asked for.
	/// </summary>
	public List<ImpassEffect> getEffectsOfType(eModifierStat _eType, bool _bAffectOthers = false, bool _bPreview = false, bool _bOnlyEnabled = true)
	{
		return GameUtils.mixWithLamba<ImpassEffect>(this.getStatEffects(_bPreview).ToArray(), (ImpassEffect effect) => effect.m_eStat == _eType && effect.m_bAffectOthers == _bAffectOthers && effect.conditionsMet(false));
	}

	public List<ImpassEffect> getAllEffectsEnabled(bool _bPreview = false)
	{
		return this.getAllEffects(_bPreview);
	}

	public List<ImpassEffect> getStatEffects(bool _bPreview = false)
	{
		return GameUtils.mixWithLamba<ImpassEffect>(this.getAllEffectsEnabled(_bPreview), (ImpassEffect oMod) => oMod.isStat());
	}

	public List<ImpassEffect> getTurnedEffects(bool _bPreview = false)
	{
		return GameUtils.mixWithLamba<ImpassEffect>(this.getAllEffectsEnabled(_bPreview), (ImpassEffect oMod) => oMod.isStat() && oMod.isTeamTurned());
	}

	public List<ImpassEffect> getSkillUsesEffects(bool _bPreview = false)
	{
		return GameUtils.mixWithLamba<ImpassEffect>(this.getAllEffectsEnabled(_bPreview), (ImpassEffect oMod) => oMod.isStat() && oMod.isSkillUses());
	}

	public List<ImpassEffect> getUIEffects(bool _bPreview = false)
	{
		return GameUtils.mixWithLamba<ImpassEffect>(this.getAllEffectsEnabled(_bPreview), (ImpassEffect oMod) => oMod.isShownInUI());
	}

	/// <summary>
	/// Takes either the preview or the runtime list, not both, and returns only the ImpassEffect
	/// entries.
	/// </summary>
	public List<ImpassEffect> getAddedEffectsOnGameplay(bool _bPreview)
	{
		List<ImpassModifier> list = new List<ImpassModifier>();
		if (_bPreview)
		{
			list.AddRange(this.m_aoModifiersPreview);
		}
		else
		{
			list.AddRange(this.m_aoModifiers);
		}
		list.remove(this.m_aoModifiersRemovedInPreview);
		return list.OfType<ImpassEffect>().ToList<ImpassEffect>();
	}

	public List<ImpassEffect> getAllEffects(bool _bPreview = false)
	{
		return this.getAllImpassModifiersOfType<ImpassEffect>(_bPreview);
	}

	public List<ImpassEffect> getAllDeletedEffects(bool _bIncludePreviewModifiers)
	{
		return this.getAllDeletedModifiersOfType<ImpassEffect>(_bIncludePreviewModifiers);
	}

	/// <summary>
	/// Dispatches by concrete type. Event skills are created only outside preview, so other types
	/// and preview event skills return null.
	/// </summary>
	public ImpassModifier addModifier(ImpassModifier _oModifier, bool _bPreview = false, bool _bCheck = true, List<ImpassModifier> _oContainer = null)
	{
		ImpassModifier impassModifier = null;
		ImpassStatus impassStatus = _oModifier as ImpassStatus;
		if (impassStatus != null)
		{
			impassModifier = this.addStatus(impassStatus, _bPreview, false, eStatusAddingType.Default, _oContainer);
		}
		else
		{
			ImpassEffect impassEffect = _oModifier as ImpassEffect;
			if (impassEffect != null)
			{
				impassModifier = this.addEffect(impassEffect, _bPreview, _bCheck, _oContainer);
			}
			else
			{
				ImpassOnEventSkill impassOnEventSkill = _oModifier as ImpassOnEventSkill;
				if (impassOnEventSkill != null && !_bPreview)
				{
					impassModifier = impassOnEventSkill.createEventSkill(base.GameEntity, base.GameEntity, true, null);
				}
			}
		}
		return impassModifier;
	}

	/// <summary>
	/// Walks backwards because deleteStatus and deleteEffect remove from m_aoModifiers, which may
	/// be the list passed in. The final Clear empties source lists such as party or knowledge,
	/// whose entries those deletes do not remove. The character's saved copies are kept.
	/// </summary>
	public void deleteModifiers(List<ImpassModifier> _aoModifiers)
	{
		for (int i = _aoModifiers.Count - 1; i >= 0; i--)
		{
			this.deleteModifier(_aoModifiers[i], false, "", false);
		}
		_aoModifiers.Clear();
	}

	/// <summary>
	/// A non-empty _sID acts as a filter: the modifier is left alone unless hasTheSameID matches.
	/// </summary>
	public void deleteModifier(ImpassModifier _oModifier, bool _bPreview = false, string _sID = "", bool _bDeleteFromChar = false)
	{
		if (!Utils.isNullOrEmpty(_sID) && !_oModifier.hasTheSameID(_sID))
		{
			return;
		}
		ImpassStatus impassStatus = _oModifier as ImpassStatus;
		if (impassStatus != null)
		{
			this.deleteStatus(impassStatus, _bPreview, _bDeleteFromChar);
			return;
		}
		ImpassEffect impassEffect = _oModifier as ImpassEffect;
		if (impassEffect != null)
		{
			this.deleteEffect(impassEffect, _bPreview, _bDeleteFromChar);
			return;
		}
		ImpassOnEventSkill impassOnEventSkill = _oModifier as ImpassOnEventSkill;
		if (impassOnEventSkill != null)
		{
			base.GameEntity.m_oSkills.deleteOnEventSkill(impassOnEventSkill, _bPreview, false);
		}
	}

	/// <summary>
	/// Same dispatch as deleteModifier, but it only runs the side effects again: _bAddingOrDeleting
	/// true applies them, false reverses them, and the modifier stays in its list.
	/// </summary>
	public void checkModifier(ImpassModifier _oModifier, bool _bPreview, bool _bAddingOrDeleting = false, string _sID = "")
	{
		if (!Utils.isNullOrEmpty(_sID) && !_oModifier.hasTheSameID(_sID))
		{
			return;
		}
		ImpassStatus impassStatus = _oModifier as ImpassStatus;
		if (impassStatus != null)
		{
			this.GameEntity.m_oModifiers.checkStatus(impassStatus, _bPreview, _bAddingOrDeleting);
			return;
		}
		ImpassEffect impassEffect = _oModifier as ImpassEffect;
		if (impassEffect != null)
		{
			this.GameEntity.m_oModifiers.checkEffect(impassEffect, _bPreview, _bAddingOrDeleting);
			return;
		}
		ImpassOnEventSkill impassOnEventSkill = _oModifier as ImpassOnEventSkill;
		if (impassOnEventSkill != null)
		{
			if (_bAddingOrDeleting)
			{
				impassOnEventSkill.createEventSkill(base.GameEntity, base.GameEntity, true, null);
				return;
			}
			base.GameEntity.m_oSkills?.deleteOnEventSkill(impassOnEventSkill, false, false);
		}
	}

	/// <summary>
	/// Capacity is counted first, so filling never resizes the list.
	/// </summary>
	public List<ImpassModifier> getItemModifiers()
	{
		Equipment[] componentsInChildren = base.GameEntity.m_oItemsRoot.GetComponentsInChildren<Equipment>();
		List<ImpassModifier> list = new List<ImpassModifier>(EModifiers.getItemModifiersCount(componentsInChildren));
		EModifiers.addItemModifiers<ImpassModifier>(componentsInChildren, list);
		return list;
	}

	/// <summary>
	/// Callers pass Equipment[], which converts implicitly to Span&lt;Equipment&gt;.
	/// </summary>
	private static int getItemModifiersCount(Span<Equipment> _aoEquipments)
	{
		int num = 0;
		foreach (Equipment equipment in _aoEquipments)
		{
			num += equipment.m_aoModifiers.Count;
		}
		return num;
	}

	private static void addItemModifiers<TargetType>(Span<Equipment> _aoEquipments, List<TargetType> _aoImpassModifiers) where TargetType : ImpassModifier
	{
		foreach (Equipment equipment in _aoEquipments)
		{
			EModifiers.addItemsOfType<ImpassModifier, TargetType>(equipment.m_aoModifiers, _aoImpassModifiers);
		}
	}

	public List<ImpassModifier> getAllModifiers(bool _bPreview = false)
	{
		List<ImpassModifier> list = new List<ImpassModifier>();
		if (_bPreview)
		{
			list.AddRange(this.m_aoModifiersPreview);
		}
		list.AddRange(this.m_aoModifiers);
		list.AddRange(this.m_aoModifiersProjectiles);
		list.AddRange(this.m_aoModifiersParty);
		list.remove(this.m_aoModifiersRemovedInPreview);
		return list;
	}

	/// <summary>
	/// Gathers every modifier of WantedType from preview (when asked), runtime, projectile, bound,
	/// knowledge, party, equipment and passive-skill sources in that order. It then drops those
	/// marked removed in preview. Capacity is the count of all sources before filtering, so the
	/// list never grows while filling.
	/// </summary>
	private List<WantedType> getAllImpassModifiersOfType<WantedType>(bool _bPreview = false) where WantedType : ImpassModifier
	{
		Equipment[] componentsInChildren = base.GameEntity.m_oItemsRoot.GetComponentsInChildren<Equipment>();
		int num = (_bPreview ? this.m_aoModifiersPreview.Count : 0) + this.m_aoModifiers.Count + this.m_aoModifiersProjectiles.Count + this.m_aoModifiersBounded.Count + this.m_aoModifiersKnowledge.Count + this.m_aoModifiersParty.Count + EModifiers.getItemModifiersCount(componentsInChildren);
		List<PassiveSkill> list2 = null;
		if (base.GameEntity != null)
		{
			list2 = base.GameEntity.m_oSkills?.m_aoAllPassiveSkills;
		}
		if (list2 != null)
		{
			foreach (PassiveSkill passiveSkill in list2)
			{
				num += passiveSkill.m_aoModifiers.Count;
			}
		}
		List<WantedType> list3 = new List<WantedType>(num);
		if (_bPreview)
		{
			EModifiers.addItemsOfType<ImpassModifier, WantedType>(this.m_aoModifiersPreview, list3);
		}
		EModifiers.addItemsOfType<ImpassModifier, WantedType>(this.m_aoModifiers, list3);
		EModifiers.addItemsOfType<ImpassModifier, WantedType>(this.m_aoModifiersProjectiles, list3);
		EModifiers.addItemsOfType<ImpassModifier, WantedType>(this.m_aoModifiersBounded, list3);
		EModifiers.addItemsOfType<ImpassModifier, WantedType>(this.m_aoModifiersKnowledge, list3);
		EModifiers.addItemsOfType<ImpassModifier, WantedType>(this.m_aoModifiersParty, list3);
		EModifiers.addItemModifiers<WantedType>(componentsInChildren, list3);
		if (list2 != null)
		{
			foreach (PassiveSkill passiveSkill2 in list2)
			{
				EModifiers.addItemsOfType<ImpassModifier, WantedType>(passiveSkill2.m_aoModifiers, list3);
			}
		}
		// removeItemsOfType removes one occurrence for each marked entry.
		EModifiers.removeItemsOfType<ImpassModifier, WantedType>(this.m_aoModifiersRemovedInPreview, list3);
		return list3;
	}

	/// <summary>
	/// The `is` pattern is false for null, so null entries are skipped.
	/// </summary>
	private static void addItemsOfType<SourceType, TargetType>(List<SourceType> _aoSourceList, List<TargetType> _aoTargetList) where TargetType : SourceType
	{
		foreach (SourceType sourceType in _aoSourceList)
		{
			if (sourceType is TargetType targetType)
			{
				_aoTargetList.Add(targetType);
			}
		}
	}

	private static void removeItemsOfType<SourceType, TargetType>(List<SourceType> _aoSourceList, List<TargetType> _aoTargetList) where TargetType : SourceType
	{
		foreach (SourceType sourceType in _aoSourceList)
		{
			if (sourceType is TargetType targetType)
			{
				_aoTargetList.Remove(targetType);
			}
		}
	}

	/// <summary>
	/// Loops over a snapshot, so deletions from m_aoModifiers during the loop do not shift it. It
	/// covers runtime, projectile and party entries and also deletes the character's saved copies.
	/// </summary>
	public void deleteAllGameplayModifiers()
	{
		List<ImpassModifier> allModifiers = this.getAllModifiers(false);
		for (int i = 0; i < allModifiers.Count; i++)
		{
			ImpassStatus impassStatus = allModifiers[i] as ImpassStatus;
			if (impassStatus != null)
			{
				this.deleteStatus(impassStatus, false, true);
			}
			else
			{
				ImpassEffect impassEffect = allModifiers[i] as ImpassEffect;
				if (impassEffect != null)
				{
					this.deleteEffect(impassEffect, false, true);
				}
				else
				{
					ImpassOnEventSkill impassOnEventSkill = allModifiers[i] as ImpassOnEventSkill;
					if (impassOnEventSkill != null)
					{
						base.GameEntity.m_oSkills.deleteOnEventSkill(impassOnEventSkill, false, false);
					}
				}
			}
		}
	}

	/// <summary>
	/// Returns modifiers marked removed during preview. Unless _bIncludePreviewModifiers is set,
	/// those that were also added in preview are dropped, leaving real modifiers hidden by the
	/// preview.
	/// </summary>
	private List<WantedType> getAllDeletedModifiersOfType<WantedType>(bool _bIncludePreviewModifiers) where WantedType : ImpassModifier
	{
		List<WantedType> list = new List<WantedType>(this.m_aoModifiersRemovedInPreview.Count);
		EModifiers.addItemsOfType<ImpassModifier, WantedType>(this.m_aoModifiersRemovedInPreview, list);
		if (!_bIncludePreviewModifiers)
		{
			EModifiers.removeItemsOfType<ImpassModifier, WantedType>(this.m_aoModifiersPreview, list);
		}
		return list;
	}

	/// <summary>
	/// Rebuilds the entity's modifier UI in order: preview-added statuses with the preview flag,
	/// the real UI statuses, effects added in preview, real effects hidden by the preview, then
	/// real UI effects, each with its own flags. Any UI on-event skill marks the modifier indicator
	/// as not positive.
	/// </summary>
	public void updateModifiersUI()
	{
		this.GameEntityUI.cleanModifiersUI();
		List<ImpassStatus> list = GameUtils.mixWithLamba<ImpassStatus>(this.getAddedStatusOnGameplay(true), (ImpassStatus status) => status.isShownInUI());
		for (int i = 0; i < list.Count; i++)
		{
			this.GameEntityUI.setStatus(list[i], true, true, 0f, false);
		}
		list = this.getUIStatus(false);
		for (int j = 0; j < list.Count; j++)
		{
			this.GameEntityUI.setStatus(list[j], true, false, 0f, false);
		}
		List<ImpassEffect> list2 = this.getAddedEffectsOnGameplay(true);
		for (int k = 0; k < list2.Count; k++)
		{
			if (list2[k].isShownInUI())
			{
				this.GameEntityUI.checkEquivalentImpassEffect(list2[k], true, true);
			}
		}
		list2 = this.getAllDeletedEffects(false);
		for (int l = 0; l < list2.Count; l++)
		{
			if (list2[l].isShownInUI())
			{
				this.GameEntityUI.checkEquivalentImpassEffect(list2[l], false, false);
			}
		}
		list2 = this.getUIEffects(false);
		for (int m = 0; m < list2.Count; m++)
		{
			this.GameEntityUI.checkEquivalentImpassEffect(list2[m], false, true);
		}
		this.GameEntityUI.updateImpassEffectsPositiveNegativeIcons();
		if (base.GameEntity.m_oSkills?.getUIOnEventSkills().Count > 0)
		{
			base.GameEntityUI.setModifierPositive(false);
		}
	}

	/// <summary>
	/// Resets the level of each status in the runtime, projectile and party lists.
	/// </summary>
	public void enableModifiersOnEntity()
	{
		List<ImpassModifier> allModifiers = this.getAllModifiers(false);
		for (int i = 0; i < allModifiers.Count; i++)
		{
			ImpassStatus impassStatus = allModifiers[i] as ImpassStatus;
			if (impassStatus != null)
			{
				impassStatus.resetLevel();
			}
		}
	}

	/// <summary>
	/// Drops preview adds and removal marks in one step, so queries again see only real modifiers.
	/// </summary>
	public void removeModifiersPreviewComponents()
	{
		this.m_aoModifiersPreview.Clear();
		this.m_aoModifiersRemovedInPreview.Clear();
	}

	public bool isConfused()
	{
		return this.hasStatus(eStatus.Confused, false);
	}

	public bool hasCrystalFrenzy()
	{
		return this.hasStatus(eStatus.CrystalFrenzy, false);
	}

	public bool isTaunted()
	{
		return this.hasStatus(eStatus.Taunted, false);
	}

	public bool isVitalLinked()
	{
		return this.hasStatus(eStatus.VitalLink, false);
	}

	/// <summary>
	/// Runtime modifiers added during play, plus the initial ones once addInitialModifiers has run.
	/// </summary>
	[SerializeReference]
	public List<ImpassModifier> m_aoModifiers = new List<ImpassModifier>();
	/// <summary>
	/// Deleted on resetModifiers and included in type queries.
	/// </summary>
	[SerializeReference]
	public List<ImpassModifier> m_aoModifiersKnowledge = new List<ImpassModifier>();
	/// <summary>
	/// Duplicates of the character's saved modifiers, refilled by addPartyDataModifiers.
	/// </summary>
	[SerializeReference]
	public List<ImpassModifier> m_aoModifiersParty = new List<ImpassModifier>();
	/// <summary>
	/// Effects copied from projectile colliders, emptied by deleteAllProjectileModifiers.
	/// </summary>
	[SerializeReference]
	public List<ImpassModifier> m_aoModifiersProjectiles = new List<ImpassModifier>();
	/// <summary>
	/// Rebuilt by initializeCrystalBoundModifiers.
	/// </summary>
	[SerializeReference]
	public List<ImpassModifier> m_aoModifiersBounded = new List<ImpassModifier>();
	/// <summary>
	/// Modifiers added in preview, emptied by removeModifiersPreviewComponents.
	/// </summary>
	[SerializeReference]
	public List<ImpassModifier> m_aoModifiersPreview = new List<ImpassModifier>();
	/// <summary>
	/// Read by other entities: addModifiersFromProjectileCollider takes the collider's copy of this
	/// list.
	/// </summary>
	[SerializeReference]
	public List<ImpassModifier> m_aoModifiersFromCollider = new List<ImpassModifier>();
	/// <summary>
	/// Entries hidden from queries during preview without being deleted.
	/// </summary>
	[SerializeReference]
	public List<ImpassModifier> m_aoModifiersRemovedInPreview = new List<ImpassModifier>();
	/// <summary>
	/// Filled from m_aoModifiers on initialize.
	/// </summary>
	[SerializeReference]
	public List<ImpassModifier> m_aoInitialModifiers = new List<ImpassModifier>();
}
