/*
 * Places a dialogue pop-up at one of nine anchor transforms plus an offset. setDialogue stores the
 * chosen slot and offset and moves the pop-up at once. getPosition and getTransform later reread
 * that stored state, so they reflect the last setDialogue call. Before any call, they use TOPLEFT
 * with a zero offset.
 */
using UnityEngine;

public class DialoguePositioner : MonoBehaviour
{
    /// <summary>
    /// Needs at least nine transforms in enum order: the top row left to right, then the middle
    /// row, then the bottom row.
    /// </summary>
    public Transform[] m_aoPositions;
    public Transform m_oDialoguePopup;

    [HideInInspector] private Vector3 m_vOffset;
    [HideInInspector] private eDialoguePosition m_eDialoguePosition;


    public void setDialogue(Vector3 _vOffset, eDialoguePosition _eDialoguePosition)
    {
        m_vOffset = _vOffset;
        m_eDialoguePosition = _eDialoguePosition;
        m_oDialoguePopup.transform.position = getPosition();
    }

    public Transform getTransform()
    {
        return getTransform(m_eDialoguePosition);
    }

    /// <summary>
    /// Maps each slot to its array index in declaration order. NONE and any other value yield null,
    /// and getPosition reads .position from that result, so it needs a real slot.
    /// </summary>
    private Transform getTransform(eDialoguePosition _ePos)
    {
        switch (_ePos)
        {
            case eDialoguePosition.TOPLEFT:
                return m_aoPositions[0];
            case eDialoguePosition.TOP:
                return m_aoPositions[1];
            case eDialoguePosition.TOPRIGHT:
                return m_aoPositions[2];
            case eDialoguePosition.MIDLEFT:
                return m_aoPositions[3];
            case eDialoguePosition.MID:
                return m_aoPositions[4];
            case eDialoguePosition.MIDRIGHT:
                return m_aoPositions[5];
            case eDialoguePosition.BOTLEFT:
                return m_aoPositions[6];
            case eDialoguePosition.BOT:
                return m_aoPositions[7];
            case eDialoguePosition.BOTRIGHT:
                return m_aoPositions[8];
            default:
                return null;
        }
    }
    public Vector3 getPosition()
    {
        return getPosition(m_eDialoguePosition, m_vOffset);
    }

    /// <summary>
    /// Example: slot MID with offset (0, 1, 0) returns m_aoPositions[4].position raised by one unit
    /// on y.
    /// </summary>
    private Vector3 getPosition(eDialoguePosition _ePos, Vector3 vOffset)
    {
        return getTransform(_ePos).position + vOffset;
    }

    public enum eDialoguePosition
    {
        TOPLEFT,
        TOP,
        TOPRIGHT,
        MIDLEFT,
        MID,
        MIDRIGHT,
        BOTLEFT,
        BOT,
        BOTRIGHT,
        NONE
    }

}
