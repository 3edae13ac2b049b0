// Stand-in for UnityEngine.EventSystems (EventSystem, event data, RaycastResult): selection state; UI raycasts report the objects the host says are under the pointer (standInHits), else nothing.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
        public bool used { get; private set; }
        public GameObject selectedObject { get; set; }

        public BaseEventData(EventSystem _oEventSystem)
        {
            selectedObject = _oEventSystem != null ? _oEventSystem.currentSelectedGameObject : null;
        }

        public void Use() { used = true; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
        public float distance;
        public int index;
        public int depth;
        public int sortingOrder;
        public Vector3 worldPosition;
        public Vector2 screenPosition;
        public bool isValid => gameObject != null;

        public void Clear() { this = default(RaycastResult); }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left, Right, Middle }

        public Vector2 position;
        public Vector2 delta;
        public Vector2 pressPosition;
        public int pointerId = -1;
        public int clickCount;
        public InputButton button;
        public GameObject pointerEnter;
        public GameObject pointerPress;
        public GameObject pointerDrag;
        public RaycastResult pointerCurrentRaycast;
        public RaycastResult pointerPressRaycast;
        public bool dragging;

        public PointerEventData(EventSystem _oEventSystem) : base(_oEventSystem) { }
    }

    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> ms_aoSystems = new List<EventSystem>();
        public static List<GameObject> standInHits = new List<GameObject>();
        private GameObject m_oSelected;
        public GameObject firstSelectedGameObject;
        public bool sendNavigationEvents = true;
        public int pixelDragThreshold = 10;

        public static EventSystem current
        {
            get
            {
                ms_aoSystems.RemoveAll(l_o => l_o == null);
                return ms_aoSystems.Count > 0 ? ms_aoSystems[ms_aoSystems.Count - 1] : null;
            }
            set
            {
                ms_aoSystems.Remove(value);
                if (value != null) ms_aoSystems.Add(value);
            }
        }

        public GameObject currentSelectedGameObject => m_oSelected;
        public bool alreadySelecting { get; private set; }

        protected virtual void OnEnable()
        {
            current = this;
            if (m_oSelected == null && firstSelectedGameObject != null) SetSelectedGameObject(firstSelectedGameObject);
        }

        protected virtual void OnDisable() { ms_aoSystems.Remove(this); }

        public void SetSelectedGameObject(GameObject _oSelected, BaseEventData _oData = null)
        {
            if (alreadySelecting || _oSelected == m_oSelected) return;
            alreadySelecting = true;
            GameObject l_oPrevious = m_oSelected;
            m_oSelected = _oSelected;
            if (l_oPrevious != null)
            {
                foreach (UI.Selectable l_oSelectable in l_oPrevious.GetComponents<UI.Selectable>()) l_oSelectable.OnDeselect(_oData);
            }
            if (_oSelected != null)
            {
                foreach (UI.Selectable l_oSelectable in _oSelected.GetComponents<UI.Selectable>()) l_oSelectable.OnSelect(_oData);
            }
            alreadySelecting = false;
        }

        private static List<GameObject> hits()
        {
            return standInHits.FindAll(l_o => l_o != null && l_o.activeInHierarchy);
        }

        public bool IsPointerOverGameObject() { return hits().Count > 0; }
        public bool IsPointerOverGameObject(int _iPointerId) { return hits().Count > 0; }

        public void RaycastAll(PointerEventData _oData, List<RaycastResult> _aoResults)
        {
            _aoResults.Clear();
            List<GameObject> l_aoHits = hits();
            for (int i = 0; i < l_aoHits.Count; i++)
            {
                _aoResults.Add(new RaycastResult { gameObject = l_aoHits[i], index = i, depth = l_aoHits.Count - i, screenPosition = _oData != null ? _oData.position : Vector2.zero, worldPosition = l_aoHits[i].transform.position });
            }
        }
    }
}
