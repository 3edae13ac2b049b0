/*
 * Draws a skill path preview on the XZ plane from a list of 2D points. setPoints feeds the points
 * to pooled LineRenderers and places pooled markers at fixed spacing along the path. It also moves
 * and scales an optional end point. Both pools start from Inspector entries and grow by cloning
 * their first entry. Every entry is hidden before each update, so entries left unused stay off.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using StateChangeCollapse;
using UnityEngine;
using UnityEngine.UI;

public class PathLine : UISkillPreview
{
    [SerializeField]
    private List<LineRenderer> m_aoLines = new List<LineRenderer>();
    [SerializeField]
    private List<GameObject> m_aoMarkers = new List<GameObject>();

    public GameObject m_oEndPoint;

    [SerializeField]
    private Material m_oMaterialCharge;

    private Material m_oNewMaterial;

    private void setLines(List<Vector2> _aoPoints, bool _bLinePerSegment)
    {
        foreach (var _oLR in m_aoLines)
        {
            _oLR.gameObject.setActiveDelayed(false);
        }

        if (_bLinePerSegment)
        {
            for (int i = 0; i < _aoPoints.Count - 1; i++)
            {
                addLine(i, new List<Vector2>() { _aoPoints[i], _aoPoints[i + 1] });
            }
        }
        else
        {
            addLine(0, _aoPoints);
        }
    }

    private void addLine(int _iIndex, List<Vector2> _aoPoints)
    {
        //instantiate the object if it doesn't exist
        if (_iIndex >= m_aoLines.Count)
        {
            // Indices arrive consecutively from 0, so one clone of the first line, under the same
            // parent, is enough to reach _iIndex.
            var _oNewLR = Instantiate(m_aoLines[0], m_aoLines[0].transform.parent);
            m_aoLines.Add(_oNewLR);

        }

        m_aoLines[_iIndex].transform.localPosition = Vector3.zero;
        m_aoLines[_iIndex].positionCount = _aoPoints.Count;
        m_aoLines[_iIndex].SetPositions(_aoPoints.toVector3YZero());
        m_aoLines[_iIndex].gameObject.setActiveDelayed(true);
    }

    public void setPoints(List<Vector2> _aoPoints, float _fLengthPerMarker, float _fEndPointRadius, float _fEndMargin = 0, bool _bLinePerSegment = false)
    {

        if (!Utils.isNullOrEmpty(m_aoLines))
        {
            setLines(_aoPoints, _bLinePerSegment);
        }
        else
        {
            Deb.logError("prefab: " + gameObject.name + " does not have linerenderer added to m_aoLines, check inspector");
        }

        if (!Utils.isNullOrEmpty(m_aoMarkers))
        {
            setMarkers(_aoPoints, _fLengthPerMarker, _fEndMargin);
        }

        if (m_oEndPoint != null)
        {
            // Point x maps to local x and point y to local z; Last() needs at least one point
            // here. The scale is the diameter, twice the radius.
            m_oEndPoint.transform.localPosition = new Vector3(_aoPoints.Last().x, 0, _aoPoints.Last().y);

            m_oEndPoint.transform.localScale = Vector3.one * _fEndPointRadius * 2;
        }

    }
    private void setMarkers(List<Vector2> _aoPoints, float _fLengthPerMarker, float _fEndMargin)
    {
        for (int i = 0; i < m_aoMarkers.Count; i++)
        {
            m_aoMarkers[i].gameObject.setActiveDelayed(false);
        }

        if (_fLengthPerMarker <= 0)
        {
            return;
        }

        List<Vector2> _aoPointsForMarkers = new List<Vector2>();

        float _fTotalLengthForNextMarker = _fLengthPerMarker;
        float _fCurrentMarkerLength = 0;

        for (int i = 1; i < _aoPoints.Count; i++)
        {
            var segmentLength = Utils.distance(_aoPoints[i], _aoPoints[i - 1]);

            // Places every marker that falls inside this segment, measured from its start point.
            // The 0.01 tolerance keeps a marker that lands on a segment end from being lost to
            // rounding. Example: points (0,0),(3,0),(3,4) with spacing 2 give markers at
            // (2,0),(3,1),(3,3).
            while (_fCurrentMarkerLength + segmentLength >= _fTotalLengthForNextMarker - 0.01f)
            {
                Vector2 point = _aoPoints[i - 1] + (_aoPoints[i] - _aoPoints[i - 1]).normalized * (_fTotalLengthForNextMarker - _fCurrentMarkerLength);

                _fTotalLengthForNextMarker += _fLengthPerMarker;
                _aoPointsForMarkers.Add(point);
            }

            _fCurrentMarkerLength += segmentLength;
        }

        // The length left after the last marker, floored to hundredths. In the example a total of
        // 7 leaves 1, so with an end margin of 1.5 the marker at (3,3) is replaced by the end
        // point (3,4).
        float _fLengthLeft = GameUtils.totalLength(_aoPoints) - _fLengthPerMarker * _aoPointsForMarkers.Count;
        _fLengthLeft = Mathf.Floor(100 * _fLengthLeft) / 100;

        if (_fEndMargin > 0 && _fLengthLeft <= _fEndMargin)
        {
            Utils.removeLast(_aoPointsForMarkers);
            _aoPointsForMarkers.Add(_aoPoints[_aoPoints.Count - 1]);
        }

        for (int i = 0; i < _aoPointsForMarkers.Count; i++)
        {
            addMarker(i, _aoPointsForMarkers[i]);
        }
    }

    private void addMarker(int _iIndex, Vector2 _vPos)
    {
        //instantiate the object if it doesn't exist
        if (_iIndex >= m_aoMarkers.Count)
        {
            m_aoMarkers.Add(Instantiate(m_aoMarkers[0], m_aoMarkers[0].transform.parent));

        }

        m_aoMarkers[_iIndex].transform.localPosition = _vPos.toVector3xz();
        m_aoMarkers[_iIndex].gameObject.setActiveDelayed(true);
    }

    public void setMaterialTiling(float _fTiling)
    {
        // One copy of the charge material is made on first use and shared by all the lines, so the
        // tiling set below changes that copy and not the assigned material.
        if (m_oMaterialCharge != null)
        {
            if (m_oNewMaterial == null)
            {
                m_oNewMaterial = new Material(m_oMaterialCharge);
            }

            for (int i = 0; i < m_aoLines.Count; i++)
            {
                m_aoLines[i].material = m_oNewMaterial;
            }
        }

        if (m_aoLines[0].material.HasVector("_tiling"))
        {
            Vector2 _vVector = new Vector2(_fTiling, m_aoLines[0].material.GetVector("_tiling").y);

            for (int i = 0; i < m_aoLines.Count; i++)
            {
                m_aoLines[i].material.SetVector("_tiling", _vVector);
            }
        }
    }

    public void setWidth(float _fWidth)
    {
        for (int i = 0; i < m_aoLines.Count; i++)
        {
            m_aoLines[i].startWidth = _fWidth;
            m_aoLines[i].endWidth = _fWidth;
        }
    }
}
