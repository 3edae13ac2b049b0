/*
 * Holds one status effect applied as a modifier, with an optional level, a turn duration inherited
 * from the base modifier and its spawn effects. The constructors fix the status and optionally a
 * turn count, and initialize then records the starting level as the value to restore and draws a
 * random extra ID. Level methods only act for statuses that hasLevel accepts; other statuses
 * report level 1. Static helpers classify statuses for icon stacking, UI numbers and scoring.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using Sirenix.OdinInspector;

[Serializable]
public class ImpassStatus  : ImpassModifier
{
    [Header("Status Type")]
    public eStatus m_eStatus;
    public eStatusAddingType m_eAddingStatusType;
    public bool m_bIrresistible = false;
    [NonSerialized]
    public bool m_bIsFromZone = false;
    [NonSerialized]
    public GameEntity m_oLinkedEntity = null;
    [NonSerialized]
    public string m_sExtraID;
    [Header("Status Properties")]
    public int m_iLevel = 1;
    public float m_fCoverHeight = -1;
    [SerializeField]
    public SpawnFX[] m_aoSpawnFX = new SpawnFX[0];
    [NonSerialized]
    public List<GameObject> m_aoSpawnedParticleSystem = new List<GameObject>();
    /// <summary>
    /// Level that resetLevel restores; initialize, addLevel and setLevel keep it equal to m_iLevel,
    /// so only direct writes to m_iLevel are undone by resetLevel.
    /// </summary>
    [SerializeField]
    int m_iTempLevel = 1;
    /// <summary>
    /// Odin inspector dropdown offering the three listed statuses.
    /// </summary>
    static public IEnumerable m_aeCorruption = new ValueDropdownList<eStatus>()
    {
        eStatus.Tainted,
        eStatus.Deranged,
        eStatus.Fractured
    };

    public ImpassStatus(eStatus _oE){
        m_eStatus = _oE;
    }
    public ImpassStatus(eStatus _oE, int _iTurns){
        m_eStatus = _oE;
        m_iDuration = _iTurns;
        m_eDurationType = eDurationType.Turns;
    }
    public ImpassStatus(){
    }
    public override void initialize(GameObject _oObj)
    {
        base.initialize(_oObj);
        m_iTempLevel = m_iLevel;
        // The extra ID comes from the random utility and is kept by duplicate, so copies share it.
        m_sExtraID = RandomUtils.getInt(null, "[Modifier] Extra ID").ToString();
    }
    /// <summary>
    /// Builds a fresh status and copies fields before the base values. m_eStatus is set before
    /// setLevel because setLevel ignores statuses without levels. The spawn FX array is shared by
    /// reference, and the spawned particle list starts empty.
    /// </summary>
    public override ImpassModifier duplicate(GameObject _oObj)
    {
        ImpassStatus oStatus = new ImpassStatus();
        oStatus.m_sExtraID = m_sExtraID;
        oStatus.m_eStatus = m_eStatus;
        oStatus.setLevel(m_iLevel);
        oStatus.m_eAddingStatusType = m_eAddingStatusType;
        oStatus.m_oLinkedEntity = m_oLinkedEntity;
        oStatus.m_bIsFromZone = m_bIsFromZone;
        oStatus.m_bIrresistible = m_bIrresistible;
        oStatus.m_fCoverHeight = m_fCoverHeight;
        oStatus.m_aoSpawnFX = m_aoSpawnFX;
        copyBaseValues(oStatus, _oObj);
        return oStatus;
    }
    /// <summary>
    /// Turns go down when the base allows it and either no entity is given, the status is Sinking
    /// or Reviving, or the entity is in no zone or trigger carrying this modifier's ID.
    /// </summary>
    public override bool canDecreaseTeamTurn(GameEntity _oE = null)
    {
        if(!base.canDecreaseTeamTurn(_oE)){
            return false;
        }
        if(_oE == null){
            return true;
        }
        if(m_eStatus == eStatus.Sinking 
        || m_eStatus == eStatus.Reviving){
            return true;
        }
        if(SceneSingleton<ZoneManager>.Instance.isAnyIDFromEntityInZone(m_sID, _oE)
        || GameUtils.isAnyIDFromEntityInTrigger(m_sID, _oE)){
            return false;
        }
        return true;
    }
    /// <summary>
    /// For levelled statuses only the levels decide, so equal levels give false. Otherwise an
    /// infinite status beats a finite one, and a team-turned status wins when its full duration
    /// exceeds the other's current count, for example 4 against 2 remaining.
    /// </summary>
    public bool isBetter(ImpassStatus _oStatus)
    {
        if(hasLevel(m_eStatus)){
            if(getLevel() > _oStatus.getLevel()) {
                return true;
            }else{
                return false;
            }
        }
        if(isInfinite() && !_oStatus.isInfinite()){
            return true;
        }
        if(isTeamTurned() && _oStatus.isTeamTurned() && m_iDuration > _oStatus.m_iCurrentDuration){
            return true;
        }
        return false;
    }
    public int getLevel()
    {
        if(hasLevel(m_eStatus)){
            return m_iLevel;
        }
        return 1;
    }
    public void addLevel(int _iLevel)
    {
        if(hasLevel(m_eStatus)){
            m_iLevel += _iLevel;
            m_iTempLevel = m_iLevel;
        }
    }
    public void setLevel(int _iLevel)
    {
        if(hasLevel(m_eStatus)){
            m_iLevel = _iLevel;
            m_iTempLevel = m_iLevel;
        }
    }
    /// <summary>
    /// The multiplier is rounded up before use: 1.5 becomes 2, so a 3-turn status becomes 6 turns,
    /// and the current count is reset to the new total. Doom and Sinking are never multiplied.
    /// </summary>
    public void multiplyTurns(float _iMultiplier)
    {
        if(isTeamTurned() && canTurnsBeMultiplied()){
            m_iDuration *= Mathf.CeilToInt(_iMultiplier);
            m_iCurrentDuration = m_iDuration;
        }
    }
    bool canTurnsBeMultiplied()
    {
        return m_eStatus != eStatus.Doom 
        && m_eStatus != eStatus.Sinking;
    }
    /// <summary>
    /// These statuses show one icon rather than one per stack.
    /// </summary>
    public static bool dontStackIcons(eStatus _e)
    {
        return _e == eStatus.Doom
        || _e == eStatus.Blinded 
        || _e == eStatus.VitalLink 
        || _e == eStatus.Thorned
        || _e == eStatus.Marked;
    }
    public void resetLevel()
    {
        m_iLevel = m_iTempLevel;
    }
    public override string getText(bool _bForSelf = false)
    {
        // Fills the combat "skill_status" text with the translated status name.
        string szText = Utils.getTranslation("skill_status", "combat", false);
        GameUtils.substituteTag(ref szText, new string[]{GameUtils.translatedText(m_eStatus)});
        return szText;
    }
    /// <summary>
    /// Fills the status description's tags with numbers that depend on the status. Burning at level
    /// 3 gives "6". Poisoned adds the common poison effect. Enraged and BlightRush scale their
    /// common effect by 100, and statuses not listed here get no values.
    /// </summary>
    public string getPopupStatusInfo()
    {
        string sInfo = Utils.getTranslation("status_" + m_eStatus.ToString(), "effects", false);
        string[] a_Info2 = new string[]{};
        if (m_eStatus == eStatus.Burning
        || m_eStatus == eStatus.Bleeding){
            a_Info2 = new string[]{(2 * getLevel()).ToString()};
        }else if (m_eStatus == eStatus.Poisoned){
            a_Info2 = new string[]{(2 * getLevel()).ToString(), SceneSingleton<CommonStats>.Instance.getEffectFrom(eStatus.Poisoned).ToString()};
        }else if (m_eStatus == eStatus.Marked
        || m_eStatus == eStatus.Blinded
        || m_eStatus == eStatus.VitalLink
        || m_eStatus == eStatus.Thorned){
            a_Info2 = new string[]{getLevel().ToString()};
        }else if (m_eStatus == eStatus.Enraged){
            a_Info2 = new string[]{(SceneSingleton<CommonStats>.Instance.getEffectFrom(eStatus.Enraged) * getLevel() * 100).ToString()};
        }else if (m_eStatus == eStatus.BlightRush){
            a_Info2 = new string[]{(SceneSingleton<CommonStats>.Instance.getEffectFrom(eStatus.BlightRush) * 100).ToString(), SceneSingleton<CommonStats>.Instance.m_fCorruptionFromBlightRush.ToString()};
        }
        GameUtils.substituteTag(  ref sInfo, a_Info2);
        return sInfo;
    }
    public bool isStackable()
    {
        return m_eStatus == eStatus.Burning
        || m_eStatus == eStatus.Poisoned
        || m_eStatus == eStatus.Bleeding;
    }
    /// <summary>
    /// The separate switches together accept Burning, Poisoned, Enraged, Doom, Marked, Blinded,
    /// VitalLink, Hastened, Slowed, Thorned and Bleeding, and nothing else.
    /// </summary>
    static public bool hasLevel(eStatus _e)
    {
        switch(_e)
        {
            case eStatus.Burning:
            case eStatus.Poisoned:
            case eStatus.Enraged:
            case eStatus.Doom:
            {
                return true;
            }
        }
        switch(_e)
        {
            case eStatus.Marked:
            case eStatus.Blinded:
            {
                return true;
            }
        }
        switch(_e)
        {
            case eStatus.VitalLink:
            case eStatus.Hastened:
            {
                return true;
            }
        }
        switch(_e)
        {
            case eStatus.Slowed:
            case eStatus.Thorned:
            {
                return true;
            }
        }
        switch(_e)
        {
            case eStatus.Bleeding:
            {
                return true;
            }
        }
        return false;
    }
    public static bool areUINumbersVisible(eStatus _e)
    {
        return _e != eStatus.Covered &&  _e != eStatus.CoveredByVegetation;
    }
    public bool isResistible()
    {
        return !m_bIrresistible;
    }
    /// <summary>
    /// Status values of 30 or above count here; hasScore uses the opposite test.
    /// </summary>
    public bool isABeforeCombatStartedStatus()
    {
        return (int)m_eStatus >= 30;
    }
    /// <summary>
    /// An explicit adding type must match exactly; None falls back to the default that CommonStats
    /// gives for this status.
    /// </summary>
    public bool isAddingType(eStatusAddingType eStatusAddingType)
    {
        return m_eAddingStatusType == eStatusAddingType
        || (m_eAddingStatusType == eStatusAddingType.None
        && SceneSingleton<CommonStats>.Instance.getDefaultStatusAddingType(m_eStatus) == eStatusAddingType);
    }
    public bool isNegative()
    {
        return GameUtils.isNegative(m_eStatus);
    }
    /// <summary>
    /// Only statuses below 30 score, and the two cover statuses are excluded.
    /// </summary>
    public bool hasScore()
    {
        return (int)m_eStatus < 30
        && m_eStatus != eStatus.Covered
        && m_eStatus != eStatus.CoveredByVegetation;
    }
}
