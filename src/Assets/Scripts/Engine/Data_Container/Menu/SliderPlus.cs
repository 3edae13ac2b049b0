/*
 * Exposes a Slider, either the serialized one or, if unassigned, the first one found under this
 * object (inactive ones included), which is then cached.
 */
using UnityEngine;
using UnityEngine.UI;

public class SliderPlus : MonoBehaviour
{
    [SerializeField] private Slider m_oSlider;

    public Slider slider
    {
        get
        {
            if (m_oSlider == null)
                m_oSlider = GetComponentInChildren<Slider>(true);
            return m_oSlider;
        }
    }
}
