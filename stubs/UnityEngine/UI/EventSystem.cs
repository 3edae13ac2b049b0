// Stand-in for UnityEngine.EventSystems (EventSystem, event data, RaycastResult): selection state; UI raycasts report the objects the host says are under the pointer (standInHits), else nothing.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
        public BaseEventData(EventSystem _oEventSystem) { }
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
    }

    public class PointerEventData : BaseEventData
    {
        public Vector2 position;

        public PointerEventData(EventSystem _oEventSystem) : base(_oEventSystem) { }
    }

    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> ms_aoSystems = new List<EventSystem>();
        public static List<GameObject> standInHits = new List<GameObject>();
        private GameObject m_oSelected;
        private bool m_bSelecting;

        public static EventSystem current
        {
            get
            {
                // The most recently enabled system is current here, whereas Unity keeps the first
                // enabled one and only logs an error when assigned an unregistered system.
                ms_aoSystems.RemoveAll(l_o => l_o == null);
                return ms_aoSystems.Count > 0 ? ms_aoSystems[ms_aoSystems.Count - 1] : null;
            }
            set
            {
                ms_aoSystems.Remove(value);
                if (value != null) ms_aoSystems.Add(value);
            }
        }

        protected virtual void OnEnable() { current = this; }

        protected virtual void OnDisable() { ms_aoSystems.Remove(this); }

        public void SetSelectedGameObject(GameObject _oSelected, BaseEventData _oData = null)
        {
            if (m_bSelecting || _oSelected == m_oSelected) return;
            m_bSelecting = true;
            GameObject l_oPrevious = m_oSelected;
            m_oSelected = _oSelected;
            if (l_oPrevious != null)
            {
                // Only Selectable components get these calls, not every select or deselect handler
                // as in Unity.
                foreach (UI.Selectable l_oSelectable in l_oPrevious.GetComponents<UI.Selectable>()) l_oSelectable.OnDeselect(_oData);
            }
            if (_oSelected != null)
            {
                foreach (UI.Selectable l_oSelectable in _oSelected.GetComponents<UI.Selectable>()) l_oSelectable.OnSelect(_oData);
            }
            m_bSelecting = false;
        }

        private static List<GameObject> hits()
        {
            return standInHits.FindAll(l_o => l_o != null && l_o.activeInHierarchy);
        }

        public void RaycastAll(PointerEventData _oData, List<RaycastResult> _aoResults)
        {
            _aoResults.Clear();
            List<GameObject> l_aoHits = hits();
            for (int i = 0; i < l_aoHits.Count; i++)
            {
                _aoResults.Add(new RaycastResult { gameObject = l_aoHits[i] });
            }
        }
    }
}
