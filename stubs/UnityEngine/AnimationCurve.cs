// Stand-in for the Unity engine: keyframed curves (linear between keys).
using System;

namespace UnityEngine
{
    public struct Keyframe
    {
        float m_time, m_value;

        public Keyframe(float time, float value) { m_time = time; m_value = value; }

        public float time { get { return m_time; } set { m_time = value; } }
        public float value { get { return m_value; } set { m_value = value; } }
    }

    public class AnimationCurve
    {
        Keyframe[] m_keys;

        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        public Keyframe[] keys
        {
            get { return (Keyframe[])m_keys.Clone(); }
            set
            {
                m_keys = value == null ? new Keyframe[0] : (Keyframe[])value.Clone();
                Array.Sort(m_keys, (p, q) => p.time.CompareTo(q.time));
            }
        }

        public float Evaluate(float time)
        {
            int n = m_keys.Length;
            if (n == 0) return 0f;
            if (time <= m_keys[0].time) return m_keys[0].value;
            if (time >= m_keys[n - 1].time) return m_keys[n - 1].value;
            for (int i = 1; i < n; i++)
            {
                Keyframe b = m_keys[i];
                if (time <= b.time)
                {
                    Keyframe a = m_keys[i - 1];
                    float span = b.time - a.time;
                    if (span <= 0f) return b.value;
                    // Blends in a straight line between neighbouring keys; Unity curves follow
                    // each key's tangents, so values between keys differ here.
                    return a.value + (b.value - a.value) * ((time - a.time) / span);
                }
            }
            return m_keys[n - 1].value;
        }
    }
}
