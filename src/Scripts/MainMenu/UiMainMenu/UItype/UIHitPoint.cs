/*
 * Skill preview adding hit-point, text and transform references, with the reset inherited
 * unchanged.
 */
using UnityEngine;
using TMPro;

public class UIHitPoint : UISkillPreview {

    public Transform m_oHitPoint;
    public TMP_Text m_oText;
    public Transform m_oT;
}
