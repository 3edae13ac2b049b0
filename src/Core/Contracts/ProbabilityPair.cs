/// <summary>
/// Pairs a value with its Probability; the default constructor gives a Probability with zero
/// weight.
/// </summary>
[System.Serializable]
public class ProbabilityPair<T>
{
    public T value;
    public Probability p = new Probability();

    public ProbabilityPair()
    {
    }

    public ProbabilityPair(T _oValue, float _fWeight)
    {
        value = _oValue;
        p = new Probability(_fWeight);
    }
}
