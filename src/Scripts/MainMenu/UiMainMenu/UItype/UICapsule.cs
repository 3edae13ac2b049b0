/*
 * Capsule skill preview. Its reset also reruns calculateCircle on the single outline.
 */
using UnityEngine;

public class UICapsule : UISkillPreview
{
    public LineRenderer m_oCapsuleLinePreview;

    public override void reset()
    {
        base.reset();
        GameUtils.calculateCircle(m_oCapsuleLinePreview, 0, 0, 360);
    }
}
