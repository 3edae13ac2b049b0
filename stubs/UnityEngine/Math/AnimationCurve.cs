// Stand-in for UnityEngine.AnimationCurve: keys evaluated with cubic Hermite interpolation (clamped outside the keys).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Serializable]
    public class AnimationCurve
    {
        [Serializable]
        private struct Key
        {
            public float time;
            public float value;
            public float inTangent;
            public float outTangent;
        }

        [SerializeField] private List<Key> m_aoKeys = new List<Key>();

        public float Evaluate(float time)
        {
            int l_iCount = m_aoKeys.Count;
            if (l_iCount == 0) return 0f;
            // Times before the first key or after the last one always give that end key's value.
            // Unity can also loop or ping-pong through preWrapMode and postWrapMode, which this
            // stub lacks.
            if (l_iCount == 1 || time <= m_aoKeys[0].time) return m_aoKeys[0].value;
            if (time >= m_aoKeys[l_iCount - 1].time) return m_aoKeys[l_iCount - 1].value;
            int l_iNext = 1;
            while (m_aoKeys[l_iNext].time < time) l_iNext++;
            Key l_oK0 = m_aoKeys[l_iNext - 1], l_oK1 = m_aoKeys[l_iNext];
            float l_fDt = l_oK1.time - l_oK0.time;
            if (l_fDt <= 0f) return l_oK1.value;
            if (float.IsInfinity(l_oK0.outTangent) || float.IsInfinity(l_oK1.inTangent)) return l_oK0.value;
            float t = (time - l_oK0.time) / l_fDt, t2 = t * t, t3 = t2 * t;
            return (2f * t3 - 3f * t2 + 1f) * l_oK0.value + (t3 - 2f * t2 + t) * l_oK0.outTangent * l_fDt
                 + (-2f * t3 + 3f * t2) * l_oK1.value + (t3 - t2) * l_oK1.inTangent * l_fDt;
        }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            AnimationCurve l_oCurve = new AnimationCurve();
            if (timeStart == timeEnd)
            {
                l_oCurve.m_aoKeys.Add(new Key { time = timeStart, value = valueStart });
                return l_oCurve;
            }
            float l_fTangent = (valueEnd - valueStart) / (timeEnd - timeStart);
            Key l_oStart = new Key { time = timeStart, value = valueStart, outTangent = l_fTangent };
            Key l_oEnd = new Key { time = timeEnd, value = valueEnd, inTangent = l_fTangent };
            l_oCurve.m_aoKeys.AddRange(timeStart < timeEnd ? new[] { l_oStart, l_oEnd } : new[] { l_oEnd, l_oStart });
            return l_oCurve;
        }
    }
}
