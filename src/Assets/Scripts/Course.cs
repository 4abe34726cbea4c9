/*
 * Builds an endless procedural track as an ordered list of pieces laid end to end along arc length
 * s, each either a straight or a constant-curvature arc in the XZ plane, plus raised-cosine hills
 * that give height along s. Reset seeds a start straight, and EnsureTo grows track and hills on
 * demand past a requested s. Frame, ToWorld and Place then map track coordinates (x across, y up,
 * z = s along) to world space. Every change bumps Version, so callers can tell when cached
 * geometry is stale.
 */
using System.Collections.Generic;
using UnityEngine;

public static class Course
{
    /// <summary>
    /// k is signed curvature (1/radius, 0 for straight); yaw0 and p0 are heading and position at
    /// s0, with heading direction (sin yaw, 0, cos yaw), so yaw 0 faces +Z.
    /// </summary>
    struct Piece { public float s0, len, k, yaw0; public Vector3 p0; }
    static readonly List<Piece> pieces = new List<Piece>();
    /// <summary>
    /// endS, endYaw and endP are the state at the far end of the last piece, and Append continues
    /// from them.
    /// </summary>
    static float endS, endYaw, lastSign = 1f;
    static Vector3 endP;
    static bool nextCurve;
    public const float StartStraight = 150f;
    public static int Version { get; private set; }
    public static float EndS => endS;

    public static void Reset()
    {
        pieces.Clear(); endS = 0f; endYaw = 0f; endP = Vector3.zero;
        nextCurve = false; lastSign = 1f;
        hills.Clear(); hillNext = 220f;
        Version = 0;
        Append(StartStraight, 0f);
    }

    /// <summary>
    /// Moves distance d from p0 along a straight or an arc, with heading turning by k·d. The arc
    /// branch is the closed-form integral of the heading direction, and the near-zero k test avoids
    /// dividing by k.
    /// </summary>
    static void Advance(Vector3 p0, float yaw0, float k, float d, out Vector3 p, out float yaw)
    {
        if (Mathf.Abs(k) < 1e-6f)
        {
            yaw = yaw0;
            p = p0 + new Vector3(Mathf.Sin(yaw0), 0f, Mathf.Cos(yaw0)) * d;
        }
        else
        {
            yaw = yaw0 + k * d;
            p = p0 + new Vector3((Mathf.Cos(yaw0) - Mathf.Cos(yaw)) / k, 0f,
                                 (Mathf.Sin(yaw) - Mathf.Sin(yaw0)) / k);
        }
    }

    static void Append(float len, float k)
    {
        pieces.Add(new Piece { s0 = endS, len = len, k = k, yaw0 = endYaw, p0 = endP });
        Advance(endP, endYaw, k, len, out endP, out endYaw);
        endS += len;
        Version++;
    }

    // расширяем трассу до z: чередуем прямые и дуги, сворачивая в обе стороны
    public static void EnsureTo(float z, System.Func<float, float, bool> curveOk)
    {
        int guard = 0;
        // The guard caps each call at 60 pieces, so a predicate that keeps rejecting cannot loop
        // forever.
        while (endS < z && guard++ < 60)
        {
            if (!nextCurve)
            {
                Append(Random.Range(18f, 55f), 0f);
                nextCurve = true;
            }
            else
            {
                float rad = Random.Range(85f, 170f);
                float ang = Random.Range(35f, 90f) * Mathf.Deg2Rad;
                // Example: radius 100 and 60° (1.047 rad) give length ≈104.7 and curvature ±0.01.
                float len = rad * ang;
                if (curveOk != null && curveOk(endS, endS + len))
                {
                    // Once the heading drifts past about 1.1 rad from +Z, the arc is forced to
                    // turn back toward it. Otherwise it picks either side at random.
                    float sign = (Mathf.Abs(endYaw) > 1.1f) ? -Mathf.Sign(endYaw)
                               : (Random.value < 0.5f) ? -lastSign : lastSign;
                    lastSign = sign;
                    Append(len, sign / rad);
                    // With a 35% chance, and only when the heading is still near +Z, a second arc
                    // follows at once with the opposite sign, forming an S-bend. A rejected curve
                    // becomes a 40-unit straight, and nextCurve stays set so the next step tries
                    // again.
                    nextCurve = Random.value < 0.35f && Mathf.Abs(endYaw) < 0.9f;
                    if (nextCurve) lastSign = -sign;
                }
                else Append(40f, 0f);
            }
        }
        EnsureHills(z, curveOk);
    }

