using System;
using UnityEngine;

/// <summary>
/// Details a range of distances. (A series of concentric circles)
/// Can be used to confine entities on said range (see method "ValidatePoint").
/// </summary>
[System.Serializable]
public class RadiusRange {
    #region VARIABLES.
	/// <summary>
	/// Index 0 is read as the minimum and the last entry as the maximum. A single entry acts only
	/// as a maximum.
	/// </summary>
	public float[] m_afRadius;

	/// <summary>
	/// Unity does not save this field; each new instance starts at 1.
	/// </summary>
	[NonSerialized]
	public float m_fLastRadiusMultiplier = 1f;
    #endregion
    #region OTHER METHODS.
	/*--------------------------------------------------*/
    /* Validates a point (_vPoint) based on an origin (_vOrigin) and the min/max radius. 
     * If the distance between above are not within said min/max (inclusive), the closest possible min/max value on the line is replaced with _vPoint.
     * Thus making it "Valid".
     *
     * @param (Vector2) _vOrigin: Origin point.
     * @param (Vector2) _vPoint: Point to be confined within the min/max radius. 
     * @param (float) _fPointRadius [0]: Additional radius to be considered for _vPoint. Subtracts to the last radius, and adds to the first.
     * @return (Vector2): Returns a point that corresponds to the extremities of _vOrigin and _vPoint plus the min and max radius..
    */
    public Vector2 validatePoint(Vector2 _vOrigin, Vector2 _vPoint, float _fPointRadius = 0f) {
        var fDistance = Utils.distance(_vOrigin, _vPoint);
        var fLastRad = getLastRadius();

        // The array must not be null here. An empty array matches neither branch and returns the
        // point unchanged.
        if (m_afRadius.Length > 1) {
            // At zero distance the direction to the point is undefined, so the result is placed
            // along Vector2.right instead.
            if (Utils.approximately(fDistance, 0f))
                return _vOrigin + (Vector2.right * (getFirstRadius() - _fPointRadius));
            // The maximum is checked before the minimum. Example: origin (0,0), point (10,0),
            // radii [2,5], point radius 1 gives 11 > 5, so the result is (4,0).
            if (fDistance + _fPointRadius > fLastRad) {
                return _vOrigin + ((_vPoint - _vOrigin)
                    .normalized * (fLastRad - _fPointRadius));
            } else if (fDistance - _fPointRadius < getFirstRadius()) {
                return _vOrigin + ((_vPoint - _vOrigin)
                    .normalized * (getFirstRadius() + _fPointRadius));
            }
        } else if (m_afRadius.Length == 1)
            if (fDistance + _fPointRadius > fLastRad) {
                fDistance = Mathf.Clamp(
                    fDistance,
                    0f,
                    fLastRad);
                return _vOrigin + ((_vPoint - _vOrigin).normalized * (fLastRad - _fPointRadius));
            }
        return _vPoint;
    }

	/*--------------------------------------------------*/
    /* Provides a bool to determine weather _vPoint is within the min/max radius considering the distance between it and _vOrigin (and also the radius of _vPoint).
     *
     * @param (Vector2) _vOrigin: Origin point.
     * @param (Vector2) _vPoint: The point analized.
     * @param (bool) _bRadiusIncluded: If the analized point's radius value is to be added or subtracted.
     * @param (float) _fPointRadius [0]: Additional radius to be considered for _vPoint. Subtracts to the last radius, and adds to the first.
     * @return (bool): Returns if the distance between _vPoint and _vOrigin is within the min/max radius or not (based on _fPointRadius).
    */
    public bool checkPointBetweenMaxMinRadius(Vector2 _vOrigin, Vector2 _vPoint, bool _bRadiusIncluded, float _fPointRadius = 0f) {
		var fDistance = Utils.distance(_vOrigin, _vPoint);
		if (!Utils.isNullOrEmpty(m_afRadius)) {
			if (m_afRadius.Length > 1) {
				if (fDistance - _fPointRadius >= getFirstRadius())
					return (_bRadiusIncluded ? fDistance - _fPointRadius : fDistance + _fPointRadius) <= getLastRadius();
				else
					return false;
			} else if (m_afRadius.Length == 1) {
				// A single radius of 0 places no limit, so every point passes.
				if (getFirstRadius() == 0f)
					return true;
				return (_bRadiusIncluded ? fDistance - _fPointRadius : fDistance + _fPointRadius) <= getLastRadius();
			}
		}
        // A null or empty array accepts every point.
        return true;
    }


    /*--------------------------------------------------*/
    /* Provides a bool to know if a point is within the maximum radius (inclusive) based on an origin point.
	 * Does not consider a point radius or a minimum radius.
     *
     * @param (Vector2) _vOrigin: Origin point.
     * @param (Vector2) _vPoint: The point analized.
     * @return (bool): True if point is within said max radius. (Inclusive).
    */
    public bool isPointInRadius(Vector2 _vOrigin, Vector2 _vPoint) {
        var fDistance = Utils.distance(_vOrigin, _vPoint);
        // A null or empty array counts every point as inside.
        return Utils.isNullOrEmpty(m_afRadius) || fDistance < getLastRadius();
    }


    /*--------------------------------------------------*/
    /* Gets the last (maximum) radius in the array / list
     *
     * @param none
     * @return (float): Returns last radius float value. If value is -1, return 100 (visualFiteld radius is multiplied above).
    */
    public float getLastRadius() {
	    if (!Utils.isNullOrEmpty(m_afRadius)) {
		    // A last entry of -1 means no set maximum, and it yields 100 without applying the
		    // multiplier; an empty or null array also yields 100.
		    if (m_afRadius[m_afRadius.Length - 1] != -1f)
			    return m_afRadius[m_afRadius.Length - 1] * m_fLastRadiusMultiplier;
		    else
				return 100f;
	    }
	    else
		    return 100f;
    }


	/*--------------------------------------------------*/
	/* Gets the first (minimum) radius in the array / list
     *
     * @param none
     * @return (float): Returns first radius float value.
    */
    public float getFirstRadius() {
        // Throws on a null or empty array, so callers need at least one entry.
        return m_afRadius[0];
    }
    #endregion
    #region HELPER METHODS.

	/*--------------------------------------------------*/
	/* Checks if the radius has a minium (if radius array size is higher than 1).
     * @param (none)
     * @return (bool): True if the array has a length higher than 1.
    */
    public bool hasMinRadius() {
	    return m_afRadius.Length > 1;
    }
    #endregion
}
