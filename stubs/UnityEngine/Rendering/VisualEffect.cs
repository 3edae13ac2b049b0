// Stand-in for UnityEngine.VFX.VisualEffect: exposed properties kept in a dictionary, play state only.
using System.Collections.Generic;

namespace UnityEngine.VFX
{
    public class VisualEffect : Behaviour
    {
        private readonly Dictionary<string, object> m_dValues = new Dictionary<string, object>();
        private bool m_bPlaying = true;
        public float playRate = 1f;
        public bool pause;

        public bool isPlaying => m_bPlaying && !pause;
        public int aliveParticleCount => 0;

        public void Play() { m_bPlaying = true; }
        public void Stop() { m_bPlaying = false; }
        public void Reinit() { m_bPlaying = true; }
        public void SendEvent(string _sEvent) { if (_sEvent == "OnPlay") m_bPlaying = true; else if (_sEvent == "OnStop") m_bPlaying = false; }

        private bool has<T>(string _sName) { return m_dValues.TryGetValue(_sName, out object l_o) && (l_o == null || l_o is T); }
        private T get<T>(string _sName) { return m_dValues.TryGetValue(_sName, out object l_o) && l_o is T l_oValue ? l_oValue : default(T); }

        public bool HasFloat(string _sName) { return has<float>(_sName); }
        public bool HasInt(string _sName) { return has<int>(_sName); }
        public bool HasBool(string _sName) { return has<bool>(_sName); }
        public bool HasVector3(string _sName) { return has<Vector3>(_sName); }
        public bool HasTexture(string _sName) { return has<Texture>(_sName); }
        public bool HasMesh(string _sName) { return has<Mesh>(_sName); }

        public void SetFloat(string _sName, float _fValue) { m_dValues[_sName] = _fValue; }
        public void SetInt(string _sName, int _iValue) { m_dValues[_sName] = _iValue; }
        public void SetBool(string _sName, bool _bValue) { m_dValues[_sName] = _bValue; }
        public void SetVector3(string _sName, Vector3 _vValue) { m_dValues[_sName] = _vValue; }
        public void SetTexture(string _sName, Texture _oValue) { m_dValues[_sName] = _oValue; }
        public void SetMesh(string _sName, Mesh _oValue) { m_dValues[_sName] = _oValue; }

        public float GetFloat(string _sName) { return get<float>(_sName); }
        public int GetInt(string _sName) { return get<int>(_sName); }
        public bool GetBool(string _sName) { return get<bool>(_sName); }
        public Vector3 GetVector3(string _sName) { return get<Vector3>(_sName); }
        public Texture GetTexture(string _sName) { return get<Texture>(_sName); }
        public Mesh GetMesh(string _sName) { return get<Mesh>(_sName); }
    }
}
