/*
 * Timed skill event that either starts a shake on every entity resolved from the performer string
 * or, when its flag is off, asks the owning skill to cancel event shakes. Started shakes are kept
 * in a list so cancelShakes can stop them later, and that list holds only the shakes from the
 * latest starting play.
 */
using System.Collections.Generic;
using UnityEngine;
using Sirenix.OdinInspector;

public class SetCharacterShake : SkillTimedEvent
{
    /// <summary>
    /// True starts shakes on play; false cancels them through the skill instead.
    /// </summary>
    [SerializeField] private bool m_bPlayOrCancelShakes = true;
    [SerializeField] public string m_sPerformer = StaticReferences.SELF;
    [SerializeField] public string m_sTarget = StaticReferences.T1;
    [SerializeField] private float m_fShakeAmount = 3f;
    [SerializeField] private float m_fDuration = 0.25f;
    [SerializeField] private ShakeBehaviour.eShakeType m_eShakeType;
    [SerializeField] private ShakeBehaviour.eShakeMethod m_eShakeMethod = ShakeBehaviour.eShakeMethod.RANDOM;


    private List<ShakeBehaviour> _aoShakes = new List<ShakeBehaviour>();
    public override void play()
    {
        base.play();
        
        if (m_bPlayOrCancelShakes)
        {
            // Forgets shakes from earlier plays, so cancelShakes only reaches this play's shakes.
            _aoShakes.Clear();
            List<GameEntity> aoPerformers = GameUtils.parseEntities(m_sPerformer, m_oSkill, m_oPerformer, m_oOwner);
            if (!Utils.isNullOrEmpty(aoPerformers))
            {
                for (int i = 0; i < aoPerformers.Count; i++)
                {
                    // A new component is added on each play, so repeated plays stack separate
                    // shakes on the same object.
                    ShakeBehaviour oShakeBehaviour = aoPerformers[i].m_oVisual.m_oShakeTransform.gameObject.AddComponent<ShakeBehaviour>();
                    oShakeBehaviour.setShake(m_fShakeAmount, m_fDuration, false, m_eShakeType, m_eShakeMethod);
                    oShakeBehaviour.start(Vector3.zero, Vector3.one);
                    _aoShakes.Add(oShakeBehaviour);
                }
            }
            else
                Deb.logWarning("SetCharacterShake in " + transform.name + " has no " + m_sPerformer + " available, ended before executing this?");
        }
        else
        {
            if (m_oSkill != null)
                m_oSkill.cancelEntityEventShakes();
        }
    }
    public void cancelShakes()
    {
        for (int i = 0; i < _aoShakes.Count; i++)
        {
            // Skips entries whose component has already been destroyed, which Unity reports as
            // null.
            if (_aoShakes[i] != null)
            {
                _aoShakes[i].cancelShake();
            }
        }
    }
}
