/// <summary>
/// Shows a heal amount through the base number display. setHeal creates the heal record, and
/// addHeal adds any further non-zero amount to it. showNumbers writes the running total as the
/// number text, with an empty word, before the base class reveals it. setHeal must run before
/// addHeal, because addHeal adds to the record setHeal creates.
/// </summary>
public class HealNumbersUI : NumbersUI
{
    public HealTypesNumbers m_aoHealType;

    public override void showNumbers()
    {
        sumHealValue();
        base.showNumbers();
    }

    private void sumHealValue()
    {
        string _sHeal = m_aoHealType.m_fHealAmount.ToString();

        setNumbers(_sHeal, "");
    }

    public void setHeal(float _fHealAmount)
    {
        m_aoHealType = new HealTypesNumbers(_fHealAmount, false);
    }

    public void addHeal(HealTypesNumbers _oD)
    {
        if (!Utils.approximately(_oD.m_fHealAmount, 0))
        {
            m_aoHealType.m_fHealAmount += _oD.m_fHealAmount;
        }
    }

    public class HealTypesNumbers
    {
        public float m_fHealAmount;
        public bool m_bCritical;

        public HealTypesNumbers(float _fHealAmount, bool _bCritical)
        {
            m_fHealAmount = _fHealAmount;
            m_bCritical = _bCritical;
        }
    }
}
