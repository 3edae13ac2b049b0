/*
 * One end-run map node or connection, with separate events for appearing and for being marked not
 * visited.
 */
using UnityEngine;
using UnityEngine.UI;

public class EndRunMapItem : MonoBehaviour {
	[SerializeField]
	private Image m_oIcon;

	[Header("Events")]
	[SerializeField]
	private GameObject m_oOnAppear;
	[SerializeField]
	private GameObject m_oOnNotVisited;
	

	public void appear() {
		gameObject.SetActive(true);
		HOCUtils.playHOCEvents(m_oOnAppear);
	}

	public void onNotVisited() {
		HOCUtils.playHOCEvents(m_oOnNotVisited);
	}

	/// <summary>
	/// Start and None nodes keep the prefab's sprite; every other type gets its icon from the map
	/// manager.
	/// </summary>
	public void setIcon(eMapNodeType _eType) {
		switch(_eType) {
		case eMapNodeType.Start_Node:
		case eMapNodeType.None: break;
		default:
			m_oIcon.sprite = StateMachineSingleton<MapManager>.Instance.getNodeIcon(_eType);
			break;
		}
	}
}
