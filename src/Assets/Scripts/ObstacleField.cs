/*
 * Spawns obstacle patterns and coin lines ahead of a bike on a three-lane course, tests the bike
 * against them every frame, and deletes what falls behind. Update moves two separate cursors
 * forward: nextZ for obstacle patterns and nextCoinZ for free coin lines. Together they keep
 * content filled to 150 m ahead of the bike. It then sweeps each obstacle and coin between the
 * previous and current bike Z, so a long frame cannot step over a thin piece. Spawn chooses a
 * pattern and calls Make for each piece; Make builds the visuals on the course surface and records
 * the piece, but gives way to earlier patterns on the same lane segment. Coins are cloned from a
 * cached imported model, or built from three cylinders when the model is absent.
 */
using UnityEngine;
using System.Collections.Generic;

// Keeps a stream of obstacles spawning ahead of the bike and deletes ones
// behind.
public class ObstacleField : MonoBehaviour
{
    /// <summary>
    /// Base spacing in metres between pattern starts. Update lerps the step from 1.15×Gap down to
    /// 0.75×Gap over the first 4000 m, then scales it by a random 0.8–1.3.
    /// </summary>
    public float Gap = 52f;

    /// <summary>
    /// Each piece covers [z, z+len] in one lane. done marks it as already triggered, pat is the
    /// Spawn call that made it, and go is its root object, set to null once the visual is
    /// destroyed.
    /// </summary>
    private class Obstacle { public GameObject go; public int lane; public float z, len; public Kind kind; public bool done; public int pat; }
    private enum Kind { Hole, Ramp, Barrier, Boost, Dust, Coolant }

    /// <summary>
    /// Live obstacles in creation order; Update, Blocked, Overlaps and ClearRange each scan it
    /// linearly.
    /// </summary>
    private readonly List<Obstacle> list = new List<Obstacle>();
    /// <summary>
    /// Course Z where the next pattern will start; Update raises it to at least bz+30, so nothing
    /// is placed right at the bike.
    /// </summary>
    private float nextZ = 60f;
    private float nextCoinZ = 40f;
    /// <summary>
    /// Bike Z from the previous Playing frame. NaN means there was none, and Update then seeds it
    /// with the current Z, so the first sweep covers zero distance.
    /// </summary>
    private float lastBz = float.NaN;
    /// <summary>
    /// Incremented by every Spawn so Overlaps can tell pieces of the current pattern from pieces of
    /// earlier ones.
    /// </summary>
    private int curPat;
    /// <summary>
    /// Static, so each hint is shown at most once for as long as these fields live, across every
    /// ObstacleField instance.
    /// </summary>
    private static bool boostHintShown;
    private static bool coolHintShown;

    // Lanes are 3.3 m apart.
    public static float LaneX(int lane) => (lane - 1) * 3.3f;

    /// <summary>
    /// Shared materials for fallback coins, created lazily by Mats.
    /// </summary>
    static Material mGold, mOrange, mRed;

    private readonly List<Coin> coins = new List<Coin>();
    /// <summary>
    /// x, y and z are the coin's course position used for pickup tests; they are never read back
    /// from the transform. phase offsets the spin.
    /// </summary>
    private class Coin { public Transform t; public float x, y, z, phase; }

