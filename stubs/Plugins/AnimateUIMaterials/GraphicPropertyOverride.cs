// Stand-in for Plugins.Animate_UI_Materials (Animate UI Materials): per-graphic material property overrides, state only.
using UnityEngine;

namespace Plugins.Animate_UI_Materials
{
    public abstract class GraphicPropertyOverride : MonoBehaviour
    {
        [SerializeField] private string m_sPropertyName;
    }

    public abstract class GraphicPropertyOverride<T> : GraphicPropertyOverride
    {
        [SerializeField] private T m_oPropertyValue;

        public T PropertyValue
        {
            get { return m_oPropertyValue; }
            set { m_oPropertyValue = value; }
        }
    }

    public class GraphicPropertyOverrideFloat : GraphicPropertyOverride<float> { }
}
