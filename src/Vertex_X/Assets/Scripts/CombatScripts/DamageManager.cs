/*
 * Turns Attack and Heal objects into combat effects and floating popups. attack runs hit feedback
 * (impact, shake, freeze, facing, camera shake), adds threat, records the damage per target,
 * passes it to the target's combat component and then spawns popups. Each popup is instantiated
 * from one of the prefab fields by getEntityTextNumberInUI and handed to
 * CombatManager.addEntityNumbers. Per-target damage totals live in two dictionaries, one for real
 * hits and one for previews, which clearDamage empties separately. Shake and zoom work by adding a
 * fresh component to the relevant transform on each call.
 */
using System.Collections.Generic;
using UnityEngine;

public class DamageManager : SceneSingleton<DamageManager>
{
    /// <summary>
    /// Divisor that turns damage into character shake strength: 16 damage gives a shake of 2.
    /// </summary>
    private const float SHAKE_DAMAGE_PROPORTION = 8;
    public NumbersUI m_oDodgeFX;
    public NumbersUI m_oMissFX;
    public NumbersUI m_oDamageFX;
    public NumbersUI m_oHealFX;
    public NumbersUI m_oModifierFXUp;
    public NumbersUI m_oModifierFXDown;

    public NumbersUI m_oExperienceFX;
    public NumbersUI m_oLevelUpFX;

    public StatusNumbersUI m_oStatusFX;
    public StatusNumbersUI m_oBlightedStatusFX;

    public NumbersUI m_oItemsFX;
    public NumbersUI m_oEquipmentFX;
    public NumbersUI m_oEatFoodFX;
    public NumbersUI m_oItemLostFX;
    public NumbersUI m_oShredFX;
    public NumbersUI m_oArmorHitFX;

    public AnimationCurve m_oZoomCurve;

    /// <summary>
    /// This freeze length is used for the target, for the attacker and as the last argument to the
    /// camera shake.
    /// </summary>
    [Header("Constants")] public float m_fHitFreezeTime = .2f;
    public float m_fHitShakeDuration = .25f;
    public float m_fHitShakeAmount = 3;
    public float m_fZoomDuration = .25f;
    public float m_fZoomMoveAmount = .25f;
    public float m_fHitZoomAmount = 3;

    /// <summary>
    /// attack checks these switches; turning one off skips only that effect.
    /// </summary>
    [Header("Debugs")] public bool DEBUG_CAMERA_SHAKE_WHEN_HIT = true;
    public bool DEBUG_IMPACT_WHEN_HIT = true;
    public bool DEBUG_CHARACTER_SHAKE_WHEN_HIT = true;
    public bool DEBUG_FREEZE_WHEN_RECEIVE_HIT = true;
    public bool DEBUG_FREEZE_WHEN_HITTING = true;
    public bool DEBUG_FACE_WHEN_HIT = true;

    /// <summary>
    /// addDamageDealtInThisSkill accumulates damage per target here; previews go to a separate
    /// dictionary so they do not add to the real totals.
    /// </summary>
    public Dictionary<GameEntity, float> m_aoDamageDealt = new Dictionary<GameEntity, float>();
    public Dictionary<GameEntity, float> m_aoDamageDealtPreview = new Dictionary<GameEntity, float>();

    /// <summary>
    /// destroyHitFXs destroys every non-null entry and then empties the list.
    /// </summary>
    public List<GameObject> m_aoHitFXsScene = new List<GameObject>();