    private void Update()
    {
        GameManager g = GameManager.I;
        // Outside Playing, lastBz is cleared, so when play resumes the sweep starts from the new
        // position rather than spanning the gap.
        if (g == null || g.State != GState.Playing) { lastBz = float.NaN; return; }
        float bz = g.Bike.Z;
        if (float.IsNaN(lastBz)) lastBz = bz;

        // Example: with bz=100 and nextZ=60, nextZ is raised to 130 and patterns are placed until
        // it reaches 250. At nextZ=2000, t=0.5, so the lerp gives 0.95×52=49.4 m, times 0.8–1.3,
        // which is a step of 39.5–64.2 m.
        if (nextZ < bz + 30f) nextZ = bz + 30f;
        while (nextZ < bz + 150f)
        {
            // A slot that is not allowed still advances the cursor, so that stretch stays empty
            // and nothing is deferred.
            if (g.ObstaclesAllowed(nextZ)) Spawn(nextZ);
            float t = Mathf.Clamp01(nextZ / 4000f);
            nextZ += Mathf.Lerp(Gap * 1.15f, Gap * 0.75f, t) * Random.Range(0.8f, 1.3f);
        }

        if (nextCoinZ < bz + 30f) nextCoinZ = bz + 30f;
        while (nextCoinZ < bz + 150f)
        {
            // Integer Random.Range excludes its maximum, so lane is 0, 1 or 2. The Blocked window
            // runs from 2 m before the line to 20 m after it; a 6-coin line with a 3 m step spans
            // 15 m.
            int lane = Random.Range(0, 3);
            if (g.ObstaclesAllowed(nextCoinZ) && !Blocked(lane, nextCoinZ - 2f, nextCoinZ + 20f))
                CoinLine(lane, nextCoinZ, 6, 3f, 1f);
            nextCoinZ += Random.Range(45f, 85f);
        }

        // Iterates backwards so RemoveAt does not shift unvisited entries.
        for (int i = list.Count - 1; i >= 0; i--)
        {
            Obstacle o = list[i];
            // Culled only once its far end is more than 40 m behind the bike.
            if (o.z + o.len < bz - 40f)
            {
                if (o.go != null) Destroy(o.go);
                list.RemoveAt(i);
                continue;
            }
            // Pieces that have triggered are skipped, except Dust, which keeps acting every frame
            // the bike is inside it.
            if (o.done && o.kind != Kind.Dust) continue;
            // Dust bleeds a grey wash toward the bike for the approach so it
            // reads as something up ahead rather than a trigger on arrival.
            if (o.kind == Kind.Dust)
            {
                // Puffs appear once the cloud is within 110 m ahead and stop 10 m past its end,
                // with a 35% chance each frame.
                if (o.z - bz < 110f && o.z + o.len > bz - 10f && Random.value < 0.35f)
                    g.Puff(new Vector3(LaneX(o.lane) + Random.Range(-1.3f, 1.3f), 0.5f,
                        o.z + Random.Range(0f, o.len)), new Color(0.6f, 0.58f, 0.55f), 1.1f, 1);
                // Unlike the other kinds, dust uses the current Z only, not a sweep. The bike must
                // be inside the span, within 1.9 m of the lane centre and below 1.6 m, so a jump
                // clears it.
                if (bz >= o.z && bz <= o.z + o.len && Mathf.Abs(g.Bike.X - LaneX(o.lane)) < 1.9f && g.Bike.Y < 1.6f)
                {
                    // The message fires once per dust obstacle, but Bike.Dust is called on every
                    // frame of contact.
                    if (!o.done) { o.done = true; g.Say("Пыль в двигателе! Перепрыгни облако", 1.8f); }
                    g.Bike.Dust();
                }
                continue;
            }
            // Sweep test: the bike has reached the start this frame and was not past the end last
            // frame. Example: lastBz=98, bz=103, a barrier at z=100 with len 1.6 still hits, even
            // though 103 is past its end at 101.6.
            bool hit = bz >= o.z && lastBz <= o.z + o.len;
            // Lanes are 3.3 m apart and the half-width is 1.9 m, so near the midpoint between two
            // lanes the bike counts as in both.
            bool inLane = Mathf.Abs(g.Bike.X - LaneX(o.lane)) < 1.9f;
            // Clearance height: a bike at or above it passes over. Barrier 0.9, Coolant 1.8 (so
            // coolant is collected only below 1.8), others 0.5.
            float y = o.kind == Kind.Barrier ? 0.9f : o.kind == Kind.Coolant ? 1.8f : 0.5f;
            if (!hit || !inLane || g.Bike.Y >= y) continue;
            // Set before the effect so each obstacle fires once.
            o.done = true;
            Vector3 at = new Vector3(LaneX(o.lane), 0f, Mathf.Max(bz, o.z));
            // Hole passes a null message to HoleHit; the barrier path below passes its own text.
            if (o.kind == Kind.Hole) { g.HoleHit(at, null); continue; }
            if (o.kind == Kind.Ramp) { g.Bike.LaunchRamp(); continue; }
            if (o.kind == Kind.Coolant)
            {
                g.Bike.Cool(0.45f);
                g.Puff(new Vector3(at.x, 0.8f, at.z), new Color(0.4f, 0.8f, 1f), 0.9f, 10);
                if (!coolHintShown) { coolHintShown = true; g.Say("Охладитель! Двигатель остыл", 1.8f); }
                // The coolant visual is removed on pickup, and go is set to null so later culling
                // skips Destroy; the record stays in list until culled.
                if (o.go != null) Destroy(o.go);
                o.go = null;
                continue;
            }
            // Boost keeps its visual, so it stays visible after use.
            if (o.kind == Kind.Boost)
            {
                g.Bike.Boost();
                if (!boostHintShown) { boostHintShown = true; g.Say("Ускоритель! Прыжок получится длиннее", 1.6f); }
                g.Puff(new Vector3(at.x, 0.4f, at.z), new Color(0.2f, 1f, 0.9f), 0.8f, 8);
                continue;
            }
            // Barrier: counts as a crash and the barrier is removed.
            g.HoleHit(at, "Барьер! Минус 50 чаевых");
            // The barrier record stays in list with done set, so it cannot hit again.
            if (o.go != null) Destroy(o.go);
            o.go = null;
        }

        for (int i = coins.Count - 1; i >= 0; i--)
        {
            Coin c = coins[i];
            // Coins are culled 30 m behind the bike.
            if (c.z < bz - 30f)
            {
                if (c.t != null) Destroy(c.t.gameObject);
                coins.RemoveAt(i);
                continue;
            }
            // Spins at 200°/s about Y; phase keeps neighbouring coins out of step.
            c.t.rotation = Quaternion.Euler(0f, Time.time * 200f + c.phase, 0f);

            // Must be close, and at the bike's chest level.
            bool reached = bz >= c.z - 0.7f && lastBz <= c.z + 0.7f;
            // Lane tolerance here is 1.7 m, slightly tighter than the 1.9 m used for obstacles.
            bool inLane = Mathf.Abs(g.Bike.X - c.x) < 1.7f;
            // Y+0.8 is treated as chest height. A coin at y=1 is taken for bike Y between -0.7 and
            // 1.1; one at 3.8 over a ramp needs Y between 2.1 and 3.9.
            bool atHeight = Mathf.Abs(g.Bike.Y + 0.8f - c.y) < 0.9f;
            if (reached && inLane && atHeight)
            {
                g.Puff(new Vector3(c.x, c.y, c.z), new Color(1f, 0.85f, 0.2f), 0.25f, 3);
                g.CoinPicked();
                Destroy(c.t.gameObject);
                coins.RemoveAt(i);
            }
        }
        // Updated only after both loops have used the previous value.
        lastBz = bz;
    }

