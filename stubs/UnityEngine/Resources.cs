// Part of the stand-in for the Unity engine: resource loading (no assets ship
// here, only the built-in primitive meshes), plus fonts, colliders and the
// scene's ambient light settings.
namespace UnityEngine
{
    public static class Resources
    {
        // No assets are shipped: the scripts fall back to their own procedural art.
        public static T Load<T>(string path) where T : Object
        {
            return null;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            return new T[0];
        }

        // Meshes of the built-in primitives, by file name ("Cube.fbx" -> "Cube").
        public static T GetBuiltinResource<T>(string path) where T : Object
        {
            if (typeof(T) != typeof(Mesh) || path == null) return null;
            Mesh m = BuiltinMesh(System.IO.Path.GetFileNameWithoutExtension(path));
            return m as T;
        }

        // The primitive's unit bounds: Cube and Sphere ±0.5, Cylinder and Capsule 2 tall, Quad flat.
        static Mesh BuiltinMesh(string name)
        {
            float hy = name == "Cylinder" || name == "Capsule" ? 1f : 0.5f, hz = name == "Quad" ? 0f : 0.5f;
            if (name != "Cube" && name != "Sphere" && name != "Quad" && hy == 0.5f) return null;
            var v = new Vector3[8];
            for (int i = 0; i < 8; i++)
                v[i] = new Vector3((i & 1) != 0 ? 0.5f : -0.5f, (i & 2) != 0 ? hy : -hy, (i & 4) != 0 ? hz : -hz);
            var m = new Mesh { vertices = v, triangles = new[] { 0, 2, 3, 0, 3, 1, 4, 5, 7, 4, 7, 6 } };
            m.name = name;
            return m;
        }
    }

    public class Font : Object
    {
    }

    public class Collider : Component
    {
    }

    public class RenderSettings : Object
    {
        public static Rendering.AmbientMode ambientMode { get; set; } = Rendering.AmbientMode.Skybox;
        public static Color ambientSkyColor { get; set; } = new Color(0.212f, 0.227f, 0.259f, 1f);
        public static Color ambientEquatorColor { get; set; } = new Color(0.114f, 0.125f, 0.133f, 1f);
        public static Color ambientGroundColor { get; set; } = new Color(0.047f, 0.043f, 0.035f, 1f);
    }
}
