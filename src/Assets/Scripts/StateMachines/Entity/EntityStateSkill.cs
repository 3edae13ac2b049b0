/*
 * Runs an entity's active skill each frame, and once the skill is gone or disabled, cleans it up
 * and returns the entity to idle when no other skill is running.
 */
using System.Collections.Generic;

public class EntityStateSkill : EntityBehavior
{
    public override void update()
    {
        base.update();
        Skill l_oSkill = Entity.m_oSkills != null ? Entity.m_oSkills.m_oActiveSkill : null;
        if (l_oSkill == null)
        {
            checkStuffOfStoppingSkill(null, Entity, false);
            return;
        }
        if (l_oSkill.enabled)
        {
            l_oSkill.update();
        }
        // Checked again after update because the skill can disable itself during it, so the
        // cleanup happens in the same frame.
        if (!l_oSkill.enabled)
        {
            checkStuffOfStoppingSkill(l_oSkill, Entity, false);
        }
    }

    public void checkStuffOfStoppingSkill(Skill _oSkill, GameEntity _oE, bool _bStoppedFromOutside)
    {
        if (_oSkill != null)
        {
            // When the skill was stopped from outside, the removal from the combat manager is
            // skipped here.
            if (!_bStoppedFromOutside)
            {
                _oE.m_oSkills.removeSkillFromCombatManager(_oSkill);
            }
            if (_oE.m_oSkills.m_oActiveSkill == _oSkill)
            {
                _oE.m_oSkills.m_oActiveSkill = null;
            }
        }
        List<Skill> l_aoLeft = _oE.m_oSkills != null ? _oE.m_oSkills.getEntityActiveSkills(true, true, true, true, true) : new List<Skill>();
        l_aoLeft.Remove(_oSkill);
        bool l_bAlive = _oE.m_oCombat == null || _oE.m_oCombat.isAlive();
        // Idle is set only while the entity is alive, has no other active skill and is still in
        // the Skill state; the current team then drops its selection if this entity held it.
        if (l_bAlive && l_aoLeft.Count == 0 && _oE.m_oMachine.isActive(EMachine.Skill))
        {
            _oE.m_oMachine.setState(EMachine.Idle);
            Team l_oTeam = StateMachineSingleton<CombatManager>.Instance.getCurrentTeam();
            if (l_oTeam != null && l_oTeam.getSelectedActor() == _oE)
            {
                l_oTeam.setCharacterUnselected(false, true, true);
            }
        }
    }
}
