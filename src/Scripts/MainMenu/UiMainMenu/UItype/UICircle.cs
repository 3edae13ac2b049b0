/*
 * Circle skill preview. Reset redraws the outline through calculateCircle and returns both fill
 * transforms, default and forbidden, to unit scale.
 */
using System.Collections.Generic;
using UnityEngine;

public class UICircle : UISkillPreview {

    public LineRenderer m_oCircleLinePreview;
    public Transform m_oCircleFillTransformDefaultPreview;
    public Transform m_oCircleFillTransformForbiddenPreview;
    /// <summary>
    /// Initialised to an empty list, so reading it never yields null when nothing is assigned.
    /// </summary>
    public List<Transform> m_aoDontScalate = new List<Transform>();

    public override void reset()
    {
        base.reset();
        GameUtils.calculateCircle(m_oCircleLinePreview, 0, 0, 360);
        // Calling .transform on a Transform returns that same Transform, so this scales the fill
        // objects themselves.
        m_oCircleFillTransformDefaultPreview.transform.localScale = Vector3.one;
        m_oCircleFillTransformForbiddenPreview.transform.localScale = Vector3.one;
    }
}
