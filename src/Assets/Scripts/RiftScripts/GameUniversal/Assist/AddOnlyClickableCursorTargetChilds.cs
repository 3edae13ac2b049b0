/*
 * While enabled, registers its listed cursor targets with the CursorManager under this object's
 * instance ID as the only targets available, and unregisters them on disable. The public enable
 * and disable methods do the same on demand.
 */
using System.Collections.Generic;
using UnityEngine;

public class AddOnlyClickableCursorTargetChilds : MonoBehaviour
{
    [SerializeField]
    private List<CursorTarget> m_aoCursorTargetChilds = new List<CursorTarget>();

    private void OnEnable()
    {
        SceneSingleton<CursorManager>.Instance.addOnlyTargetAvailable(gameObject.GetInstanceID(), m_aoCursorTargetChilds);
    }

    private void OnDisable()
    {
        // The list is emptied on disable, so targets must be added again before the next enable or
        // an empty list is registered.
        m_aoCursorTargetChilds.Clear();
        // Skips unregistering when CursorManager.isNull() reports no manager.
        if (CursorManager.isNull())
        {
            return;
        }
        SceneSingleton<CursorManager>.Instance.removeOnlyTargetAvailable(gameObject.GetInstanceID());
    }

    public void disable()
    {
        SceneSingleton<CursorManager>.Instance.removeOnlyTargetAvailable(gameObject.GetInstanceID());
    }

    public void enable()
    {
        SceneSingleton<CursorManager>.Instance.addOnlyTargetAvailable(gameObject.GetInstanceID(), m_aoCursorTargetChilds);
    }

    public void addCursorTarget(CursorTarget _oCursorTarget)
    {
        // Adding a target already in the list does nothing.
        m_aoCursorTargetChilds.addIfNotContains(_oCursorTarget);
    }

    public void removeCursorTarget(CursorTarget _oCursorTarget)
    {
        m_aoCursorTargetChilds.remove(_oCursorTarget);
    }
}
