using UnityEngine;
using UnityEngine.UI;

public class ArmorUI : MonoBehaviour
{
    [SerializeField] private GameObject m_oIconArmorNormal; //icon for if the armor is visible on the character
    [SerializeField] private GameObject m_oIconArmorShredded;   //icon for if the armor is shredded
    /// <summary>
    /// Stays null until the first unshredded activation with an Image present.
    /// </summary>
    private float? m_fNormalAlpha;  //original alpha of the normal armor icon
    
    //function for activating UI stuff
    public void activateArmorUIGameobject(bool _bActivate, bool _bShred, bool _bTransparent)
    {
        //get whether to activate the gameobject of the UI on if the character is wearing armor or not
        StateChangeCollapse.GameObjectStateContextUtils.setActiveDelayed(this.gameObject, _bActivate);
        // On deactivation only the parent is hidden; the icon states are left as they were.
        if (_bActivate)
        {
            //activate the armor icon corresponding to if it is shredded
            if (_bShred)
            {
                StateChangeCollapse.GameObjectStateContextUtils.setActiveDelayed(m_oIconArmorNormal, false);
                StateChangeCollapse.GameObjectStateContextUtils.setActiveDelayed(m_oIconArmorShredded, true);
            }
            else
            {
                StateChangeCollapse.GameObjectStateContextUtils.setActiveDelayed(m_oIconArmorNormal, true);
                StateChangeCollapse.GameObjectStateContextUtils.setActiveDelayed(m_oIconArmorShredded, false);
                // An icon without an Image is only toggled, with no alpha change.
                if (m_oIconArmorNormal.GetComponent<Image>())
                {
                    // Captured only once, before this method first lowers the alpha, so later
                    // calls restore the original value instead of 0.1.
                    if (m_fNormalAlpha == null)
                    {
                        m_fNormalAlpha = m_oIconArmorNormal.GetComponent<Image>().color.a;
                    }
                    //set the alpha to be more transparant, or back to the original
                    m_oIconArmorNormal.GetComponent<Image>().setAlpha(_bTransparent ? 0.1f : m_fNormalAlpha.Value);
                }
            }
        }
    }
}
