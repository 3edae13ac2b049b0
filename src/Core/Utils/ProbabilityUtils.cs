/*
 * Picks values at random from lists of value/probability pairs, weighting each pick by the stored
 * probabilities. normalizeProbabilities rescales entries to sum to 1, and getRandomIndex walks the
 * running total against a roll shifted by luck, which getRandom turns into a value.
 * getRandomWithoutRepeating draws from a filtered, temporarily normalized copy, while
 * applyLuckModifier edits matching entries and renormalizes the whole list.
 */
using System.Collections.Generic;
using UnityEngine;

public static class ProbabilityUtils
{
    public static void normalizeProbabilities<T>(List<ProbabilityPair<T>> _aoPairs)
    {
        if (_aoPairs == null || _aoPairs.Count == 0)
        {
            return;
        }
        float l_fTotal = 0f;
        foreach (ProbabilityPair<T> l_oPair in _aoPairs)
        {
            // Negative probabilities are clamped to zero in place, so the entries are changed even
            // before scaling.
            l_oPair.p.m_fProbability = Mathf.Max(0f, l_oPair.p.m_fProbability);
            l_fTotal += l_oPair.p.m_fProbability;
        }
        // When no probability is positive, weights are used instead; for example, weights 2 and 6
        // become 0.25 and 0.75.
        if (l_fTotal <= 0f)
        {
            foreach (ProbabilityPair<T> l_oPair in _aoPairs)
            {
                l_oPair.p.m_fProbability = Mathf.Max(0f, l_oPair.p.m_fWeight);
                l_fTotal += l_oPair.p.m_fProbability;
            }
        }
        foreach (ProbabilityPair<T> l_oPair in _aoPairs)
        {
            // If the weights also sum to zero, every entry gets an equal share, 1 divided by the
            // count.
            l_oPair.p.m_fProbability = l_fTotal > 0f ? l_oPair.p.m_fProbability / l_fTotal : 1f / _aoPairs.Count;
        }
    }

    public static int getRandomIndex<T>(List<ProbabilityPair<T>> _aoPairs, string _sRandom, string _sLogReason, float _fLuck = 0f)
    {
        if (_aoPairs == null || _aoPairs.Count == 0)
        {
            return -1;
        }
        float l_fTotal = 0f;
        foreach (ProbabilityPair<T> l_oPair in _aoPairs)
        {
            l_fTotal += Mathf.Max(0f, l_oPair.p.m_fProbability);
        }
        if (l_fTotal <= 0f)
        {
            // With no positive probability, the pick is left to RandomUtils.getRandomIndex, and
            // luck is ignored.
            return RandomUtils.getRandomIndex(_aoPairs, _sRandom, _sLogReason);
        }
        // Luck is subtracted before scaling, so positive luck favours earlier entries; for
        // example, a roll of 0.7 with luck 0.2 and a total of 2 gives 1.0.
        float l_fRoll = Mathf.Clamp01(RandomUtils.value(_sRandom, _sLogReason) - _fLuck) * l_fTotal;
        float l_fAccumulated = 0f;
        int l_iLast = 0;
        for (int i = 0; i < _aoPairs.Count; i++)
        {
            float l_fProbability = Mathf.Max(0f, _aoPairs[i].p.m_fProbability);
            // Entries at zero can never be chosen, and they are not recorded as the last
            // candidate.
            if (l_fProbability <= 0f)
            {
                continue;
            }
            l_iLast = i;
            l_fAccumulated += l_fProbability;
            if (l_fRoll < l_fAccumulated)
            {
                return i;
            }
        }
        // This is reached when the roll is not below the final total, such as a clamped roll of 1;
        // it returns the last positive entry.
        return l_iLast;
    }

    public static T getRandom<T>(this List<ProbabilityPair<T>> _aoPairs, string _sRandom, string _sLogReason, float _fLuck = 0f)
    {
        int l_iIndex = getRandomIndex(_aoPairs, _sRandom, _sLogReason, _fLuck);
        return l_iIndex < 0 ? default(T) : _aoPairs[l_iIndex].value;
    }

    public static T getRandomWithLuck<T>(List<ProbabilityPair<T>> _aoPairs, string _sRandom, string _sLogReason, float _fLuck)
    {
        return getRandom(_aoPairs, _sRandom, _sLogReason, _fLuck);
    }

    public static T getRandomWithoutRepeating<T>(List<ProbabilityPair<T>> _aoPairs, List<T> _aoRepeated, string _sRandom, string _sLogReason, float _fLuck = 0f)
    {
        List<ProbabilityPair<T>> l_aoPairs = new List<ProbabilityPair<T>>();
        foreach (ProbabilityPair<T> l_oPair in _aoPairs)
        {
            if (_aoRepeated == null || !_aoRepeated.Contains(l_oPair.value))
            {
                l_aoPairs.Add(l_oPair);
            }
        }
        if (l_aoPairs.Count == 0)
        {
            // If every value is excluded, the draw uses the full list, so a repeat is allowed.
            return getRandom(_aoPairs, _sRandom, _sLogReason, _fLuck);
        }
        List<float> l_afSaved = new List<float>();
        foreach (ProbabilityPair<T> l_oPair in l_aoPairs)
        {
            l_afSaved.Add(l_oPair.p.m_fProbability);
        }
        // Normalizing writes through the shared pairs, so the saved probabilities are restored by
        // position after the draw.
        normalizeProbabilities(l_aoPairs);
        T l_oResult = getRandom(l_aoPairs, _sRandom, _sLogReason, _fLuck);
        for (int i = 0; i < l_aoPairs.Count; i++)
        {
            l_aoPairs[i].p.m_fProbability = l_afSaved[i];
        }
        return l_oResult;
    }

    public static void applyLuckModifier<T>(List<ProbabilityPair<T>> _aoPairs, T _oValue, float _fModifier)
    {
        foreach (ProbabilityPair<T> l_oPair in _aoPairs)
        {
            if (EqualityComparer<T>.Default.Equals(l_oPair.value, _oValue))
            {
                // The adjusted entry is floored at zero, and renormalizing then shrinks every
                // other entry's share.
                l_oPair.p.m_fProbability = Mathf.Max(0f, l_oPair.p.m_fProbability + _fModifier);
            }
        }
        normalizeProbabilities(_aoPairs);
    }

    public static void Add<T>(List<ProbabilityPair<T>> _aoPairs, T _oValue, float _fProbability = 1f)
    {
        _aoPairs.Add(new ProbabilityPair<T>(_oValue, _fProbability));
    }

    public static void Remove<T>(List<ProbabilityPair<T>> _aoPairs, T _oValue)
    {
        // Iterating backwards keeps RemoveAt from shifting entries not yet checked, so every match
        // is removed.
        for (int i = _aoPairs.Count - 1; i >= 0; i--)
        {
            if (EqualityComparer<T>.Default.Equals(_aoPairs[i].value, _oValue))
            {
                _aoPairs.RemoveAt(i);
            }
        }
    }
}
