// Stand-in for UnityEngine.Canvas and UnityEngine.UI.CanvasScaler: render settings kept as state.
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
        public Vector2 referenceResolution = new Vector2(800f, 600f);
    }
}