    /// <summary>
    /// Removes obstacles overlapping the open interval (from, to) and coins strictly inside it,
    /// destroying their visuals; pieces that merely touch an end are kept.
    /// </summary>
    public void ClearRange(float from, float to)
    {
        for (int i = list.Count - 1; i >= 0; i--)
        {
            Obstacle o = list[i];
            if (o.z + o.len <= from || o.z >= to) continue;
            if (o.go != null) Destroy(o.go);
            list.RemoveAt(i);
        }
        for (int i = coins.Count - 1; i >= 0; i--)
        {
            Coin c = coins[i];
            if (c.z <= from || c.z >= to) continue;
            if (c.t != null) Destroy(c.t.gameObject);
            coins.RemoveAt(i);
        }
    }

    /// <summary>
    /// True if any obstacle in the lane overlaps the open interval (z0, z1). Unlike Overlaps, there
    /// is no 6 m margin.
    /// </summary>
    private bool Blocked(int lane, float z0, float z1)
    {
        foreach (Obstacle o in list)
            if (o.lane == lane && o.z < z1 && o.z + o.len > z0) return true;
        return false;
    }

    // Patterns, not singletons.
    private void Spawn(float z)
    {
        // Incremented first, so every Make in this call shares the new pattern id.
        curPat++;
        // other is safe+1 or safe+2 mod 3, so it always differs from safe. Since the lanes sum to
        // 0+1+2=3, farOther is the remaining lane. Example: safe=2, other=0, farOther=1.
        int safe = Random.Range(0, 3);
        int other = (safe + Random.Range(1, 3)) % 3;
        int farOther = (3 - safe - other);
        // 0–6, where 6 falls to default. The overrides below run in order, so a later one wins: 10
        // replaces 7/8, and 9 replaces everything.
        int pick = Random.Range(0, 7);
        if (z > 450f && Random.value < 0.3f) pick = 7 + Random.Range(0, 2);
        // Heat trap, gated on distance and on the bike's own heat, not pure
        // chance.
        if (z > 600f && Random.value < 0.12f + GameManager.I.Bike.Heat * 0.35f) pick = 10;
        // Pattern 9 reaches to z+102 (dust at z+66 running 36 m), so it also requires obstacles to
        // be allowed at z+110.
        if (z > 1400f && Random.value < 0.22f && GameManager.I.ObstaclesAllowed(z + 110f)) pick = 9;
        switch (pick)
        {
            case 7: // boost strip into a long hole, a barrier on another lane
                {
                    Make(Kind.Boost, safe, z, 4f);
                    // The hole starts 46 m on; the coin line runs from z+50 to z+66 at 3.2 m,
                    // above the hole.
                    Make(Kind.Hole, safe, z + 46f, 14f);
                    Make(Kind.Barrier, other, z + 30f, 1.6f);
                    CoinLine(safe, z + 50f, 5, 4f, 3.2f); // a line over the hole you still have to clear
                    break;
                }
            case 8: // dust field with coins in it, a barrier on another lane
                {
                    Make(Kind.Dust, safe, z, 24f);
                    CoinLine(safe, z + 2f, 6, 3.5f, 1f);
                    Make(Kind.Barrier, other, z + 12f, 1.6f);
                    break;
                }
            case 10: // coolant on one lane, a hole and a barrier on the others
                {
                    Make(Kind.Coolant, safe, z, 2.5f);
                    Make(Kind.Hole, other, z + 2f, 9f);
                    Make(Kind.Barrier, farOther, z + 8f, 1.6f);
                    break;
                }
            case 9: // two ramps before a canyon across all lanes
                {
                    Make(Kind.Ramp, safe, z, 6f);
                    Make(Kind.Ramp, other, z, 6f);
                    // a full-corridor canyon, plus a dust bed past it
                    Make(Kind.Hole, 0, z + 16f, 36f);
                    Make(Kind.Hole, 1, z + 16f, 36f);
                    Make(Kind.Hole, 2, z + 16f, 36f);
                    Make(Kind.Dust, safe, z + 66f, 36f);
                    CoinLine(other, z + 20f, 7, 7f, 3.6f);
                    break;
                }
            case 0:
                {
                    Make(Kind.Hole, safe, z, 10f);
                    if (Random.value < 0.7f) CoinLine(safe, z - 1f, 5, 3f, 2.3f);
                    break;
                }
            case 1:
                {
                    Make(Kind.Hole, safe, z, 10f);
                    // The second hole is shifted by up to 4 m either way, so the two holes are
                    // staggered.
                    Make(Kind.Hole, other, z + Random.Range(-4f, 4f), 10f);
                    break;
                }
            case 2:
                {
                    Make(Kind.Ramp, safe, z, 6f);
                    Make(Kind.Hole, safe, z + 30f, 12f);
                    CoinLine(safe, z + 12f, 6, 5f, 3.8f);
                    break;
                }
            case 3:
                {
                    Make(Kind.Ramp, safe, z, 6f);
                    if (Random.value < 0.6f) CoinLine(safe, z + 12f, 6, 5f, 3.8f);
                    break;
                }
            case 4:
                {
                    Make(Kind.Hole, 0, z, 9f);
                    Make(Kind.Hole, 1, z, 9f);
                    Make(Kind.Hole, 2, z, 9f);
                    // The centre-lane coins at 2.3 m mark the jump over the three-lane row.
                    CoinLine(1, z - 1f, 5, 3f, 2.3f);
                    break;
                }
            case 5:
                {
                    Make(Kind.Barrier, safe, z, 1.6f);
                    if (Random.value < 0.7f) CoinLine(safe, z - 2f, 4, 2.2f, 2.3f);
                    break;
                }
            default:
                {
                    Make(Kind.Barrier, safe, z, 1.6f);
                    Make(Kind.Barrier, other, z + Random.Range(-3f, 3f), 1.6f);
                    CoinLine(farOther, z - 4f, 5, 3f, 1f);
                    break;
                }
        }
    }

