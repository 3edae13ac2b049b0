/*
 * Builds a visual that spans the segment from a performer to a target on the XZ plane. It either
 * tiles prefabs of known lengths or places one object and passes the distance to its VFX. The
 * entity overload derives origin, unit direction and length, then hands off to the vector
 * overload, which orients the parent transform and branches on m_eFitIntoType. Tiling greedily
 * picks pieces with findBestFitOptimized until the rounded length is used up. It then scales every
 * piece uniformly so their summed nominal length matches the exact distance.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.VFX;
using static SkillEventActivate;

[System.Serializable]
public class FitIntoLength
{
    public enum eFitIntoType
    {
        DifferentSizes,
        Distance
    }

    [System.Serializable]
    public class GameobjectAndSize
    {
        public GameObject m_oObject;
        public float m_fSize;
    }

    public eFitIntoType m_eFitIntoType;
    public string m_sNameForAnimator = "";

    [Tooltip("A list of prefabs and their corresponding sizes to tile along the length.")]
    public List<GameobjectAndSize> m_aoSizes = new List<GameobjectAndSize>();

    [Tooltip("A single prefab to instantiate and scale based on the distance.")]
    public GameObject m_oVisualObj;
    [Tooltip("VFX parameters to set on the instantiated object.")]
    public SetFX.FXTag m_oFXTag;

    /// <summary>
    /// Returns without changes when the holder, its performer or the target is missing, or when
    /// both stand at the same spot.
    /// </summary>
    public void fitInto(SkillTimedEvent _oT, GameEntity _oE)
    {
        if(_oT?.m_oPerformer == null || _oE == null)
        {
            return;
        }

        Vector2 vOrigin = _oT.m_oPerformer.getPosition(false);
        Vector2 vTarget = _oE.getPosition(false);
        float fDistance = Vector2.Distance(vOrigin, vTarget);

        if (fDistance <= 0)
        {
            return;
        }

        // Dividing by the distance, already checked to be positive, yields a unit vector, which
        // the tiling offsets rely on.
        Vector2 vDirection = (vTarget - vOrigin) / fDistance;
        Transform tTransform = _oT.m_oPerformer.m_oTracesRoot;

        fitInto(vOrigin, vDirection, fDistance, tTransform);
    }
    public void fitInto(Vector2 _vOrigin, Vector2 _vDirection, float _fDistance, Transform _oTransform)
    {
        if (_fDistance <= 0)
        {
            return;
        }

        // The 2D direction is lifted onto the XZ plane so pieces face along the segment while
        // world up stays upright.
        Quaternion qRotation = Quaternion.LookRotation(_vDirection.toVector3xz(), Vector3.up);

        switch (m_eFitIntoType)
        {
            case eFitIntoType.DifferentSizes:
                {
                    // Tiled pieces are centred around the parent, so the parent goes to the
                    // midpoint between origin and target.
                    _oTransform.position = (_vOrigin + _vDirection * (_fDistance / 2)).toVector3xz();
                    fitWithTiledObjects(_vDirection, _fDistance, _oTransform, qRotation);
                }
                break;
            case eFitIntoType.Distance:
                {
                    // The single object sits at the origin; its VFX is given the length instead of
                    // being scaled.
                    _oTransform.position = _vOrigin.toVector3xz();
                    fitWithSingleObject(_vOrigin, _fDistance, _oTransform, qRotation);
                }
                break;
        }
    }

    private void fitWithTiledObjects(Vector2 _vDirection, float _fDistance, Transform _oTransform, Quaternion _qRotation)
    {
        if (m_aoSizes.Count == 0)
        {
            Deb.logWarning("FitIntoLength: m_aoSizes list is empty, cannot create objects.");
            return;
        }

        // Selection works on the rounded length; the later tuning factor uses the unrounded
        // distance to close the gap.
        float r_fDistance = (float)Utils.round(_fDistance);

        if (Mathf.Approximately(r_fDistance, 0))
        {
            return;
        }

        // Find sub distances to cover the whole length
        List<GameobjectAndSize> aoPicked = new List<GameobjectAndSize>();
        float fRemainingDistance = r_fDistance; 
        float fNominalTotalLengthOfTiledObjects = 0f;

        // Each pass subtracts a whole piece, so the total can overshoot. With length 5 and sizes 2
        // and 3, it picks 3 (score 3.33 against 7.5), then 2 (score 1 against 1.5), and ends at 0.
        while (fRemainingDistance > 0.001f) // Loop until remaining distance is negligible (epsilon)
        {
            var bestFit = findBestFitOptimized(fRemainingDistance);

            if (bestFit == null) // Should not happen if Sizes is not empty, but safeguard
            {
                break;
            }

            // Add the fitted prefab to our list to instantiate
            aoPicked.Add(bestFit);

            // Reduce remaining distance (always subtract full prefab size first)
            fRemainingDistance -= bestFit.m_fSize;
            fNominalTotalLengthOfTiledObjects += bestFit.m_fSize;
        }

        // Reached when every configured size is zero or negative, because no piece is then picked.
        if (fNominalTotalLengthOfTiledObjects <= 0.001f)
        {
            Deb.logWarning("FitIntoLength: Could not find any objects to fit the distance.");
            return;
        }

        // --- Instantiation and Placement ---
        int k = 0;
        // Offsets start at minus half the nominal total, and each piece is placed at its running
        // start offset along the direction.
        float fCurrentOffset = -fNominalTotalLengthOfTiledObjects / 2;

        // How much we have to modify size because of the objects x mult that don't match r_fDistance
        float fTuningStiles = _fDistance / fNominalTotalLengthOfTiledObjects;

        foreach (var oObjAndSize in aoPicked)
        {
            GameObject oCreatedObj = GameObject.Instantiate(oObjAndSize.m_oObject, _oTransform);
            oCreatedObj.transform.localRotation = _qRotation;
            oCreatedObj.name = $"{m_sNameForAnimator}{k}";

            // Check for non-1 stiles
            oCreatedObj.transform.localScale = Vector3.one;
            if (!Mathf.Approximately(fTuningStiles, 1))
            {
                oCreatedObj.transform.localScale *= fTuningStiles;
            }

            // Mirror every second segment (indices 1, 3, 5...)
            if (k % 2 != 0)
            {
                Vector3 scale = oCreatedObj.transform.localScale;
                scale.x *= -1;
                oCreatedObj.transform.localScale = scale;
            }

            // The position is scaled by the same factor as the pieces, so the gaps between them
            // stay consistent after resizing.
            Vector3 lp = fCurrentOffset * _vDirection.toVector3xz() * fTuningStiles;
            oCreatedObj.transform.localPosition = lp;

            // --- Update offset for next object ---
            fCurrentOffset += oObjAndSize.m_fSize;
            k++;
        }
    }
    /// <summary>
    /// Scores each positive-sized piece from t = remainingDistance / size. The score is 1/t for t
    /// in [0.5, 1], 1.5/t below 0.5, 2t for t in (1, 2] and 3t above 2, so an exact fit scores the
    /// minimum of 1. The lowest score wins and ties keep the earlier entry. Returns null only when
    /// no size is positive.
    /// </summary>
    private GameobjectAndSize findBestFitOptimized(float remainingDistance)
    {
        GameobjectAndSize bestFit = null;
        float minScaleFactor = float.MaxValue;

        foreach (var variant in m_aoSizes)
        {
            if (variant.m_fSize <= 0) continue; // Skip zero-size prefabs

            float targetResultSize = remainingDistance / variant.m_fSize; // How much multiple of this prefab would ideally fit

            float currentRawFitScaleFactor;
            if (targetResultSize <= 1 && targetResultSize >= 0.5f)
            {
                currentRawFitScaleFactor = 1f / targetResultSize;
            }
            else if (targetResultSize > 1 && targetResultSize <= 2)
            {
                currentRawFitScaleFactor = targetResultSize * 2f;
            }
            else if (targetResultSize < 0.5f)
            {
                currentRawFitScaleFactor = 1f / targetResultSize * 1.5f;
            }
            else
            {
                currentRawFitScaleFactor = targetResultSize * 3f;
            }

            // Select the prefab with the lowest scale factor
            if (currentRawFitScaleFactor < minScaleFactor)
            {
                minScaleFactor = currentRawFitScaleFactor;
                bestFit = variant;
            }

        }
        return bestFit;
    }

    private void fitWithSingleObject(Vector2 _vOrigin, float _fDistance, Transform _oTransform, Quaternion _qRotation)
    {
        if (m_oVisualObj == null)
        {
            return;
        }

        // Instantiate and parent the object
        GameObject oCreatedObj = GameObject.Instantiate(m_oVisualObj, _oTransform);
        oCreatedObj.transform.localPosition = Vector3.zero;
        oCreatedObj.transform.localRotation = _qRotation;
        oCreatedObj.name = m_sNameForAnimator;

        // Apply visual effect with distance if tag is present
        setVisualEffect(oCreatedObj, _fDistance);
    }
    private void setVisualEffect(GameObject _oObj, float _fDistance)
    {
        if (m_oFXTag == null)
        {
            return;
        }

        // Set VisualEffect parameter
        VisualEffect[] aoVFX = _oObj.GetComponentsInChildren<VisualEffect>();
        foreach (VisualEffect vfx in aoVFX)
        {
            // Only the float named by the tag is set, and only if the tag kind is Effect and the
            // VisualEffect exposes that property.
            if (m_oFXTag.m_eFXTag == SetFX.FXTag.eFXTag.Effect && vfx.HasFloat(m_oFXTag.m_sVariable))
            {
                vfx.SetFloat(m_oFXTag.m_sVariable, _fDistance);
            }
        }
    }
}
