/*
 * Timed event that spawns an effect prefab at a named point when played and can push one float
 * into its visual effect graphs. The point path resolves under this object, or under the action
 * target when the path mentions actionTarget and a target is set.
 */
using System;
using UnityEngine;
using UnityEngine.VFX;

public class SetFX : TimedEvent
{
    [Serializable]
    public class FXTag
    {
        public enum eFXTag
        {
            None,
            Effect
        }

        public eFXTag m_eFXTag = eFXTag.None;
        public string m_sVariable = "";
    }

    public GameObject m_oFX;
    public string m_sSpawnPoint = "";
    public bool m_bParentToSpawnPoint = true;
    public FXTag m_oFXTag;
    public float m_fTagValue;
    [NonSerialized]
    public GameEntity m_oActionTarget;
    [NonSerialized]
    public GameObject m_oSpawnedFX;

    public Transform getSpawnPoint()
    {
        Transform l_oRoot = transform;
        string l_sPoint = m_sSpawnPoint ?? "";
        // Example: "actionTarget/hand" with a target set searches "hand" under the target. Without
        // a target, the full string is searched under this object.
        if (l_sPoint.Contains("actionTarget") && m_oActionTarget != null)
        {
            l_oRoot = m_oActionTarget.transform;
            l_sPoint = l_sPoint.Replace("actionTarget", "").Trim('/', '.', ' ');
        }
        // An empty path, or one that matches no child, returns the root.
        if (l_sPoint.Length == 0)
            return l_oRoot;
        Transform l_oChild = Utils.getChild(l_oRoot, l_sPoint);
        return l_oChild != null ? l_oChild : l_oRoot;
    }

    public override void play()
    {
        base.play();
        if (m_oFX == null)
            return;
        Transform l_oPoint = getSpawnPoint();
        m_oSpawnedFX = Instantiate(m_oFX, m_bParentToSpawnPoint ? l_oPoint : null);
        // The world position is set afterwards, so the effect lands on the point whether or not it
        // is parented.
        m_oSpawnedFX.transform.position = l_oPoint.position;
        if (m_oFXTag != null && m_oFXTag.m_eFXTag == FXTag.eFXTag.Effect)
        {
            // Inactive children are skipped, and graphs without the named float are left
            // untouched.
            foreach (VisualEffect l_oVFX in m_oSpawnedFX.GetComponentsInChildren<VisualEffect>())
            {
                if (l_oVFX.HasFloat(m_oFXTag.m_sVariable))
                    l_oVFX.SetFloat(m_oFXTag.m_sVariable, m_fTagValue);
            }
        }
    }
}