    /// <summary>
    /// Applies one attack in this order: early exit, feedback effects, camera shake, threat, damage
    /// record and receiveHit, then popups.
    /// </summary>
    public void attack(Attack _oAttack, Vector2 _vAttackPosition, bool _bHideHitFX, bool _bDoShake = true, bool _bShowText = true)
    {
        // Zones and targets flagged m_bInfinite get nothing: no effects, threat, damage or popups.
        if (_oAttack.m_oTarget.isZone() || _oAttack.m_oTarget.m_oCombat?.m_bInfinite == true)
        {
            return;
        }

        updateCheats(_oAttack);
        Vector2 vRelative;
        // Direction from the hit point to the target, measured to the centre for radius shapes and
        // to the closest shape point otherwise; e.g. a hit at (0,0) on a radius target at (3,4)
        // gives (3,4).
        if (_oAttack.m_oTarget.m_oShapeC.m_oShape is ShapeRadius)
        {
            vRelative = _oAttack.m_oTarget.getPosition() - _vAttackPosition;
        }
        else
        {
            vRelative = _oAttack.m_oTarget.m_oShapeC.m_oShape.getClosestPointFromShape(_vAttackPosition) - _vAttackPosition;
        }
        // Body feedback is skipped while the target has an imminent multiturned skill, but camera
        // shake, threat and damage still apply.
        bool bCanShowDamageEffects = !_oAttack.m_oTarget.hasSkills() || !_oAttack.m_oTarget.m_oSkills.hasImminentMultiturnedSkill();
        if (bCanShowDamageEffects)
        {
            // The impact animation plays only for Normal hit types.
            if (DEBUG_IMPACT_WHEN_HIT && _oAttack.m_eAttackType == global::Attack.eHitType.Normal)
            {
                _oAttack.m_oTarget.m_oVisual.impactAnimation(vRelative);
            }
            if (_bDoShake && DEBUG_CHARACTER_SHAKE_WHEN_HIT)
            {
                // Shake strength is the current damage value divided by SHAKE_DAMAGE_PROPORTION.
                doCharacterShake(_oAttack.m_oTarget, updateShakeCheat(_oAttack));
            }
            if (DEBUG_FREEZE_WHEN_RECEIVE_HIT)
            {
                _oAttack.m_oTarget.m_oVisual?.freeze(m_fHitFreezeTime);
            }
            // The attacker freezes too, unless it hit itself.
            if (_oAttack.m_oAttacker != null && DEBUG_FREEZE_WHEN_HITTING && _oAttack.m_oTarget != _oAttack.m_oAttacker)
            {
                _oAttack.m_oAttacker.m_oVisual?.freeze(m_fHitFreezeTime);
            }
            if (DEBUG_FACE_WHEN_HIT)
            {
                // The target turns toward the attack position.
                _oAttack.m_oTarget.m_vFacingTo = _vAttackPosition;
                GameUtils.setCalculatedFacing(_oAttack.m_oTarget, false);
            }
        }
        if (DEBUG_CAMERA_SHAKE_WHEN_HIT)
        {
            shakeCamera();
        }

        if (_oAttack.m_oAttacker != null)
        {
            StateMachineSingleton<CombatManager>.Instance.addThreat(_oAttack.m_oTarget, _oAttack.m_oAttacker);
        }

        // The value is read once so that the record and receiveHit see the same amount.
        float fDamage = _oAttack.m_oDamage.getValue();
        addDamageDealtInThisSkill(_oAttack.m_oTarget, fDamage, false);
        _oAttack.m_oTarget.m_oCombat.receiveHit(fDamage, vRelative, _bHideHitFX, _oAttack.m_eAttackType, _oAttack.m_eHitImpactType);

        // Popups appear only when _bShowText is set; the armor popup also needs
        // armorPopupCanBeShown.
        if (_bShowText)
        {
            doDamage(_oAttack);
            if (_oAttack.m_oDamage.armorPopupCanBeShown())
            {
                doArmor(_oAttack);
            }
        }
    }

    /// <summary>
    /// Empties either the preview totals or the real totals, not both.
    /// </summary>
    public void clearDamage(bool _bPreview = false)
    {
        if (_bPreview)
        {
            m_aoDamageDealtPreview.Clear();
        }
        else
        {
            m_aoDamageDealt.Clear();
        }
    }

    /// <summary>
    /// Sums every entry of the dictionary chosen by _bPreview, e.g. {A: 5, B: 7} gives 12.
    /// </summary>
    public float getDamageDealtInThisSkill(GameEntity _oE, bool _bPreview)
    {
        float fDamage = 0;
        var oDictionary = _bPreview ? m_aoDamageDealtPreview : m_aoDamageDealt;
        foreach (var kp in oDictionary)
        {
            fDamage += kp.Value;
        }

        return fDamage;
    }

