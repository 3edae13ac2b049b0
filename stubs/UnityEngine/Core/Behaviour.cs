// Stand-in for UnityEngine.Behaviour: a component that can be enabled or disabled (fires OnEnable / OnDisable).
namespace UnityEngine
{
    public class Behaviour : Component
    {
        internal bool m_bEnabled = true;
        internal bool m_bAwoken;
        internal bool m_bStarted;
        internal bool m_bOnEnableCalled;

        public bool enabled
        {
            get { return m_bEnabled; }
            // A destroyed component stores the value silently here, where Unity throws
            // MissingReferenceException.
            set
            {
                if (m_bEnabled == value)
                {
                    return;
                }
                m_bEnabled = value;
                if (!m_bDestroyed && m_oGameObject != null && m_oGameObject.activeInHierarchy)
                {
                    EngineLoop.behaviourEnabledChanged(this, value);
                }
            }
        }

        public bool isActiveAndEnabled => m_bEnabled && !m_bDestroyed && m_oGameObject != null && m_oGameObject.activeInHierarchy;
    }
}
