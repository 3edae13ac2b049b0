/*
 * Hides its GameObject on the exit_run event, listening from OnEnable until OnDisable so only an
 * enabled popup responds.
 */
using UnityEngine;

public class PickPopup : MonoBehaviour
{
    public RectTransform[] m_aoPick3Items;
    public CursorTarget m_oRerollCursor;

    private void OnEnable()
    {
        Singleton<EventManager>.Instance.StartListening("exit_run", disablePopUp);
    }
    private void OnDisable()
    {
        // Skips unsubscribing if the EventManager singleton no longer exists.
        if (Singleton<EventManager>.isNull())
            return;
        
        Singleton<EventManager>.Instance.StopListening("exit_run", disablePopUp);
    }

    private void disablePopUp()
    {
        GameUtils.setActive(gameObject, false, true, false);
    }
}
