// Stand-in for UnityEngine.Camera: projection math from its transform on the Screen (or its target texture); Render draws nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        private static readonly List<Camera> ms_aoCameras = new List<Camera>();
        public bool orthographic;
        public float orthographicSize = 5f;
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public float depth;
        public RenderTexture targetTexture;

        public Camera()
        {
            ms_aoCameras.Add(this);
        }

        public static Camera[] allCameras
        {
            get
            {
                ms_aoCameras.RemoveAll(l_o => l_o == null);
                List<Camera> l_aoResult = ms_aoCameras.FindAll(l_o => l_o.isActiveAndEnabled);
                l_aoResult.Sort((l_oA, l_oB) => l_oA.depth.CompareTo(l_oB.depth));
                return l_aoResult.ToArray();
            }
        }

        public static Camera main
        {
            get
            {
                foreach (Camera l_oCamera in allCameras)
                {
                    if (l_oCamera.CompareTag("MainCamera")) return l_oCamera;
                }
                return null;
            }
        }

        /// <summary>
        /// Counts the whole screen or target texture; Unity's pixelWidth and pixelHeight also
        /// account for the camera's viewport rect, which this stub lacks.
        /// </summary>
        public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;
        public float aspect => pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f;

        /// <summary>
        /// Draws nothing; Unity renders the camera's view into its target texture or the screen.
        /// </summary>
        public void Render() { }

        private float halfHeightAt(float _fDistance)
        {
            return orthographic ? orthographicSize : Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * _fDistance;
        }

        public Vector3 WorldToViewportPoint(Vector3 _vPosition)
        {
            Vector3 l_vLocal = Quaternion.Inverse(transform.rotation) * (_vPosition - transform.position);
            float l_fHalfHeight = halfHeightAt(l_vLocal.z);
            if (Mathf.Approximately(l_fHalfHeight, 0f)) return new Vector3(0.5f, 0.5f, l_vLocal.z);
            return new Vector3(0.5f + 0.5f * l_vLocal.x / (l_fHalfHeight * aspect), 0.5f + 0.5f * l_vLocal.y / l_fHalfHeight, l_vLocal.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 _vPosition)
        {
            float l_fHalfHeight = halfHeightAt(_vPosition.z);
            Vector3 l_vLocal = new Vector3((_vPosition.x - 0.5f) * 2f * l_fHalfHeight * aspect, (_vPosition.y - 0.5f) * 2f * l_fHalfHeight, _vPosition.z);
            return transform.position + transform.rotation * l_vLocal;
        }

        public Vector3 WorldToScreenPoint(Vector3 _vPosition) { return ViewportToScreenPoint(WorldToViewportPoint(_vPosition)); }
        public Vector3 ScreenToWorldPoint(Vector3 _vPosition) { return ViewportToWorldPoint(ScreenToViewportPoint(_vPosition)); }
        public Vector3 ViewportToScreenPoint(Vector3 _vPosition) { return new Vector3(_vPosition.x * pixelWidth, _vPosition.y * pixelHeight, _vPosition.z); }
        public Vector3 ScreenToViewportPoint(Vector3 _vPosition) { return new Vector3(_vPosition.x / pixelWidth, _vPosition.y / pixelHeight, _vPosition.z); }

        public Ray ViewportPointToRay(Vector3 _vPosition)
        {
            Vector3 l_vNear = ViewportToWorldPoint(new Vector3(_vPosition.x, _vPosition.y, nearClipPlane));
            Vector3 l_vFar = ViewportToWorldPoint(new Vector3(_vPosition.x, _vPosition.y, nearClipPlane + 1f));
            return new Ray(l_vNear, (l_vFar - l_vNear).normalized);
        }

        public Ray ScreenPointToRay(Vector3 _vPosition) { return ViewportPointToRay(ScreenToViewportPoint(_vPosition)); }
    }
}
