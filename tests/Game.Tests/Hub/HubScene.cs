using System.Reflection;
using UnityEngine;

// What the hub scene and its prefabs hold, built for the hub tests
public static class HubScene
{
    public static void set(object _oTarget, string _sField, object _oValue)
    {
        for (System.Type l_oType = _oTarget.GetType(); l_oType != null; l_oType = l_oType.BaseType)
        {
            FieldInfo l_oField = l_oType.GetField(_sField, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
            if (l_oField != null)
            {
                l_oField.SetValue(_oTarget, _oValue);
                return;
            }
        }
        throw new System.MissingFieldException(_oTarget.GetType().Name, _sField);
    }

    public static T add<T>(string _sName, Component _oParent = null, bool _bActive = true) where T : Component
    {
        GameObject l_oObject = new GameObject(_sName);
        l_oObject.SetActive(_bActive);
        if (_oParent != null)
        {
            l_oObject.transform.SetParent(_oParent.transform);
        }
        return l_oObject.AddComponent<T>();
    }

    public static GameObject child(string _sName, Component _oParent, bool _bActive = true)
    {
        GameObject l_oObject = new GameObject(_sName);
        l_oObject.SetActive(_bActive);
        l_oObject.transform.SetParent(_oParent.transform);
        return l_oObject;
    }

    // A hub entity prefab: its UI with the barks pop-up and the components container
    public static GameEntity entity(string _sName)
    {
        GameObject l_oObject = new GameObject(_sName);
        l_oObject.SetActive(false);
        GameEntity l_oEntity = l_oObject.AddComponent<GameEntity>();
        set(l_oEntity, "m_oComponentsContainer", child("components", l_oEntity).transform);
        l_oEntity.m_oElementUI = add<GameEntityUI>("ui", l_oEntity);
        l_oEntity.m_oElementUI.m_oBarksPopUp = child("barks", l_oEntity.m_oElementUI, false).transform;
        add<TMPro.TextMeshProUGUI>("text", l_oEntity.m_oElementUI.m_oBarksPopUp);
        return l_oEntity;
    }
}
