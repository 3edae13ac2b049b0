using UnityEngine;

public class ItemVisualEmptyAndEquipment : MonoBehaviour
{
    public ItemVisual m_oItemVisual;
    public GameObject m_oItemVisualEmpty;

    public void showItem(bool _bShow)
    {
        if (m_oItemVisual != null) m_oItemVisual.gameObject.SetActive(_bShow);
        if (m_oItemVisualEmpty != null) m_oItemVisualEmpty.SetActive(!_bShow);
    }
}
