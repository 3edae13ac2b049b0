/*
 * Draws a skill-preview arc on a LineRenderer between two ground points by lifting the straight
 * path with a parabola whose peak grows with distance but never exceeds m_fHeight. showParabola
 * samples m_iResolution points, then sets the line width to the circle diameter and the material
 * tiling to its inverse before activating the line object. reset collapses the line to a single
 * point at the origin.
 */
using UnityEngine;

public class UIParabola : UISkillPreview
{

    [SerializeField] private LineRenderer lineRenderer;
    public float m_fHeight = 3f;

    public int m_iResolution = 50; // Number of line segments

    public float m_fMaxDistance = 1;
    public float m_fHeightMultiplier = 1;
    private Material m_oNewMaterial;
    [SerializeField]
    private Material m_oMaterial;

    public void showParabola(Vector2 start, Vector2 end, float _fRadius)
    {


        lineRenderer.positionCount = m_iResolution;
        for (int i = 0; i < m_iResolution; i++)
        {
            // t steps evenly from 0 to 1, so the first and last positions land exactly on start
            // and end; with 50 points the step is 1/49.
            float t = i / (float)(m_iResolution - 1);
            // The points are converted with toVector3xz, and the arc height is then added on y.
            Vector3 offset = calculateParabolaPoint(start.toVector3xz(), end.toVector3xz(), m_fHeight, t);
            lineRenderer.SetPosition(i, offset);
        }

        float fWidth = _fRadius * 2;
        setWidth(fWidth);
        // Tiling is the inverse of the width: radius 0.5 gives width 1 and tiling 1, while radius
        // 2 gives width 4 and tiling 0.25.
        setMaterialTiling(1f / fWidth);

        lineRenderer.gameObject.SetActive(true);
        

    }

    private Vector3 calculateParabolaPoint(Vector3 start, Vector3 end, float maxHeight, float t)
    {
        // t is a value from 0 to 1
        float dist = Vector3.Distance(start, end);

        // Height scales with distance relative to m_fMaxDistance and the multiplier, capped at
        // maxHeight. With the defaults (3, 1, 1), a distance of 0.5 gives 1.5, and any distance of
        // 1 or more gives 3.
        float height = Mathf.Min(maxHeight,maxHeight * (dist / m_fMaxDistance) * m_fHeightMultiplier);

            // Calculate linear interpolation between start and end
            Vector3 position = Vector3.Lerp(start, end, t);
            // Parabolic offset - a simple parabola equation
            float parabolaOffset = 4 * height * t * (1 - t); // This creates a parabola that peaks at the middle
            // 4·h·t·(1−t) is 0 at both ends and h at t=0.5; for example, h=3 gives 2.25 at t=0.25.
            position.y += parabolaOffset; // Apply the offset to the y-coordinate for height


        return position;

        
    }

    public void setMaterialTiling(float _fTiling) {
        // The copy is made once and reused, so tiling edits never touch the serialized
        // m_oMaterial.
        if(m_oNewMaterial == null)
            m_oNewMaterial = new Material(m_oMaterial);
        lineRenderer.material = m_oNewMaterial;
        // Only the x tiling is replaced and y is kept; materials without _tiling are left as they
        // are.
        if (lineRenderer.material.HasVector("_tiling"))
        {
            Vector2 newTiling = new Vector2(_fTiling, lineRenderer.material.GetVector("_tiling").y);
            lineRenderer.material.SetVector("_tiling", newTiling);
        }
    }

    public void setWidth(float _fWidth)
    {
        this.lineRenderer.startWidth = this.lineRenderer.endWidth = _fWidth;
    }

    public override void reset()
    {
        base.reset();
        lineRenderer.positionCount = 1;
        lineRenderer.SetPosition(0, Vector3.zero);
    }
}
