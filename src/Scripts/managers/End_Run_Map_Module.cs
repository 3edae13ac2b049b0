/*
 * Builds and animates the end-run map recap from the saved run. init lays out one item per visited
 * node plus placeholders for bosses not yet reached, joins consecutive visited nodes with
 * connection items and picks the first animation segment. update then reveals one node and its
 * outgoing connection per time step up to a boss target, where it raises a waiting flag until a
 * driver calls setNextModule. paintRemaining shows everything left at once.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class EndRunMapModule : MonoBehaviour {
	[SerializeField]
	private GameObject m_oInitialNodePrefab;
	[SerializeField]
	private GameObject m_oDefaultNodePrefab;
	[SerializeField]
	private GameObject m_oFirstBossNodePrefab;
	[SerializeField]
	private GameObject m_oSecondBossNodePrefab;
	[SerializeField]
	private GameObject m_oThirdBossNodePrefab;
	[SerializeField]
	private GameObject m_oNodeConnectionPrefab;

	[SerializeField]
	private Transform m_oTopLimit;
	[SerializeField]
	private Transform m_oBottomLimit;
	[SerializeField]
	private Transform m_oLeftLimit;
	[SerializeField]
	private Transform m_oRightLimit;

	[SerializeField]
	private Transform m_oParent;

	[SerializeField]
	private Vector2 m_vHeightRandomOnNotVisitedNodes;

	private List<EndRunMapItem> m_aoNodes = new List<EndRunMapItem>();
	/// <summary>
	/// Connection i joins node i to node i + 1; placeholders get none.
	/// </summary>
	private List<EndRunMapItem> m_aoConnections = new List<EndRunMapItem>();

	private float m_fDuration;
	private float m_fCurrentModuleDuration;
	private float m_fDeltaDuration;
	private float m_fTimePassed;
	public int m_iTotalNumberOfNodes;
	private int m_iCurrentIndex;
	private int m_iTargetIndex;

	/// <summary>
	/// Count of visited nodes, compared with the boss indices 10 and 20 and the total to decide
	/// which placeholders exist.
	/// </summary>
	private int m_iLastNodeIndexReached;

	private bool m_bIsUpdating;
	private bool m_bIsFinished;
	private bool m_bIsWaitingNextModule;

	/// <summary>
	/// Saved-map height range covering every visited map, used to normalise node heights.
	/// </summary>
	private float m_fLimitDown;
	private float m_fLimitUp;

	public void init(float _fDuration) {
		if(SceneSingleton<TutorialManager>.Instance.isTutorialInSaveData()) {
			m_iTotalNumberOfNodes = StateMachineSingleton<MapManager>.Instance.MapNodes.Count;
		} else {
			m_iTotalNumberOfNodes = StateMachineSingleton<MapManager>.Instance.m_oGenerator.getTotalNodes();
		}
		m_bIsFinished = false;
		m_bIsUpdating = true;
		m_bIsWaitingNextModule = false;

		m_fDuration = _fDuration;
		// The reveal step spreads the duration over every node of the run: 2 seconds over 40 nodes
		// is one reveal every 0.05 seconds.
		m_fDeltaDuration = m_fDuration / m_iTotalNumberOfNodes;
		m_fTimePassed = 0.0f;
		m_iCurrentIndex = 0;
		m_iTargetIndex = -1;

		m_iLastNodeIndexReached = DataManager.SaveDataRun.m_aoVisitedMapNodes.Count;

		calculateLimits();
		setUpNodes();
		setUpConnections();
		setNextTargetIndex();

		// With nothing to show the module is finished and waiting at once, so the driver does not
		// stall on it.
		if(m_aoNodes.Count == 0) {
			m_bIsUpdating = false;
			m_bIsFinished = true;
			m_bIsWaitingNextModule = true;
		}
	}

	private void deleteNodes() {
		for(int i = 0; i < m_aoNodes.Count; i ++) {
			Destroy(m_aoNodes[i].gameObject);
		}
		m_aoNodes.Clear();

		for(int i = 0; i < m_aoConnections.Count; i ++) {
			Destroy(m_aoConnections[i].gameObject);
		}
		m_aoConnections.Clear();
	}

	private void setUpNodes() {
		deleteNodes();

		float fLimitRight = m_oRightLimit.position.x;
		float fLimitLeft = m_oLeftLimit.position.x;
		float fTotalWidth = fLimitRight - fLimitLeft;

		float fTopLimit = m_oTopLimit.position.y;
		float fBottomLimit = m_oBottomLimit.position.y;
		float fTotalHeight = fTopLimit - fBottomLimit; 
		float fMiddlePoint = fBottomLimit + 0.5f * fTotalHeight;

		float fOffsetY = 0.0f;

		for(int i = 0; i < DataManager.SaveDataRun.m_aoVisitedMapNodes.Count; i++) {
			SavedEndRunMapNode oNode = DataManager.SaveDataRun.m_aoVisitedMapNodes[i];
			EndRunMapItem oMapItem = Instantiate(getNodePrefab(oNode.m_eMapNodeType), m_oParent).GetComponent<EndRunMapItem>();
			
			// Saved heights are normalised against the saved range, scaled to the on-screen height
			// around its middle, then shifted by the accumulated offset.
			float fPosY = getRelativePosY(oNode) * fTotalHeight + fMiddlePoint + fOffsetY;

			// X spacing counts every node of the run, leaving room for unreached ones; width 600
			// over 30 nodes puts node 10 at 200.
			float fCurrentXCoordinate = fLimitLeft + i * fTotalWidth / m_iTotalNumberOfNodes;
			if(i > 0) {
				SavedEndRunMapNode oPrevNode = DataManager.SaveDataRun.m_aoVisitedMapNodes[i - 1];
				// A node after the first or second boss is levelled with that boss and the shift
				// joins the offset, so all later nodes move too and the path stays continuous
				// across maps.
				if(oPrevNode.m_eMapNodeType == eMapNodeType.Combat_First_Boss || oPrevNode.m_eMapNodeType == eMapNodeType.Combat_Second_Boss) {
					fOffsetY += m_aoNodes[i - 1].transform.position.y - fPosY;
					fPosY = m_aoNodes[i - 1].transform.position.y;
				}
			}

			Vector3 vPos = new Vector3(fCurrentXCoordinate, fPosY, 0.0f);
			oMapItem.transform.position = vPos;
			oMapItem.setIcon(oNode.m_eMapNodeType);

			m_aoNodes.Add(oMapItem);
		}

		// Placeholders go at the fixed indices 10 and 20 and at the last index when not yet
		// reached; 12 visited nodes adds the second boss and the final boss.
		if(!SceneSingleton<TutorialManager>.Instance.isTutorialInSaveData()) {
			if(m_iLastNodeIndexReached < 10) {
				setUpNode(eMapNodeType.Combat_First_Boss, 10, fTotalWidth);
			}
			if(m_iLastNodeIndexReached < 20) {
				setUpNode(eMapNodeType.Combat_Second_Boss, 20, fTotalWidth);
			}
			if(m_iLastNodeIndexReached < m_iTotalNumberOfNodes) {
				setUpNode(eMapNodeType.Final_Boss, m_iTotalNumberOfNodes, fTotalWidth);
			}
		} else
		if(m_iLastNodeIndexReached <= StateMachineSingleton<MapManager>.Instance.m_oGenerator.getCurrentMapTotalNodes()) {
				
			// The tutorial adds one mini boss placeholder at the end of the current map; its icon
			// is set here because setUpNode sets none.
			setUpNode(eMapNodeType.Combat_Mini_Boss, StateMachineSingleton<MapManager>.Instance.m_oGenerator.getCurrentMapTotalNodes(), fTotalWidth);
			m_aoNodes[m_aoNodes.Count - 1].setIcon(eMapNodeType.Combat_Mini_Boss);
		}
		
	}

	/// <summary>
	/// Places a not-visited item at a timeline index, level with the last placed node or the
	/// vertical middle when there is none, and plays its not-visited events.
	/// </summary>
	private void setUpNode(eMapNodeType _eType, int _iNodeIndex, float _fTotalWidth) {
		EndRunMapItem oMapItem = Instantiate(getNodePrefab(_eType), m_oParent).GetComponent<EndRunMapItem>();

		float fPosY;
		if(m_aoNodes.Count > 0) {
			fPosY = m_aoNodes[m_aoNodes.Count - 1].transform.position.y;
		} else {
			fPosY = m_oBottomLimit.position.y + 0.5f * (m_oTopLimit.position.y - m_oBottomLimit.position.y);
		}

		float fCurrentXCoordinate = m_oLeftLimit.position.x + _iNodeIndex * _fTotalWidth / m_iTotalNumberOfNodes;		
		Vector3 vPos = new Vector3(fCurrentXCoordinate, fPosY, 0.0f);
		oMapItem.transform.position = vPos;
		m_aoNodes.Add(oMapItem);
		oMapItem.onNotVisited();
	}

	private void setUpNonVisitedNodes() {
		if(m_iLastNodeIndexReached == m_iTotalNumberOfNodes) {
			return;
		}

		Vector2 vStartPos;
		if(m_aoNodes.Count > 1) {
			vStartPos = m_aoNodes[m_aoNodes.Count - 2].transform.position;
		} else {
			vStartPos = new Vector2(m_oLeftLimit.position.x, m_oBottomLimit.position.y + 0.5f * (m_oTopLimit.position.y - m_oBottomLimit.position.y));
		}
		Vector2 vEndPos = m_aoNodes[m_aoNodes.Count - 1].transform.position;

		Vector2 vForward = (vEndPos - vStartPos).normalized;

		int iNumberOfStepsToFinish = m_iTotalNumberOfNodes - m_aoNodes.Count;
		float fStepX = (vEndPos.x - vStartPos.x) / iNumberOfStepsToFinish;
		float fDistance = Utils.distance(vEndPos, vStartPos) / iNumberOfStepsToFinish;
		int iStartIndex = m_aoNodes.Count - 1;


		for(int i = 1; i < iNumberOfStepsToFinish; i ++) {
			iStartIndex += 1;
			Vector2 vNewPos = vStartPos + i * vForward * fDistance;
			vNewPos.y += RandomUtils.range(m_vHeightRandomOnNotVisitedNodes);

			eMapNodeType eType;
			if(iStartIndex == 9) {
				eType = eMapNodeType.Combat_First_Boss;
			} else if(iStartIndex == 19) {
				eType = eMapNodeType.Combat_Second_Boss;
			} else {
				eType = eMapNodeType.Combat;
			}

			EndRunMapItem oMapItem = Instantiate(getNodePrefab(eType), m_oParent).GetComponent<EndRunMapItem>();
			oMapItem.transform.position = vNewPos;
			oMapItem.setIcon(eType);
			oMapItem.onNotVisited();
			m_aoNodes.Insert(m_aoNodes.Count - 1, oMapItem);
		}
	}

	private void setUpConnections() {
		
		// One is subtracted per placeholder so only visited nodes are joined: 12 visited of 30
		// gives 14 nodes and 11 connections. In the tutorial only the under-10 check applies.
		int iLastIndex = m_aoNodes.Count - 1;
		if(m_iLastNodeIndexReached < 10) {
			iLastIndex -= 1;
		}
		if(!SceneSingleton<TutorialManager>.Instance.isTutorialInSaveData()) {
			if(m_iLastNodeIndexReached < 20) {
				iLastIndex -= 1;
			}
			if(m_iLastNodeIndexReached < m_iTotalNumberOfNodes) {
				iLastIndex -= 1;
			}
		}

		for(int i = 0; i < iLastIndex; i ++) {
			Transform oNode1 = m_aoNodes[i].transform;
			Transform oNode2 = m_aoNodes[i + 1].transform;

			RectTransform oConnectionRect = Instantiate(m_oNodeConnectionPrefab, m_oParent).GetComponent<RectTransform>();
			m_aoConnections.Add(oConnectionRect.GetComponent<EndRunMapItem>());
			// As first sibling the connection is drawn behind the nodes under the same parent.
			oConnectionRect.SetAsFirstSibling();
			RectTransform oImageRect = oConnectionRect.GetComponentInChildren<Image>().GetComponent<RectTransform>();
			oConnectionRect.position = oNode1.transform.position;

			float fDistance = Utils.distance(oNode2.position, oNode1.position);
			// The image is stretched to the node distance; the connection sits on the first node
			// and is turned about z by Utils.signedAngle of the segment against Vector3.right.
			oImageRect.sizeDelta = new Vector2(fDistance, oImageRect.sizeDelta.y);


			Vector2 vForward = oNode2.position - oNode1.position;
			oConnectionRect.rotation = Quaternion.Euler(0.0f, 0.0f, Utils.signedAngle(vForward, Vector3.right));
		}
	}

	private GameObject getNodePrefab(eMapNodeType _eNodeType) {
		switch(_eNodeType) {
		case eMapNodeType.None: return m_oInitialNodePrefab;
		case eMapNodeType.Combat_First_Boss: return m_oFirstBossNodePrefab;
		case eMapNodeType.Combat_Second_Boss: return m_oSecondBossNodePrefab;
		case eMapNodeType.Final_Boss: return m_oThirdBossNodePrefab;
		default: return m_oDefaultNodePrefab;
		}
	}

	/// <summary>
	/// Starts from the first visited map's saved range; a second map adds the lowest and highest
	/// heights of visited nodes 10 to 19 to its bottom and top, a third those from node 20 on.
	/// Range -3..3 with heights -1 to 2 becomes -4..5.
	/// </summary>
	private void calculateLimits() {
		m_fLimitDown = DataManager.SaveDataRun.m_aoVisitedMaps[0].m_fLimitDown;
		m_fLimitUp = DataManager.SaveDataRun.m_aoVisitedMaps[0].m_fLimitUp;

		if(DataManager.SaveDataRun.m_aoVisitedMaps.Count > 1) {
			float fMinOffset = 100.0f;
			float fMaxOffset = -100.0f;
			for(int i = 10; i < 20 && i < DataManager.SaveDataRun.m_aoVisitedMapNodes.Count; i++) {
				SavedEndRunMapNode oNode = DataManager.SaveDataRun.m_aoVisitedMapNodes[i];

				if(oNode.m_fYCoordinate < fMinOffset) {
					fMinOffset = oNode.m_fYCoordinate;
				}
				if(oNode.m_fYCoordinate > fMaxOffset) {
					fMaxOffset = oNode.m_fYCoordinate;
				}
			}

			m_fLimitDown += fMinOffset;
			m_fLimitUp += fMaxOffset;
		}

		if(DataManager.SaveDataRun.m_aoVisitedMaps.Count > 2) {
			float fMinOffset = 100.0f;
			float fMaxOffset = -100.0f;
			for(int i = 20; i < DataManager.SaveDataRun.m_aoVisitedMapNodes.Count; i++) {
				SavedEndRunMapNode oNode = DataManager.SaveDataRun.m_aoVisitedMapNodes[i];

				if(oNode.m_fYCoordinate < fMinOffset) {
					fMinOffset = oNode.m_fYCoordinate;
				}
				if(oNode.m_fYCoordinate > fMaxOffset) {
					fMaxOffset = oNode.m_fYCoordinate;
				}
			}

			m_fLimitDown += fMinOffset;
			m_fLimitUp += fMaxOffset;
		}
	}

	/// <summary>
	/// Height relative to the range middle as a fraction of its size, so in-range heights fall
	/// within -0.5..0.5; range -4..5 and height 2 give 1.5 / 9, about 0.17.
	/// </summary>
	private float getRelativePosY(SavedEndRunMapNode _oNode) {
		float fTotalHeight = m_fLimitUp - m_fLimitDown;
		float fMiddlePoint = m_fLimitDown + 0.5f * fTotalHeight;
		return (_oNode.m_fYCoordinate - fMiddlePoint) / fTotalHeight;
	}

	/// <summary>
	/// Finds the next boss after the current target and times the segment as the step times the
	/// nodes to go; step 0.1 from node 0 to a boss at 10 gives 1 second. Returns true only when
	/// nothing is left to reveal.
	/// </summary>
	private bool setNextTargetIndex()  {
		for(int i = m_iTargetIndex + 1; i < DataManager.SaveDataRun.m_aoVisitedMapNodes.Count; i++) {
			SavedEndRunMapNode oNode = DataManager.SaveDataRun.m_aoVisitedMapNodes[i];
			if(oNode.m_eMapNodeType == eMapNodeType.Combat_First_Boss || oNode.m_eMapNodeType == eMapNodeType.Combat_Second_Boss || oNode.m_eMapNodeType == eMapNodeType.Final_Boss) {
				m_iTargetIndex = i;
				
				m_fCurrentModuleDuration = m_fDeltaDuration * (m_iTargetIndex - m_iCurrentIndex);
				return false;
			}
		}

		if(m_iCurrentIndex == m_aoNodes.Count - 1 || m_iCurrentIndex == -1) {
			m_fCurrentModuleDuration = 0.0f;
			return true;
		}

		// With no boss left the segment runs to the last node, placeholders included.
		m_iTargetIndex = m_aoNodes.Count - 1;
		m_fCurrentModuleDuration = m_fDeltaDuration * (m_iTargetIndex - m_iCurrentIndex);
		return false;
	}

	public bool update() {
		if(m_bIsUpdating) {
			if(m_iCurrentIndex >= m_aoNodes.Count) {
				m_bIsUpdating = false;
				m_bIsFinished = true;
				return true;
			}

			m_fTimePassed += Time.deltaTime;

			if(m_fTimePassed > m_fDeltaDuration) {
				// Subtracting the step instead of resetting carries leftover time to the next
				// reveal.
				m_fTimePassed -= m_fDeltaDuration;

				m_aoNodes[m_iCurrentIndex].appear();
				// At the target the outgoing connection is still shown and the index advanced, so
				// the next segment starts after it once setNextModule is called.
				if(m_iCurrentIndex == m_iTargetIndex) {
					if(m_iCurrentIndex != m_aoNodes.Count) {
						m_bIsWaitingNextModule = true;
						appearNextConnection();
						m_iCurrentIndex += 1;
					}

					// If only the last node remains it is shown at once and the index set to -1,
					// marking the whole map as revealed.
					if(m_iCurrentIndex == m_aoNodes.Count - 1) {
						m_aoNodes[m_aoNodes.Count - 1].appear();
						m_iCurrentIndex = -1;
						m_bIsUpdating = false;
						m_bIsFinished = true;
					}
				} else {
					appearNextConnection();
					m_iCurrentIndex += 1;
				}
			}
		}
		return m_bIsFinished;
	}

	public void setNextModule() {
		// Clears the wait; the module finishes when setNextTargetIndex finds nothing left.
		m_bIsFinished = setNextTargetIndex();
		m_bIsWaitingNextModule = false;
	}

	public bool isWaitingNextModule() {
		return m_bIsWaitingNextModule;
	}

	private void appearNextConnection() {
		// Connections share node indices; the bound skips indices past the last connection, such
		// as placeholder positions.
		if(m_iCurrentIndex < m_aoConnections.Count)  {
			m_aoConnections[m_iCurrentIndex].appear();
		}
	}

	public float getCurrentMapModuleDuration() {
		return m_fCurrentModuleDuration;
	}

	public bool isFinished() {
		return m_bIsFinished;
	}

	public void paintRemaining() {
		// Shows every node and connection from the current index on; -1 means all is shown, so
		// nothing runs.
		for(int i = m_iCurrentIndex; i < m_aoNodes.Count && m_iCurrentIndex >= 0; i ++) {
			m_aoNodes[i].appear();
		}
		for(int i = m_iCurrentIndex; i < m_aoConnections.Count && m_iCurrentIndex >= 0; i ++) {
			m_aoConnections[i].appear();
		}
	}

	#region Debug

	private void debugSetUpNodes() {
		calculateLimits();
		setUpNodes();
	}

	private void debugSetUpConnections() {
		setUpConnections();
	}

	private void debugStartUpdating() {
		init(2.0f);
	}

	#endregion
}
