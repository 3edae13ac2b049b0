/*
 * Stores the Inspector-set RectTransform and CanvasScaler of the map screen's node selection
 * marker.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Rift.MapScreenTool.MainMenu.EditNode
{
    public class MapScreenNodeSelectionMarker : MonoBehaviour
    {
        [SerializeField]
        private RectTransform m_oRectTransform = null;
        [SerializeField]
        private CanvasScaler m_oCanvasScaler = null;
    }
}
