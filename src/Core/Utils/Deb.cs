/*
 * Static log helpers pass their message to the Unity console at the matching severity, and
 * instance helpers draw debug circles and arrows with Debug.DrawLine. All circle overloads funnel
 * into one private method that traces a polygon between two axes. Vector2 centers land on the XZ
 * plane at height 0; Vector3 centers are drawn in the XY plane.
 */
using UnityEngine;

public class Deb : MonoBehaviour
{
    public static void log(string _sMessage, eLogFlags _eFlags = eLogFlags.NONE, Object _oContext = null)
    {
        Debug.Log(_sMessage);
    }

    public static void logWarning(string _sMessage, eLogFlags _eFlags = eLogFlags.NONE, Object _oContext = null)
    {
        Debug.LogWarning(_sMessage);
    }

    public static void logError(string _sMessage, eLogFlags _eFlags = eLogFlags.NONE, Object _oContext = null)
    {
        Debug.LogError(_sMessage);
    }

    /// <summary>
    /// Shortcut that fixes the radius at 0.5 and the segment count at 12.
    /// </summary>
    public void drawCircle(Vector2 _vCenter, Color _oColor, float _fDuration)
    {
        drawCircle(_vCenter, 0.5f, 12, _oColor, _fDuration);
    }

    /// <summary>
    /// White, with a duration of 0, which Debug.DrawLine shows for a single frame.
    /// </summary>
    public void drawCircle(Vector2 _vCenter, float _fRadius)
    {
        drawCircle(_vCenter, _fRadius, 12, Color.white, 0f);
    }

    public void drawCircle(Vector2 _vCenter, float _fRadius, int _iSegments, Color _oColor, float _fDuration = 0f)
    {
        drawCircle(Utils.toVector3xz(_vCenter), Vector3.right, Vector3.forward, _fRadius, _iSegments, _oColor, _fDuration);
    }

    public void drawCircle(Vector3 _vCenter, float _fRadius, int _iSegments, Color _oColor, float _fDuration = 0f)
    {
        drawCircle(_vCenter, Vector3.right, Vector3.up, _fRadius, _iSegments, _oColor, _fDuration);
    }

    private void drawCircle(Vector3 _vCenter, Vector3 _vAxisA, Vector3 _vAxisB, float _fRadius, int _iSegments, Color _oColor, float _fDuration)
    {
        // Fewer than 3 segments would not enclose an area, so the count is raised to 3.
        _iSegments = Mathf.Max(3, _iSegments);
        // Starts at angle 0 on the first axis. The loop ends at i == segments, angle 2π, which
        // closes the ring back at this point; with 12 segments each step is 30 degrees.
        Vector3 l_vPrevious = _vCenter + _vAxisA * _fRadius;
        for (int i = 1; i <= _iSegments; i++)
        {
            float l_fAngle = i * Mathf.PI * 2f / _iSegments;
            Vector3 l_vNext = _vCenter + (_vAxisA * Mathf.Cos(l_fAngle) + _vAxisB * Mathf.Sin(l_fAngle)) * _fRadius;
            Debug.DrawLine(l_vPrevious, l_vNext, _oColor, _fDuration);
            l_vPrevious = l_vNext;
        }
    }

    /// <summary>
    /// The head is two strokes from the tip, each a back-pointing vector of length _fHeadSize
    /// turned 30 degrees either way. A zero-length arrow normalizes to zero and draws no visible
    /// head.
    /// </summary>
    public void draw2DArrow(Vector2 _vFrom, Vector2 _vTo, Color _oColor, float _fHeadSize = 0.25f, float _fDuration = 0f)
    {
        Debug.DrawLine(Utils.toVector3xz(_vFrom), Utils.toVector3xz(_vTo), _oColor, _fDuration);
        Vector2 l_vBack = (_vFrom - _vTo).normalized * _fHeadSize;
        Debug.DrawLine(Utils.toVector3xz(_vTo), Utils.toVector3xz(_vTo + Utils.rotateClockwise(l_vBack, 30f)), _oColor, _fDuration);
        Debug.DrawLine(Utils.toVector3xz(_vTo), Utils.toVector3xz(_vTo + Utils.rotateClockwise(l_vBack, -30f)), _oColor, _fDuration);
    }
}
