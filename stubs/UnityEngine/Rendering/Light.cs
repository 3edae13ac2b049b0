// Stand-in for UnityEngine.Light and RenderSettings: lighting values kept as state.
namespace UnityEngine
{
    public class Light : Behaviour
    {
        public Color color = Color.white;
        public float intensity = 1f;
        public float range = 10f;
        public float shadowStrength = 1f;
    }

    public static class RenderSettings
    {
        public static Color ambientSkyColor = new Color(0.2f, 0.2f, 0.2f, 1f);
        public static Color ambientEquatorColor = new Color(0.114f, 0.125f, 0.133f, 1f);
        public static Color ambientGroundColor = new Color(0.047f, 0.043f, 0.035f, 1f);
    }
}
