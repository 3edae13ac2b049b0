/*
 * Gives a dialogue option pop-up one TextMeshPro text field for its option number.
 */
using TMPro;
using UnityEngine;

public class DialogueOptionPopUp : MonoBehaviour
{
    public TextMeshProUGUI m_oNumberOption;
}
