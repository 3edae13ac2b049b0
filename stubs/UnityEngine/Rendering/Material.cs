// Stand-in for UnityEngine.Material, MaterialPropertyBlock and Shader: shader properties kept in dictionaries.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        private static readonly Dictionary<string, int> ms_dIds = new Dictionary<string, int>();
        private static readonly Dictionary<string, Shader> ms_dShaders = new Dictionary<string, Shader>();
        private static readonly Dictionary<int, object> ms_dGlobals = new Dictionary<int, object>();

        public static int PropertyToID(string _sName)
        {
            if (!ms_dIds.TryGetValue(_sName, out int l_iId))
            {
                l_iId = ms_dIds.Count + 1;
                ms_dIds[_sName] = l_iId;
            }
            return l_iId;
        }

        /// <summary>
        /// Unknown names still give a new Shader here, whereas Unity returns null when no shader of
        /// that name is found.
        /// </summary>
        public static Shader Find(string _sName)
        {
            if (!ms_dShaders.TryGetValue(_sName, out Shader l_oShader))
            {
                l_oShader = new Shader { name = _sName };
                ms_dShaders[_sName] = l_oShader;
            }
            return l_oShader;
        }

        public static void SetGlobalInteger(string _sName, int _iValue) { ms_dGlobals[PropertyToID(_sName)] = _iValue; }
        public static void SetGlobalTexture(string _sName, Texture _oValue) { ms_dGlobals[PropertyToID(_sName)] = _oValue; }
    }

    public class MaterialPropertyBlock
    {
        private readonly Dictionary<int, object> m_dValues = new Dictionary<int, object>();

        internal void copyFrom(MaterialPropertyBlock _oSource)
        {
            m_dValues.Clear();
            if (_oSource == null) return;
            foreach (KeyValuePair<int, object> l_oPair in _oSource.m_dValues) m_dValues[l_oPair.Key] = l_oPair.Value;
        }

        internal void set(int _iId, object _oValue) { m_dValues[_iId] = _oValue; }
        internal object get(int _iId) { return m_dValues.TryGetValue(_iId, out object l_o) ? l_o : null; }

        public void SetFloat(string _sName, float _fValue) { set(Shader.PropertyToID(_sName), _fValue); }
        public void SetColor(int _iId, Color _oValue) { set(_iId, _oValue); }
        public void SetVector(int _iId, Vector4 _vValue) { set(_iId, _vValue); }
        public void SetTexture(string _sName, Texture _oValue) { set(Shader.PropertyToID(_sName), _oValue); }
    }

    public class Material : Object
    {
        private readonly MaterialPropertyBlock m_oValues = new MaterialPropertyBlock();
        internal Renderer m_oOwner;

        public Material(Shader _oShader)
        {
            name = _oShader != null ? _oShader.name : "";
        }

        public Material(Material _oSource)
        {
            name = _oSource.name;
            m_oValues.copyFrom(_oSource.m_oValues);
        }

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }

        /// <summary>
        /// True only after a color or vector was set on this material; Unity's HasVector asks
        /// whether the shader declares such a property.
        /// </summary>
        public bool HasVector(string _sName) { object l_o = m_oValues.get(Shader.PropertyToID(_sName)); return l_o is Vector4 || l_o is Color; }

        public void SetFloat(string _sName, float _fValue) { m_oValues.SetFloat(_sName, _fValue); }
        public void SetInt(string _sName, int _iValue) { m_oValues.SetFloat(_sName, _iValue); }
        public void SetColor(string _sName, Color _oValue) { m_oValues.SetColor(Shader.PropertyToID(_sName), _oValue); }
        public void SetVector(string _sName, Vector4 _vValue) { m_oValues.SetVector(Shader.PropertyToID(_sName), _vValue); }
        public void SetTexture(string _sName, Texture _oValue) { m_oValues.SetTexture(_sName, _oValue); }

        public Color GetColor(string _sName) { return GetColor(Shader.PropertyToID(_sName)); }

        public Color GetColor(int _iId)
        {
            object l_o = m_oValues.get(_iId);
            if (l_o is Vector4 l_v) return new Color(l_v.x, l_v.y, l_v.z, l_v.w);
            return l_o is Color l_oColor ? l_oColor : default(Color);
        }

        public Vector4 GetVector(string _sName)
        {
            object l_o = m_oValues.get(Shader.PropertyToID(_sName));
            if (l_o is Color l_oColor) return new Vector4(l_oColor.r, l_oColor.g, l_oColor.b, l_oColor.a);
            return l_o is Vector4 l_v ? l_v : default(Vector4);
        }
    }
}