    /// <summary>
    /// Adds to the target's running total and creates the entry on the first hit, so 5 then 3 gives
    /// 8.
    /// </summary>
    public void addDamageDealtInThisSkill(GameEntity _oE, float _fDamage, bool _bPreview)
    {
        if (_bPreview)
        {
            if (m_aoDamageDealtPreview.ContainsKey(_oE))
            {
                m_aoDamageDealtPreview[_oE] += _fDamage;
            }
            else
            {
                m_aoDamageDealtPreview[_oE] = _fDamage;
            }
        }
        else
        {
            if (m_aoDamageDealt.ContainsKey(_oE))
            {
                m_aoDamageDealt[_oE] += _fDamage;
            }
            else
            {
                m_aoDamageDealt[_oE] = _fDamage;
            }
        }
    }

    /// <summary>
    /// Zones are skipped; otherwise the heal amount is applied before its popup is shown.
    /// </summary>
    public void heal(Heal _oHeal)
    {
        if (_oHeal.m_oTarget.isZone())
        {
            return;
        }

        _oHeal.m_oTarget.m_oCombat.heal(_oHeal.getHealAmount());
        doHeal(_oHeal);
    }

    /// <summary>
    /// Instantiates a copy of the popup prefab, parented to the target only when
    /// _bUseEntityAsParent is set, and fills its text. Callers cast the result with as, so the
    /// prefab must carry the expected subtype or the cast yields null.
    /// </summary>
    NumbersUI getEntityTextNumberInUI(NumbersUI _oSource, GameEntity _oTarget, string _sNumber = "", string _sWord = "", bool _bUseEntityAsParent = false)
    {
        NumbersUI oText = GameObject.Instantiate(_oSource, _bUseEntityAsParent ? _oTarget.transform : null);
        oText.setNumbers(_sNumber, _sWord);
        return oText;
    }

    public void setModifiersNumbers(ImpassEffect _oModifier, GameEntity _oT, bool _bAddingModifier = true)
    {
        // The sign follows the modifier's polarity and flips when the modifier is removed, so
        // removing a positive modifier shows " - ". The up or down prefab is picked the same way
        // from isPositive(true).
        string sText = (_bAddingModifier ? _oModifier.isPositive() : !_oModifier.isPositive()) ? " + " : " - ";
        sText += _oModifier.getValueString(1, -1);
        bool bShowAsGoodModifier = _bAddingModifier ? _oModifier.isPositive(true) : !_oModifier.isPositive(true);
        StateMachineSingleton<CombatManager>.Instance.addEntityNumbers(_oT, getEntityTextNumberInUI(bShowAsGoodModifier ? m_oModifierFXUp : m_oModifierFXDown, _oT, sText));
    }

    public void doMiss(GameEntity _oTarget)
    {
        StateMachineSingleton<CombatManager>.Instance.addEntityNumbers(_oTarget, getEntityTextNumberInUI(m_oMissFX, _oTarget));
        SceneSingleton<SoundManager>.Instance.m_oMissSound.play();
    }

    public void doDodge(GameEntity _oTarget, Vector2 _vHitPoint)
    {
        // The sidestep direction is perpendicular to the hit line and flips when the hit comes
        // from the left: target (0,0) and hit (−1,0) give (0,1), flipped to (0,−1).
        Vector2 vDodgeDir = Vector2.Perpendicular(_oTarget.getPosition() - _vHitPoint).normalized;
        if (_vHitPoint.x < _oTarget.getPosition().x)
        {
            vDodgeDir = -vDodgeDir;
        }

        _oTarget.m_oVisual.impactAnimation(vDodgeDir);
        StateMachineSingleton<CombatManager>.Instance.addEntityNumbers(_oTarget, getEntityTextNumberInUI(m_oDodgeFX, _oTarget));
        SceneSingleton<SoundManager>.Instance.m_oDodgeSound.play();
    }

    public void doHealBlight(GameEntity _oTarget, float _fValue)
    {
        // This popup method, like the others that check it, returns early when the entity's
        // ShowNumbers is false.
        if (!_oTarget.ShowNumbers)
        {
            return;
        }
        HealNumbersUI oHeal = getEntityTextNumberInUI(m_oHealFX, _oTarget) as HealNumbersUI;
        oHeal.setHeal(_fValue);
        StateMachineSingleton<CombatManager>.Instance.addEntityNumbers(_oTarget, oHeal);
    }

