/*
 * Fixed pools of road tiles and gates, built once in Start, are reused as the bike moves.
 * LateUpdate walks the window of indices from Behind to Ahead of the bike's Z and maps each index
 * onto a pool slot by modulo. It re-places a piece only when its index, Course.Version or the
 * number of registered gaps has changed since it was last placed. Tiles are pitched to follow
 * Course.Height while gates stay level, and BeamAt answers from the same gate spacing and gap rule
 * without touching the pools.
 */
using System.Collections.Generic;
using UnityEngine;

// The road under the three lanes, with glowing edge strips, and gates across it
// at a steady spacing. Tiles and gates are kept from behind the bike to ahead
// of it and laid again when the course grows. Where a pizzeria meets the road
// on the right (a gap) the right edge and any gate are left out.
public class RoadTiles : MonoBehaviour
{
    public static readonly List<float> Gaps = new List<float>();
    public const float GateSpacing = 160f, BeamY = 6.1f, BeamDepth = 1.2f;
    const float Tile = 8f, Behind = 40f, Ahead = 420f, Width = 11f, GapHalf = 30f, EdgeGapHalf = 7f;

    class Piece { public Transform t; public GameObject rightEdge; public int index = int.MinValue, version = -1, gaps = -1; }
    /// <summary>
    /// (40 + 420) / 8 = 57.5 truncates to 57, plus 2 slots gives 59 tiles, enough for the window
    /// plus part-tiles at both ends.
    /// </summary>
    readonly Piece[] tiles = new Piece[(int)((Behind + Ahead) / Tile) + 2];
    /// <summary>
    /// 460 / 160 = 2.875 truncates to 2, plus 2 gives four gates.
    /// </summary>
    readonly Piece[] gates = new Piece[(int)((Behind + Ahead) / GateSpacing) + 2];

    public static void AddGap(float z) { Gaps.Add(z); }

    static bool NearGap(float z, float half)
    {
        foreach (var g in Gaps) if (Mathf.Abs(z - g) < half) return true;
        return false;
    }

    // gates stand at GateSpacing, 2 * GateSpacing, ...: none over the start
    static float GateZ(int k) { return (k + 1) * GateSpacing; }

    // True where a gate's beam hangs over the road at z.
    public static bool BeamAt(float z)
    {
        // Picks the nearest gate: z = 320.4 gives round(2.0025) - 1 = 1, the gate at 320, which is
        // within 0.6, so there is a beam unless a gap lies within 30 of 320.
        int k = Mathf.RoundToInt(z / GateSpacing) - 1;
        if (k < 0) return false;
        float gz = GateZ(k);
        return Mathf.Abs(z - gz) <= BeamDepth * 0.5f && !NearGap(gz, GapHalf);
    }

    static float Pitch(float z, float len) =>
        Mathf.Atan2(Course.Height(z + len) - Course.Height(z), len) * Mathf.Rad2Deg;

    static GameObject Part(Transform parent, Color c, Vector3 lp, Vector3 scale, bool glow)
    {
        var g = Util.Prim(PrimitiveType.Cube, c, Vector3.zero, scale, "p", glow);
        g.transform.SetParent(parent, false);
        g.transform.localPosition = lp;
        return g;
    }

    void Start()
    {
        Color edge = new Color(0.3f, 0.95f, 1f), beam = new Color(1f, 0.2f, 0.7f);
        for (int i = 0; i < tiles.Length; i++)
        {
            var t = new GameObject("RoadTile").transform;
            Part(t, new Color(0.16f, 0.13f, 0.24f), new Vector3(0f, 0.02f, Tile * 0.5f), new Vector3(Width, 0.04f, Tile + 0.05f), false);
            Part(t, edge, new Vector3(-Width * 0.5f, 0.05f, Tile * 0.5f), new Vector3(0.25f, 0.06f, Tile), true);
            tiles[i] = new Piece { t = t, rightEdge = Part(t, edge, new Vector3(Width * 0.5f, 0.05f, Tile * 0.5f), new Vector3(0.25f, 0.06f, Tile), true) };
        }
        for (int i = 0; i < gates.Length; i++)
        {
            var t = new GameObject("Gate").transform;
            foreach (float px in new[] { -Width * 0.5f - 0.8f, Width * 0.5f + 0.8f })
                Part(t, new Color(0.22f, 0.2f, 0.34f), new Vector3(px, (BeamY + 0.8f) * 0.5f, 0f), new Vector3(0.5f, BeamY + 0.8f, 0.5f), false);
            Part(t, new Color(0.3f, 0.24f, 0.46f), new Vector3(0f, BeamY + 0.4f, 0f), new Vector3(Width + 2.1f, 0.8f, BeamDepth), false);
            Part(t, beam, new Vector3(0f, BeamY, 0f), new Vector3(Width + 2.1f, 0.08f, BeamDepth + 0.05f), true);
            gates[i] = new Piece { t = t };
        }
    }

    /// <summary>
    /// A new piece starts with index int.MinValue, so its first check is always stale; a stale
    /// result also records the new index, version and gap count.
    /// </summary>
    static bool Stale(Piece p, int k)
    {
        if (p.index == k && p.version == Course.Version && p.gaps == Gaps.Count) return false;
        p.index = k; p.version = Course.Version; p.gaps = Gaps.Count;
        return true;
    }

    void LateUpdate()
    {
        var gm = GameManager.I;
        // Returns until Start has filled the pools.
        if (gm == null || gm.Bike == null || tiles[0] == null) return;
        float bz = gm.Bike.Z;
        int t0 = (int)Mathf.Floor((bz - Behind) / Tile);
        for (int k = t0; k < t0 + tiles.Length; k++)
        {
            // The double modulo keeps the slot non-negative when k < 0 near the start: k = -5 with
            // 59 slots gives 54.
            var p = tiles[(k % tiles.Length + tiles.Length) % tiles.Length];
            if (!Stale(p, k)) continue;
            float z = k * Tile;
            Course.Place(p.t, new Vector3(0f, 0f, z), Quaternion.Euler(-Pitch(z, Tile), 0f, 0f));
            p.rightEdge.SetActive(!NearGap(z + Tile * 0.5f, EdgeGapHalf));
        }
        // First gate at or past bz - Behind: bz = 400 gives ceil(2.25) - 1 = 2, the gate at 480;
        // clamped at 0 because no gate has k < 0.
        int g0 = Mathf.Max(0, Mathf.CeilToInt((bz - Behind) / GateSpacing) - 1);
        for (int k = g0; k < g0 + gates.Length; k++)
        {
            var p = gates[k % gates.Length];
            if (!Stale(p, k)) continue;
            float z = GateZ(k);
            Course.Place(p.t, new Vector3(0f, 0f, z), Quaternion.identity);
            p.t.gameObject.SetActive(!NearGap(z, GapHalf));
        }
    }
}
