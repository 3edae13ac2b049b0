// Stand-in for UnityEngine.AnimationCurve: keys evaluated with cubic Hermite interpolation (clamped outside the keys).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Serializable]
    public class AnimationCurve
    {
        [SerializeField] private List<Keyframe> m_aoKeys = new List<Keyframe>();

        public AnimationCurve() { }

        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        public Keyframe[] keys
        {
            get { return m_aoKeys.ToArray(); }
            set
            {
                m_aoKeys = new List<Keyframe>(value ?? new Keyframe[0]);
                m_aoKeys.Sort((_oA, _oB) => _oA.time.CompareTo(_oB.time));
            }
        }

        public int length => m_aoKeys.Count;

        public Keyframe this[int index] => m_aoKeys[index];

        public float Evaluate(float time)
        {
            int l_iCount = m_aoKeys.Count;
            if (l_iCount == 0) return 0f;
            if (l_iCount == 1 || time <= m_aoKeys[0].time) return m_aoKeys[0].value;
            if (time >= m_aoKeys[l_iCount - 1].time) return m_aoKeys[l_iCount - 1].value;
            int l_iNext = 1;
            while (m_aoKeys[l_iNext].time < time) l_iNext++;
            Keyframe l_oK0 = m_aoKeys[l_iNext - 1], l_oK1 = m_aoKeys[l_iNext];
            float l_fDt = l_oK1.time - l_oK0.time;
            if (l_fDt <= 0f) return l_oK1.value;
            if (float.IsInfinity(l_oK0.outTangent) || float.IsInfinity(l_oK1.inTangent)) return l_oK0.value;
            float t = (time - l_oK0.time) / l_fDt, t2 = t * t, t3 = t2 * t;
            return (2f * t3 - 3f * t2 + 1f) * l_oK0.value + (t3 - 2f * t2 + t) * l_oK0.outTangent * l_fDt
                 + (-2f * t3 + 3f * t2) * l_oK1.value + (t3 - t2) * l_oK1.inTangent * l_fDt;
        }

        public int AddKey(float time, float value)
        {
            int l_iIndex = AddKey(new Keyframe(time, value));
            if (l_iIndex < 0) return l_iIndex;
            float l_fTangent = 0f;
            if (l_iIndex > 0 && l_iIndex < m_aoKeys.Count - 1)
            {
                Keyframe l_oPrev = m_aoKeys[l_iIndex - 1], l_oNext = m_aoKeys[l_iIndex + 1];
                l_fTangent = (l_oNext.value - l_oPrev.value) / (l_oNext.time - l_oPrev.time);
            }
            m_aoKeys[l_iIndex] = new Keyframe(time, value, l_fTangent, l_fTangent);
            return l_iIndex;
        }

        public int AddKey(Keyframe key)
        {
            int l_iIndex = 0;
            while (l_iIndex < m_aoKeys.Count && m_aoKeys[l_iIndex].time < key.time) l_iIndex++;
            if (l_iIndex < m_aoKeys.Count && m_aoKeys[l_iIndex].time == key.time) return -1;
            m_aoKeys.Insert(l_iIndex, key);
            return l_iIndex;
        }

        public void RemoveKey(int index) { m_aoKeys.RemoveAt(index); }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd) return new AnimationCurve(new Keyframe(timeStart, valueStart));
            float l_fTangent = (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, l_fTangent), new Keyframe(timeEnd, valueEnd, l_fTangent, 0f));
        }

        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd) return new AnimationCurve(new Keyframe(timeStart, valueStart));
            return new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));
        }

        public static AnimationCurve Constant(float timeStart, float timeEnd, float value) => Linear(timeStart, value, timeEnd, value);
    }
}
