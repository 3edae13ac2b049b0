/*
 * Area skill preview with a big and a small ring.
 */
using UnityEngine;

public class UIArea : UISkillPreview
{
    public LineRenderer m_oAreaBigLinePreview;
    public LineRenderer m_oAreaSmallLinePreview;
    public Transform m_oAreaBigTransformPreview;
    public Transform m_oAreaSmallTransformPreview;
    public override void reset()
    {
        // The base reset runs first. Then both line renderers go back through calculateCircle with
        // 0, 0, 360, and both transforms return to unit scale.
        base.reset();
        GameUtils.calculateCircle(m_oAreaBigLinePreview, 0, 0, 360);
        GameUtils.calculateCircle(m_oAreaSmallLinePreview, 0, 0, 360);
        m_oAreaBigTransformPreview.localScale = Vector3.one;
        m_oAreaSmallTransformPreview.localScale = Vector3.one;
    }
}
