/*
 * Runs an entity's death state. On activation it triggers combat death handling, plays the death
 * animation, turns shadows off and can hide the character, the selection markers and cursor
 * targeting. The state finishes after an optional timer, or at once when the duration is zero or
 * less. It then either destroys the entity or runs the death-ward check.
 */
using System;
using UnityEngine;

[Serializable]
public class EntityStateOnDie : EntityBehavior
{
    public float m_fCharacterHeightOnDie = 0.5f;

    public bool m_bDestroy;
    public bool m_bHideUI;
    public bool m_bHideUIIfOnDieEvent;
    public bool m_bDontHideCharacter;

    public float m_fDuration;
    private Timer m_oTimer;

    public override void activate()
    {
        base.activate();
        Entity.m_oCombat?.doDieStuff();
        Entity.m_oVisual?.playAnimation(Entity.m_oVisual.m_sAnimationDeath);
        Entity.m_oVisual?.setShadowsTo(false);

        if (!m_bDontHideCharacter)
            Entity.showCharacter(false);

        // With this option set, the UI is hidden only while an OnDie event skill is still
        // available. The assignment overwrites the serialized field, so later activations also
        // keep m_bHideUI false.
        if (m_bHideUIIfOnDieEvent && !Entity.m_oSkills.isOnEventSkillAvailable(eOnEventSkillType.OnDie))
            m_bHideUI = false;

        if (m_bHideUI)
        {
            Entity.m_oSelectable?.showMarkers(false);
            Entity.m_oSelectable?.enableCursorTarget(false);
        }

        if (Entity.m_oElementUI != null)
            Entity.m_oElementUI.setLifeHeight(0f);

        // A duration of zero or less skips the timer and finishes during activation.
        if(m_fDuration > 0)
        {
            m_oTimer = new Timer(m_fDuration, eType.StopWhenPaused);
            m_oTimer.start(0f);
        }
        else
            checkEndState();
    }

    public override void update()
    {
        base.update();

        if (m_oTimer.isFinished())
            checkEndState();
    }

    private void checkEndState()
    {
        m_bFinished = true;
        if (hasToBeDestroyed())
        {
            Entity.destroyGameEntity();
            return;
        }

        Entity.checkDeathWard(true);
    }

    private bool hasToBeDestroyed()
    {
        return m_bDestroy;
    }
}
