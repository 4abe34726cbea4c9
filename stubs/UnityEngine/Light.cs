// Part of the stand-in for the Unity engine: lights. They light nothing; they
// keep their settings and give them back.
namespace UnityEngine
{
    public enum LightType
    {
        Spot = 0,
        Directional = 1,
        Point = 2,
    }

    public enum LightShadows
    {
        None = 0,
        Hard = 1,
        Soft = 2,
    }

    public class Light : Behaviour
    {
        public Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
        public int cullingMask { get; set; } = -1;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public float shadowStrength { get; set; } = 1f;
        public LightShadows shadows { get; set; } = LightShadows.None;
        public LightType type { get; set; } = LightType.Point;
    }
}
