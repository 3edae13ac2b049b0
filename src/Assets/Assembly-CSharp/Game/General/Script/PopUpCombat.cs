/*
 * Holds references to an action info popup and a popup father, with no behaviour of its own.
 */
using UnityEngine;

public class PopUpCombat : MonoBehaviour
{
    public ActionInfoPopUpUI m_oActionInfo;
    public PopUpFather m_oFatherPopup;
}
