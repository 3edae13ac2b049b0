/*
 * Exposes the CursorTarget of a tutorial popup prefab, read when building the tutorial click
 * checker.
 */
using UnityEngine;

public class TutorialPopupCursorTarget : MonoBehaviour
{
    public CursorTarget m_oCursorTarget;
}
