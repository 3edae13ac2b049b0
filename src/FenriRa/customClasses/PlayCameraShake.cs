/*
 * Either starts a camera shake or cancels shakes, depending on m_bPlayOrCancelShakes, and returns
 * early when the saved options turn shaking off. A new ShakeBehaviour component is added to the
 * management or combat camera object. It is kept in _aoShakes so cancelShakes can stop it later.
 * Without a skill, the shake is registered with ShakeManager, and cancelling also goes through
 * ShakeManager. With a skill, cancelling goes through the skill.
 */
using System.Collections.Generic;
using UnityEngine;
using Sirenix.OdinInspector;

public class SetCameraShake : SkillTimedEvent
{
    [SerializeField] private bool m_bPlayOrCancelShakes = true;
    [SerializeField] private float m_fShakeAmount = 3f;
    [SerializeField] private float m_fDuration = 0.25f;
    [SerializeField] private ShakeBehaviour.eShakeType m_eShakeType;
    [SerializeField] private ShakeBehaviour.eShakeMethod m_eShakeMethod = ShakeBehaviour.eShakeMethod.RANDOM;
    /// <summary>
    /// True selects the management camera and its stored initial position. False selects the combat
    /// camera shake object and the combat initial position.
    /// </summary>
    public bool m_bManagementOrCombatCamera = false;

    private List<ShakeBehaviour> _aoShakes = new List<ShakeBehaviour>();

    public override void play()
    {
        base.play();

        // Null options count as shaking enabled. Only an explicit false setting stops the event.
        if (DataManager.SaveDataOptions != null && !DataManager.SaveDataOptions.m_bShake)
            return;

        if (m_bPlayOrCancelShakes)
        {
            // Clearing first means only the newest shake from this event is tracked, so
            // cancelShakes cannot reach earlier ones.
            _aoShakes.Clear();
            ShakeBehaviour oShakeBehaviour = (m_bManagementOrCombatCamera ? SceneSingleton<GameplayManager>.Instance.m_oManagementCamera.gameObject : SceneSingleton<GameplayManager>.Instance.m_oCombatCameraShake.gameObject).AddComponent<ShakeBehaviour>();
            oShakeBehaviour.setShake(m_fShakeAmount, m_fDuration, true, m_eShakeType, m_eShakeMethod);
            _aoShakes.Add(oShakeBehaviour);
            oShakeBehaviour.start(m_bManagementOrCombatCamera ? SceneSingleton<ShakeManager>.Instance.m_vInitialManagementCameraPos : SceneSingleton<ShakeManager>.Instance.m_vInitialCombatCameraPos, Vector3.one);
            if (m_oSkill == null)
            {
                SceneSingleton<ShakeManager>.Instance.addShake(oShakeBehaviour);
            }
        }
        else
        {
            if (m_oSkill != null)
            {
                m_oSkill.cancelCameraEventsShakes();
            }
            else
            {
                SceneSingleton<ShakeManager>.Instance.cancelShakes();
            }
        }
    }
    public void cancelShakes()
    {
        for (int i = 0; i < _aoShakes.Count; i++)
        {
            // Tracked components are null-checked because one may have been destroyed since it was
            // added.
            if (_aoShakes[i] != null)
            {
                _aoShakes[i].cancelShake();
            }
        }
    }
}
