// Stand-in for UnityEngine.Canvas (render settings kept as state) and UnityEngine.UI.CanvasScaler (only named).
namespace UnityEngine
{
    public class Canvas : Behaviour
    {
        public Camera worldCamera;
        public int sortingOrder;
    }
}

namespace UnityEngine.UI
{
    public class CanvasScaler : EventSystems.UIBehaviour
    {
    }
}
