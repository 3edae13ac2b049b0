// Stand-in for Plugins.Animate_UI_Materials (Animate UI Materials): per-graphic material property overrides, state only.
using UnityEngine;

namespace Plugins.Animate_UI_Materials
{
    public abstract class GraphicPropertyOverride<T> : MonoBehaviour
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
