/*
 * Extends PopUpInfo with two public string fields for title and description.
 */
using UnityEngine;
public class CustomPopupInfo : PopUpInfo {
    public string m_oKeyTitle;
    public string m_oKeyDescription;
}
