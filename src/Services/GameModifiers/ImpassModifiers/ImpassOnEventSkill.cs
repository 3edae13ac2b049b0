/*
 * Turns a configured on-event skill template into a live copy for one actor, and runs that copy
 * when its event fires. createEventSkill clones the modifier through duplicate and gives the clone
 * its own Skill instance under a new child object. It can also build a SkillPool of copies, and it
 * registers the result with the actor's skill lists and the AIManager. When the event fires,
 * calculateOnEventSkill previews the skill's steps while a static flag is raised. executeSkill
 * hands a skill to the owner's activation queue, taking it from the pool, or using the single
 * skill when there is no pool.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Linq;
[Serializable]
public class ImpassOnEventSkill  : ImpassModifier
{
    public eOnEventSkillType m_eOnEventSkillType;
    public Skill m_oSkill;
    public bool m_bDontPreviewSkill;
    public bool m_bEndSkillQueue = false;
    [NonSerialized]
    public StepTrigger m_oStepTrigger;
    [NonSerialized]
    public SkillPool m_oSkillPool;
    /// <summary>
    /// Shared by every instance; it is raised only for the span of calculateOnEventSkill's step
    /// setup and calculation, then lowered.
    /// </summary>
    public static bool m_bCalculatingEventOnskill;

    /// <summary>
    /// The skill and step trigger are copied by reference, and the pool is not copied at all, so a
    /// clone has no pool until setSkillsAndEffects builds one.
    /// </summary>
    public override ImpassModifier duplicate(GameObject _oObj)
    {
        ImpassOnEventSkill oOnEventSkill = new ImpassOnEventSkill();
        oOnEventSkill.m_eOnEventSkillType = m_eOnEventSkillType;
        oOnEventSkill.m_bDontPreviewSkill = m_bDontPreviewSkill;
        oOnEventSkill.m_bEndSkillQueue = m_bEndSkillQueue;
        oOnEventSkill.m_oStepTrigger = m_oStepTrigger;
        oOnEventSkill.m_oSkill = m_oSkill;
        copyBaseValues(oOnEventSkill, _oObj);
        return oOnEventSkill;
    }
    public ImpassOnEventSkill createEventSkill(GameEntity _oActor, 
    GameEntity _oOwner, 
    bool _bSetPool = true, 
    List<ImpassModifier> _oContainer = null 
    )
    {
        GameObject oObj = new GameObject(m_eOnEventSkillType.ToString());
        oObj.transform.SetParent(_oActor.m_oSkills.m_oOnEventSkillsTransform);

        ImpassOnEventSkill onEventSkill = (ImpassOnEventSkill)duplicate(oObj);
        // Must run before the lists are filled, because afterwards getSkill returns the clone's
        // own Skill rather than the template's.
        onEventSkill.setSkillsAndEffects(_oActor, _oOwner, _bSetPool, oObj.transform);

        _oActor.m_oSkills.m_aoOnEventSkillList.Add(onEventSkill);
        _oActor.m_oSkills.m_aoAllSkills.Add(onEventSkill.getSkill());

        SceneSingleton<AIManager>.Instance.takeOnEventSkill(_oActor, onEventSkill);
        return onEventSkill;
    }
    public override void setID(String _iID)
    {
        base.setID(_iID);
        if(getSkill() != null){
            getSkill().ID = _iID;
        }
    }
    public void setSkillsAndEffects(GameEntity _oActor, GameEntity _oOwner, bool _bSetPool, Transform _oContainer)
    {
        Skill[] aoTransformSkills = _oContainer.GetComponentsInChildren<Skill>();
        // If the current skill is not already under the container, a copy is made inside it, so
        // this modifier stops pointing at the shared template; a second call on the same container
        // keeps that copy.
        if(!aoTransformSkills.Contains(m_oSkill))
        {
            m_oSkill = GameObject.Instantiate(getSkill().gameObject, _oContainer).GetComponent<Skill>();
        }
        

        // Each of the skill's modifiers is bound to the actor and takes this modifier's ID and its
        // chance as the preview chance.
        List<ImpassModifier> aoModifiers = getSkill().getModifiers();
        for(int i3 = 0; i3 < aoModifiers.Count; i3++)
        {
            aoModifiers[i3].initialize(_oActor.gameObject);
            aoModifiers[i3].setID(m_sID);
            aoModifiers[i3].m_fPreviewMultiplierChance = m_fChance;
        }

        // Any earlier pool is destroyed before a new one is filled, so repeated calls leave one
        // pool.
        if(needsAPool() && _bSetPool){
            if(m_oSkillPool != null){
                Utils.destroy(m_oSkillPool.gameObject);
            }
            m_oSkillPool = GameObject.Instantiate(SceneSingleton<CommonStats>.Instance.m_aSkillPoolTemplate.gameObject, _oActor.m_oSkills.m_oOnEventSkillsTransform).GetComponent<SkillPool>();
            m_oSkillPool.name = getSkill().getName() + " Pool";
            m_oSkillPool.m_oObjectToPool = getSkill().gameObject;
            m_oSkillPool.m_oPerformer = _oActor;
            m_oSkillPool.m_oOwner = _oOwner;
            m_oSkillPool.fillPool();
            SceneSingleton<CommonStats>.Instance.checkSpawnEntity(getSkill());
        }
        getSkill().InstanceID = m_sID;
        getSkill().setSkillOwner(_oActor, _oOwner, true);
    }
    public void calculateOnEventSkill()
    {
        if(conditionsMet()){
            m_bCalculatingEventOnskill = true;
            Skill oSkill = getSkillFromPool();
            oSkill.gameObject.SetActive(true);
            StateMachineSingleton<CombatManager>.Instance.m_aoPreviewedEventSkill.Add(oSkill);
            oSkill.setupAllSteps();
            oSkill.calculateAllSteps();
            m_bCalculatingEventOnskill = false;
        }
    }
    /// <summary>
    /// Only types with an enum value below 40, other than OnStartTurn and OnEndTurn, get a pool;
    /// the rest fire from the single skill.
    /// </summary>
    bool needsAPool(){
        return (int)m_eOnEventSkillType < 40 
        && m_eOnEventSkillType != eOnEventSkillType.OnStartTurn 
        && m_eOnEventSkillType != eOnEventSkillType.OnEndTurn;
    }
    public bool executeSkill(GameEntity _oOwner)
    {
        // Passing true makes the random chance count here, unlike the preview path, which checks
        // conditions without it.
        if(conditionsMet(true)){
            _oOwner.m_oSkills.activateSkill(getSkillFromPool(), m_bEndSkillQueue);
            return true;
        }
        return false;
    }
    public override bool conditionsMet(bool _bCheckRandom = false)
    {
        return base.conditionsMet(_bCheckRandom)
        && getSkill().isAvailable(false);
    }
    public Skill getSkill()
    {
        return m_oSkill;
    }
    public Skill getSkillFromPool()
    {
        if(m_oSkillPool == null){
            return getSkill();
        }
        return m_oSkillPool.getPoolObject(true).GetComponent<Skill>();
    }
    /// <summary>
    /// For each pooled copy, applies the named variant using this modifier, reloads its steps and
    /// reapplies its performer and owner so the reloaded steps are bound again.
    /// </summary>
    public void setVariantsOnPool(string sVariantKey)
    {
        if(m_oSkillPool != null)
        {
            for(int i = 0; i < m_oSkillPool.m_aoPool.Count; i++)
            {
                Skill oSkill = m_oSkillPool.m_aoPool[i].GetComponent<Skill>();
                oSkill.getSkillVariant(sVariantKey).initializeVariant(this);
                oSkill.reGetAllSteps();
                oSkill.setSkillOwner(oSkill.Performer, oSkill.Owner, true);
            }
        }
    }
    public override string getText(bool _bForSelf = false)
    {
        return getSkill().ActionDescription;
    }
}
