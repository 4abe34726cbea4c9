// Part of the stand-in for the Unity engine: renderers. They draw nothing; they
// keep their materials and settings and report world-space bounds.
using System;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off = 0,
        On = 1,
        TwoSided = 2,
        ShadowsOnly = 3,
    }

    public enum BlendMode
    {
        Zero = 0,
        One = 1,
        DstColor = 2,
        SrcColor = 3,
        OneMinusDstColor = 4,
        SrcAlpha = 5,
        OneMinusSrcColor = 6,
        DstAlpha = 7,
        OneMinusDstAlpha = 8,
        SrcAlphaSaturate = 9,
        OneMinusSrcAlpha = 10,
    }

    public enum AmbientMode
    {
        Skybox = 0,
        Trilight = 1,
        Flat = 3,
        Custom = 4,
    }
}

namespace UnityEngine
{
    public enum LineAlignment
    {
        View = 0,
        TransformZ = 1,
    }

    public class Renderer : Component
    {
        Material[] mats = new Material[0];

        /// <summary>
        /// The material property below hands back this same object; in Unity it gives the renderer
        /// its own copy, so edits to it here reach every renderer sharing it.
        /// </summary>
        public Material sharedMaterial
        {
            get { return mats.Length > 0 ? mats[0] : null; }
            set { if (mats.Length == 0) mats = new Material[1]; mats[0] = value; }
        }

        public Material[] sharedMaterials { get { return (Material[])mats.Clone(); } set { mats = (Material[])value.Clone(); } }

        // The renderer's own material: here the one it draws with.
        public Material material { get { return sharedMaterial; } set { sharedMaterial = value; } }

        public bool receiveShadows { get; set; } = true;

        public Rendering.ShadowCastingMode shadowCastingMode { get; set; } = Rendering.ShadowCastingMode.On;

        // World-space axis-aligned box around the mesh on this GameObject, or
        // an empty box at the transform's position when there is no mesh.
        public Bounds bounds
        {
            get
            {
                Transform t = transform;
                MeshFilter mf = GetComponent<MeshFilter>();
                Mesh mesh = mf != null ? mf.sharedMesh : null;
                if (mesh == null)
                    return new Bounds(t.position, new Vector3(0f, 0f, 0f));

                Bounds local = mesh.bounds;
                Vector3 a = local.min, b = local.max;
                Vector3 lo = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
                Vector3 hi = new Vector3(float.MinValue, float.MinValue, float.MinValue);
                for (int i = 0; i < 8; i++)
                {
                    Vector3 corner = new Vector3((i & 1) != 0 ? b.x : a.x, (i & 2) != 0 ? b.y : a.y, (i & 4) != 0 ? b.z : a.z);
                    Vector3 w = t.TransformPoint(corner);
                    lo = new Vector3(Math.Min(lo.x, w.x), Math.Min(lo.y, w.y), Math.Min(lo.z, w.z));
                    hi = new Vector3(Math.Max(hi.x, w.x), Math.Max(hi.y, w.y), Math.Max(hi.z, w.z));
                }
                return new Bounds((lo + hi) * 0.5f, hi - lo);
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class TrailRenderer : Renderer
    {
        // No trail points are kept, so there is nothing to clear.
        public void Clear() { }

        public LineAlignment alignment { get; set; } = LineAlignment.View;
        public bool emitting { get; set; } = true;
        public float minVertexDistance { get; set; } = 0.1f;
        public int numCapVertices { get; set; }
        public int numCornerVertices { get; set; }
        public float time { get; set; } = 5f;
        public AnimationCurve widthCurve { get; set; } = new AnimationCurve(new Keyframe(0f, 1f));
    }
}
