// Stand-in for UnityEngine.Animator (with AnimatorStateInfo, RuntimeAnimatorController, AnimationClip) and the UnityEngine.Animations / U2D.Animation namespaces: parameters in dictionaries, the current state and its normalized time advance with Time; no poses are computed.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        public int fullPathHash { get; internal set; }
        public int shortNameHash { get; internal set; }
        public float normalizedTime { get; internal set; }
        public float length { get; internal set; }
        public bool loop { get; internal set; }

        public bool IsName(string _sName)
        {
            int l_iHash = Animator.StringToHash(_sName);
            return l_iHash == shortNameHash || l_iHash == fullPathHash;
        }
    }

    public class Animator : Behaviour
    {
        private readonly HashSet<int> m_aiTriggers = new HashSet<int>();
        private readonly HashSet<int> m_aiKnownStates = new HashSet<int>();
        private readonly Dictionary<int, string> m_dStateNames = new Dictionary<int, string>();
        private int m_iStateHash;
        private float m_fNormalizedTime;
        private float m_fLastTime = -1f;
        public float speed = 1f;
        public bool keepAnimatorStateOnDisable;
        public RuntimeAnimatorController runtimeAnimatorController;

        public static int StringToHash(string _sName)
        {
            unchecked
            {
                uint l_uHash = 2166136261;
                foreach (char l_c in _sName ?? "") l_uHash = (l_uHash ^ l_c) * 16777619;
                return (int)l_uHash;
            }
        }

        private string currentStateName => m_dStateNames.TryGetValue(m_iStateHash, out string l_s) ? l_s : "";

        /// <summary>
        /// A trigger is only stored here and never changes the state, unlike Unity, where a set
        /// trigger can start a transition and is then consumed.
        /// </summary>
        public void SetTrigger(string _sName) { m_aiTriggers.Add(StringToHash(_sName)); }
        public void ResetTrigger(string _sName) { m_aiTriggers.Remove(StringToHash(_sName)); }

        public void Play(string _sStateName, int _iLayer = -1, float _fNormalizedTime = float.NegativeInfinity)
        {
            int l_iHash = StringToHash(_sStateName);
            m_dStateNames[l_iHash] = _sStateName;
            Play(l_iHash, _iLayer, _fNormalizedTime);
        }

        public void Play(int _iStateHash, int _iLayer = -1, float _fNormalizedTime = float.NegativeInfinity)
        {
            advance();
            bool l_bSame = _iStateHash == m_iStateHash;
            m_aiKnownStates.Add(_iStateHash);
            m_iStateHash = _iStateHash;
            if (!float.IsNegativeInfinity(_fNormalizedTime)) m_fNormalizedTime = _fNormalizedTime;
            else if (!l_bSame) m_fNormalizedTime = 0f;
        }

        public bool HasState(int _iLayer, int _iStateHash)
        {
            if (m_aiKnownStates.Contains(_iStateHash)) return true;
            if (runtimeAnimatorController == null) return false;
            foreach (AnimationClip l_oClip in runtimeAnimatorController.animationClips)
            {
                if (l_oClip != null && StringToHash(l_oClip.name) == _iStateHash) return true;
            }
            return false;
        }

        /// <summary>
        /// Always false here, since this stub has no transitions. Unity returns true while the
        /// layer blends between states.
        /// </summary>
        public bool IsInTransition(int _iLayer) { return false; }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int _iLayer)
        {
            advance();
            AnimationClip l_oClip = clipFor(m_iStateHash);
            return new AnimatorStateInfo
            {
                shortNameHash = m_iStateHash,
                fullPathHash = StringToHash("Base Layer." + currentStateName),
                normalizedTime = m_fNormalizedTime,
                length = stateLength(m_iStateHash),
                loop = l_oClip != null && l_oClip.isLooping
            };
        }

        /// <summary>
        /// Always an empty state info here, whereas Unity gives the state being blended into during
        /// a transition.
        /// </summary>
        public AnimatorStateInfo GetNextAnimatorStateInfo(int _iLayer) { return default(AnimatorStateInfo); }

        private AnimationClip clipFor(int _iStateHash)
        {
            if (runtimeAnimatorController == null) return null;
            foreach (AnimationClip l_oClip in runtimeAnimatorController.animationClips)
            {
                if (l_oClip != null && StringToHash(l_oClip.name) == _iStateHash) return l_oClip;
            }
            return null;
        }

        private float stateLength(int _iStateHash)
        {
            AnimationClip l_oClip = clipFor(_iStateHash);
            return l_oClip != null && l_oClip.length > 0f ? l_oClip.length : 1f;
        }

        private void advance()
        {
            float l_fNow = Time.time;
            if (m_fLastTime >= 0f && isActiveAndEnabled)
            {
                m_fNormalizedTime += Mathf.Max(0f, l_fNow - m_fLastTime) * speed / stateLength(m_iStateHash);
            }
            m_fLastTime = l_fNow;
        }
    }

    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips = new AnimationClip[0];
    }

    public class AnimationClip : Object
    {
        public float length = 1f;
        public bool isLooping;
    }
}

// the game only names this namespace
namespace UnityEngine.Animations
{
    public enum Axis { }
}

namespace UnityEngine.U2D.Animation
{
    public class SpriteResolver : Behaviour
    {
    }
}
