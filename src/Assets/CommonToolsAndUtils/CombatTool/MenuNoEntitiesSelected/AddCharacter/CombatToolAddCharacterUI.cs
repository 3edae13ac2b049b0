/*
 * Stores the Inspector-set widgets of the add-character menu. These are a root object and title, a
 * character dropdown, a panel that holds a spawn-skill dropdown, and a face-right toggle. A
 * separate panel holds a team toggle, so each dropdown or toggle that sits inside a panel has its
 * own GameObject reference alongside it.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Rift.CombatTool.MenuNoEntitiesSelected.AddCharacter
{
    public class CombatToolAddCharacterUI : MonoBehaviour
    {
        [SerializeField]
        private GameObject      m_oUIRoot               = null;
        [SerializeField]
        private TextMeshProUGUI m_oTitle                = null;
        [SerializeField]
        private TMP_Dropdown    m_oCharacterDropdown    = null;
        [SerializeField]
        private GameObject      m_oSpawnSkillPanel      = null;
        [SerializeField]
        private TMP_Dropdown    m_oSpawnSkillDropdown   = null;
        [SerializeField]
        private Toggle          m_oFaceRightToggle      = null;
        [SerializeField]
        private GameObject      m_oTeamTogglePanel      = null;
        [SerializeField]
        private Toggle          m_oToggleTeam           = null;
    }
}
