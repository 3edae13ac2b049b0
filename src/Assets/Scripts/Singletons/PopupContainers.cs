/*
 * Manages two popup placements, right and left. Each placement is a root with a main container and
 * an extra container, and only the current root is kept active. Awake builds any missing root or
 * container as a RectTransform child, so later calls can rely on them. reset empties both
 * placements and returns to the right. checkBounds moves the content to the left when the right
 * placement runs past the screen margin, then shifts the current root to fit inside the margins.
 */
using System;
using TMPro;
using UnityEngine;

public class PopupContainers : MonoBehaviour
{
    [Serializable]
    public class PopUpContainer
    {
        public RectTransform m_oRoot;
        public Transform m_oContainer;
        public Transform m_oContainerExtra;
    }

    public PopUpContainer m_oPopUpRight = new PopUpContainer();
    public PopUpContainer m_oPopUpLeft = new PopUpContainer();
    public float m_fForcedTextWidth = 300f;
    public Vector2 m_vScreenMargin = Vector2.zero;
    [NonSerialized]
    public PopUpContainer m_oPopUpCurrent;

    private void Awake()
    {
        // The fields are passed by ref so that a null serialized entry is replaced by a new one.
        buildMissing(ref m_oPopUpRight, "popUpRight");
        buildMissing(ref m_oPopUpLeft, "popUpLeft");
        // m_oPopUpCurrent is not serialized, so it is normally null here and the right placement
        // becomes current.
        if (m_oPopUpCurrent == null)
            setCurrent(m_oPopUpRight);
    }

    private void buildMissing(ref PopUpContainer _oPopUp, string _sName)
    {
        if (_oPopUp == null)
            _oPopUp = new PopUpContainer();
        if (_oPopUp.m_oRoot == null)
        {
            _oPopUp.m_oRoot = new GameObject(_sName).AddComponent<RectTransform>();
            // Passing false keeps the new root's local values, so it is not repositioned to keep
            // its world placement.
            _oPopUp.m_oRoot.SetParent(transform, false);
        }
        if (_oPopUp.m_oContainer == null)
            _oPopUp.m_oContainer = makeChild(_oPopUp.m_oRoot, "container");
        if (_oPopUp.m_oContainerExtra == null)
            _oPopUp.m_oContainerExtra = makeChild(_oPopUp.m_oRoot, "containerExtra");
    }

    private static Transform makeChild(Transform _oParent, string _sName)
    {
        Transform l_oChild = new GameObject(_sName).AddComponent<RectTransform>();
        l_oChild.SetParent(_oParent, false);
        return l_oChild;
    }

    public void reset()
    {
        clear(m_oPopUpRight);
        clear(m_oPopUpLeft);
        setCurrent(m_oPopUpRight);
    }

    private static void clear(PopUpContainer _oPopUp)
    {
        if (_oPopUp == null)
            return;
        // Only the children of each container are destroyed; the containers themselves stay for
        // reuse.
        foreach (Transform l_oContainer in new[] { _oPopUp.m_oContainer, _oPopUp.m_oContainerExtra })
        {
            if (l_oContainer != null)
                Utils.destroyChildren(l_oContainer);
        }
    }

    private void setCurrent(PopUpContainer _oPopUp)
    {
        m_oPopUpCurrent = _oPopUp;
        if (m_oPopUpRight?.m_oRoot != null) m_oPopUpRight.m_oRoot.gameObject.SetActive(_oPopUp == m_oPopUpRight);
        if (m_oPopUpLeft?.m_oRoot != null) m_oPopUpLeft.m_oRoot.gameObject.SetActive(_oPopUp == m_oPopUpLeft);
    }

    private static Rect getScreenRect(RectTransform _oRect)
    {
        // The root's world position and lossy-scaled size are treated as screen pixels. Example: a
        // size of 200×100 at scale 1, pivot (0.5, 0.5) and position (500, 300) gives a rect from
        // (400, 250) to (600, 350).
        Vector2 l_vSize = Vector2.Scale(_oRect.rect.size, _oRect.lossyScale.xy());
        Vector2 l_vMin = _oRect.position.xy() - Vector2.Scale(l_vSize, _oRect.pivot);
        return new Rect(l_vMin, l_vSize);
    }

    public void checkBounds()
    {
        if (m_oPopUpCurrent == null || m_oPopUpCurrent.m_oRoot == null)
            return;
        Rect l_oRect = getScreenRect(m_oPopUpCurrent.m_oRoot);
        // The flip goes only from right to left, and only if the left root exists; nothing here
        // flips back.
        if (m_oPopUpCurrent == m_oPopUpRight && l_oRect.xMax > Screen.width - m_vScreenMargin.x && m_oPopUpLeft?.m_oRoot != null)
        {
            move(m_oPopUpRight.m_oContainer, m_oPopUpLeft.m_oContainer);
            move(m_oPopUpRight.m_oContainerExtra, m_oPopUpLeft.m_oContainerExtra);
            setCurrent(m_oPopUpLeft);
            // The rect is measured again because the left root sits elsewhere.
            l_oRect = getScreenRect(m_oPopUpCurrent.m_oRoot);
        }
        Vector2 l_vShift = Vector2.zero;
        // Example: with a screen width of 1920, a margin of 20 and an xMax of 1950, the shift is
        // −50. If that pushes xMin below 20, the left-edge rule below overrides it, so the left
        // edge wins for a popup wider than the space.
        if (l_oRect.xMax > Screen.width - m_vScreenMargin.x) l_vShift.x = Screen.width - m_vScreenMargin.x - l_oRect.xMax;
        if (l_oRect.xMin + l_vShift.x < m_vScreenMargin.x) l_vShift.x = m_vScreenMargin.x - l_oRect.xMin;
        if (l_oRect.yMax > Screen.height - m_vScreenMargin.y) l_vShift.y = Screen.height - m_vScreenMargin.y - l_oRect.yMax;
        if (l_oRect.yMin + l_vShift.y < m_vScreenMargin.y) l_vShift.y = m_vScreenMargin.y - l_oRect.yMin;
        m_oPopUpCurrent.m_oRoot.position += new Vector3(l_vShift.x, l_vShift.y, 0f);
    }

    private static void move(Transform _oFrom, Transform _oTo)
    {
        if (_oFrom == null || _oTo == null)
            return;
        // Reparenting removes the child from the source, so taking child 0 repeatedly empties it
        // while keeping the order.
        while (_oFrom.childCount > 0)
            _oFrom.GetChild(0).SetParent(_oTo, false);
    }

    public void setTextsForcedWidth()
    {
        if (m_oPopUpCurrent == null)
            return;
        foreach (Transform l_oContainer in new[] { m_oPopUpCurrent.m_oContainer, m_oPopUpCurrent.m_oContainerExtra })
        {
            if (l_oContainer == null)
                continue;
            foreach (TMP_Text l_oText in l_oContainer.GetComponentsInChildren<TMP_Text>(true))
            {
                RectTransform l_oRect = l_oText.GetComponent<RectTransform>();
                if (l_oRect != null)
                    l_oRect.sizeDelta = new Vector2(m_fForcedTextWidth, l_oRect.sizeDelta.y);
            }
        }
    }
}
