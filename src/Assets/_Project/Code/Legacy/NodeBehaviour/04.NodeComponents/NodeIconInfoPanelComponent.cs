/*
 * Builds a legend of node types when the object wakes. For each configured type it clones the
 * prefab under the parent and fills the clone with that type's map icon and enum name.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class NodeIconInfoPanelComponent : MonoBehaviour
{
	[SerializeField]
	private eMapNodeType[] m_aeNodeTypes;
	[SerializeField]
	private Transform m_oParent;
	[SerializeField]
	private GameObject m_oPrefab;

	void Awake () 
	{
		init();
	}

	private void init()
	{
		for (int i = 0; i < m_aeNodeTypes.Length; i++)
		{
			eMapNodeType eType = m_aeNodeTypes[i];
			GameObject oGO = Instantiate(m_oPrefab, m_oParent);
			// Only the first Image and the first TextMeshProUGUI found in the clone are set, so
			// the prefab needs both.
			oGO.GetComponentInChildren<Image>().sprite = StateMachineSingleton<MapManager>.Instance.getNodeIcon(eType);
			oGO.GetComponentInChildren<TextMeshProUGUI>().text = eType.ToString();
		}
	}
}