    public static void Frame(float s, out Vector3 p, out float yaw)
    {
        if (pieces.Count == 0) Reset();
        int i = Find(s);
        var pc = pieces[i];
        float d = s - pc.s0;
        // Past the end of the track, the position is extrapolated along the final heading, so
        // callers ahead of EnsureTo still get a point.
        if (i == pieces.Count - 1 && d > pc.len)  // уехали за пределы — продлеваем прямой
        {
            p = endP + new Vector3(Mathf.Sin(endYaw), 0f, Mathf.Cos(endYaw)) * (s - endS);
            yaw = endYaw;
            p.y = Height(s);
            return;
        }
        Advance(pc.p0, pc.yaw0, pc.k, d, out p, out yaw);
        p.y = Height(s);
    }

    public static float Yaw(float s) { Frame(s, out _, out float yaw); return yaw; }
    /// <summary>
    /// Beyond endS this reports 0, matching the straight extrapolation in Frame.
    /// </summary>
    public static float Curvature(float s) => pieces.Count == 0 || s >= endS ? 0f : pieces[Find(s)].k;

    // локальные (x поперёк, y высота, z вдоль) → мировые
    public static Vector3 ToWorld(float x, float y, float z)
    {
        Frame(z, out Vector3 p, out float yaw);
        // (cos yaw, 0, −sin yaw) is the right-hand perpendicular to the heading; at yaw 0 it is
        // +X. This matches the Y-axis rotation that Rot builds.
        return p + new Vector3(Mathf.Cos(yaw), 0f, -Mathf.Sin(yaw)) * x + new Vector3(0f, y, 0f);
    }
    public static Vector3 ToWorld(Vector3 t) => ToWorld(t.x, t.y, t.z);
    public static Quaternion Rot(float z) => Quaternion.Euler(0f, Yaw(z) * Mathf.Rad2Deg, 0f);

    public static void Place(Transform tr, Vector3 local, Quaternion localRot)
    {
        tr.position = ToWorld(local);
        tr.rotation = Rot(local.z) * localRot;
    }

    // ---------- рельеф: холмы на прямых участках ----------
    struct Hill { public float s0, len, amp; }
    static readonly List<Hill> hills = new List<Hill>();
    static float hillNext;

    public static void AddHill(float s0, float len, float amp)
    {
        hills.Add(new Hill { s0 = s0, len = len, amp = amp });
        // The list is kept sorted by s0 because FindHill binary-searches it.
        hills.Sort((a, b) => a.s0.CompareTo(b.s0));
        Version++;
    }

    static void EnsureHills(float z, System.Func<float, float, bool> ok)
    {
        int guard = 0;
        while (hillNext < z && guard++ < 30)
        {
            float len = Random.Range(90f, 150f);
            // A hill is placed only if the predicate accepts a window reaching 60 before it and
            // 140 after it. Otherwise the start moves 40 forward and the check repeats.
            if (ok == null || ok(hillNext - 60f, hillNext + len + 140f))
            {
                AddHill(hillNext, len, Random.Range(2.5f, 5.5f));
                hillNext += len + Random.Range(110f, 300f);
            }
            else hillNext += 40f;
        }
    }

    static int FindHill(float s)
    {
        int lo = 0, hi = hills.Count - 1, idx = -1;
        // Returns the last hill starting at or before s, or −1, so only that one hill shapes the
        // height.
        while (lo <= hi) { int m = (lo + hi) >> 1; if (hills[m].s0 <= s) { idx = m; lo = m + 1; } else hi = m - 1; }
        return idx;
    }
    public static float Height(float s)
    {
        int i = FindHill(s);
        if (i < 0) return 0f;
        var h = hills[i];
        float u = (s - h.s0) / h.len;
        if (u > 1f) return 0f;
        // Raised cosine: 0 with zero slope at both ends and peak amp at u = 0.5. Slope and Curv2
        // are its first and second derivatives with respect to s.
        return h.amp * 0.5f * (1f - Mathf.Cos(2f * Mathf.PI * u));
    }
    public static float Slope(float s)
    {
        int i = FindHill(s);
        if (i < 0) return 0f;
        var h = hills[i];
        float u = (s - h.s0) / h.len;
        if (u > 1f) return 0f;
        return h.amp * Mathf.PI / h.len * Mathf.Sin(2f * Mathf.PI * u);
    }
    public static float Curv2(float s)  // d²h/ds² — вторая производная рельефа
    {
        int i = FindHill(s);
        if (i < 0) return 0f;
        var h = hills[i];
        float u = (s - h.s0) / h.len;
        if (u > 1f) return 0f;
        return h.amp * 2f * Mathf.PI * Mathf.PI / (h.len * h.len) * Mathf.Cos(2f * Mathf.PI * u);
    }

    static int Find(float s) // бинарный поиск по s0
    {
        int lo = 0, hi = pieces.Count - 1;
        while (lo < hi)
        {
            // The upper midpoint keeps lo = mid making progress. The result is the last piece with
            // s0 ≤ s, or 0 when s lies before every piece.
            int mid = (lo + hi + 1) >> 1;
            if (pieces[mid].s0 <= s) lo = mid; else hi = mid - 1;
        }
        return lo;
    }
}
