// Stand-in for UnityEngine.PlayerPrefs: key/value store kept in a JSON file in Application.persistentDataPath.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, string> ms_dValues;
        static string ms_sLoadedPath;

        static string path => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        static Dictionary<string, string> values
        {
            get
            {
                string l_sPath = path;
                if (ms_dValues == null || ms_sLoadedPath != l_sPath)
                {
                    ms_sLoadedPath = l_sPath;
                    ms_dValues = File.Exists(l_sPath) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(l_sPath)) ?? new Dictionary<string, string>() : new Dictionary<string, string>();
                }
                return ms_dValues;
            }
        }

        static void set(string _sKey, string _sValue)
        {
            values[_sKey] = _sValue;
            // Each set writes the whole JSON file straight away in this stub; Unity keeps changes
            // in memory until Save is called or the application quits.
            Save();
        }

        public static void SetString(string _sKey, string _sValue) => set(_sKey, "s" + _sValue);

        static bool get(string _sKey, char _cKind, out string _sValue)
        {
            _sValue = null;
            if (values.TryGetValue(_sKey, out string l_sStored) && l_sStored.Length > 0 && l_sStored[0] == _cKind)
            {
                _sValue = l_sStored.Substring(1);
                return true;
            }
            return false;
        }

        public static string GetString(string _sKey, string _sDefault = "") => get(_sKey, 's', out string l_sValue) ? l_sValue : _sDefault;

        public static void Save()
        {
            File.WriteAllText(path, JsonSerializer.Serialize(values));
        }
    }
}
