/*
 * When played, places tutorial marks on whatever m_eTargets selects: a combat entity matched by
 * prefab ID, a skill button matched by skill name, a fixed combat UI element, a scene transform
 * converted to camera space, or every active action point. Each mark is instantiated under the
 * popups container, shifted by m_vOffset in local space and kept in m_aoTutorialTargetsList. Every
 * listed mark then gets its local Z rotation set to m_fRotationZ. cleanTargets destroys and
 * forgets them all.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class TutorialShowTargetsMarks : TimedEvent
{
    public eTutorialTargets m_eTargets;
    public GameEntity m_oEntityPrefab;
    public Skill m_oSkill;
    public Transform m_oTransform;
    public Vector2 m_vOffset;
    [NonSerialized]
    public List<GameObject> m_aoTutorialTargetsList = new List<GameObject>();
    public float m_fRotationZ;

    /// <summary>
    /// Values are explicit, with a gap at 2 and 3. Keep existing numbers, since serialized fields
    /// store the integer.
    /// </summary>
    public enum eTutorialTargets
    {
        Entity = 0,
        Transform = 1,
        Skill = 4,
        WoodButton = 5,
        CampfireAPs = 6,
        CampfireRiskBar = 7,
        MoveAction = 8
    }

    public override void play()
    {
        base.play();

        if (m_eTargets == eTutorialTargets.Entity)
        {
            // Compares the prefab's ID with each spawned entity's ID. When none matches, the
            // exception is only logged and no mark is placed.
            GameEntity oTarget = StateMachineSingleton<CombatManager>.Instance.getAllEntities().Where(target => target.ID == m_oEntityPrefab.ID).FirstOrDefault();
            if (oTarget != null)
            {
                setTutorialTarget(oTarget);
            }
            else
            {
                Debug.LogException(new Exception("Bug en ShowTargetsTutorial en el gaemobject "
                    + gameObject.name + " al comparar el personaje: " + m_oEntityPrefab.name));
            }
        }
        else if (m_eTargets == eTutorialTargets.Skill)
        {
            // Buttons with no skill or a destroyed one are skipped before names are compared; only
            // the first match gets a mark.
            ActionUI oSkillTarget = SceneSingleton<CombatUI>.Instance.m_aoActionUI.Where(target => !Utils.isNullOrDestroyed(target.m_oSkill)
                && GameUtils.getSkillName(target.m_oSkill) == GameUtils.getSkillName(m_oSkill)).FirstOrDefault();
            if (oSkillTarget != null)
            {
                setTutorialTarget(oSkillTarget.transform.position);
            }
            else
            {
                Debug.LogException(new Exception("Bug en ShowTargetsTutorial en el gaemobject "
                    + gameObject.name + " al comparar: " + m_oSkill.name));
            }
        }
        else if(m_eTargets == eTutorialTargets.WoodButton)
        {
            setTutorialTarget(SceneSingleton<CombatUI>.Instance.m_oAddWoodButton.transform.position);
        }
        else if (m_eTargets == eTutorialTargets.Transform)
        {
            // Only this case converts a world position through getPositionInCamera; the UI cases
            // use the element's transform position directly.
            setTutorialTarget(GameUtils.getPositionInCamera(m_oTransform.transform.position, true));
        }
        else if (m_eTargets == eTutorialTargets.CampfireRiskBar)
        {
            setTutorialTarget(SceneSingleton<CombatUI>.Instance.m_oRisk.transform.position);
        }
        else if (m_eTargets == eTutorialTargets.MoveAction)
        {
            setTutorialTarget(SceneSingleton<CombatUI>.Instance.m_oMoveActionUI.transform.position);
        }
        else if (m_eTargets == eTutorialTargets.CampfireAPs)
        {
            // Places one mark per active pip in both point lists. For example, 3 active action
            // points and 1 active generic point yield 4 marks.
            foreach (ActionPointUI oChild in SceneSingleton<CombatUI>.Instance.m_aoPoints)
            {
                if (oChild.gameObject.activeInHierarchy)
                {
                    setTutorialTarget(oChild.transform.position);
                }
            }
            foreach (ActionPointUI oChild in SceneSingleton<CombatUI>.Instance.m_aoGenericPoints)
            {
                if (oChild.gameObject.activeInHierarchy)
                {
                    setTutorialTarget(oChild.transform.position);
                }
            }
        }
        // Rotation applies to every mark in the list, including any left from an earlier play that
        // was not cleaned. The x and y local euler angles are kept.
        foreach(GameObject oTarget in m_aoTutorialTargetsList)
        {
            if (oTarget != null)
            {
                Transform oTransform = oTarget.transform;
                Vector3 oLocalRotation = oTransform.localEulerAngles;

                oTransform.localEulerAngles = new Vector3(oLocalRotation.x,
                    oLocalRotation.y,
                    m_fRotationZ);
            }
        }
    }

    private void setTutorialTarget(GameEntity _oEntity)
    {
        // Entity marks sit at the entity's UI position raised by its UI height along world up.
        setTutorialTarget(_oEntity.getUIPosition(true) + Vector3.up * _oEntity.getUIHeight());
    }

    private void setTutorialTarget(Vector3 _vPos)
    {
        m_aoTutorialTargetsList.Add(Instantiate(TutorialManager.Instance.m_oTutorialTarget,
            _vPos, Quaternion.identity, TutorialManager.Instance.m_oTutorialPopupsContainer));
        // The offset is added after instantiating at the world position, so it acts in the
        // container's local units.
        m_aoTutorialTargetsList[m_aoTutorialTargetsList.Count - 1].transform.localPosition += m_vOffset.toVector3xy();
    }

    public void cleanTargets()
    {
        foreach (GameObject oTarget in m_aoTutorialTargetsList)
        {
            Destroy(oTarget);
        }
        m_aoTutorialTargetsList.Clear();
    }
}
