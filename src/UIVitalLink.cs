/*
 * Places a path line and two endpoint markers between two world points. The line receives only the
 * xz components, while the markers take the full 3D positions.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIVitalLink : MonoBehaviour
{
    [SerializeField]
    private Transform m_oStartPoint;
    [SerializeField]
    private Transform m_oEndPoint;
    [SerializeField]
    private PathLine m_oVitalLinkLine;


    public void setPositions(Vector3 _vStart, Vector3 _vEnd) {

        m_oVitalLinkLine.setPoints(new List<Vector2>() { _vStart.xz(), _vEnd.xz() }, 0, 0, 0, false);
        m_oStartPoint.transform.position = _vStart;
        m_oEndPoint.transform.position = _vEnd;
    
    }
}
