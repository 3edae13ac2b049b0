using UnityEngine;

using System.Collections.Generic;


public class CrystalRune : PassiveSkill
{
    [SerializeField] private bool m_bNegateCondition = false;
    public bool m_bIsGeneric = false; // Used for generic verions that members can inherit but aren't meant to be equipped themselves
    [SerializeField] private eEarthglassSkillBranch m_eBranch;
    [SerializeField] private eEarthglassSkillType m_eType;
    public List<eSkillTargetFilter> m_eTargetIs = new List<eSkillTargetFilter>(); // target type flags

    public bool canBeAppliedToEntity(GameEntity oGameEntity)
    {
        // This generic prefab should not be applied directly
        if (m_bIsGeneric)
        {
            return false;
        }
        bool hasValidTarget = true;

        for (int i = 0; i < this.m_eTargetIs.Count; i++)
        {
            // get the list of entities that match the current filter
            List<GameEntity> filtered = GameUtils.getOneFilterEntities(this.m_eTargetIs[i], oGameEntity, oGameEntity);
            if (filtered.Count == 0)
            {
                hasValidTarget = false;
                break;
            }
        }

        if (this.m_bNegateCondition)
        {
            hasValidTarget = !hasValidTarget;
        }

        return hasValidTarget;
    }

    public eEarthglassSkillBranch Branch { get { return this.m_eBranch; } }
    public eEarthglassSkillType Type { get { return this.m_eType; } }

    public void resetID()
    {
    }


}
