/*
 * Turns the {keyword} placeholders of skill and passive descriptions into display text. A keyword
 * is a chain of prefixes (command, spawn, addskill, trigger, oes, mod, status), each followed by a
 * one-digit index and one separator character, ending in an eDescriptionKeywords name.
 * parseRewardDescription and getOnEventSkillParsed strip prefixes and recurse into the addressed
 * child skill, modifier or on-event entry. getSkillParsed, getModifierParsed and getStatusParsed
 * read the final value from steps, actions, effects or statuses, adjusted by the given entity's
 * modifiers and colored when that changes it.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Analizza e sostituisce i keyword all'interno delle descrizioni di:
/// - <see cref="Skill"/> e <see cref="PassiveSkill"/> (tramite <see cref="parseRewardDescription"/>)
/// - <see cref="ImpassModifier"/> e <see cref="ImpassOnEventSkill"/> (tramite <see cref="getModifierParsed"/> / <see cref="getOnEventSkillParsed"/>)
/// </summary>
public static class DescriptionParser {

	static bool isXSkillParser(string _sSubString, string _sKeyword, out string _sNewKey)
	{
		_sNewKey = _sKeyword;
		// Taking exactly _sSubString.Length characters turns Contains into an exact prefix test,
		// e.g. "mod0_value" with "mod" leaves "0_value". The length check keeps Substring from
		// throwing on a shorter keyword.
		if (_sSubString.Length <= _sNewKey.Length && _sNewKey.Substring(0, _sSubString.Length).Contains(_sSubString))
		{
			_sKeyword.IndexOf(_sSubString);
			_sNewKey = _sNewKey.Substring(_sSubString.Length);
			return true;
		}
		return false;
	}

	static bool isCommandSkillParser(string _sKeyword, out string _sNewKey) { return isXSkillParser("command", _sKeyword, out _sNewKey); }
	static bool isSpawnSkillParser(string _sKeyword, out string _sNewKey) { return isXSkillParser("spawn", _sKeyword, out _sNewKey); }
	static bool isTriggerSkillParser(string _sKeyword, out string _sNewKey) { return isXSkillParser("trigger", _sKeyword, out _sNewKey); }
	static bool isModifierParser(string _sKeyword, out string _sNewKey) { return isXSkillParser("mod", _sKeyword, out _sNewKey); }

	static bool isOnEventSkillParser(string _sKeyword, out string _sNewKey) { return isXSkillParser("oes", _sKeyword, out _sNewKey); }
	static bool isStatusParser(string _sKeyword, out string _sNewKey) { return isXSkillParser("status", _sKeyword, out _sNewKey); }
	static bool isAddSkillParser(string _sKeyword, out string _sNewKey) { return isXSkillParser("addskill", _sKeyword, out _sNewKey); }

	/// <summary>
	/// Looks for these opening-brace prefixes anywhere in the text; these are the placeholders
	/// whose values depend on in-game state.
	/// </summary>
	public static bool hasParsingInGame(string _sDescription)
    {
		return _sDescription.Contains("{damage") || _sDescription.Contains("{heal") || _sDescription.Contains("{strength") || _sDescription.Contains("{movement") || _sDescription.Contains("{pushDamage") || _sDescription.Contains("{range") || _sDescription.Contains("{distance");
	}

	/// <summary>
	/// For a Skill, prefixed paths are tried first and anything else goes to getSkillParsed. A
	/// PassiveSkill supports only oes, mod and status. Other keywords and reward types give an
	/// empty string.
	/// </summary>
	public static string parseRewardDescription(this ILevelUpReward _oReward, string _sKeyword, GameEntity _oGameEntity = null)
	{
		string sDescriptionParsed = "";
		string newKeyword;

		Skill skill = _oReward as Skill;
		if (skill != null)
		{
			skill.resetLists();

			if (isCommandSkillParser(_sKeyword, out newKeyword))
			{
				// Reads digit, separator, rest: "command1_damage0" takes the second StepCommand
				// child and parses "damage0" on its command skill. Only one digit is read, so
				// indices run 0 to 9.
				int iPosition = newKeyword[0] - '0';
				string sKeyNew = newKeyword.Substring(2);
				sDescriptionParsed = parseRewardDescription(skill.GetComponentsInChildren<StepCommand>()[iPosition].m_oCommandSkill, sKeyNew, _oGameEntity);
			}
			else if (isSpawnSkillParser(_sKeyword, out newKeyword))
			{
				int iPosition = newKeyword[0] - '0';
				string sKeyNew = newKeyword.Substring(2);
				sDescriptionParsed = parseRewardDescription(skill.GetComponentsInChildren<StepSpawn>()[iPosition].getSpawnSkill(true), sKeyNew, _oGameEntity);
			}
			else if (isAddSkillParser(_sKeyword, out newKeyword))
			{
				int iPosition = newKeyword[0] - '0';
				string sKeyNew = newKeyword.Substring(2);
				ILevelUpReward iluAddedSkill = skill.GetComponentsInChildren<StepAddSkill>()[iPosition].m_oAddedSkill as ILevelUpReward;
				if (iluAddedSkill != null)
					sDescriptionParsed = parseRewardDescription(iluAddedSkill, sKeyNew, _oGameEntity);
			}
			else if (isTriggerSkillParser(_sKeyword, out newKeyword))
			{
				// In "trigger0_oes0_duration" the digit names a StepTrigger child. The mod branch
				// reads the skill's own modifiers; the oes branch checks the index and needs an
				// ImpassOnEventSkill in that trigger.
				int iTriggerPosition = newKeyword[0] - '0';
				string sKeyNew = newKeyword.Substring(2);
				if (isModifierParser(sKeyNew, out newKeyword))
				{
					sDescriptionParsed = getModifierParsed(skill.getModifiers(), newKeyword, _oGameEntity);
				}
				else if (isOnEventSkillParser(sKeyNew, out newKeyword))
				{
					StepTrigger[] aoTriggers = skill.GetComponentsInChildren<StepTrigger>();
					if (iTriggerPosition < 0 || iTriggerPosition >= aoTriggers.Length)
					{
						Deb.logWarning(string.Format("Invalid StepTrigger index: {0} for skill {1}", iTriggerPosition, skill.name));
						sDescriptionParsed = "(invalid trigger index)";
					}
					else
					{
						int iOrder = newKeyword[0];
						StepTrigger oStepTrigger = aoTriggers[iTriggerPosition];
						var oOnEventSkillInTrigger = oStepTrigger.m_aoModifiers.OfType<ImpassOnEventSkill>().FirstOrDefault();
						if (oOnEventSkillInTrigger == null)
						{
							Deb.logWarning(string.Format("No ImpassOnEventSkill found in StepTrigger[{0}] for skill {1}", iTriggerPosition, skill.name));
							sDescriptionParsed = "(no OnEventSkill found)";
						}
						else
						{
							// The trigger's whole modifier list is passed, so the nested index
							// counts ImpassOnEventSkill entries within that trigger.
							sDescriptionParsed = getOnEventSkillParsed(oStepTrigger.m_aoModifiers, newKeyword, _oGameEntity);
						}
					}
				}
			}
			else if (isOnEventSkillParser(_sKeyword, out newKeyword))
			{
				sDescriptionParsed = getOnEventSkillParsed(skill.getModifiers(), newKeyword, _oGameEntity);
			}
			else if (isModifierParser(_sKeyword, out newKeyword))
			{
				sDescriptionParsed = getModifierParsed(skill.getModifiers(), newKeyword, _oGameEntity);
			}
			else if (isStatusParser(_sKeyword, out newKeyword))
			{
				sDescriptionParsed = getStatusParsed(skill.getModifiers(), newKeyword);
			}
			else
            {
				// The entity's active skill is set to this skill only during the lookup and then
				// restored, so anything reading the active skill while values are computed sees
				// the described skill.
				Skill oSkillToRestore = null;
				if (_oGameEntity != null)
                {
					oSkillToRestore = _oGameEntity.m_oSkills.m_oActiveSkill;
					_oGameEntity.m_oSkills.m_oActiveSkill = skill;
				}
				sDescriptionParsed = getSkillParsed(skill, _sKeyword, _oGameEntity);
				if (_oGameEntity != null)
					_oGameEntity.m_oSkills.m_oActiveSkill = oSkillToRestore;
			}
		}
		else
		{
			PassiveSkill passSkill = _oReward as PassiveSkill;
			if (passSkill != null)
			{
				if (isOnEventSkillParser(_sKeyword, out newKeyword))
				{
					sDescriptionParsed = getOnEventSkillParsed(passSkill.m_aoModifiers, newKeyword, _oGameEntity);
				}
				else if (isModifierParser(_sKeyword, out newKeyword))
				{
					sDescriptionParsed = getModifierParsed(passSkill.m_aoModifiers, newKeyword, _oGameEntity);
				}
				else if (isStatusParser(_sKeyword, out newKeyword))
				{
					sDescriptionParsed = getStatusParsed(passSkill.m_aoModifiers, newKeyword);
				}
			}
		}
		return sDescriptionParsed;
	}

	static string addColour(bool _bPositive , string _sStringToColor)
    {
		// Colors come from the CombatUI scene singleton as an eight-digit RGBA hex code for a
		// rich-text color tag.
		string s = ColorUtility.ToHtmlStringRGBA(_bPositive ? SceneSingleton<CombatUI>.Instance.m_oPositiveColor : SceneSingleton<CombatUI>.Instance.m_oNegativeColor);
		return "<color=#" + s + ">" + _sStringToColor + "</color>";

	}

	static string getSkillParsed(Skill _oSkill, string _sKeyWord, GameEntity _oGameEntity)
    {
		float getStringValue(float _fValue)
		{
			// Clamped at zero, so a value reduced below zero shows as 0.
			return System.MathF.Max(Utils.customRound(_fValue, 0.495f), 0f);
		}

		if (_oSkill == null)
		{
			return "null skill";
		}
		// The last character is the index and the rest the keyword, matched case-insensitively:
		// "damage1" is the second damage action. Enum.Parse throws for a name not in
		// eDescriptionKeywords.
		int iPosition = _sKeyWord[_sKeyWord.Length - 1] - '0';
		eDescriptionKeywords eKeyEnum = (eDescriptionKeywords)System.Enum.Parse(typeof(eDescriptionKeywords), _sKeyWord.Substring(0, _sKeyWord.Length - 1), true);
		int count;

		switch (eKeyEnum)
		{
			case eDescriptionKeywords.value:
				count = 0;
				// value, valueMin, valueMax, damage and heal number the actions of all skill
				// actions as one sequence. With action counts [2, 3], index 2 is the first action
				// of the second skill action; past the end gives "non".
				for (int idxStepStumble = 0; idxStepStumble < _oSkill.getSkillActions().Length; idxStepStumble++)
				{
					for (int j = 0; j < _oSkill.getSkillActions()[idxStepStumble].m_aoActions.Count; j++)
					{
						if (count == iPosition)
						{
							return _oSkill.getSkillActions()[idxStepStumble].m_aoActions[j].getValueString(_oSkill, _oSkill.getSkillActions()[idxStepStumble].m_bDontApplyEntityEffects);
						}
						count++;
					}
				}
				return "non";
			case eDescriptionKeywords.acc:
				float fAccUp = _oSkill.getSkillActions()[iPosition].m_fAccuracy - 1;
				// Accuracy is a multiplier: 1.5 shows +50%, and 0.5 shows -50% through the value's
				// own sign.
				return (fAccUp > 0 ? "+" : "") + (fAccUp * 100) + "%";
			case eDescriptionKeywords.strength:
				float fStrengh = _oSkill.m_fSkillStrength;
				float fCombatEffect = 0;
				// Index 0 uses the skill strength; index k above 0 uses the stumble strength of
				// skill action k-1. Any entity strength is added, and a nonzero bonus colors the
				// text by its sign.
				if (iPosition > 0)
				{
					fStrengh = _oSkill.getSkillActions()[iPosition - 1].m_iStumbleStrength;
				}
				if (_oGameEntity != null)
				{
					fCombatEffect = _oGameEntity.getStrength();
					fStrengh += fCombatEffect;
				}
				string sStrength = fStrengh.ToString();
				return fCombatEffect != 0 ? addColour(fCombatEffect > 0, sStrength) : sStrength;
			case eDescriptionKeywords.damage:
			case eDescriptionKeywords.heal:
				count = 0;
				for (int idxStepStumble = 0; idxStepStumble < _oSkill.getSkillActions().Length; idxStepStumble++)
				{
					for (int j = 0; j < _oSkill.getSkillActions()[idxStepStumble].m_aoActions.Count; j++)
					{
						if (count == iPosition)
						{
							float fDamage = _oSkill.getSkillActions()[idxStepStumble].m_aoActions[j].getValue(_oSkill, _oSkill.getSkillActions()[idxStepStumble].m_bDontApplyEntityEffects);
							float fDamageEffective = fDamage;
							float fEffectMultiplier = 1;
							// Only actions that allow entity effects get the bonus. The multiplier
							// is 1 plus Damage100 or Healing100, e.g. base 10 with 0.5 gives 15.
							// Color is applied only if the rounded result differs from the base.
							if (_oGameEntity != null && !_oSkill.getSkillActions()[idxStepStumble].m_bDontApplyEntityEffects)
							{
								fEffectMultiplier += _oGameEntity.m_oModifiers.getEffectValue(eKeyEnum == eDescriptionKeywords.damage ? eModifierStat.Damage100 : eModifierStat.Healing100);
								fDamageEffective *= fEffectMultiplier;
							}
							string stringValue = getStringValue(fDamageEffective).ToString();
                            if(fEffectMultiplier != 1 && fDamage != Utils.customRound(fDamageEffective, 0.495f))
                            {
								return addColour(fEffectMultiplier > 1, stringValue);
                            }
                            else
                            {
								return stringValue;
                            }
						}
						count++;
					}
				}
				return "non";
			case eDescriptionKeywords.valueMin:
				count = 0;
				for (int idxStepStumble = 0; idxStepStumble < _oSkill.getSkillActions().Length; idxStepStumble++)
				{
					for (int j = 0; j < _oSkill.getSkillActions()[idxStepStumble].m_aoActions.Count; j++)
					{
						if (count == iPosition)
						{
							return _oSkill.getSkillActions()[idxStepStumble].m_aoActions[j].getValueMinString(_oSkill, _oSkill.getSkillActions()[idxStepStumble].m_bDontApplyEntityEffects);
						}
						count++;
					}
				}
				return "non";
			case eDescriptionKeywords.valueMax:
				count = 0;
				for (int idxStepStumble = 0; idxStepStumble < _oSkill.getSkillActions().Length; idxStepStumble++)
				{
					for (int j = 0; j < _oSkill.getSkillActions()[idxStepStumble].m_aoActions.Count; j++)
					{
						if (count == iPosition)
						{
							return _oSkill.getSkillActions()[idxStepStumble].m_aoActions[j].getValueMaxString(_oSkill, _oSkill.getSkillActions()[idxStepStumble].m_bDontApplyEntityEffects);
						}
						count++;
					}
				}
				return "non";
			case eDescriptionKeywords.critChance:
				return  "+" + (_oSkill.getSkillActions()[iPosition].m_fCriticalBonus*100).ToString() + "%";
			case eDescriptionKeywords.movement:
				count = 0;
				for (int j = 0; j < _oSkill.getStepTargets().Length; j++)
				{
					if (_oSkill.getStepTargets()[j].m_bPathfinding)
					{
						if (count == iPosition)
						{
							// Counts only pathfinding target steps. Without an entity the per-AP
							// distance starts at 0. E.g. 2 per AP, fixed cost 3 and extra 1 give
							// 2*3+1 = 7.
							float fDistantePerAP = 0;
							if (_oGameEntity != null)
							{
								fDistantePerAP = _oGameEntity.m_oPathfinding.getDistancePerAP();
							}
							if (_oSkill.getStepTargets()[j].m_bFixedCost)
							{
								fDistantePerAP *= _oSkill.getStepTargets()[j].m_fFixedCost;
							}
							fDistantePerAP += _oSkill.getStepTargets()[j].m_fExtraMovePerAP;
							return fDistantePerAP.ToString();
						}
						count++;
					}
				}
				break;
			case eDescriptionKeywords.distance:
				for (int j = 0; j < _oSkill.getStepMoves().Length; j++)
				{
					if (j == iPosition)
					{
						float fDistance = _oSkill.getStepMoves()[j].m_fDistance;
						// A distance of zero or less shows "0" without the Move bonus; an index
						// past the last move step falls through to the not-implemented text.
						if (fDistance <= 0)   // AREE E TIRI SENZA MOVIMENTO
                        {
							return "0";
                        }
						if (_oGameEntity != null)
						{
							fDistance += _oGameEntity.m_oModifiers.getEffectValue(eModifierStat.Move);
						}
						return fDistance.ToString();
					}
				}
				break;
			case eDescriptionKeywords.range:
				count = 0;
				// Every radius of StepTarget and StepArea steps is numbered as one sequence in
				// step order. Targets scale by Range100 and areas by AreaSize100, e.g. radius 4
				// with 0.25 shows a positive-colored 5.
				for (int j = 0; j < _oSkill.getSteps().Length; j++)
				{
					StepTarget sTarget = _oSkill.getSteps()[j] as StepTarget;
					if (sTarget != null)
					{
						for (int i = 0; i < sTarget.m_oTarget.m_oRadius.m_afRadius.Length; i++)
						{
							if (iPosition == count)
							{
								float fRange = sTarget.m_oTarget.m_oRadius.m_afRadius[i];
								float fEffectMultiplier = 1;
								if (_oGameEntity != null)
                                {
									fEffectMultiplier += _oGameEntity.m_oModifiers.getEffectValue(eModifierStat.Range100);
									fRange *= fEffectMultiplier;
								}
								string stringValue = fRange.ToString();
								if (fEffectMultiplier != 1)
								{
									return addColour(fEffectMultiplier > 1, stringValue);
								}
								else
								{
									return stringValue;
								}
							}
							count++;
						}
					}
					else
					{
						StepArea sArea = _oSkill.getSteps()[j] as StepArea;
						if (sArea != null)
						{
							for (int i = 0; i < sArea.m_oArea.m_oTargetFilter.m_oRadius.m_afRadius.Length; i++)
							{
								if (iPosition == count)
								{
									float fAreaSize = sArea.m_oArea.m_oTargetFilter.m_oRadius.m_afRadius[i];
									float fEffectMultiplier = 1;
									if (_oGameEntity != null)
									{
										fEffectMultiplier += _oGameEntity.m_oModifiers.getEffectValue(eModifierStat.AreaSize100);
										fAreaSize *= fEffectMultiplier;
									}
									string stringValue = fAreaSize.ToString();
									if (fEffectMultiplier != 1)
									{
										return addColour(fEffectMultiplier > 1, stringValue);
									}
									else
									{
										return stringValue;
									}
								}
								count++;
							}
						}
					}
				}
				break;
		}
		// Reached when movement, distance or range match no index, and by keywords with no case
		// here, such as duration or chance.
		return "(not implemented skill)";
	}

	/// <summary>
	/// Key form is index, separator, rest, e.g. "0_duration", and the index counts only
	/// ImpassEffect entries. A rest that names a keyword reads from that effect; any other rest,
	/// such as "damage0", is parsed on the effect's own skill.
	/// </summary>
	public static string getModifierParsed(this List<ImpassModifier> _aoEffects, string _sKeyWord, GameEntity _oGameEntity)
    {
		int iPosition = _sKeyWord[0] - '0';
		string keyWordNew = _sKeyWord.Substring(2);
		if (System.Enum.TryParse(keyWordNew, true, out eDescriptionKeywords eKeyEnum))
		{
			int count = 0;

			for (int i = 0; i < _aoEffects.Count; i++)
			{
				ImpassEffect effect = _aoEffects[i] as ImpassEffect;
				if (effect != null)
				{
					if (count == iPosition)
					{
						switch (eKeyEnum)
						{
							case eDescriptionKeywords.value:
								return effect.getPositiveNegativeSign() + effect.getSimpleValueText();
							case eDescriptionKeywords.duration:
								return effect.m_iDuration.ToString();
							case eDescriptionKeywords.chance:
								// Chance is a fraction, so 0.25 shows 25%.
								return (effect.getChance() * 100).ToString() + "%";
						}
					}
					// If the keyword has no case above, the effect at the index falls through
					// here, and the loop ends with the not-implemented text.
					count++;
				}
			}
		}
		else
		{
			int count = 0;

			for (int i = 0; i < _aoEffects.Count; i++)
			{
				ImpassEffect effect = _aoEffects[i] as ImpassEffect;
				if (effect != null)
				{
					if (count == iPosition)
					{
						if (effect.m_oSkill != null)
						{
							effect.m_oSkill.resetLists();
							return parseRewardDescription(effect.m_oSkill, keyWordNew, _oGameEntity);
						}
						else
                        {
							// Pauses the Unity Editor when the effect has no skill; parsing then
							// continues to the not-implemented text.
							Debug.Break();
                        }

					}
					count++;
				}

			}
		}
		return "(not implemented modifier)";
	}

	public static string getStatusParsed(this List<ImpassModifier> _aoEffects,string _sKeyWord)
    {
		int iPosition = _sKeyWord[0] - '0';
		string keyWordNew = _sKeyWord.Substring(2);
		// Uses the same key form as getModifierParsed but counts only ImpassStatus entries;
		// Enum.Parse throws for an unknown name.
		eDescriptionKeywords eKeyEnum = (eDescriptionKeywords)System.Enum.Parse(typeof(eDescriptionKeywords), keyWordNew, true);

		int count = 0;

		for (int i = 0; i < _aoEffects.Count; i++)
		{
			ImpassStatus status = _aoEffects[i] as ImpassStatus;
			if(status != null)
			{
				if (count == iPosition)
				{
					switch (eKeyEnum)
					{
						case eDescriptionKeywords.duration:
							return status.m_iDuration.ToString();
						case eDescriptionKeywords.level:
							return status.m_iLevel.ToString();
						case eDescriptionKeywords.chance:
							return (status.getChance()*100).ToString()+"%";
					}
				}
				count++;
			}
		}
		return "(not implemented status)";
	}
    public static string getOnEventSkillParsed(this List<ImpassModifier> _aoEffects, string _sKeyWord, GameEntity _oGameEntity)
    {
		int iPosition = _sKeyWord[0] - '0';

		// Recounts the list on every call, so each use below repeats the search for the indexed
		// ImpassOnEventSkill.
		ImpassOnEventSkill getOnEventSkill()
        {
			int count = 0;

			for (int i = 0; i < _aoEffects.Count; i++)
			{
				ImpassOnEventSkill oOnEventSkill = _aoEffects[i] as ImpassOnEventSkill;
				if (oOnEventSkill != null)
				{
					if (count == iPosition)
					{
						return oOnEventSkill;
					}
					count++;
				}
			}
			return null;
		};

		// The rest selects a trigger path, a mod or status path on the on-event skill's modifiers,
		// duration or chance of the entry itself, a nested oes path, or otherwise a getSkillParsed
		// keyword on its skill.
		string sKeyNew = _sKeyWord.Substring(2);
		if (getOnEventSkill() != null)
		{
			getOnEventSkill().getSkill().resetLists();

			if (isTriggerSkillParser(sKeyNew, out string keyWordNew))
			{
				// "trigger0_oes0_duration" leaves "0_oes0_duration": iOrder is 0 and
				// "oes0_duration" continues. The mod branch reads the on-event skill's modifiers,
				// not a trigger's.
				int iOrder = keyWordNew[0] - '0';
				string sResult = "";
				string sKeyNew2 = keyWordNew.Substring(2);
				if (isModifierParser(sKeyNew2, out keyWordNew))
				{
					sResult = getModifierParsed(getOnEventSkill().getSkill().getModifiers(), keyWordNew, _oGameEntity);
				}
				else if (isOnEventSkillParser(sKeyNew2, out keyWordNew))
				{
					StepTrigger[] aoTriggers = getOnEventSkill().getSkill().GetComponentsInChildren<StepTrigger>();
					if (iOrder < 0 || iOrder >= aoTriggers.Length)
					{
						Deb.logWarning(string.Format("Invalid StepTrigger index: {0} for skill {1}", iOrder, getOnEventSkill().getSkill().name));
						sResult = "(invalid trigger index)";
					}
					else
					{
						StepTrigger oStepTrigger = aoTriggers[iOrder];
						
						// Cerca ImpassOnEventSkill nello StepTrigger
						var oOnEventSkillInTrigger = oStepTrigger.m_aoModifiers.OfType<ImpassOnEventSkill>().FirstOrDefault();
						if (oOnEventSkillInTrigger == null)
						{
							Deb.logWarning(string.Format("No ImpassOnEventSkill found in StepTrigger[{0}] for skill {1}", iOrder, getOnEventSkill().getSkill().name));
							sResult = "(no OnEventSkill found)";
						}
						else
						{
							// Wrapping the entry in a one-element list lets the nested index 0
							// address it, so "0_duration" returns its duration.
							sResult = new List<ImpassModifier> { oOnEventSkillInTrigger }.getOnEventSkillParsed(keyWordNew, _oGameEntity);
						}
					}
				}
				return sResult;
			}
			else if (isModifierParser(sKeyNew, out keyWordNew) || isStatusParser(sKeyNew, out keyWordNew))
			{
				if (isModifierParser(sKeyNew, out keyWordNew))
				{
					return getModifierParsed(getOnEventSkill().getSkill().getModifiers(), keyWordNew, _oGameEntity);
				}
				else if (isStatusParser(sKeyNew, out keyWordNew))
				{
					return getStatusParsed(getOnEventSkill().getSkill().getModifiers(), keyWordNew);
				}
			}
			else if (System.Enum.TryParse(sKeyNew, true, out eDescriptionKeywords eKeyEnum))
			{
				// Only duration and chance are handled for the entry itself; other names reach the
				// not-implemented text.
				switch (eKeyEnum)
				{
					case eDescriptionKeywords.duration:
						return getOnEventSkill().m_iDuration.ToString();
					case eDescriptionKeywords.chance:
						return  (getOnEventSkill().getChance() * 100).ToString() + "%";
				}
			}
			else if (isOnEventSkillParser(sKeyNew, out keyWordNew))
			{
				return getOnEventSkill().getSkill().getModifiers().getOnEventSkillParsed(keyWordNew, _oGameEntity);
			}
			else
			{
				Skill oSkillToRestore = null;
				if (_oGameEntity != null)
				{
					oSkillToRestore = _oGameEntity.m_oSkills.m_oActiveSkill;
					_oGameEntity.m_oSkills.m_oActiveSkill = getOnEventSkill().getSkill();
				}
				var s = getSkillParsed(getOnEventSkill().getSkill(), sKeyNew, _oGameEntity);
				if (_oGameEntity != null)
					_oGameEntity.m_oSkills.m_oActiveSkill = oSkillToRestore;
				return s;
			}
		}
        else
        {
			return "no onEventSkill";
        }
		return "(not implemented OES)";
	}

	/// <summary>
	/// Names are matched case-insensitively against placeholder text, so they must match what
	/// descriptions write; each parse method handles only some of them.
	/// </summary>
	public enum eDescriptionKeywords
	{
		value,
		valueMin,
		valueMax,
		damage,
		heal,
		critDamage,
		critChance,
		acc,
		range,
		strength,
		distance,
		movement,
		duration,
		chance,
		level
	}
}
