// Stand-in for the Unity engine: float maths.
using System;

namespace UnityEngine
{
    public static class Mathf
    {
        public const float PI = (float)Math.PI;
        public const float Deg2Rad = (float)(Math.PI / 180.0);
        public const float Rad2Deg = (float)(180.0 / Math.PI);

        public static float Abs(float f) { return Math.Abs(f); }
        public static int Abs(int value) { return Math.Abs(value); }
        public static float Atan(float f) { return (float)Math.Atan(f); }
        public static float Atan2(float y, float x) { return (float)Math.Atan2(y, x); }
        public static int CeilToInt(float f) { return (int)Math.Ceiling(f); }
        public static float Cos(float f) { return (float)Math.Cos(f); }
        public static float Sin(float f) { return (float)Math.Sin(f); }
        public static float Exp(float power) { return (float)Math.Exp(power); }
        public static float Floor(float f) { return (float)Math.Floor(f); }
        public static float Pow(float f, float p) { return (float)Math.Pow(f, p); }
        public static float Sqrt(float f) { return (float)Math.Sqrt(f); }

        public static float Clamp(float value, float min, float max)
        {
            if (value < min) value = min;
            else if (value > max) value = max;
            return value;
        }

        public static int Clamp(int value, int min, int max)
        {
            if (value < min) value = min;
            else if (value > max) value = max;
            return value;
        }

        public static float Clamp01(float value)
        {
            if (value < 0f) return 0f;
            if (value > 1f) return 1f;
            return value;
        }

        public static float Lerp(float a, float b, float t) { return a + (b - a) * Clamp01(t); }

        public static float InverseLerp(float a, float b, float value)
        {
            if (a == b) return 0f;
            return Clamp01((value - a) / (b - a));
        }

        public static float Max(float a, float b) { return a > b ? a : b; }
        public static int Max(int a, int b) { return a > b ? a : b; }
        public static float Min(float a, float b) { return a < b ? a : b; }
        public static int Min(int a, int b) { return a < b ? a : b; }

        public static float MoveTowards(float current, float target, float maxDelta)
        {
            if (Math.Abs(target - current) <= maxDelta) return target;
            return current + Sign(target - current) * maxDelta;
        }

        public static float Repeat(float t, float length)
        {
            return Clamp(t - (float)Math.Floor(t / length) * length, 0f, length);
        }

        // Rounds half to even, like Math.Round.
        public static int RoundToInt(float f) { return (int)Math.Round(f); }

        public static float Sign(float f) { return f >= 0f ? 1f : -1f; }

        public static float SmoothStep(float from, float to, float t)
        {
            t = Clamp01(t);
            t = t * t * (3f - 2f * t);
            return from + (to - from) * t;
        }

        // 2-D gradient noise: smooth, deterministic, values in 0..1 (0.5 at integer lattice points).
        public static float PerlinNoise(float x, float y)
        {
            double fx = Math.Floor(x), fy = Math.Floor(y);
            int ix = (int)(long)fx, iy = (int)(long)fy;
            double dx = x - fx, dy = y - fy;
            double u = Fade(dx), v = Fade(dy);
            double n00 = Grad(ix, iy, dx, dy);
            double n10 = Grad(ix + 1, iy, dx - 1.0, dy);
            double n01 = Grad(ix, iy + 1, dx, dy - 1.0);
            double n11 = Grad(ix + 1, iy + 1, dx - 1.0, dy - 1.0);
            double nx0 = n00 + (n10 - n00) * u;
            double nx1 = n01 + (n11 - n01) * u;
            double n = nx0 + (nx1 - nx0) * v;          // within about +-0.71 for unit gradients
            double r = 0.5 + n * 0.7071067811865476;
            // The result is clamped to 0..1 here, whereas Unity's PerlinNoise can return values
            // slightly outside that range; the hashed gradients also give different values from
            // Unity's at the same point.
            return (float)(r < 0.0 ? 0.0 : (r > 1.0 ? 1.0 : r));
        }

        static double Fade(double t) { return t * t * t * (t * (t * 6.0 - 15.0) + 10.0); }

        static double Grad(int ix, int iy, double dx, double dy)
        {
            uint h = unchecked((uint)ix * 0x8DA6B343u ^ (uint)iy * 0xD8163841u);
            h ^= h >> 15; h = unchecked(h * 0x2C1B3C6Du);
            h ^= h >> 12; h = unchecked(h * 0x297A2D39u);
            h ^= h >> 15;
            double ang = (h & 0xFFFFu) * (2.0 * Math.PI / 65536.0);
            return Math.Cos(ang) * dx + Math.Sin(ang) * dy;
        }
    }
}
