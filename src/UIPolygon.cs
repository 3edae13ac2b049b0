/*
 * Draws a skill-preview outline on a LineRenderer from a list of 2D vertices, and on reset redraws
 * it through GameUtils.calculateCircle.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIPolygon : UISkillPreview
{

    public LineRenderer m_oLineRender;

    public override void reset()
    {
        base.reset();
        GameUtils.calculateCircle(m_oLineRender, 0, 0, 360);


    }


    public void setLine(List<Vector2> avVs, Vector2 _vOrigin) {
        m_oLineRender.positionCount = avVs.Count;
        for (int i = 0; i < avVs.Count; i++) {
            // Each vertex is offset by the renderer's local position minus _vOrigin and placed on
            // the xy plane.
            m_oLineRender.SetPosition(i, m_oLineRender.transform.localPosition - _vOrigin.toVector3xy() + new Vector3( avVs[i].x, avVs[i].y, 0));
        }
    }
}
