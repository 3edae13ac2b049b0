/*
 * Named, reproducible random streams plus helpers that draw from them. Each UpRandom derives every
 * output from its seed and a call counter alone, so passing the saved name, seed and count to
 * loadRandom resumes the exact sequence. Named streams live in a static table and are created on
 * first draw with a seed from the unnamed stream. The unnamed stream is seeded from the tick
 * count, and a null name draws from it directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class RandomUtils
{
    public class UpRandom
    {
        public string m_sName;
        public int m_iSeed;
        public int m_iCount;

        public UpRandom(string _sName, int _iSeed, int _iCount = 0)
        {
            m_sName = _sName;
            m_iSeed = _iSeed;
            m_iCount = _iCount;
        }

        public uint next()
        {
            // Packs the seed into the high 32 bits and the counter into the low 32, then mixes
            // them with shifts, xors and multiplications. Because the counter advances on each
            // call, each output depends only on (seed, count), never on earlier outputs.
            ulong l_uZ = ((ulong)(uint)m_iSeed << 32 | (uint)m_iCount) + 0x9E3779B97F4A7C15UL;
            m_iCount++;
            l_uZ = (l_uZ ^ (l_uZ >> 30)) * 0xBF58476D1CE4E5B9UL;
            l_uZ = (l_uZ ^ (l_uZ >> 27)) * 0x94D049BB133111EBUL;
            return (uint)((l_uZ ^ (l_uZ >> 31)) >> 32);
        }

        public float value()
        {
            // Keeps the top 24 bits and divides by 2^24, giving 0 up to 16777215/16777216, never
            // 1.
            return (next() >> 8) / 16777216f;
        }

        public int range(int _iMin, int _iMaxExclusive)
        {
            if (_iMaxExclusive <= _iMin)
            {
                return _iMin;
            }
            // Empty or reversed ranges return _iMin. Otherwise the draw is reduced modulo the
            // width: range(3, 7) gives 3 + next() % 4, so 3..6.
            return _iMin + (int)(next() % (uint)(_iMaxExclusive - _iMin));
        }

        public override string ToString()
        {
            return m_sName + ":" + m_iSeed + ":" + m_iCount;
        }
    }

    private static Dictionary<string, UpRandom> ms_dRandoms = new Dictionary<string, UpRandom>();
    private static UpRandom ms_oUnnamed = new UpRandom(null, Environment.TickCount);

    public static Dictionary<string, UpRandom> getRandoms()
    {
        return ms_dRandoms;
    }

    public static bool existsSeed(string _sName)
    {
        return _sName != null && ms_dRandoms.ContainsKey(_sName);
    }

    public static void initializeSeed(string _sName)
    {
        // The mask keeps the derived seed non-negative.
        initializeSeed(_sName, (int)(ms_oUnnamed.next() & 0x7FFFFFFF));
    }

    public static void initializeSeed(string _sName, int _iSeed)
    {
        // Replaces any existing stream of that name, restarting its counter at 0.
        ms_dRandoms[_sName] = new UpRandom(_sName, _iSeed);
        Deb.log("[Random] " + _sName + " seed: " + _iSeed, eLogFlags.RANDOM);
    }

    public static UpRandom getUPRandom(string _sName)
    {
        UpRandom l_oRandom;
        return _sName != null && ms_dRandoms.TryGetValue(_sName, out l_oRandom) ? l_oRandom : null;
    }

    public static void loadRandom(SavedRandom _oSaved)
    {
        // Restores the counter too, so the next draw continues where the saved stream stopped.
        ms_dRandoms[_oSaved.m_sName] = new UpRandom(_oSaved.m_sName, _oSaved.m_iSeed, _oSaved.m_iCount);
    }

    private static UpRandom get(string _sName)
    {
        if (_sName == null)
        {
            return ms_oUnnamed;
        }
        // Without an earlier initializeSeed or loadRandom, the name gets a seed from the unnamed
        // stream, so its values differ between runs.
        if (!ms_dRandoms.ContainsKey(_sName))
        {
            initializeSeed(_sName);
        }
        return ms_dRandoms[_sName];
    }

    public static float value(string _sName = null, string _sLogReason = null)
    {
        return get(_sName).value();
    }

    public static float range(string _sName, float _fMin, float _fMax, string _sLogReason = null)
    {
        return _fMin + (_fMax - _fMin) * get(_sName).value();
    }

    public static float range(Vector2 _vRange, string _sName = null, string _sLogReason = null)
    {
        return range(_sName, _vRange.x, _vRange.y, _sLogReason);
    }

    /// <summary>
    /// Both ends are inclusive, and reversed bounds are swapped. For 2..4, value * 3 truncates to
    /// 0..2, giving 2..4, and the Min keeps the result at _iMax. A luck above 0 raises the value to
    /// the power 1/(1+luck), pushing results toward _iMax: luck 1 turns 0.25 into 0.5.
    /// </summary>
    public static int rangeInt(string _sName, int _iMin, int _iMax, string _sLogReason = null, float _fLuck = 0f)
    {
        if (_iMax < _iMin)
        {
            int l_iTmp = _iMin;
            _iMin = _iMax;
            _iMax = l_iTmp;
        }
        float l_fValue = get(_sName).value();
        if (_fLuck > 0f)
        {
            l_fValue = Mathf.Pow(l_fValue, 1f / (1f + _fLuck));
        }
        return Mathf.Min(_iMax, _iMin + (int)(l_fValue * (_iMax - _iMin + 1)));
    }

    public static int rangeInt(string _sName, float _fMin, float _fMax, string _sLogReason = null, float _fLuck = 0f)
    {
        // Float bounds are first rounded to the nearest integers.
        return rangeInt(_sName, Mathf.RoundToInt(_fMin), Mathf.RoundToInt(_fMax), _sLogReason, _fLuck);
    }

    public static int rangeInt(this Vector2 _vRange, string _sName = null, string _sLogReason = null, float _fLuck = 0f)
    {
        return rangeInt(_sName, _vRange.x, _vRange.y, _sLogReason, _fLuck);
    }

    public static int rangeInt(this Vector2Int _vRange, string _sName = null, string _sLogReason = null, float _fLuck = 0f)
    {
        return rangeInt(_sName, _vRange.x, _vRange.y, _sLogReason, _fLuck);
    }

    public static int getInt(string _sName = null, string logReason = null, string message = null)
    {
        // Clearing the sign bit gives 0..int.MaxValue.
        return (int)(get(_sName).next() & 0x7FFFFFFF);
    }

    public static int getInt(string _sName, int _iMin, int _iMaxExclusive, string _sLogReason = null)
    {
        return get(_sName).range(_iMin, _iMaxExclusive);
    }

    public static int getRandomIndex<T>(IList<T> _aoList, string _sName = null, string _sLogReason = null)
    {
        // A null or empty list gives -1; otherwise the index is 0..Count-1.
        return _aoList == null || _aoList.Count == 0 ? -1 : get(_sName).range(0, _aoList.Count);
    }

    public static T getRandomElement<T>(this IList<T> _aoList, string _sName = null, string _sLogReason = null)
    {
        int l_iIndex = getRandomIndex(_aoList, _sName, _sLogReason);
        // A null or empty list yields default(T).
        return l_iIndex < 0 ? default(T) : _aoList[l_iIndex];
    }

    public static T getRandomWithoutRepeating<T>(IList<T> _aoList, IList<T> _aoExcluded, string _sName = null, string _sLogReason = null)
    {
        List<T> l_aoCandidates = new List<T>();
        foreach (T l_oElement in _aoList)
        {
            if (_aoExcluded == null || !_aoExcluded.Contains(l_oElement))
            {
                l_aoCandidates.Add(l_oElement);
            }
        }
        // When every element is excluded the whole list is used again, so the exclusion holds only
        // while a candidate remains.
        return getRandomElement(l_aoCandidates.Count > 0 ? l_aoCandidates : _aoList, _sName, _sLogReason);
    }

    public static void shuffle<T>(this IList<T> _aoList, string _sName = null, string _sLogReason = null)
    {
        UpRandom l_oRandom = get(_sName);
        // Fisher-Yates from the end: each slot i swaps with a random slot 0..i, using Count-1
        // draws from the stream.
        for (int i = _aoList.Count - 1; i > 0; i--)
        {
            int j = l_oRandom.range(0, i + 1);
            T l_oTmp = _aoList[i];
            _aoList[i] = _aoList[j];
            _aoList[j] = l_oTmp;
        }
    }

    public static Vector3 insideUnitSphere(string _sName = null)
    {
        UpRandom l_oRandom = get(_sName);
        // Rejection sampling: cube points outside the unit ball are redrawn. Each try uses three
        // draws, and the number of tries varies.
        while (true)
        {
            Vector3 l_vPoint = new Vector3(l_oRandom.value() * 2f - 1f, l_oRandom.value() * 2f - 1f, l_oRandom.value() * 2f - 1f);
            if (l_vPoint.sqrMagnitude <= 1f)
            {
                return l_vPoint;
            }
        }
    }
}
