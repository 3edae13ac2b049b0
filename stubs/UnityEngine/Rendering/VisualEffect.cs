// Stand-in for UnityEngine.VFX.VisualEffect: exposed properties kept in a dictionary, play state only.
using System.Collections.Generic;

namespace UnityEngine.VFX
{
    public class VisualEffect : Behaviour
    {
        private readonly Dictionary<string, object> m_dValues = new Dictionary<string, object>();
        private bool m_bPlaying = true;

        public bool isPlaying => m_bPlaying;

        public void Play() { m_bPlaying = true; }
        public void Stop() { m_bPlaying = false; }

        private bool has<T>(string _sName) { return m_dValues.TryGetValue(_sName, out object l_o) && (l_o == null || l_o is T); }
        private T get<T>(string _sName) { return m_dValues.TryGetValue(_sName, out object l_o) && l_o is T l_oValue ? l_oValue : default(T); }

        public bool HasFloat(string _sName) { return has<float>(_sName); }
        public bool HasTexture(string _sName) { return has<Texture>(_sName); }

        public void SetFloat(string _sName, float _fValue) { m_dValues[_sName] = _fValue; }
        public void SetTexture(string _sName, Texture _oValue) { m_dValues[_sName] = _oValue; }
        public void SetMesh(string _sName, Mesh _oValue) { m_dValues[_sName] = _oValue; }

        public float GetFloat(string _sName) { return get<float>(_sName); }
        public Texture GetTexture(string _sName) { return get<Texture>(_sName); }
        public Mesh GetMesh(string _sName) { return get<Mesh>(_sName); }
    }
}
