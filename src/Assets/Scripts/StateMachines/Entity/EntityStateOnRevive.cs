/*
 * After m_fTime seconds in the revive state, the entity goes idle if the filtered list of active
 * skills is empty; otherwise it enters the skill state.
 */
using System;

[Serializable]
public class EntityStateOnRevive : EntityBehavior
{
    public float m_fTime = 0.5f;

    public override void update()
    {
        base.update();
        if (m_oState.m_fTimer >= m_fTime)
        {
            if(Entity.m_oSkills.getEntityActiveSkills(true, false, false, true, true).Count == 0)
            { 
                Entity.m_oMachine.toIdle();
            }
            else
        {
                Entity.m_oMachine.setState("skill");
            }
    }
    }
}