    public void doStatus(GameEntity _oTarget, float _fNumber, eStatus _eStatus, int _iLevel = 1, bool _bShowStatusWord = true)
    {
        if (!_oTarget.ShowNumbers)
        {
            return;
        }
        StatusNumbersUI oStatus;
        // Blighted uses its own prefab; all other statuses share m_oStatusFX.
        if (_eStatus == eStatus.Blighted)
        {
            oStatus = getEntityTextNumberInUI(m_oBlightedStatusFX, _oTarget) as StatusNumbersUI;
        }
        else
        {
            oStatus = getEntityTextNumberInUI(m_oStatusFX, _oTarget) as StatusNumbersUI;
        }

        // The word is the translated status plus " xN" above level 1, so level 3 appends " x3";
        // colour and sprite are looked up by the enum's name.
        string sNumber = GameUtils.translatedText(_eStatus) + (_iLevel > 1 ? " x" + _iLevel : "");
        oStatus.setStatus(_eStatus, _bShowStatusWord ? sNumber : "", _fNumber);
        oStatus.m_oNumber.color = SceneSingleton<CombatUI>.Instance.getKeywordColor(_eStatus.ToString());
        oStatus.setSprite(SceneSingleton<CombatUI>.Instance.getKeywordSprite(_eStatus.ToString()));
        StateMachineSingleton<CombatManager>.Instance.addEntityNumbers(_oTarget, oStatus);
    }

    public void doImmuneStatus(GameEntity _oTarget, eStatus _eStatus)
    {
    }

    public void doResistanceStatus(GameEntity _oTarget, eStatus _eStatus)
    {
    }

    public void doDamage(Attack _oAttack)
    {
        if (!_oAttack.m_oTarget.ShowNumbers)
        {
            return;
        }

        DamageNumbersUI oDamage = getEntityTextNumberInUI(m_oDamageFX, _oAttack.m_oTarget) as DamageNumbersUI;
        oDamage.setDamage(_oAttack.m_oDamage);
        StateMachineSingleton<CombatManager>.Instance.addEntityNumbers(_oAttack.m_oTarget, oDamage);
    }

    public void doArmor(Attack _oAttack)
    {
        if (!_oAttack.m_oTarget.ShowNumbers)
        {
            return;
        }
        NumbersUI oArmor = getEntityTextNumberInUI(m_oArmorHitFX, _oAttack.m_oTarget);
        oArmor.setNumbers(_oAttack.m_oDamage.m_fArmor.ToString(), "");
        StateMachineSingleton<CombatManager>.Instance.addEntityNumbers(_oAttack.m_oTarget, oArmor);
    }

    public void doShred(GameEntity _oTarget, int _iQuantity)
    {
        if (!_oTarget.ShowNumbers)
        {
            return;
        }

        NumbersUI oText = getEntityTextNumberInUI(m_oShredFX, _oTarget);
        oText.setNumbers("- " + _iQuantity, "");
        StateMachineSingleton<CombatManager>.Instance.addEntityNumbers(_oTarget, oText);
        SceneSingleton<SoundManager>.Instance.m_oShredSound.play();
    }

    public void doHeal(Heal _oHeal)
    {
        if (!_oHeal.m_oTarget.ShowNumbers)
        {
            return;
        }

        HealNumbersUI oHeal = getEntityTextNumberInUI(m_oHealFX, _oHeal.m_oTarget) as HealNumbersUI;
        // The amount is rounded to a whole number, e.g. 7.4 shows 7.
        oHeal.setHeal(Mathf.RoundToInt(_oHeal.getHealAmount()));
        StateMachineSingleton<CombatManager>.Instance.addEntityNumbers(_oHeal.m_oTarget, oHeal);
    }

