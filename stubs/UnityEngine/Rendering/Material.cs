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
        internal readonly Dictionary<int, object> m_dValues = new Dictionary<int, object>();

        public void Clear() { m_dValues.Clear(); }
        public void SetFloat(int _iId, float _fValue) { m_dValues[_iId] = _fValue; }
        public void SetFloat(string _sName, float _fValue) { m_dValues[Shader.PropertyToID(_sName)] = _fValue; }
        public void SetColor(int _iId, Color _oValue) { m_dValues[_iId] = _oValue; }
        public void SetColor(string _sName, Color _oValue) { m_dValues[Shader.PropertyToID(_sName)] = _oValue; }
        public void SetVector(int _iId, Vector4 _vValue) { m_dValues[_iId] = _vValue; }
        public void SetVector(string _sName, Vector4 _vValue) { m_dValues[Shader.PropertyToID(_sName)] = _vValue; }
        public void SetTexture(int _iId, Texture _oValue) { m_dValues[_iId] = _oValue; }
        public void SetTexture(string _sName, Texture _oValue) { m_dValues[Shader.PropertyToID(_sName)] = _oValue; }
        public Texture GetTexture(int _iId) { return m_dValues.TryGetValue(_iId, out object l_o) ? l_o as Texture : null; }
        public float GetFloat(int _iId) { return m_dValues.TryGetValue(_iId, out object l_o) && l_o is float l_f ? l_f : 0f; }
        public Color GetColor(int _iId) { return m_dValues.TryGetValue(_iId, out object l_o) ? Material.toColor(l_o) : default(Color); }
        public Vector4 GetVector(int _iId) { return m_dValues.TryGetValue(_iId, out object l_o) ? Material.toVector(l_o) : default(Vector4); }
    }

    public class Material : Object
    {
        private readonly Dictionary<int, object> m_dValues = new Dictionary<int, object>();
        private readonly HashSet<string> m_asKeywords = new HashSet<string>();
        internal Renderer m_oOwner;
        public Shader shader;

        public Material(Shader _oShader)
        {
            shader = _oShader;
            name = _oShader != null ? _oShader.name : "";
        }

        public Material(Material _oSource)
        {
            shader = _oSource.shader;
            name = _oSource.name;
            foreach (KeyValuePair<int, object> l_oPair in _oSource.m_dValues) m_dValues[l_oPair.Key] = l_oPair.Value;
            m_asKeywords.UnionWith(_oSource.m_asKeywords);
        }

        internal static Color toColor(object _o)
        {
            if (_o is Color l_oColor) return l_oColor;
            if (_o is Vector4 l_v) return new Color(l_v.x, l_v.y, l_v.z, l_v.w);
            return default(Color);
        }

        internal static Vector4 toVector(object _o)
        {
            if (_o is Vector4 l_v) return l_v;
            if (_o is Color l_oColor) return new Vector4(l_oColor.r, l_oColor.g, l_oColor.b, l_oColor.a);
            return default(Vector4);
        }

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }

        public bool HasProperty(string _sName) { return m_dValues.ContainsKey(Shader.PropertyToID(_sName)); }
        public bool HasVector(string _sName) { return m_dValues.TryGetValue(Shader.PropertyToID(_sName), out object l_o) && (l_o is Vector4 || l_o is Color); }
        public void EnableKeyword(string _sKeyword) { m_asKeywords.Add(_sKeyword); }
        public void DisableKeyword(string _sKeyword) { m_asKeywords.Remove(_sKeyword); }
        public bool IsKeywordEnabled(string _sKeyword) { return m_asKeywords.Contains(_sKeyword); }

        public void SetFloat(string _sName, float _fValue) { m_dValues[Shader.PropertyToID(_sName)] = _fValue; }
        public void SetInt(string _sName, int _iValue) { m_dValues[Shader.PropertyToID(_sName)] = (float)_iValue; }
        public void SetColor(string _sName, Color _oValue) { m_dValues[Shader.PropertyToID(_sName)] = _oValue; }
        public void SetVector(string _sName, Vector4 _vValue) { m_dValues[Shader.PropertyToID(_sName)] = _vValue; }
        public void SetTexture(string _sName, Texture _oValue) { m_dValues[Shader.PropertyToID(_sName)] = _oValue; }

        public float GetFloat(string _sName) { return m_dValues.TryGetValue(Shader.PropertyToID(_sName), out object l_o) && l_o is float l_f ? l_f : 0f; }
        public Color GetColor(string _sName) { return GetColor(Shader.PropertyToID(_sName)); }
        public Color GetColor(int _iId) { return m_dValues.TryGetValue(_iId, out object l_o) ? toColor(l_o) : default(Color); }
        public Vector4 GetVector(string _sName) { return m_dValues.TryGetValue(Shader.PropertyToID(_sName), out object l_o) ? toVector(l_o) : default(Vector4); }
        public Texture GetTexture(string _sName) { return m_dValues.TryGetValue(Shader.PropertyToID(_sName), out object l_o) ? l_o as Texture : null; }
    }
}
