// Stand-in for the Unity engine: the transform hierarchy (parents, local and
// world position, rotation and scale).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        internal Transform parentT;
        internal readonly List<Transform> children = new List<Transform>();
        Vector3 lp;
        Quaternion lr = Quaternion.identity;
        Vector3 ls = Vector3.one;

        public Vector3 localPosition { get { return lp; } set { lp = value; } }
        public Quaternion localRotation { get { return lr; } set { lr = value; } }
        public Vector3 localScale { get { return ls; } set { ls = value; } }

        public Vector3 position
        {
            get { return parentT == null ? lp : parentT.TransformPoint(lp); }
            set { lp = parentT == null ? value : parentT.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return parentT == null ? lr : parentT.rotation * lr; }
            set { lr = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value; }
        }

        public Vector3 forward { get { return rotation * Vector3.forward; } }
        public Vector3 right { get { return rotation * Vector3.right; } }

        /// <summary>
        /// This property is internal here but public in Unity; it just multiplies the local scales
        /// up the parent chain.
        /// </summary>
        internal Vector3 lossyScale
        {
            get { return parentT == null ? ls : Mul(parentT.lossyScale, ls); }
        }

        static Vector3 Mul(Vector3 a, Vector3 b) { return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z); }
        static float Inv(float v) { return System.Math.Abs(v) < 1e-12f ? 0f : 1f / v; }

        public Vector3 TransformPoint(Vector3 p)
        {
            var q = lp + lr * Mul(ls, p);
            return parentT == null ? q : parentT.TransformPoint(q);
        }

        /// <summary>
        /// This method is internal here, though Unity exposes InverseTransformPoint publicly.
        /// </summary>
        internal Vector3 InverseTransformPoint(Vector3 w)
        {
            var q = parentT == null ? w : parentT.InverseTransformPoint(w);
            q = Quaternion.Inverse(lr) * (q - lp);
            return new Vector3(q.x * Inv(ls.x), q.y * Inv(ls.y), q.z * Inv(ls.z));
        }

        public Vector3 TransformDirection(Vector3 d) { return rotation * d; }

        public void Rotate(float x, float y, float z) { lr = lr * Quaternion.Euler(x, y, z); }

        public void SetParent(Transform p) { SetParent(p, true); }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            Vector3 wp = position, ws = lossyScale;
            Quaternion wr = rotation;
            if (parentT != null) parentT.children.Remove(this);
            parentT = p;
            if (p != null) p.children.Add(this);
            if (worldPositionStays)
            {
                position = wp;
                rotation = wr;
                var ps = p == null ? Vector3.one : p.lossyScale;
                ls = new Vector3(ws.x * Inv(ps.x), ws.y * Inv(ps.y), ws.z * Inv(ps.z));
            }
            if (gameObject.activeInHierarchy) Player.Activated(gameObject);
        }
    }
}
