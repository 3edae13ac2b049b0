/*
 * Editor-creatable data asset for a field action: name, icon, stopper flag and an action point
 * cost that defaults to one.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Data", menuName = "ScriptableObjects/FieldAction", order = 1)]
public class FieldActionData : ScriptableObject
{
    public string m_sActionName;
    public Sprite m_oIcon;
    public bool m_bStopper;
    public int m_iActionPoints = 1;
}
