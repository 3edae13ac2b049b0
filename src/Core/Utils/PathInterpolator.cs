/*
 * Walks a polyline by travelled distance. SetPath copies the points and precomputes the cumulative
 * length at each one, and the distance setter moves a single cursor along the path. The read-only
 * properties derive the segment, the position and the progress from that one distance.
 */
using System.Collections.Generic;
using UnityEngine;

public class PathInterpolator
{
    private List<Vector2> m_avPath = new List<Vector2>();
    /// <summary>
    /// Entry i is the length from the first point to point i; for (0,0),(3,0),(3,4) the entries are
    /// 0, 3, 7.
    /// </summary>
    private List<float> m_afCumulative = new List<float>();
    private float m_fDistance;

    public PathInterpolator() { }

    public PathInterpolator(List<Vector2> _avPath)
    {
        SetPath(_avPath);
    }

    public void SetPath(List<Vector2> _avPath)
    {
        m_avPath = _avPath != null ? new List<Vector2>(_avPath) : new List<Vector2>();
        m_afCumulative.Clear();
        float l_fTotal = 0f;
        for (int i = 0; i < m_avPath.Count; i++)
        {
            if (i > 0)
            {
                l_fTotal += Vector2.Distance(m_avPath[i - 1], m_avPath[i]);
            }
            m_afCumulative.Add(l_fTotal);
        }
        // A new path always restarts at its beginning.
        m_fDistance = 0f;
    }

    public List<Vector2> GetPath()
    {
        return m_avPath;
    }

    public bool valid
    {
        get { return m_avPath.Count >= 2; }
    }

    public float totalDistance
    {
        get { return m_afCumulative.Count > 0 ? m_afCumulative[m_afCumulative.Count - 1] : 0f; }
    }

    public float distance
    {
        get { return m_fDistance; }
        // Clamped to 0..totalDistance, so overshooting stops at the end.
        set { m_fDistance = Mathf.Clamp(value, 0f, totalDistance); }
    }

    public float remainingDistance
    {
        get { return totalDistance - m_fDistance; }
    }

    public float percentComplete
    {
        // An empty or zero-length path reports itself complete.
        get { return totalDistance > 0f ? m_fDistance / totalDistance : 1f; }
    }

    public Vector2 endPoint
    {
        get { return m_avPath.Count > 0 ? m_avPath[m_avPath.Count - 1] : Vector2.zero; }
    }

    public int segmentIndex
    {
        get
        {
            // Returns the segment whose end lies beyond the cursor. With entries 0, 3, 7, distance
            // 5 gives segment 1. At exactly 7 no end lies beyond, so the fallback picks the last
            // segment, also 1.
            for (int i = 1; i < m_afCumulative.Count; i++)
            {
                if (m_fDistance < m_afCumulative[i])
                {
                    return i - 1;
                }
            }
            return Mathf.Max(0, m_afCumulative.Count - 2);
        }
    }

    public Vector2 position
    {
        get
        {
            if (m_avPath.Count == 0)
            {
                return Vector2.zero;
            }
            if (m_avPath.Count == 1)
            {
                return m_avPath[0];
            }
            int l_iSegment = segmentIndex;
            float l_fLength = m_afCumulative[l_iSegment + 1] - m_afCumulative[l_iSegment];
            // Continuing the example, distance 5 on segment 1 (length 4) gives t = 0.5 and
            // position (3,2). A zero-length segment uses its end point.
            float l_fT = l_fLength > 0f ? (m_fDistance - m_afCumulative[l_iSegment]) / l_fLength : 1f;
            return Vector2.Lerp(m_avPath[l_iSegment], m_avPath[l_iSegment + 1], l_fT);
        }
    }
}
