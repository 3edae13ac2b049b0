using UnityEngine;
using UnityEngine.UI;
using TMPro;

/** Visual reward selectable element.
 */
public class LootPopVisual : MonoBehaviour
{
    #region Inspector Serialized Fields

    /// <summary>
    /// Reward image.
    /// </summary>
    [SerializeField]
    private Image m_oImage;

    /// <summary>
    /// Reward quantity text.
    /// </summary>
    [SerializeField]
    private TextMeshProUGUI m_oQuantityText;

    [SerializeField]
    private GameObject m_oOnAppear; 

    #endregion

    private void OnEnable()
    {
        HOCUtils.playHOCEvents(this.m_oOnAppear, false);
    }

    /// <summary>
    /// Initializes the element with the given sprite and quantity text.
    /// </summary>
    public void init(Sprite _oSprite, int _iAmount)
    {
        if (_oSprite != null)
            this.m_oImage.sprite = _oSprite;
        this.m_oQuantityText.text = _iAmount.ToString();
    }
}
