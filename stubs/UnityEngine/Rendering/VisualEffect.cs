// Stand-in for UnityEngine.VFX.VisualEffect: exposed properties kept in a dictionary.
using System.Collections.Generic;

namespace UnityEngine.VFX
{
    public class VisualEffect : Behaviour
    {
        private readonly Dictionary<string, object> m_dValues = new Dictionary<string, object>();

        /// <summary>
        /// True only after a Set call here; Unity checks the asset's exposed properties.
        /// </summary>
        private bool has<T>(string _sName) { return m_dValues.TryGetValue(_sName, out object l_o) && (l_o == null || l_o is T); }

        public bool HasFloat(string _sName) { return has<float>(_sName); }
        public bool HasTexture(string _sName) { return has<Texture>(_sName); }

        public void SetFloat(string _sName, float _fValue) { m_dValues[_sName] = _fValue; }
        public void SetTexture(string _sName, Texture _oValue) { m_dValues[_sName] = _oValue; }
        public void SetMesh(string _sName, Mesh _oValue) { m_dValues[_sName] = _oValue; }
    }
}
