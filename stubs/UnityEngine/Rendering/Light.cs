// Stand-in for UnityEngine.Light and RenderSettings: lighting values kept as state.
namespace UnityEngine
{
    public enum LightType { Spot = 0, Directional = 1, Point = 2, Rectangle = 3, Disc = 4 }
    public enum LightShadows { None, Hard, Soft }

    public class Light : Behaviour
    {
        public LightType type = LightType.Point;
        public Color color = Color.white;
        public float intensity = 1f;
        public float range = 10f;
        public float spotAngle = 30f;
        public LightShadows shadows;
        public float shadowStrength = 1f;
        public int cullingMask = -1;
    }

    public static class RenderSettings
    {
        public static Color ambientLight = new Color(0.2f, 0.2f, 0.2f, 1f);
        public static Color ambientSkyColor = new Color(0.2f, 0.2f, 0.2f, 1f);
        public static Color ambientEquatorColor = new Color(0.114f, 0.125f, 0.133f, 1f);
        public static Color ambientGroundColor = new Color(0.047f, 0.043f, 0.035f, 1f);
        public static float ambientIntensity = 1f;
        public static bool fog;
        public static Color fogColor = Color.gray;
        public static Material skybox;
    }
}
