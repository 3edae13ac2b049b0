/*
 * Cone skill preview built from two edge lines and a masked fill sprite, all restored on reset.
 */
using UnityEngine;

public class UICone : UISkillPreview {

    public Transform m_oLine1TransformPreview;
    public Transform m_oLine2TransformPreview;
    public LineRenderer m_oLine1Preview;
    public LineRenderer m_oLine2Preview;
    public SpriteRenderer m_oMaskFillPreview;

    public override void reset()
    {
        base.reset();
        // Sets vertex index 1 of each edge line back to (1, 0, 0).
        m_oLine1Preview.SetPosition(1, Vector3.right);
        m_oLine2Preview.SetPosition(1, Vector3.right);
        // Edge transforms and the fill sprite's transform return to unit scale, undoing any
        // earlier resizing.
        m_oLine1TransformPreview.localScale = Vector3.one;
        m_oLine2TransformPreview.localScale = Vector3.one;
        m_oMaskFillPreview.transform.localScale = Vector3.one;
    }
}
