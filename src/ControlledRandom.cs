using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public abstract class ControlledRandom<T>
{
    [SerializeField, Range(0,5)]
    float m_fPenalizationParameter;
    [SerializeField, Range(0, 1)]
    float m_fBonificationParameter;

  
    protected abstract string getKey(T _oItem);
    protected abstract float getExpectedValue(T _oItem);
    protected abstract float calculateWeight(T _oItem, float _fCorrection);

    /// <summary>
    /// returns the computed random loot from a default pool of options
    /// </summary>
    /// <returns></returns>
    public abstract T[] getItems();
    public T getLoot()
    {
        return getLoot(getItems());
    }
    /// <summary>
    /// returns the computed random loot from a given pool of options
    /// </summary>
    /// <returns></returns>
    public T getLoot(T[] _aoOptions)
    {
        if (DataManager.SaveDataRun.m_dControlledRandomAmount == null)
            DataManager.SaveDataRun.initControlledRandomDictionary();

        List<ProbabilityPair<T>> newProbabilities = new List<ProbabilityPair<T>>();

        foreach (T item in _aoOptions)
        {
            float correction = calculateCorrection(item);
            float newWeight = calculateWeight(item, correction);

            newProbabilities.Add(new ProbabilityPair<T>(item, newWeight));
        }
        ProbabilityUtils.normalizeProbabilities(newProbabilities);

        T loot = ProbabilityUtils.getRandom(newProbabilities, "RUN", "[ControlledRandomLoot] Select loot");

        Debug.Log("[Random] Modified probabilities:");
        for (int i = 0; i < _aoOptions.Length; i++)
        {
            Debug.Log("[Random] [" + getKey(_aoOptions[i]) + "] " + newProbabilities[i].p.m_fProbability);
        }
        Debug.Log("[Random] Selected: " + getKey(loot));

        return loot;
    }

    protected int getPrizesGiven()
    {
        int totalItemsReceived = 0;
        T[] _aoOptions = getItems();
        foreach (T item in _aoOptions)
        {
            totalItemsReceived += getLootPicked(item);
        }
        return totalItemsReceived;
    }
    protected virtual int getLootPicked(T _oType)
    {
        string key = getKey(_oType);
        return DataManager.SaveDataRun.getLootPicked(key);
    }

    /// <summary>
    /// Returns a correction value from 0 to infinite that is the ratio between how many items this type has been picked compared to how many times it was expected to be from the given probability
    /// This value is ment to be multiplied to __decrease__ an item's chances to be selected if the item has been picked more times than it was expected, and __increase__ otherwise
    /// The formula is:
    ///     If over-picked, the correction is f(x) = 1/(1 + p * x) [where x is the difference in amounts, and p is the penalization parameter]
    ///     Otherwise, the correction is f(x) = 1 + p * x [where x is the difference in amounts, and p is the bonification parameter]
    /// </summary>
    protected float calculateCorrection(T _oType)
    {
        float expected = getExpectedValue(_oType);
        float received = (float)getLootPicked(_oType);
        float difference = received - expected;

        float correction = 1;
        if(difference >=0)
        {
            correction = 1/(1+ m_fPenalizationParameter*difference);
        }
        else
        {
            correction = 1 + m_fBonificationParameter * -difference;
        }
        return correction;
    }

   
}
