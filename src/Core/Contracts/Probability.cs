/// <summary>
/// Holds a weight and a probability; the weight constructor starts both at the same value.
/// </summary>
[System.Serializable]
public class Probability
{
    public float m_fWeight;
    public float m_fProbability;

    public Probability()
    {
    }

    public Probability(float _fWeight)
    {
        m_fWeight = _fWeight;
        m_fProbability = _fWeight;
    }
}
