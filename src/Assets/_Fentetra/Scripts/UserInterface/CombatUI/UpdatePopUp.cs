/*
 * While active, shows the popup and, when m_sKeyI2 is set, replaces its text with that key's
 * translation. On deactivation it hides the popup again. Each update advances to the next state
 * once the accept cursor target is clicked.
 */
using UnityEngine;
using TMPro;

public class UpdatePopUp : SequentialBehavior
{
    #region Variables
    [SerializeField] private GameObject m_oPopUp;
    [SerializeField] private CursorTarget m_oAcceptCursor;
    [SerializeField] private TextMeshProUGUI m_oText;
    [SerializeField] private string m_sKeyI2;
    #endregion
    
    #region Main Methods
    public override void activate()
    {
        base.activate();
        GameUtils.setActive(m_oPopUp, true, true);

        // With an empty key the popup keeps whatever text it already has.
        if(!Utils.isNullOrEmpty(m_sKeyI2))
        {
            m_oText.text = Utils.getTranslation(m_sKeyI2);
        }
    }
    
    public override void deactivate()
    {
        base.deactivate();
        GameUtils.setActive(m_oPopUp, false, true);
    }
    
    public override void update()
    {
        base.update();

        if (CursorManager.TargetClicked == m_oAcceptCursor)
        {
            toNextState();
        }
    }
    #endregion
}
