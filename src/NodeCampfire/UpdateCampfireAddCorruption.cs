/*
 * Sequential step that adds blight once on activation to each living campfire member, then waits
 * on a timer before moving to the next state.
 */
using UnityEngine;

public class UpdateCampfireAddCorruption : SequentialBehavior
{
    public float m_fWaitTime = 1f;
    private Timer m_oTimer = null;

    #region State
    protected override void Start()
    {
        base.Start();
        m_oTimer = new(1f, eType.StopWhenPaused);
    }

    public override void activate()
    {
        base.activate();
        this.m_oTimer.start();

        foreach (GameEntity oAdventurer in SceneSingleton<Campfire>.Instance.m_aoMembers)
        {
            // Null entries and dead members are skipped.
            if (oAdventurer == null || oAdventurer.m_oCombat.isAlive() == false)
            {
                continue;
            }

            // The blight is the campfire corruption plus the member's BlightWhenSleeping modifier,
            // floored at zero. For example, 2 plus -3 gives 0, not -1.
            float fBlightAdded = Mathf.Max(0, SceneSingleton<Campfire>.Instance.m_fCorruptionAdded + oAdventurer.m_oModifiers.getEffectValue(eModifierStat.BlightWhenSleeping));
            oAdventurer.m_oHero?.addBlight(fBlightAdded);
        }
    }

    public override void update()
    {
        base.update();

        if (this.m_oTimer.isFinished())
        {
            this.toNextState();
        }
    }
    #endregion
}