    public void doItem(GameEntity _oTarget, Item _oItem, int _iQuantity)
    {
        if (!_oTarget.ShowNumbers)
        {
            return;
        }

        bool bIsEquipment = _oItem is Equipment;
        // Equipment shows one translated notice with the equipment prefab; other items show their
        // translated type and quantity, such as " x3".
        string sText = bIsEquipment ? Utils.getTranslation("ui_newEquipmentFound") : GameUtils.translatedText(_oItem.m_iType) + " x" + _iQuantity;
        NumbersUI oText = getEntityTextNumberInUI(bIsEquipment ? m_oEquipmentFX : m_oItemsFX, _oTarget, "", sText);
        oText.setSprite(_oItem.m_oSprite);
        StateMachineSingleton<CombatManager>.Instance.addEntityNumbers(_oTarget, oText);
    }

    public void doItemLost(GameEntity _oTarget, Item _oItem, int _iQuantity = 1)
    {
        if (!_oTarget.ShowNumbers)
        {
            return;
        }

        bool bIsEquipment = _oItem is Equipment;
        // The quantity is shown only when it is above 1.
        string sText = _iQuantity > 1 ? _iQuantity.ToString() : "";
        NumbersUI oText = getEntityTextNumberInUI(bIsEquipment ? m_oItemLostFX : m_oItemLostFX, _oTarget, sText);
        oText.setSprite(_oItem.m_oSprite);
        StateMachineSingleton<CombatManager>.Instance.addEntityNumbers(_oTarget, oText);
    }

    public void doEat(GameEntity _oTarget)
    {
        if (!_oTarget.ShowNumbers)
        {
            return;
        }

        StateMachineSingleton<CombatManager>.Instance.addEntityNumbers(_oTarget, getEntityTextNumberInUI(m_oEatFoodFX, _oTarget));
    }

    void updateCheats(Attack _oAttack)
    {
    }

    float updateShakeCheat(Attack _oAttack)
    {
        // Returns the damage's current final value, which is used as the shake input.
        return _oAttack.m_oDamage.getValue();
    }

    void doCharacterShake(GameEntity _oTarget, float _fDamage)
    {
        // A new ShakeBehaviour lasting 0.25 seconds is added on every hit.
        float fShake = _fDamage / SHAKE_DAMAGE_PROPORTION;
        ShakeBehaviour oSB = _oTarget.m_oVisual.m_oShakeTransform.gameObject.AddComponent<ShakeBehaviour>();
        oSB.setShake(fShake, .25f, false, ShakeBehaviour.eShakeType.POSITION, ShakeBehaviour.eShakeMethod.RANDOM);
        oSB.start();
    }

    public void shakeCamera()
    {
        // Shake is skipped only when options are loaded and shake is turned off; with no options
        // loaded it still runs.
        if (DataManager.SaveDataOptions != null && !DataManager.SaveDataOptions.m_bShake)
        {
            return;
        }
        ShakeBehaviour oSB = SceneSingleton<GameplayManager>.Instance.m_oCombatCameraTransform.gameObject.AddComponent<ShakeBehaviour>();
        oSB.setShake(m_fHitShakeAmount, m_fHitShakeDuration, true, ShakeBehaviour.eShakeType.POSITION, ShakeBehaviour.eShakeMethod.RANDOM, m_fHitFreezeTime);
        // The shake starts from the stored initial combat camera position.
        oSB.start(SceneSingleton<ShakeManager>.Instance.m_vInitialCombatCameraPos);
    }

    public void zoomCamera(Vector2 _vAttackPos)
    {
        // Adds a fresh CameraZoom that zooms toward the attack position along m_oZoomCurve.
        CameraZoom oCZ = SceneSingleton<GameplayManager>.Instance.m_oCombatCameraTransform.gameObject.AddComponent<CameraZoom>();
        oCZ.setZoom(m_fZoomDuration, m_fHitZoomAmount, m_oZoomCurve, _vAttackPos, m_fZoomMoveAmount);
    }

    public void destroyHitFXs()
    {
        foreach (var oS in m_aoHitFXsScene)
        {
            // The null check also skips entries whose objects were already destroyed, which Unity
            // reports as null.
            if(oS != null)
            {
                Destroy(oS);
            }

        }
        m_aoHitFXsScene.Clear();
    }
}
