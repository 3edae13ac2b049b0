/*
 * Base for pooled skill-preview visuals: it keeps any child Animator's state across disables and
 * runs the overridable reset before returnToPool.
 */
using UnityEngine;


public class UISkillPreview : PooledObject
{
    public override void initialize()
    {
        base.initialize();
        if (GetComponentInChildren<Animator>() != null)
            GetComponentInChildren<Animator>().keepAnimatorStateOnDisable = true;

    }

    public void disableUIElement()
    {
        reset();
        returnToPool();

    }

    public virtual void reset() { }
    
}
