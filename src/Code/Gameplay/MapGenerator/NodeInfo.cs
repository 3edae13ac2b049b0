/*
 * Holds popup placement settings for a scene's dialogue and keeps two static references. One
 * points to the most recently awakened NodeInfo component. The other points to the NodeInfoSO that
 * NodeInfoManager returns for the last loaded scene. Every Awake overwrites both, so each static
 * property reflects the latest instance.
 */
using Sirenix.OdinInspector;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class NodeInfo : MonoBehaviour
{
    [Header("Dialogue")]
    public DialoguePositioner.eDialoguePosition m_ePopUpPosition = DialoguePositioner.eDialoguePosition.TOPRIGHT;
    public Vector3 m_ePopUpPositionOffset;
    public eMapNodeType m_eDialogueI2Type = eMapNodeType.None;

    private static NodeInfoSO m_oNodeInfoMap;
    private static NodeInfo m_oNodeInfoScene;

    /// <summary>
    /// Supplies the value choices (None and Arc) for an Odin dropdown.
    /// </summary>
    public   IEnumerable     m_eI2NodeType = new ValueDropdownList<eMapNodeType>() 
    { 
        eMapNodeType.None,
        eMapNodeType.Arc,
    };

    public static NodeInfoSO NodeInfoMap
    {
        get
        {
            return getNodeInfoMap();
        }
        set
        {
            m_oNodeInfoMap = value;
        }
    }

    private static NodeInfoSO getNodeInfoMap()
    {
        return m_oNodeInfoMap;
    }

    public static NodeInfo NodeInfoScene
    {
        get
        {
            return getNodeInfoScene();
        }
        set
        {
            m_oNodeInfoScene = value;
        }
    }

    private static NodeInfo getNodeInfoScene()
    {
        return m_oNodeInfoScene;
    }

    void Awake()
    {
        m_oNodeInfoScene = this;
        // Uses index sceneCount - 1, the last entry in SceneManager's loaded scene list;
        // getNodeInfo returns its first asset when no scene name matches.
        m_oNodeInfoMap = SceneSingleton<NodeInfoManager>.Instance.getNodeInfo(SceneManager.GetSceneAt(SceneManager.sceneCount-1).name);
    }
}