    // Pieces follow the course surface: long ones are cut into slices so
    // each slice takes the local pitch instead of one elevation.
    static float Pitch(float z, float len) =>
        Mathf.Atan2(Course.Height(z + len) - Course.Height(z), len) * Mathf.Rad2Deg;
    /// <summary>
    /// Negates Pitch so that an uphill rise tilts the slice's forward axis upward; each slice
    /// starts at z.
    /// </summary>
    static Transform Slice(Transform parent, float x, float z, float len)
    {
        Transform t = new GameObject("slice").transform;
        // false keeps local values, so the slice's placement is decided only by Course.Place.
        t.SetParent(parent, false);
        Course.Place(t, new Vector3(x, 0f, z), Quaternion.Euler(-Pitch(z, len), 0f, 0f));
        return t;
    }
    /// <summary>
    /// Builds one cube through Util.Prim, parents it without keeping its world pose, then sets its
    /// local position.
    /// </summary>
    static GameObject Part(Transform parent, Color c, Vector3 lp, Vector3 scale, bool glow)
    {
        GameObject g = Util.Prim(PrimitiveType.Cube, c, Vector3.zero, scale, "p", glow);
        g.transform.SetParent(parent, false);
        g.transform.localPosition = lp;
        return g;
    }

    // A second Make on a (lane,z) segment already claimed by an earlier
    // pattern yields: the earlier pattern keeps that spot.
    bool Overlaps(int lane, float z, float len)
    {
        // Uses a 6 m buffer on each side. Example: an earlier hole at z=200 with len 10 rejects a
        // new ramp at z=212 with len 6, since 212<216 and 224>200.
        foreach (Obstacle o in list)
            if (o.pat != curPat && o.lane == lane && z < o.z + o.len + 6f && z + len + 6f > o.z) return true;
        return false;
    }
    private void Make(Kind kind, int lane, float z, float len)
    {
        // A rejected piece leaves no record and nothing is built; the rest of its pattern is still
        // made.
        if (Overlaps(lane, z, len)) return;
        Obstacle o = new Obstacle { lane = lane, z = z, len = len, kind = kind, pat = curPat };
        Transform t = new GameObject(kind.ToString()).transform;
        float laneX = LaneX(lane);
        o.go = t.gameObject;

        if (kind == Kind.Hole)
        {
            // Dark pit split along its run, with glowing edge strips.
            Color rim = new Color(1f, 0.45f, 0.1f);
            // Slices of at most 4 m: len 14 gives n=4 and step 3.5. Each slice is 0.04 m longer
            // than step so neighbouring slices overlap at the seams.
            int n = Mathf.Max(1, Mathf.CeilToInt(len / 4f));
            float step = len / n;
            for (int i = 0; i < n; i++)
            {
                Transform s = Slice(t, laneX, z + i * step, step);
                Part(s, new Color(0.01f, 0.01f, 0.03f), new Vector3(0f, 0.14f, step * 0.5f), new Vector3(3.3f, 0.05f, step + 0.04f), false);
                Part(s, rim, new Vector3(-1.62f, 0.17f, step * 0.5f), new Vector3(0.12f, 0.06f, step + 0.04f), true);
                Part(s, rim, new Vector3(1.62f, 0.17f, step * 0.5f), new Vector3(0.12f, 0.06f, step + 0.04f), true);
                // Cross rims are added only at the first slice's start and the last slice's end.
                if (i == 0) Part(s, rim, new Vector3(0f, 0.17f, 0f), new Vector3(3.3f, 0.06f, 0.2f), true);
                if (i == n - 1) Part(s, rim, new Vector3(0f, 0.17f, step), new Vector3(3.3f, 0.06f, 0.2f), true);
            }
        }
        else if (kind == Kind.Ramp)
        {
            // For len 6 the incline is atan(1.3/6)≈12.2° and the deck length hyp≈6.14 m. The root
            // sits at mid-rise in the middle of the run, tilted by the incline plus the course
            // pitch.
            float rise = 1.3f;
            float ang = Mathf.Atan2(rise, len) * Mathf.Rad2Deg;
            Course.Place(t, new Vector3(laneX, rise * 0.5f, z + len * 0.5f), Quaternion.Euler(-ang - Pitch(z, len), 0f, 0f));
            float hyp = Mathf.Sqrt(len * len + rise * rise);
            Part(t, new Color(0.88f, 0.32f, 0.16f), Vector3.zero, new Vector3(3f, 0.4f, hyp), false);
            Part(t, new Color(1f, 0.85f, 0.2f), new Vector3(-1.45f, 0.21f, 0f), new Vector3(0.12f, 0.05f, hyp * 0.96f), true);
            Part(t, new Color(1f, 0.85f, 0.2f), new Vector3(1.45f, 0.21f, 0f), new Vector3(0.12f, 0.05f, hyp * 0.96f), true);
            // Three chevron pairs at -1.8, 0 and 1.8 m along the deck.
            for (int j = 0; j < 3; j++)
            {
                float rz = -1.8f + j * 1.8f;
                Part(t, new Color(1f, 0.85f, 0.2f), new Vector3(-0.45f, 0.22f, rz), new Vector3(1f, 0.05f, 0.22f), true).transform.localRotation = Quaternion.Euler(0f, -35f, 0f);
                Part(t, new Color(1f, 0.85f, 0.2f), new Vector3(0.45f, 0.22f, rz), new Vector3(1f, 0.05f, 0.22f), true).transform.localRotation = Quaternion.Euler(0f, 35f, 0f);
            }
        }
        else if (kind == Kind.Boost)
        {
            // The root is at the start z, so the slab is offset by len/2 to cover [z, z+len].
            Course.Place(t, new Vector3(laneX, 0f, z), Quaternion.Euler(-Pitch(z, len), 0f, 0f));
            Color aqua = new Color(0.2f, 1f, 0.9f);
            Part(t, new Color(0.05f, 0.1f, 0.14f), new Vector3(0f, 0.05f, len * 0.5f), new Vector3(3f, 0.08f, len), false);
            for (int j = 0; j < 3; j++)
            {
                float rz = 0.6f + j * 1.2f;
                Part(t, aqua, new Vector3(-0.55f, 0.11f, rz), new Vector3(1.3f, 0.05f, 0.25f), true).transform.localRotation = Quaternion.Euler(0f, -30f, 0f);
                Part(t, aqua, new Vector3(0.55f, 0.11f, rz), new Vector3(1.3f, 0.05f, 0.25f), true).transform.localRotation = Quaternion.Euler(0f, 30f, 0f);
            }
        }
        else if (kind == Kind.Coolant)
        {
            Course.Place(t, new Vector3(laneX, 0f, z), Quaternion.Euler(-Pitch(z, len), 0f, 0f));
            Color ice = new Color(0.4f, 0.8f, 1f);
            Part(t, new Color(0.05f, 0.1f, 0.2f), new Vector3(0f, 0.05f, len * 0.5f), new Vector3(2.4f, 0.08f, len), false);
            Part(t, ice, new Vector3(0f, 0.11f, len * 0.5f), new Vector3(2f, 0.04f, 0.15f), true);
            // Swaps the cube mesh for the built-in capsule.
            Part(t, ice, new Vector3(0f, 0.9f, len * 0.5f), new Vector3(0.7f, 0.55f, 0.7f), true)
                .GetComponent<MeshFilter>().sharedMesh = Resources.GetBuiltinResource<Mesh>("Capsule.fbx");
            Part(t, new Color(0.9f, 0.97f, 1f), new Vector3(0f, 0.9f, len * 0.5f), new Vector3(0.3f, 0.7f, 0.3f), true);
        }
        else if (kind == Kind.Dust)
        {
            // Soft terrain: a grey wash, sliced too, so it rides the surface
            // rather than cutting a straight grey edge across it.
            int n = Mathf.Max(1, Mathf.CeilToInt(len / 4f));
            float step = len / n;
            for (int i = 0; i < n; i++)
            {
                Transform s = Slice(t, laneX, z + i * step, step);
                Part(s, new Color(0.36f, 0.34f, 0.33f), new Vector3(0f, 0.04f, step * 0.5f), new Vector3(3.3f, 0.06f, step + 0.04f), false);
                // Grains, not one flat slab.
                if (i % 3 == 1 || n == 1)
                    for (int g = 0; g < 3; g++)
                        Part(s, new Color(0.50f, 0.48f, 0.46f),
                            new Vector3(Random.Range(-1.3f, 1.3f), 0.09f, Random.Range(0.3f, step - 0.3f)),
                            new Vector3(Random.Range(0.5f, 1.1f), 0.05f, Random.Range(0.5f, 1.4f)), false);
            }
        }
        else // Barrier
        {
            // A painted barrier: concrete body on the lane, striped so it
            // reads as a barrier and not a bench.
            Course.Place(t, new Vector3(laneX, 0f, z), Quaternion.Euler(-Pitch(z, len), 0f, 0f));
            Color orange = new Color(1f, 0.6f, 0.15f);
            Part(t, new Color(0.62f, 0.58f, 0.72f), new Vector3(0f, 0.5f, len * 0.5f), new Vector3(3f, 1f, len), false);   // cement body
            Part(t, new Color(0.92f, 0.88f, 0.86f), new Vector3(0f, 1f, len * 0.5f), new Vector3(3.06f, 0.16f, len + 0.06f), false);
            Part(t, new Color(0.16f, 0.12f, 0.24f), new Vector3(0f, 0.42f, -0.02f), new Vector3(2.8f, 0.6f, 0.06f), false); // face panel
            // oblique safety stripes
            for (float sx = -1.2f; sx <= 1.21f; sx += 0.4f)
                Part(t, orange, new Vector3(sx, 0.42f, -0.06f), new Vector3(0.18f, 0.62f, 0.05f), true).transform.localRotation = Quaternion.Euler(0f, 0f, 35f);
        }
        // Recorded only after its visual is built.
        list.Add(o);
    }

