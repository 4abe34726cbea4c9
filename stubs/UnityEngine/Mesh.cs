// Part of the stand-in for the Unity engine: meshes, mesh filters and mesh
// combining. A mesh keeps its arrays; nothing is uploaded or drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public enum IndexFormat
    {
        UInt16 = 0,
        UInt32 = 1,
    }
}

namespace UnityEngine
{
    public class Mesh : Object
    {
        Vector3[] verts = new Vector3[0];
        int[] tris = new int[0];
        Vector2[] uvs = new Vector2[0];
        Vector3[] norms = new Vector3[0];

        public Mesh() { }

        // The arrays are copied in and out, so callers never share the mesh's own.
        public Vector3[] vertices
        {
            get { return (Vector3[])verts.Clone(); }
            set { verts = value == null ? new Vector3[0] : (Vector3[])value.Clone(); RecalculateBounds(); }
        }

        public int[] triangles
        {
            get { return (int[])tris.Clone(); }
            set { tris = value == null ? new int[0] : (int[])value.Clone(); RecalculateBounds(); }
        }

        public Vector2[] uv
        {
            get { return (Vector2[])uvs.Clone(); }
            set { uvs = value == null ? new Vector2[0] : (Vector2[])value.Clone(); }
        }

        public Vector3[] normals
        {
            get { return (Vector3[])norms.Clone(); }
            set { norms = value == null ? new Vector3[0] : (Vector3[])value.Clone(); }
        }

        public Rendering.IndexFormat indexFormat { get; set; } = Rendering.IndexFormat.UInt16;

        public bool isReadable { get { return true; } }

        public Bounds bounds { get; set; }

        public void RecalculateBounds()
        {
            if (verts.Length == 0) { bounds = new Bounds(new Vector3(0f, 0f, 0f), new Vector3(0f, 0f, 0f)); return; }
            Vector3 lo = verts[0], hi = verts[0];
            for (int i = 1; i < verts.Length; i++)
            {
                Vector3 v = verts[i];
                lo = new Vector3(Math.Min(lo.x, v.x), Math.Min(lo.y, v.y), Math.Min(lo.z, v.z));
                hi = new Vector3(Math.Max(hi.x, v.x), Math.Max(hi.y, v.y), Math.Max(hi.z, v.z));
            }
            bounds = new Bounds((lo + hi) * 0.5f, hi - lo);
        }

        // Each vertex gets the normalised sum of the normals of the triangles
        // that use it; a clockwise triangle a,b,c faces along (b-a) x (c-a).
        public void RecalculateNormals()
        {
            var acc = new Vector3[verts.Length];
            for (int t = 0; t + 2 < tris.Length; t += 3)
            {
                int ia = tris[t], ib = tris[t + 1], ic = tris[t + 2];
                if ((uint)ia >= (uint)verts.Length || (uint)ib >= (uint)verts.Length || (uint)ic >= (uint)verts.Length) continue;
                Vector3 n = Vector3.Cross(verts[ib] - verts[ia], verts[ic] - verts[ia]);
                acc[ia] = acc[ia] + n;
                acc[ib] = acc[ib] + n;
                acc[ic] = acc[ic] + n;
            }
            for (int i = 0; i < acc.Length; i++) acc[i] = acc[i].normalized;
            norms = acc;
        }

        // Concatenates the meshes (moved by their matrices when useMatrices),
        // offsetting each one's triangle indices by the vertices before it.
        // Everything ends up in the one triangle list whether or not the
        // sub-meshes are merged. UVs are kept when every mesh has a full set.
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices)
        {
            var v = new List<Vector3>();
            var t = new List<int>();
            var u = new List<Vector2>();
            bool allUv = true;
            if (combine != null)
            {
                foreach (CombineInstance ci in combine)
                {
                    Mesh m = ci.mesh;
                    if (ReferenceEquals(m, null)) continue;
                    int baseIndex = v.Count;
                    foreach (Vector3 p in m.verts) v.Add(useMatrices ? ci.transform.MultiplyPoint3x4(p) : p);
                    foreach (int i in m.tris) t.Add(i + baseIndex);
                    if (m.uvs.Length == m.verts.Length) u.AddRange(m.uvs);
                    else allUv = false;
                }
            }
            verts = v.ToArray();
            tris = t.ToArray();
            uvs = allUv ? u.ToArray() : new Vector2[0];
            norms = new Vector3[0];
            RecalculateBounds();
        }

    }

    public struct CombineInstance
    {
        public Mesh mesh;
        public Matrix4x4 transform;
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }
}
