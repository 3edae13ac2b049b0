/*
 * Axis-aligned 2D box built from a set of points, with quick overlap tests against a circle or
 * another box.
 */
using UnityEngine;

public struct Bounds2D
{
    public float minX;
    public float maxX;
    public float minY;
    public float maxY;

    public void updateBounds(Vector2[] _avPoints)
    {
        if (_avPoints == null || _avPoints.Length == 0)
        {
            // Empty or null input collapses the box to the origin.
            minX = maxX = minY = maxY = 0f;
            return;
        }
        minX = maxX = _avPoints[0].x;
        minY = maxY = _avPoints[0].y;
        for (int i = 1; i < _avPoints.Length; i++)
        {
            minX = Mathf.Min(minX, _avPoints[i].x);
            maxX = Mathf.Max(maxX, _avPoints[i].x);
            minY = Mathf.Min(minY, _avPoints[i].y);
            maxY = Mathf.Max(maxY, _avPoints[i].y);
        }
    }

    public bool cheapCheckCircle(Vector2 _vCenter, float _fRadius)
    {
        // Tests the circle's bounding square, so it can pass near corners: box 0..1 with centre
        // (1.9,1.9) and radius 1 passes, although the corner is about 1.27 away.
        return _vCenter.x + _fRadius >= minX && _vCenter.x - _fRadius <= maxX
            && _vCenter.y + _fRadius >= minY && _vCenter.y - _fRadius <= maxY;
    }

    public bool cheapCheckSquare(Bounds2D _oOther)
    {
        // Edges that merely touch count as overlapping.
        return _oOther.maxX >= minX && _oOther.minX <= maxX && _oOther.maxY >= minY && _oOther.minY <= maxY;
    }
}
