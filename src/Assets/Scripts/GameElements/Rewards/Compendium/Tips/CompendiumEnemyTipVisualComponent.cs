/*
 * Writes a description string into its text field and does nothing when that field is unassigned.
 */
using TMPro;
using UnityEngine;

public class CompendiumEnemyTipVisualComponent : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI m_oDescription;

    public void setup(string _sDescription)
    {
        if (m_oDescription != null)
            m_oDescription.text = _sDescription;
    }
}