    static void Mats()
    {
        // Creates the three materials once and reuses them.
        if (mGold != null && mOrange != null && mRed != null) return;
        mGold = Util.Mat(new Color(1f, 0.82f, 0.2f), true);
        mOrange = Util.Mat(new Color(1f, 0.52f, 0.08f), true);
        mRed = Util.Mat(new Color(0.9f, 0.14f, 0.1f), true);
    }
    static void CoinPart(Transform parent, Material m, Vector3 scale)
    {
        // The collider is removed, and the 90° X rotation turns the flat face toward Z.
        GameObject g = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
        Destroy(g.GetComponent<Collider>());
        Renderer r = g.GetComponent<Renderer>();
        r.sharedMaterial = m;
        r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        g.transform.SetParent(parent, false);
        g.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
        g.transform.localScale = scale;
    }

    // The imported coin model. It lives on an inactive parent as a
    // template and gets cloned.
    static GameObject coinTemplate;
    static bool coinMissing;
    public static GameObject CoinTemplate()
    {
        // Cached; a previous failure is remembered in coinMissing so the load is not retried.
        if (coinTemplate != null) return coinTemplate;
        if (coinMissing) return null;
        GameObject src = Resources.Load<GameObject>("Models/coin");
        if (src == null) { coinMissing = true; return null; }
        GameObject host = new GameObject("CoinTemplate");
        GameObject g = Object.Instantiate(src, host.transform);
        g.transform.localPosition = Vector3.zero;
        // Cameras and lights inside the model are stripped.
        foreach (Camera c in g.GetComponentsInChildren<Camera>(true)) Object.Destroy(c.gameObject);
        foreach (Light l in g.GetComponentsInChildren<Light>(true)) Object.Destroy(l.gameObject);

        // The authored scale is recomputed from the mesh rather than trusted.
        Renderer[] parts = g.GetComponentsInChildren<Renderer>();
        // A model with no renderers also counts as missing.
        if (parts.Length == 0) { Object.Destroy(host); coinMissing = true; return null; }
        Bounds b = parts[0].bounds;
        foreach (Renderer r in parts) b.Encapsulate(r.bounds);
        float size = Mathf.Max(b.size.x, Mathf.Max(b.size.y, b.size.z));
        // Scales the model so its largest extent becomes 1 unit; the 0.0001 floor avoids division
        // by zero. Example: size 2.5 scales by 0.4.
        g.transform.localScale *= 1f / Mathf.Max(0.0001f, size);

        // Stand it on its thin axis so the disc faces the camera, then
        // center it on the origin.
        b = parts[0].bounds;
        foreach (Renderer r in parts) b.Encapsulate(r.bounds);
        Vector3 e = b.size;
        // The smallest extent is taken as the disc's thickness and rotated onto -Z.
        Vector3 thin = (e.x <= e.y && e.x <= e.z) ? Vector3.right : (e.y <= e.z ? Vector3.up : Vector3.forward);
        g.transform.rotation = Quaternion.FromToRotation(thin, Vector3.back) * g.transform.rotation;
        b = parts[0].bounds;
        foreach (Renderer r in parts) b.Encapsulate(r.bounds);
        // Shifts the model so the centre of its bounds sits at the host origin.
        g.transform.position += host.transform.position - b.center;

        // One material shared by every part, textured when coin_tex is
        // present and plain gold otherwise.
        Texture2D tex = Resources.Load<Texture2D>("Models/coin_tex");
        // The base is white when textured so the texture is not tinted.
        Material m = Util.Mat(tex != null ? Color.white : new Color(1f, 0.82f, 0.2f), false);
        if (tex != null)
        {
            if (m.HasProperty("_BaseMap")) m.SetTexture("_BaseMap", tex);
            if (m.HasProperty("_MainTex")) m.SetTexture("_MainTex", tex);
            if (m.HasProperty("_EmissionColor")) { m.EnableKeyword("_EMISSION"); m.SetTexture("_EmissionMap", tex); m.SetColor("_EmissionColor", Color.white * 0.4f); }
        }
        foreach (Renderer r in parts)
        {
            // Every slot gets the same material, with at least one slot.
            Material[] ms = new Material[Mathf.Max(1, r.sharedMaterials.Length)];
            for (int j = 0; j < ms.Length; j++) ms[j] = m;
            r.sharedMaterials = ms;
            r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        }
        // Inactive, so the template itself never renders.
        host.SetActive(false);
        coinTemplate = host;
        return host;
    }

