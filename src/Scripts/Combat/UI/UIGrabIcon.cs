/*
 * Swaps an icon between two exclusive looks, a default object and a broken object. Each setter
 * turns one on and the other off through StateChangeCollapse's setActiveDelayed helper. Both
 * objects are also exposed read-only.
 */
using UnityEngine;

public class UIGrabIcon : MonoBehaviour
{
    [SerializeField] GameObject m_oDefaultState;
    [SerializeField] GameObject m_oBrokenState;
    public void SetDefaultState()
    {
        StateChangeCollapse.GameObjectStateContextUtils.setActiveDelayed(m_oDefaultState, true);
        StateChangeCollapse.GameObjectStateContextUtils.setActiveDelayed(m_oBrokenState, false);
    }
    public void SetBrokenState()
    {
        StateChangeCollapse.GameObjectStateContextUtils.setActiveDelayed(m_oDefaultState, false);
        StateChangeCollapse.GameObjectStateContextUtils.setActiveDelayed(m_oBrokenState, true);
    }

    public GameObject DefaultState => m_oDefaultState;

    public GameObject BrokenState => m_oBrokenState;
}
