/// <summary>
/// Runs a skill bought in the store as a service. setCurrentSkill clones the skill prefab under
/// this module, passes CombatManager's crystal as both owner arguments and returns whether the
/// skill is available. Store then calls activateSkill, or removeCurrentSkill on failure. Each
/// update drives the held skill and blocks the current menu until the skill finishes its sequence
/// or is disabled. Then the store charges the service unless the skill was cancelled, and the clone
/// is cleaned and destroyed. Holding a skill is what counts as a service in progress.
/// </summary>
public class SkillStoreModule : StoreModule
{
    private Skill m_oCurrentSkill;

    public override void initialize(float _fDiscount)
    {
        base.initialize(_fDiscount);
    }

    public override void update()
    {
        base.update();
        if (m_oCurrentSkill != null)
        {
            if (m_oCurrentSkill.hasFinishedSequence() || m_oCurrentSkill.isActiveAndEnabled == false)
            {
                if (m_oCurrentSkill.hasCancelled() == false)
                {
                    Store.m_oCurrent.consumeService();
                }
                m_oCurrentSkill.cleanAllSteps();
                Utils.destroy(m_oCurrentSkill.gameObject);
                m_oCurrentSkill = null;

                MenuManager.Instance.m_oCurrentMenu.m_bBlock = false;

            }
            else
            {
                MenuManager.Instance.m_oCurrentMenu.m_bBlock = true;
                m_oCurrentSkill.update();
            }
        }
    }

    public bool setCurrentSkill(Skill _oSkill)
    {
        m_oCurrentSkill = Instantiate(_oSkill.gameObject, transform).GetComponent<Skill>();
        m_oCurrentSkill.setSkillOwner(CombatManager.Instance.getCrystal(), CombatManager.Instance.getCrystal(), false);
        m_oCurrentSkill.calculateIfAvailable(true);
        return m_oCurrentSkill.m_bAvailable;
    }

    public void removeCurrentSkill()
    {
        m_oCurrentSkill = null;
    }

    public void activateSkill()
    {
        m_oCurrentSkill.activate(true);
    }

    public override bool isServiceEnded()
    {
        return m_oCurrentSkill == null;
    }
    public override bool isServiceOnGoing()
    {
        return m_oCurrentSkill != null;
    }

    public string getSkillUnavailableMessage()
    {
        return m_oCurrentSkill.getUnavailableReason();
    }
}
