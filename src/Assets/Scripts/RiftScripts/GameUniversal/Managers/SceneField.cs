/*
 * Stores a scene name in a serialized field and exposes it read-only.
 */
using System;
using UnityEngine;

[Serializable]
public class SceneField
{
    [SerializeField] private string m_sSceneName = "";

    public string SceneName => m_sSceneName;
}