    private void CoinAt(float x, float y, float z)
    {
        // Each coin gets a new parent at its course position; Update spins and destroys that
        // parent.
        GameObject tpl = CoinTemplate();
        if (tpl != null)
        {
            Transform g = new GameObject("Coin").transform;
            g.position = Course.ToWorld(x, y, z);
            GameObject inst = Object.Instantiate(tpl, g);
            inst.transform.localPosition = Vector3.zero;
            // A clone of the inactive host starts inactive, so it is switched on.
            inst.SetActive(true);
            coins.Add(new Coin { t = g, x = x, y = y, z = z, phase = Random.Range(0f, 360f) });
            return;
        }

        // Fallback when no model exists: three concentric discs.
        Mats();
        Transform t = new GameObject("Coin").transform;
        t.position = Course.ToWorld(x, y, z);
        CoinPart(t, mGold, new Vector3(0.9f, 0.06f, 0.9f));
        CoinPart(t, mOrange, new Vector3(0.64f, 0.07f, 0.64f));
        CoinPart(t, mRed, new Vector3(0.28f, 0.08f, 0.28f));
        coins.Add(new Coin { t = t, x = x, y = y, z = z, phase = Random.Range(0f, 360f) });
    }
    /// <summary>
    /// n coins on the lane centre at height y, starting at z and spaced step apart.
    /// </summary>
    private void CoinLine(int lane, float z, int n, float step, float y)
    {
        for (int i = 0; i < n; i++) CoinAt(LaneX(lane), y, z + i * step);
    }
}
