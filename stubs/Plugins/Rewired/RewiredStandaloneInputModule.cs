// Stand-in for Rewired.Integration.UnityUI.RewiredStandaloneInputModule: the UI input module's action names and player settings, state only.
using UnityEngine;

namespace Rewired.Integration.UnityUI
{
    public class RewiredStandaloneInputModule : MonoBehaviour
    {
        public string horizontalAxis { get; set; } = "UIHorizontal";
        public string verticalAxis { get; set; } = "UIVertical";
        public string submitButton { get; set; } = "UISubmit";
        public string cancelButton { get; set; } = "UICancel";
        public bool useAllRewiredGamePlayers { get; set; }
        public int[] RewiredPlayerIds { get; set; } = new[] { 0 };
        public bool allowMouseInput { get; set; } = true;
    }
}
