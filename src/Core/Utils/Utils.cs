/*
 * Stateless helpers grouped by topic: translation lookup, null and collection checks, rounding,
 * and 2D geometry where Vector2.y stands for world z. There are also transform and hierarchy
 * helpers, object creation and destruction, animator queries, file reading and writing, and
 * setters that hand their change to StateChangeCollapseContext.push. The only shared state is the
 * pause flag and the saved time scale, which pause and unpause keep together.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class Utils
{
    public class PlayCinematicManager : MonoBehaviour
    {
    }

    /// <summary>
    /// Set by pause and cleared by unpause; pause saves the current time scale only while this is
    /// false.
    /// </summary>
    public static bool ms_bPaused;
    private static float ms_fTimeScaleBeforePause = 1f;

    // translations
    public static string getTranslation(this string _sKey, string _sCategory = null, bool _bWarnIfMissing = true)
    {
        // Tries "category/key" first, then the bare key: key "Sword" with category "Items" looks
        // up "Items/Sword" and falls back to "Sword". A miss on both returns an empty string, as a
        // missing or empty key does.
        if (string.IsNullOrEmpty(_sKey))
        {
            return "";
        }
        string l_sTranslation = null;
        if (!string.IsNullOrEmpty(_sCategory))
        {
            l_sTranslation = I2.Loc.LocalizationManager.GetTranslation(_sCategory + "/" + _sKey);
        }
        if (string.IsNullOrEmpty(l_sTranslation))
        {
            l_sTranslation = I2.Loc.LocalizationManager.GetTranslation(_sKey);
        }
        if (string.IsNullOrEmpty(l_sTranslation))
        {
            if (_bWarnIfMissing)
            {
                Deb.logWarning("[I2] Missing translation: " + _sCategory + "/" + _sKey);
            }
            return "";
        }
        return l_sTranslation;
    }

    public static string getTranslationWithParams(string _sTerm)
    {
        string l_sTranslation = I2.Loc.LocalizationManager.GetTranslation(_sTerm, true, 0, true, true);
        // A null translation becomes an empty string.
        return l_sTranslation ?? "";
    }

    /// <summary>
    /// Greedy subtraction over values sorted from high to low, with the subtractive pairs as their
    /// own entries: 1994 takes M, CM, XC and IV to give "MCMXCIV". Zero and negative numbers come
    /// back as plain digits.
    /// </summary>
    public static string toRoman(int _iNumber)
    {
        if (_iNumber <= 0)
        {
            return _iNumber.ToString();
        }
        int[] l_aiValues = { 1000, 900, 500, 400, 100, 90, 50, 40, 10, 9, 5, 4, 1 };
        string[] l_asSymbols = { "M", "CM", "D", "CD", "C", "XC", "L", "XL", "X", "IX", "V", "IV", "I" };
        StringBuilder l_oBuilder = new StringBuilder();
        for (int i = 0; i < l_aiValues.Length; i++)
        {
            while (_iNumber >= l_aiValues[i])
            {
                _iNumber -= l_aiValues[i];
                l_oBuilder.Append(l_asSymbols[i]);
            }
        }
        return l_oBuilder.ToString();
    }

    /// <summary>
    /// Negative input is treated as 0. Under an hour the result is mm:ss, so 75 gives "01:15"; from
    /// one hour on, the total hours lead without padding, so 3725 gives "1:02:05".
    /// </summary>
    public static string toStringTime(float _fSeconds)
    {
        TimeSpan l_oTime = TimeSpan.FromSeconds(Mathf.Max(0f, _fSeconds));
        return l_oTime.TotalHours >= 1 ? string.Format("{0}:{1:00}:{2:00}", (int)l_oTime.TotalHours, l_oTime.Minutes, l_oTime.Seconds) : string.Format("{0:00}:{1:00}", l_oTime.Minutes, l_oTime.Seconds);
    }

    /// <summary>
    /// Swaps the Unicode minus sign U+2212 for the ASCII hyphen-minus; null passes through.
    /// </summary>
    public static string minusSignCrashFix(this string _sText)
    {
        return _sText == null ? null : _sText.Replace('\u2212', '-');
    }

    // null checks
    public static bool isNull(this object _oObject)
    {
        // Unity objects go through their overloaded ==, so a destroyed object reports null even
        // though the reference is still set. Other objects use a plain reference check.
        if (_oObject is UnityEngine.Object l_oUnityObject)
        {
            return l_oUnityObject == null;
        }
        return _oObject == null;
    }

    /// <summary>
    /// Runs the same test as isNull.
    /// </summary>
    public static bool isNullOrDestroyed(this object _oObject)
    {
        return isNull(_oObject);
    }

    public static bool isNullOrEmpty(this string _sText)
    {
        return string.IsNullOrEmpty(_sText);
    }

    /// <summary>
    /// Any stops after the first element, so a lazy sequence is only started, not run to the end.
    /// </summary>
    public static bool isNullOrEmpty<T>(this IEnumerable<T> _aoList)
    {
        return _aoList == null || !_aoList.Any();
    }

    // collections
    public static bool addIfNotContains<T>(this List<T> _aoList, T _oElement)
    {
        // Linear search; the result tells whether the element was added.
        if (_aoList.Contains(_oElement))
        {
            return false;
        }
        _aoList.Add(_oElement);
        return true;
    }

    /// <summary>
    /// Duplicates inside _aoElements are added once, because each is checked against the list as it
    /// grows.
    /// </summary>
    public static void addRangeIfNotContains<T>(this List<T> _aoList, IEnumerable<T> _aoElements)
    {
        if (_aoElements == null)
        {
            return;
        }
        foreach (T l_oElement in _aoElements)
        {
            addIfNotContains(_aoList, l_oElement);
        }
    }

    public static bool remove<T>(this List<T> _aoList, T _oElement)
    {
        return _aoList.Remove(_oElement);
    }

    /// <summary>
    /// Removes every occurrence of each element, unlike the single-element overload, which removes
    /// only the first.
    /// </summary>
    public static void remove<T>(this List<T> _aoList, IEnumerable<T> _aoElements)
    {
        if (_aoElements == null)
        {
            return;
        }
        // The snapshot lets one list be passed as both arguments without being changed while it is
        // enumerated.
        foreach (T l_oElement in _aoElements.ToList())
        {
            _aoList.RemoveAll(x => EqualityComparer<T>.Default.Equals(x, l_oElement));
        }
    }

    public static void removeLast<T>(this List<T> _aoList)
    {
        if (_aoList.Count > 0)
        {
            _aoList.RemoveAt(_aoList.Count - 1);
        }
    }

    /// <summary>
    /// Every occurrence equal to _oKeep stays; everything else is removed.
    /// </summary>
    public static void removeAllExcept<T>(this List<T> _aoList, T _oKeep)
    {
        _aoList.RemoveAll(x => !EqualityComparer<T>.Default.Equals(x, _oKeep));
    }

    public static bool contains<T>(this IEnumerable<T> _aoList, T _oElement)
    {
        return _aoList != null && _aoList.Contains(_oElement);
    }

    /// <summary>
    /// True when every bit of _eFlag is set in _eMask: with A = 1 and B = 2, mask A|B (3) contains
    /// B (3 &amp; 2 == 2) but not 4. A zero flag is always contained.
    /// </summary>
    public static bool contains<T>(this T _eMask, T _eFlag) where T : struct, Enum
    {
        long l_lFlag = Convert.ToInt64(_eFlag);
        return (Convert.ToInt64(_eMask) & l_lFlag) == l_lFlag;
    }

    public static bool containsAnyFrom<T>(IEnumerable<T> _aoList, IEnumerable<T> _aoOther)
    {
        return _aoList != null && _aoOther != null && _aoList.Any(x => _aoOther.Contains(x));
    }

    public static int indexOf<T>(this IList<T> _aoList, T _oElement)
    {
        return _aoList == null ? -1 : _aoList.IndexOf(_oElement);
    }

    public static List<T> toList<T>(this IEnumerable<T> _aoList)
    {
        return _aoList == null ? new List<T>() : new List<T>(_aoList);
    }

    public static List<T> copy<T>(this IEnumerable<T> _aoList)
    {
        return toList(_aoList);
    }

    /// <summary>
    /// Shifts a block inside one array, with the length stopping where the higher index reaches the
    /// end. For length 5, copyTo(1, 0) moves items 1..4 to 0..3 and leaves the last item as it was.
    /// </summary>
    public static void copyTo<T>(this T[] _aoArray, int _iFrom, int _iTo)
    {
        int l_iLength = _aoArray.Length - Math.Max(_iFrom, _iTo);
        if (l_iLength > 0)
        {
            Array.Copy(_aoArray, _iFrom, _aoArray, _iTo, l_iLength);
        }
    }

    /// <summary>
    /// Clears the output first so one buffer can be reused, then keeps each previous element that
    /// is not found in current.
    /// </summary>
    public static void getMissingElements<T>(List<T> _aoMissing, IEnumerable<T> _aoPrevious, IEnumerable<T> _aoCurrent)
    {
        _aoMissing.Clear();
        foreach (T l_oElement in _aoPrevious)
        {
            if (!_aoCurrent.Contains(l_oElement))
            {
                _aoMissing.Add(l_oElement);
            }
        }
    }

    public static bool validateIndex<T>(ICollection<T> _aoList, int _iIndex)
    {
        return _aoList != null && _iIndex >= 0 && _iIndex < _aoList.Count;
    }

    /// <summary>
    /// Wraps the last index to 0; an empty list throws on the modulo by zero.
    /// </summary>
    public static T getNextCircular<T>(this IList<T> _aoList, int _iIndex)
    {
        return _aoList[(_iIndex + 1) % _aoList.Count];
    }

    /// <summary>
    /// Adding Count keeps the dividend non-negative: index 0 in a list of 4 gives (0 - 1 + 4) % 4 =
    /// 3, the last element.
    /// </summary>
    public static T getPreviousSafe<T>(IList<T> _aoList, int _iIndex)
    {
        return _aoList[(_iIndex - 1 + _aoList.Count) % _aoList.Count];
    }

    /// <summary>
    /// Wraps past the last value to the first. A value not in the enum has IndexOf -1 and also
    /// yields the first value.
    /// </summary>
    public static T getNextCircular<T>(T _eValue) where T : struct, Enum
    {
        T[] l_aeValues = (T[])Enum.GetValues(typeof(T));
        return l_aeValues[(Array.IndexOf(l_aeValues, _eValue) + 1) % l_aeValues.Length];
    }

    /// <summary>
    /// Does not wrap: the first value stays the first, as does a value not in the enum.
    /// </summary>
    public static T getPreviousSafe<T>(T _eValue) where T : struct, Enum
    {
        T[] l_aeValues = (T[])Enum.GetValues(typeof(T));
        return l_aeValues[Mathf.Max(0, Array.IndexOf(l_aeValues, _eValue) - 1)];
    }

    /// <summary>
    /// The argument only fixes T; its value is never read.
    /// </summary>
    public static List<T> getEnumList<T>(T _eAny) where T : struct, Enum
    {
        return new List<T>((T[])Enum.GetValues(typeof(T)));
    }

    public static int getLength<T>() where T : struct, Enum
    {
        return Enum.GetValues(typeof(T)).Length;
    }

    public static int numberOfBitsSetInMask(int _iMask)
    {
        int l_iCount = 0;
        // The unsigned copy shifts in zeros, so a negative mask still ends the loop: 11 (1011)
        // gives 3, and -1 gives 32.
        uint l_uMask = (uint)_iMask;
        while (l_uMask != 0)
        {
            l_iCount += (int)(l_uMask & 1);
            l_uMask >>= 1;
        }
        return l_iCount;
    }

    // numbers
    public static bool approximately(this float _fA, float _fB)
    {
        // Unity's tolerance scales with the operands, while the overload below uses a fixed,
        // inclusive epsilon.
        return Mathf.Approximately(_fA, _fB);
    }

    public static bool approximately(float _fA, float _fB, float _fEpsilon)
    {
        return Mathf.Abs(_fA - _fB) <= _fEpsilon;
    }

    public static float abs(float _fValue)
    {
        return Mathf.Abs(_fValue);
    }

    /// <summary>
    /// Returns a double; Math.Round's default sends exact midpoints to the even digit.
    /// </summary>
    public static double round(float _fValue, int _iDecimals = 2)
    {
        return Math.Round(_fValue, _iDecimals);
    }

    /// <summary>
    /// Rounds up once the fractional part reaches the threshold: 2.3 with 0.25 gives 3, and 2.3
    /// with 0.5 gives 2. Floor makes negatives work the same way, so -1.6 has fraction 0.4 and
    /// gives -2.
    /// </summary>
    public static float customRound(float _fValue, float _fThreshold = 0.5f)
    {
        float l_fFloor = Mathf.Floor(_fValue);
        return _fValue - l_fFloor >= _fThreshold ? l_fFloor + 1f : l_fFloor;
    }

    public static int customRoundInt(float _fValue, float _fThreshold = 0.5f)
    {
        return (int)customRound(_fValue, _fThreshold);
    }

    /// <summary>
    /// Both bounds are inclusive; when _fMin is above _fMax nothing lies between.
    /// </summary>
    public static bool isBetween(float _fValue, float _fMin, float _fMax)
    {
        return _fValue >= _fMin && _fValue <= _fMax;
    }

    /// <summary>
    /// The range is (min, max) in x and y, both ends inclusive.
    /// </summary>
    public static bool hasBetween(Vector2 _vRange, float _fValue)
    {
        return _fValue >= _vRange.x && _fValue <= _vRange.y;
    }

    public static Vector3 addValueToAllAxis(Vector3 _vVector, float _fValue)
    {
        return new Vector3(_vVector.x + _fValue, _vVector.y + _fValue, _vVector.z + _fValue);
    }

    // vectors
    public static Vector2 xz(this Vector3 _vVector)
    {
        return new Vector2(_vVector.x, _vVector.z);
    }

    public static Vector2 xy(this Vector3 _vVector)
    {
        return new Vector2(_vVector.x, _vVector.y);
    }

    /// <summary>
    /// Puts the 2D y into world z, at height _fY; xz above does the reverse.
    /// </summary>
    public static Vector3 toVector3xz(this Vector2 _vVector, float _fY = 0f)
    {
        return new Vector3(_vVector.x, _fY, _vVector.y);
    }

    public static Vector3 toVector3xy(this Vector2 _vVector, float _fZ = 0f)
    {
        return new Vector3(_vVector.x, _vVector.y, _fZ);
    }

    public static Vector3[] toVector3YZero(this IList<Vector2> _avPoints)
    {
        Vector3[] l_avResult = new Vector3[_avPoints.Count];
        for (int i = 0; i < _avPoints.Count; i++)
        {
            l_avResult[i] = toVector3xz(_avPoints[i]);
        }
        return l_avResult;
    }

    public static Vector2 posXZ(this Component _oComponent)
    {
        return xz(_oComponent.transform.position);
    }

    public static Vector2 posXY(this Component _oComponent)
    {
        return xy(_oComponent.transform.position);
    }

    public static float posX(Component _oComponent)
    {
        return _oComponent.transform.position.x;
    }

    public static float distance(Vector2 _vA, Vector2 _vB)
    {
        return Vector2.Distance(_vA, _vB);
    }

    public static float distance(Vector3 _vA, Vector3 _vB)
    {
        return Vector3.Distance(_vA, _vB);
    }

    /// <summary>
    /// The standard rotation formula turns counter-clockwise, so the angle is negated: (1, 0)
    /// turned 90 degrees gives (0, -1).
    /// </summary>
    public static Vector2 rotateClockwise(this Vector2 _vVector, float _fDegrees)
    {
        float l_fRadians = -_fDegrees * Mathf.Deg2Rad;
        float l_fCos = Mathf.Cos(l_fRadians);
        float l_fSin = Mathf.Sin(l_fRadians);
        return new Vector2(_vVector.x * l_fCos - _vVector.y * l_fSin, _vVector.x * l_fSin + _vVector.y * l_fCos);
    }

    /// <summary>
    /// The result is positive when _vTo lies counter-clockwise from _vFrom.
    /// </summary>
    public static float signedAngle(Vector2 _vFrom, Vector2 _vTo)
    {
        return Vector2.SignedAngle(_vFrom, _vTo);
    }

    // geometry
    public static Vector2 getClosestPointToSegment(Vector2 _vPoint, Vector2 _vA, Vector2 _vB, float _fSnapDistance = 0f)
    {
        // Projects the point onto AB and clamps t to 0..1; a segment of near-zero length returns
        // A.
        Vector2 l_vAB = _vB - _vA;
        float l_fLength = l_vAB.sqrMagnitude;
        if (l_fLength <= Mathf.Epsilon)
        {
            return _vA;
        }
        // A(0,0), B(10,0) and point (3,5) give t = 0.3 and the point (3,0).
        float l_fT = Mathf.Clamp01(Vector2.Dot(_vPoint - _vA, l_vAB) / l_fLength);
        Vector2 l_vClosest = _vA + l_vAB * l_fT;
        // With a snap distance, an end point wins when it is close enough, and A is checked first:
        // a snap of 4 turns (3,0) into A.
        if (_fSnapDistance > 0f)
        {
            if (Vector2.Distance(l_vClosest, _vA) <= _fSnapDistance)
            {
                return _vA;
            }
            if (Vector2.Distance(l_vClosest, _vB) <= _fSnapDistance)
            {
                return _vB;
            }
        }
        return l_vClosest;
    }

    public static float getDistancePointToSegment(Vector2 _vPoint, Vector2 _vA, Vector2 _vB)
    {
        return Vector2.Distance(_vPoint, getClosestPointToSegment(_vPoint, _vA, _vB));
    }

    public static bool isIntersecting(Vector2 _vA1, Vector2 _vA2, Vector2 _vB1, Vector2 _vB2, ref Vector2 _vIntersection)
    {
        Vector2 l_vR = _vA2 - _vA1;
        Vector2 l_vS = _vB2 - _vB1;
        // This is the cross product of the two directions. Near zero means parallel or collinear
        // lines, reported as no hit even where collinear segments overlap.
        float l_fDenominator = l_vR.x * l_vS.y - l_vR.y * l_vS.x;
        if (Mathf.Abs(l_fDenominator) < 1e-8f)
        {
            return false;
        }
        Vector2 l_vQP = _vB1 - _vA1;
        float l_fT = (l_vQP.x * l_vS.y - l_vQP.y * l_vS.x) / l_fDenominator;
        float l_fU = (l_vQP.x * l_vR.y - l_vQP.y * l_vR.x) / l_fDenominator;
        // t runs along A and u along B, and both must lie in 0..1. For (0,0)-(2,2) and (0,2)-(2,0)
        // the denominator is -8 and t = u = 0.5, a hit at (1,1). The ref value is written only on
        // a hit.
        if (l_fT < 0f || l_fT > 1f || l_fU < 0f || l_fU > 1f)
        {
            return false;
        }
        _vIntersection = _vA1 + l_vR * l_fT;
        return true;
    }

    public static bool isPointInCircle(Vector2 _vCenter, float _fRadius, Vector2 _vPoint, float _fPointRadius = 0f)
    {
        return Vector2.Distance(_vCenter, _vPoint) <= _fRadius + _fPointRadius;
    }

    public static bool isPointInCone(float _fAngle, Vector2 _vTarget, Vector2 _vOrigin, float _fRadius, Vector2 _vPoint, float _fPointRadius = 0f)
    {
        // _fAngle is the full opening in degrees, compared against half of it. Only the direction
        // of _vTarget matters; the reach is _fRadius.
        Vector2 l_vToPoint = _vPoint - _vOrigin;
        float l_fDistance = l_vToPoint.magnitude;
        if (l_fDistance > _fRadius + _fPointRadius)
        {
            return false;
        }
        // A point at the origin, or one whose radius covers the origin, has no usable angle and
        // counts as inside.
        if (l_fDistance <= _fPointRadius || l_fDistance < 1e-5f)
        {
            return true;
        }
        float l_fAngle = Vector2.Angle(_vTarget - _vOrigin, l_vToPoint);
        // A point with a radius widens the allowed angle by asin(radius / distance). Radius 1 at
        // distance 2 adds 30 degrees, so with a 60-degree opening the point passes at up to 60
        // degrees off axis.
        float l_fExtra = _fPointRadius > 0f ? Mathf.Asin(Mathf.Clamp01(_fPointRadius / l_fDistance)) * Mathf.Rad2Deg : 0f;
        return l_fAngle <= _fAngle * 0.5f + l_fExtra;
    }

    public static bool segmentvsCircle(out Vector2 _vIntersection, Vector2 _vA, Vector2 _vB, Vector2 _vCenter, float _fRadius)
    {
        // Early out: there is no overlap when the segment's closest point to the center lies
        // beyond the radius.
        _vIntersection = getClosestPointToSegment(_vCenter, _vA, _vB);
        if (Vector2.Distance(_vIntersection, _vCenter) > _fRadius)
        {
            return false;
        }
        // Solves |A + tD - C|² = r² for t. For A(-5,0), B(5,0), center (0,0) and r 2: a = 100, b =
        // -100, c = 21, with roots 0.3 and 0.7, so the entry point (-2,0) is returned.
        Vector2 l_vD = _vB - _vA;
        Vector2 l_vF = _vA - _vCenter;
        float l_fA = Vector2.Dot(l_vD, l_vD);
        float l_fB = 2f * Vector2.Dot(l_vF, l_vD);
        float l_fC = Vector2.Dot(l_vF, l_vF) - _fRadius * _fRadius;
        float l_fDisc = l_fB * l_fB - 4f * l_fA * l_fC;
        if (l_fA > Mathf.Epsilon && l_fDisc >= 0f)
        {
            float l_fSqrt = Mathf.Sqrt(l_fDisc);
            float l_fT1 = (-l_fB - l_fSqrt) / (2f * l_fA);
            float l_fT2 = (-l_fB + l_fSqrt) / (2f * l_fA);
            // The smaller root, nearer A, is preferred. When neither root is on the segment, as
            // for a segment wholly inside the circle, the closest point found above is kept and
            // the result is still true.
            if (l_fT1 >= 0f && l_fT1 <= 1f)
            {
                _vIntersection = _vA + l_vD * l_fT1;
            }
            else if (l_fT2 >= 0f && l_fT2 <= 1f)
            {
                _vIntersection = _vA + l_vD * l_fT2;
            }
        }
        return true;
    }

    public static bool segmentvsCone(out List<Vector2> _avIntersections, Vector2 _vA, Vector2 _vB, Vector2 _vOrigin, Vector2 _vTarget, float _fRadius, float _fAngle)
    {
        _avIntersections = new List<Vector2>();
        Vector2 l_vDirection = (_vTarget - _vOrigin).normalized;
        // The edge end points are the direction turned half the opening each way and scaled to the
        // radius.
        Vector2 l_vLeft = _vOrigin + rotateClockwise(l_vDirection, -_fAngle * 0.5f) * _fRadius;
        Vector2 l_vRight = _vOrigin + rotateClockwise(l_vDirection, _fAngle * 0.5f) * _fRadius;
        Vector2 l_vPoint = Vector2.zero;
        if (isIntersecting(_vA, _vB, _vOrigin, l_vLeft, ref l_vPoint))
        {
            _avIntersections.Add(l_vPoint);
        }
        if (isIntersecting(_vA, _vB, _vOrigin, l_vRight, ref l_vPoint))
        {
            _avIntersections.Add(l_vPoint);
        }
        // Besides the two edge crossings, 17 evenly spaced samples from A to B are tested, and the
        // first sample inside the cone is added. The list therefore holds up to three points, and
        // the arc itself is caught only by sampling.
        const int l_iSteps = 16;
        for (int i = 0; i <= l_iSteps; i++)
        {
            Vector2 l_vSample = Vector2.Lerp(_vA, _vB, i / (float)l_iSteps);
            if (isPointInCone(_fAngle, _vTarget, _vOrigin, _fRadius, l_vSample))
            {
                _avIntersections.Add(l_vSample);
                break;
            }
        }
        return _avIntersections.Count > 0;
    }

    /// <summary>
    /// Even-odd ray cast toward +x: each edge that straddles the point's y and crosses to its right
    /// flips the result, which also handles concave outlines. Edges whose ends share a y fail the
    /// straddle test, so the division never sees zero. For the square (0,0),(2,0),(2,2),(0,2) and
    /// point (1,1), only the edge at x = 2 flips, so the point is inside.
    /// </summary>
    public static bool isPointInsideShape(IList<Vector2> _avShape, Vector2 _vPoint)
    {
        bool l_bInside = false;
        for (int i = 0, j = _avShape.Count - 1; i < _avShape.Count; j = i++)
        {
            if ((_avShape[i].y > _vPoint.y) != (_avShape[j].y > _vPoint.y) &&
                _vPoint.x < (_avShape[j].x - _avShape[i].x) * (_vPoint.y - _avShape[i].y) / (_avShape[j].y - _avShape[i].y) + _avShape[i].x)
            {
                l_bInside = !l_bInside;
            }
        }
        return l_bInside;
    }

    // 1: fully inside, 0: partly inside, -1: outside
    public static int isCircleInsideShape(IList<Vector2> _avShape, Vector2 _vCenter, float _fRadius)
    {
        // Uses the distance to the nearest edge. A center inside with that distance at least the
        // radius is fully inside, and a center outside still touches when the nearest edge is
        // within the radius. An empty shape gives -1.
        bool l_bCenterInside = isPointInsideShape(_avShape, _vCenter);
        float l_fMinDistance = float.MaxValue;
        for (int i = 0; i < _avShape.Count; i++)
        {
            l_fMinDistance = Mathf.Min(l_fMinDistance, getDistancePointToSegment(_vCenter, _avShape[i], _avShape[(i + 1) % _avShape.Count]));
        }
        if (l_bCenterInside)
        {
            return l_fMinDistance >= _fRadius ? 1 : 0;
        }
        return l_fMinDistance <= _fRadius ? 0 : -1;
    }

    /// <summary>
    /// Appends to the list rather than replacing it, and creates the list when it is null. Points
    /// start on +x and go counter-clockwise, evenly spaced.
    /// </summary>
    public static void getPointsOnCircle(ref List<Vector2> _avPoints, Vector2 _vCenter, float _fRadius, int _iPoints)
    {
        if (_avPoints == null)
        {
            _avPoints = new List<Vector2>();
        }
        for (int i = 0; i < _iPoints; i++)
        {
            float l_fAngle = i * Mathf.PI * 2f / _iPoints;
            _avPoints.Add(_vCenter + new Vector2(Mathf.Cos(l_fAngle), Mathf.Sin(l_fAngle)) * _fRadius);
        }
    }

    /// <summary>
    /// Builds concentric rings _fStep apart, each with floor(circumference / step) points, so the
    /// spacing along a ring is about one step. Min 0, max 2 and step 1 give the center, 6 points at
    /// radius 1 and 12 at radius 2: 19 in all.
    /// </summary>
    public static List<Vector2> generatePointsInCircleEqualDistribution(Vector2 _vCenter, float _fMinRadius, float _fMaxRadius, float _fStep)
    {
        List<Vector2> l_avPoints = new List<Vector2>();
        _fStep = Mathf.Max(0.01f, _fStep);
        if (_fMinRadius <= 0f)
        {
            l_avPoints.Add(_vCenter);
        }
        // The small tolerance keeps the outer ring when float steps sum to just above _fMaxRadius.
        for (float l_fRadius = Mathf.Max(_fStep, _fMinRadius); l_fRadius <= _fMaxRadius + 1e-4f; l_fRadius += _fStep)
        {
            int l_iPoints = Mathf.Max(1, Mathf.FloorToInt(2f * Mathf.PI * l_fRadius / _fStep));
            getPointsOnCircle(ref l_avPoints, _vCenter, l_fRadius, l_iPoints);
        }
        return l_avPoints;
    }

    public static List<Vector2> generatePointsInConeEqualDistribution(Vector2 _vOrigin, float _fMinRadius, float _fMaxRadius, float _fStep, float _fAngle, Vector2 _vDirection)
    {
        Vector2 l_vTarget = _vOrigin + _vDirection;
        // Builds the full disc and keeps only the points inside the cone pointing along
        // _vDirection.
        return generatePointsInCircleEqualDistribution(_vOrigin, _fMinRadius, _fMaxRadius, _fStep).Where(v => isPointInCone(_fAngle, l_vTarget, _vOrigin, _fMaxRadius, v)).ToList();
    }

    /// <summary>
    /// Lays a grid of step-sized cells over the bounding box, starting at its minimum corner, and
    /// keeps the points inside the polygon. Fewer than 3 vertices yield nothing.
    /// </summary>
    public static List<Vector2> generatePointsInPolygonEqualDistribution(IList<Vector2> _avPolygon, float _fStep, object _oShape = null)
    {
        List<Vector2> l_avPoints = new List<Vector2>();
        if (_avPolygon == null || _avPolygon.Count < 3)
        {
            return l_avPoints;
        }
        _fStep = Mathf.Max(0.01f, _fStep);
        Vector2 l_vMin = _avPolygon[0];
        Vector2 l_vMax = _avPolygon[0];
        foreach (Vector2 l_vPoint in _avPolygon)
        {
            l_vMin = Vector2.Min(l_vMin, l_vPoint);
            l_vMax = Vector2.Max(l_vMax, l_vPoint);
        }
        for (float x = l_vMin.x; x <= l_vMax.x; x += _fStep)
        {
            for (float y = l_vMin.y; y <= l_vMax.y; y += _fStep)
            {
                Vector2 l_vPoint = new Vector2(x, y);
                if (isPointInsideShape(_avPolygon, l_vPoint))
                {
                    l_avPoints.Add(l_vPoint);
                }
            }
        }
        return l_avPoints;
    }

    /// <summary>
    /// Emits the first point, then one point every _fDistance of length along the path, across
    /// corners. Path (0,0),(5,0),(5,5) with distance 2 gives (0,0),(2,0),(4,0),(5,1),(5,3),(5,5).
    /// </summary>
    public static List<Vector2> getPointsAlongPathByDistance(IList<Vector2> _avPath, float _fDistance)
    {
        List<Vector2> l_avPoints = new List<Vector2>();
        if (_avPath == null || _avPath.Count == 0)
        {
            return l_avPoints;
        }
        _fDistance = Mathf.Max(0.01f, _fDistance);
        l_avPoints.Add(_avPath[0]);
        float l_fCarry = 0f;
        for (int i = 1; i < _avPath.Count; i++)
        {
            float l_fLength = Vector2.Distance(_avPath[i - 1], _avPath[i]);
            float l_fPosition = _fDistance - l_fCarry;
            while (l_fPosition <= l_fLength)
            {
                l_avPoints.Add(Vector2.Lerp(_avPath[i - 1], _avPath[i], l_fPosition / l_fLength));
                l_fPosition += _fDistance;
            }
            // The carry is the length walked from the last emitted point to the end of this
            // segment. It is 1 after the first segment above, so the next point comes 1 unit into
            // the second segment.
            l_fCarry = l_fLength - (l_fPosition - _fDistance);
        }
        return l_avPoints;
    }

    public static float calculateMeshArea(Mesh _oMesh)
    {
        if (_oMesh == null)
        {
            return 0f;
        }
        Vector3[] l_avVertices = _oMesh.vertices;
        int[] l_aiTriangles = _oMesh.triangles;
        float l_fArea = 0f;
        for (int i = 0; i + 2 < l_aiTriangles.Length; i += 3)
        {
            Vector3 l_vA = l_avVertices[l_aiTriangles[i]];
            Vector3 l_vB = l_avVertices[l_aiTriangles[i + 1]];
            Vector3 l_vC = l_avVertices[l_aiTriangles[i + 2]];
            // Half the cross product's length is the triangle's area. Sizes are in mesh space,
            // without the transform's scale.
            l_fArea += Vector3.Cross(l_vB - l_vA, l_vC - l_vA).magnitude * 0.5f;
        }
        return l_fArea;
    }

    public static float calculateMeshArea(MeshFilter _oMeshFilter)
    {
        return _oMeshFilter == null ? 0f : calculateMeshArea(_oMeshFilter.sharedMesh);
    }

    // transforms
    public static void setPositionX(Transform _oTransform, float _fX)
    {
        // position is a struct copy, so it is read, changed and assigned back whole; the setters
        // below follow the same pattern.
        Vector3 l_v = _oTransform.position;
        _oTransform.position = new Vector3(_fX, l_v.y, l_v.z);
    }

    public static void setPositionY(Transform _oTransform, float _fY)
    {
        Vector3 l_v = _oTransform.position;
        _oTransform.position = new Vector3(l_v.x, _fY, l_v.z);
    }

    public static void setPositionZ(Transform _oTransform, float _fZ)
    {
        Vector3 l_v = _oTransform.position;
        _oTransform.position = new Vector3(l_v.x, l_v.y, _fZ);
    }

    public static void setPositionXY(this Transform _oTransform, Vector2 _vPosition)
    {
        _oTransform.position = new Vector3(_vPosition.x, _vPosition.y, _oTransform.position.z);
    }

    public static void setPositionXZ(this Transform _oTransform, Vector2 _vPosition)
    {
        _oTransform.position = new Vector3(_vPosition.x, _oTransform.position.y, _vPosition.y);
    }

    public static void setLocalPositionX(this Transform _oTransform, float _fX)
    {
        Vector3 l_v = _oTransform.localPosition;
        _oTransform.localPosition = new Vector3(_fX, l_v.y, l_v.z);
    }

    public static void setLocalPositionY(this Transform _oTransform, float _fY)
    {
        Vector3 l_v = _oTransform.localPosition;
        _oTransform.localPosition = new Vector3(l_v.x, _fY, l_v.z);
    }

    public static void setLocalPositionZ(Transform _oTransform, float _fZ)
    {
        Vector3 l_v = _oTransform.localPosition;
        _oTransform.localPosition = new Vector3(l_v.x, l_v.y, _fZ);
    }

    public static void setLocalPosXZ(this Transform _oTransform, Vector2 _vPosition)
    {
        _oTransform.localPosition = new Vector3(_vPosition.x, _oTransform.localPosition.y, _vPosition.y);
    }

    public static void setGlobalScale(Transform _oTransform, Vector3 _vScale)
    {
        // Local scale is reset first so that lossyScale shows the parents' scale alone, and each
        // axis is then divided by it. Parent scale (2,2,2) and target (4,1,1) give local (2, 0.5,
        // 0.5). A zero axis takes the target value directly.
        _oTransform.localScale = Vector3.one;
        Vector3 l_vLossy = _oTransform.lossyScale;
        _oTransform.localScale = new Vector3(
            l_vLossy.x != 0f ? _vScale.x / l_vLossy.x : _vScale.x,
            l_vLossy.y != 0f ? _vScale.y / l_vLossy.y : _vScale.y,
            l_vLossy.z != 0f ? _vScale.z / l_vLossy.z : _vScale.z);
    }

    public static void copyDataFrom(Transform _oTarget, Transform _oSource)
    {
        // Copies world position and rotation only; scale is left alone.
        _oTarget.position = _oSource.position;
        _oTarget.rotation = _oSource.rotation;
    }

    public static Transform getChild(Transform _oParent, string _sName)
    {
        if (_oParent == null)
        {
            return null;
        }
        // Searches direct children only, and the first child with that name wins.
        for (int i = 0; i < _oParent.childCount; i++)
        {
            if (_oParent.GetChild(i).name == _sName)
            {
                return _oParent.GetChild(i);
            }
        }
        return null;
    }

    public static Transform createChild(Transform _oParent, string _sName, bool _bActive = true)
    {
        GameObject l_oChild = new GameObject(_sName);
        // worldPositionStays false places the new object at its parent's origin, with identity
        // local rotation and scale.
        l_oChild.transform.SetParent(_oParent, false);
        l_oChild.SetActive(_bActive);
        return l_oChild.transform;
    }

    public static GameObject getOrCreateChild(Transform _oParent, int _iIndex)
    {
        // Adds children until _iIndex exists: the first as an empty object, the rest as clones of
        // child 0 with all its components and children. A parent with one child, asked for index
        // 3, gets three clones.
        while (_oParent.childCount <= _iIndex)
        {
            if (_oParent.childCount == 0)
            {
                createChild(_oParent, "child");
            }
            else
            {
                UnityEngine.Object.Instantiate(_oParent.GetChild(0).gameObject, _oParent);
            }
        }
        return _oParent.GetChild(_iIndex).gameObject;
    }

    public static T[] getChilds<T>(Transform _oParent) where T : Component
    {
        List<T> l_aoResult = new List<T>();
        // Checks each direct child's own components, not deeper levels.
        for (int i = 0; i < _oParent.childCount; i++)
        {
            T l_oComponent = _oParent.GetChild(i).GetComponent<T>();
            if (l_oComponent != null)
            {
                l_aoResult.Add(l_oComponent);
            }
        }
        return l_aoResult.ToArray();
    }

    public static GameObject getFirstDisabledChild(Transform _oParent)
    {
        for (int i = 0; i < _oParent.childCount; i++)
        {
            // activeSelf ignores whether the parent is active.
            if (!_oParent.GetChild(i).gameObject.activeSelf)
            {
                return _oParent.GetChild(i).gameObject;
            }
        }
        return null;
    }

    public static List<T> getFirstComponentsInChildren<T>(Transform _oParent) where T : Component
    {
        List<T> l_aoResult = new List<T>();
        for (int i = 0; i < _oParent.childCount; i++)
        {
            Transform l_oChild = _oParent.GetChild(i);
            T l_oComponent = l_oChild.GetComponent<T>();
            if (l_oComponent != null)
            {
                l_aoResult.Add(l_oComponent);
            }
            else
            {
                // The search is depth-first. A child holding T is taken and not searched further,
                // so a T nested below another T is left out, while a child without T is searched
                // in turn.
                l_aoResult.AddRange(getFirstComponentsInChildren<T>(l_oChild));
            }
        }
        return l_aoResult;
    }

    public static void addComponentsInChildrenToList<T>(Transform _oParent, ref List<T> _aoList, int _iDepth) where T : Component
    {
        if (_aoList == null)
        {
            _aoList = new List<T>();
        }
        for (int i = 0; i < _oParent.childCount; i++)
        {
            Transform l_oChild = _oParent.GetChild(i);
            T l_oComponent = l_oChild.GetComponent<T>();
            if (l_oComponent != null)
            {
                _aoList.Add(l_oComponent);
            }
            // Depth 1 covers direct children only, and each extra level adds one generation; 0 or
            // less behaves like 1.
            if (_iDepth > 1)
            {
                addComponentsInChildrenToList(l_oChild, ref _aoList, _iDepth - 1);
            }
        }
    }

    public static T[] GetComponentsInChildrenActiveAndEnabled<T>(this Component _oParent) where T : Component
    {
        // GetComponentsInChildren already skips inactive objects and includes the parent's own
        // components. The filter then drops disabled Behaviours, while components that are not
        // Behaviours all pass.
        return _oParent.GetComponentsInChildren<T>().Where(c => !(c is Behaviour l_oBehaviour) || l_oBehaviour.isActiveAndEnabled).ToArray();
    }

    public static T getComponentInParents<T>(Transform _oTransform) where T : Component
    {
        // Searches this transform and its parents, inactive ones included.
        return _oTransform == null ? null : _oTransform.GetComponentInParent<T>(true);
    }

    public static string getParentNames(this GameObject _oObject)
    {
        // Builds the full hierarchy path, such as "Root/Child/Item".
        StringBuilder l_oBuilder = new StringBuilder(_oObject.name);
        for (Transform l_oParent = _oObject.transform.parent; l_oParent != null; l_oParent = l_oParent.parent)
        {
            l_oBuilder.Insert(0, l_oParent.name + "/");
        }
        return l_oBuilder.ToString();
    }

    public static string getRelativePath(Transform _oTransform, Transform _oRoot)
    {
        StringBuilder l_oBuilder = new StringBuilder();
        // Builds the path below _oRoot, excluding the root's name: for Root/A/B with root Root the
        // result is "A/B". If _oRoot is not an ancestor, the walk runs to the top and gives the
        // full path; passing the root itself gives an empty string.
        for (Transform l_oCurrent = _oTransform; l_oCurrent != null && l_oCurrent != _oRoot; l_oCurrent = l_oCurrent.parent)
        {
            l_oBuilder.Insert(0, l_oBuilder.Length > 0 ? l_oCurrent.name + "/" : l_oCurrent.name);
        }
        return l_oBuilder.ToString();
    }

    // objects
    public static T clone<T>(this T _oTemplate, Transform _oParent = null, bool _bActive = true, Transform _oSiblingOf = null) where T : UnityEngine.Object
    {
        T l_oClone = _oParent != null ? UnityEngine.Object.Instantiate(_oTemplate, _oParent) : UnityEngine.Object.Instantiate(_oTemplate);
        // The active state is set on the clone's GameObject for GameObject and Component
        // templates; other object types are cloned as they are.
        GameObject l_oObject = l_oClone is GameObject l_oGo ? l_oGo : (l_oClone as Component)?.gameObject;
        if (l_oObject != null)
        {
            l_oObject.SetActive(_bActive);
        }
        return l_oClone;
    }

    public static void destroy(this UnityEngine.Object _oObject, float _fDelay = 0f, bool bPlayUpdateDebugErrors = true)
    {
        if (_oObject == null)
        {
            return;
        }
        // A Transform cannot be destroyed on its own, so its GameObject is destroyed instead.
        if (_oObject is Transform l_oTransform)
        {
            UnityEngine.Object.Destroy(l_oTransform.gameObject, _fDelay);
            return;
        }
        UnityEngine.Object.Destroy(_oObject, _fDelay);
    }

    public static void destroyChildren(Transform _oParent)
    {
        // Destroy takes effect later in the frame, so childCount holds steady while the loop runs
        // back to front.
        for (int i = _oParent.childCount - 1; i >= 0; i--)
        {
            UnityEngine.Object.Destroy(_oParent.GetChild(i).gameObject);
        }
    }

    public static void deleteAllComponents(GameObject _oObject)
    {
        foreach (Component l_oComponent in _oObject.GetComponents<Component>())
        {
            // Every GameObject needs its Transform, which cannot be removed.
            if (!(l_oComponent is Transform))
            {
                UnityEngine.Object.Destroy(l_oComponent);
            }
        }
    }

    public static void activateAll<T>(IEnumerable<T> _aoObjects, bool _bActive) where T : UnityEngine.Object
    {
        foreach (T l_oObject in _aoObjects)
        {
            // Accepts GameObjects or components; entries of other object types are skipped.
            GameObject l_oGo = l_oObject is GameObject l_oG ? l_oG : (l_oObject as Component)?.gameObject;
            if (l_oGo != null)
            {
                l_oGo.SetActive(_bActive);
            }
        }
    }

    public static void setAlpha(this Graphic _oGraphic, float _fAlpha)
    {
        if (_oGraphic != null)
        {
            // color returns a copy, so the alpha is set on that copy and the whole colour is
            // assigned back.
            Color l_oColor = _oGraphic.color;
            l_oColor.a = _fAlpha;
            _oGraphic.color = l_oColor;
        }
    }

    // animation
    public static void play(Animator _oAnimator, string _sState, bool _bDontPlayIfAlreadyPlaying = false, int _iLayer = 0, float _fNormalizedTime = 0f)
    {
        if (_oAnimator == null || string.IsNullOrEmpty(_sState))
        {
            return;
        }
        // Optionally skips when the layer's current state already has that name, so the animation
        // does not restart. Otherwise it plays from _fNormalizedTime, where 0 means the start.
        if (_bDontPlayIfAlreadyPlaying && _oAnimator.GetCurrentAnimatorStateInfo(_iLayer).IsName(_sState))
        {
            return;
        }
        _oAnimator.Play(_sState, _iLayer, _fNormalizedTime);
    }

    public static bool isThisAnimationPlayingOrQueued(Animator _oAnimator, string _sState, bool _bCheckQueued = true, int _iLayer = 0)
    {
        if (_oAnimator == null)
        {
            return false;
        }
        if (_oAnimator.GetCurrentAnimatorStateInfo(_iLayer).IsName(_sState))
        {
            return true;
        }
        // A transition toward the state also counts, but only when _bCheckQueued is set.
        return _bCheckQueued && _oAnimator.IsInTransition(_iLayer) && _oAnimator.GetNextAnimatorStateInfo(_iLayer).IsName(_sState);
    }

    public static float getStateDuration(Animator _oAnimator, string _sState)
    {
        if (_oAnimator == null || _oAnimator.runtimeAnimatorController == null)
        {
            return 0f;
        }
        // Matches a clip name, not a state name, and returns the first matching clip's length in
        // seconds, ignoring state speed. It returns 0 when nothing matches.
        foreach (AnimationClip l_oClip in _oAnimator.runtimeAnimatorController.animationClips)
        {
            if (l_oClip.name == _sState)
            {
                return l_oClip.length;
            }
        }
        return 0f;
    }

    // pause
    public static void pause()
    {
        if (!ms_bPaused)
        {
            // The scale is saved only on the first call, so pausing twice does not store 0: a
            // scale of 0.5 goes to 0 and back to 0.5 on unpause.
            ms_fTimeScaleBeforePause = Time.timeScale;
            Time.timeScale = 0f;
            ms_bPaused = true;
        }
    }

    public static void unpause()
    {
        if (ms_bPaused)
        {
            Time.timeScale = ms_fTimeScaleBeforePause;
            ms_bPaused = false;
        }
    }

    // files
    public static string[] readFile(string _sPath)
    {
        // A missing file gives an empty array instead of an exception.
        return File.Exists(_sPath) ? File.ReadAllLines(_sPath) : new string[0];
    }

    public static void writeToFile(IEnumerable<string> _asLines, string _sPath)
    {
        // A bare file name has no directory part, so no directory is created; an existing file is
        // overwritten.
        string l_sDirectory = Path.GetDirectoryName(_sPath);
        if (!string.IsNullOrEmpty(l_sDirectory))
        {
            Directory.CreateDirectory(l_sDirectory);
        }
        File.WriteAllLines(_sPath, _asLines);
    }

    // delayed state changes, collapsed by StateChangeCollapse.StateChangeCollapseContext
    public static void setActiveDelayed(this GameObject _oObject, bool _bActive)
    {
        // Applied at once outside a collapse scope; inside one, only the last call for each object
        // applies.
        StateChangeCollapse.GameObjectStateContextUtils.setActiveDelayed(_oObject, _bActive);
    }

    public static void setTextDelayed(this TMP_Text _oText, string _sText, params object[] _aoArgs)
    {
        if (_oText == null)
        {
            return;
        }
        // The text is formatted now, so the arguments are read at the time of the call. Without
        // arguments the text is used verbatim, braces included.
        string l_sText = _aoArgs != null && _aoArgs.Length > 0 ? string.Format(_sText, _aoArgs) : _sText;
        StateChangeCollapse.StateChangeCollapseContext.push(_oText, StateChangeCollapse.GameObjectStateContextUtils.TEXT, () => { if (_oText != null) _oText.text = l_sText; });
    }

    public static void setColorDelayed(this Graphic _oGraphic, Color _oColor)
    {
        if (_oGraphic != null)
        {
            // Text, colour and value use distinct kinds, so changes of different kinds to one
            // object are all kept.
            StateChangeCollapse.StateChangeCollapseContext.push(_oGraphic, StateChangeCollapse.GameObjectStateContextUtils.COLOR, () => { if (_oGraphic != null) _oGraphic.color = _oColor; });
        }
    }

    public static void setValueDelayed(this Slider _oSlider, float _fValue)
    {
        if (_oSlider != null)
        {
            StateChangeCollapse.StateChangeCollapseContext.push(_oSlider, StateChangeCollapse.GameObjectStateContextUtils.VALUE, () => { if (_oSlider != null) _oSlider.value = _fValue; });
        }
    }

    // Stops the running ones of a kind of component under _oRoot and returns them, to restart them later.
    public static List<T> stopAll<T>(Component _oRoot, Func<T, bool> _oIsRunning, Action<T> _oStop) where T : Component
    {
        List<T> l_aoStopped = new List<T>();
        // Inactive children are included; the returned list is what the caller restarts.
        foreach (T l_oComponent in _oRoot.GetComponentsInChildren<T>(true))
        {
            if (_oIsRunning(l_oComponent))
            {
                _oStop(l_oComponent);
                l_aoStopped.Add(l_oComponent);
            }
        }
        return l_aoStopped;
    }
}
