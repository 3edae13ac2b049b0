/*
 * Stores the Inspector-set widgets of the play-node-cinematic menu. These are a root object, a
 * conditions dropdown with a restart-node button, dropdowns for act, trigger, dialogue and
 * cinematic, a play-scene button, and toggles for auto-skipping dialogs and skipping the next
 * cinematic.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Rift.NodeCommonTool.PlayNodeCinematic
{
    public class NodeCommonToolPlayNodeCinematicUI : MonoBehaviour
    {
        [SerializeField]
        private GameObject      m_oUIRoot;
        [SerializeField]
        private TMP_Dropdown    m_oConditionsDropdown;
        [SerializeField]
        private Button          m_oRestartNodeButton;
        [SerializeField]
        private TMP_Dropdown    m_oActDropdown;
        [SerializeField]
        private TMP_Dropdown    m_oTriggerDropdown;
        [SerializeField]
        private TMP_Dropdown    m_oDialogueDropdown;
        [SerializeField]
        private TMP_Dropdown    m_oCinematicsDropdown;
        [SerializeField]
        private Button          m_oPlaySceneButton;
        [SerializeField]
        private Toggle          m_oAutoSkipDialogsToggle;
        [SerializeField]
        private Toggle          m_oSkipNextCinematicToggle;
    }
}
