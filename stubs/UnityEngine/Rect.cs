// Stand-in for the Unity engine: rectangles, bounding boxes, screen resolutions.
namespace UnityEngine
{
    public struct Rect
    {
        float m_x, m_y, m_width, m_height;

        public Rect(float x, float y, float width, float height)
        {
            m_x = x; m_y = y; m_width = width; m_height = height;
        }

        public float x { get { return m_x; } set { m_x = value; } }
        public float y { get { return m_y; } set { m_y = value; } }
        public float width { get { return m_width; } set { m_width = value; } }
        public float height { get { return m_height; } set { m_height = value; } }
        /// <summary>
        /// xMax and yMax are read-only in this stub. In Unity their setters move the far edge by
        /// changing width or height, and center can be set as well.
        /// </summary>
        public float xMax { get { return m_x + m_width; } }
        public float yMax { get { return m_y + m_height; } }
        public Vector2 center { get { return new Vector2(m_x + m_width * 0.5f, m_y + m_height * 0.5f); } }

        // Inclusive of the minimum edge, exclusive of the maximum edge.
        public bool Contains(Vector2 point)
        {
            return point.x >= m_x && point.x < xMax && point.y >= m_y && point.y < yMax;
        }
    }

    public struct Bounds
    {
        Vector3 m_center, m_extents;

        public Bounds(Vector3 center, Vector3 size)
        {
            m_center = center;
            m_extents = size * 0.5f;
        }

        public Vector3 center { get { return m_center; } set { m_center = value; } }
        public Vector3 size { get { return m_extents * 2f; } set { m_extents = value * 0.5f; } }
        public Vector3 extents { get { return m_extents; } set { m_extents = value; } }
        public Vector3 min { get { return m_center - m_extents; } }
        public Vector3 max { get { return m_center + m_extents; } }

        public void Encapsulate(Bounds bounds)
        {
            Vector3 a = min, b = max, c = bounds.min, d = bounds.max;
            Vector3 lo = new Vector3(System.Math.Min(a.x, c.x), System.Math.Min(a.y, c.y), System.Math.Min(a.z, c.z));
            Vector3 hi = new Vector3(System.Math.Max(b.x, d.x), System.Math.Max(b.y, d.y), System.Math.Max(b.z, d.z));
            m_extents = (hi - lo) * 0.5f;
            m_center = lo + m_extents;
        }
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
    }
}
