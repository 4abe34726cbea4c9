// Part of the stand-in for the Unity engine: resource loading (no assets ship
// here, only the built-in primitive meshes), plus fonts, colliders and the
// scene's ambient light settings.
using System.Collections.Generic;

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

        static Mesh BuiltinMesh(string name)
        {
            switch (name)
            {
                case "Cube":
                case "Sphere":
                    return Box(name, 0.5f, 0.5f);
                case "Cylinder":
                case "Capsule":
                    return Box(name, 0.5f, 1f);
                case "Quad":
                    return Quad();
                default:
                    return null;
            }
        }

        // The 8 corners of the box ±hx on x and z, ±hy on y, and 12 triangles
        // wound clockwise seen from outside (so their normals point out).
        static Mesh Box(string name, float hx, float hy)
        {
            var v = new Vector3[8];
            for (int i = 0; i < 8; i++)
                v[i] = new Vector3((i & 1) != 0 ? hx : -hx, (i & 2) != 0 ? hy : -hy, (i & 4) != 0 ? hx : -hx);

            // Each face as four corner indices going round it.
            int[][] faces =
            {
                new[] { 0, 2, 3, 1 }, // -z
                new[] { 4, 5, 7, 6 }, // +z
                new[] { 0, 4, 6, 2 }, // -x
                new[] { 1, 3, 7, 5 }, // +x
                new[] { 0, 1, 5, 4 }, // -y
                new[] { 2, 6, 7, 3 }, // +y
            };
            var tris = new List<int>();
            foreach (int[] f in faces)
            {
                AddOutward(tris, v, f[0], f[1], f[2]);
                AddOutward(tris, v, f[0], f[2], f[3]);
            }

            var m = new Mesh();
            m.name = name;
            m.vertices = v;
            m.triangles = tris.ToArray();
            m.RecalculateNormals();
            m.RecalculateBounds();
            return m;
        }

        // Adds a,b,c in the order whose (b-a) x (c-a) points away from the centre.
        static void AddOutward(List<int> tris, Vector3[] v, int a, int b, int c)
        {
            Vector3 e1 = v[b] - v[a], e2 = v[c] - v[a];
            Vector3 n = new Vector3(e1.y * e2.z - e1.z * e2.y, e1.z * e2.x - e1.x * e2.z, e1.x * e2.y - e1.y * e2.x);
            Vector3 mid = (v[a] + v[b] + v[c]) / 3f;
            bool outward = n.x * mid.x + n.y * mid.y + n.z * mid.z > 0f;
            tris.Add(a);
            tris.Add(outward ? b : c);
            tris.Add(outward ? c : b);
        }

        // ±0.5 on x and y in the z = 0 plane, facing -z.
        static Mesh Quad()
        {
            var m = new Mesh();
            m.name = "Quad";
            m.vertices = new[]
            {
                new Vector3(-0.5f, -0.5f, 0f), new Vector3(0.5f, -0.5f, 0f),
                new Vector3(-0.5f, 0.5f, 0f), new Vector3(0.5f, 0.5f, 0f),
            };
            m.uv = new[] { new Vector2(0f, 0f), new Vector2(1f, 0f), new Vector2(0f, 1f), new Vector2(1f, 1f) };
            m.triangles = new[] { 0, 3, 1, 3, 0, 2 };
            m.RecalculateNormals();
            m.RecalculateBounds();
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
