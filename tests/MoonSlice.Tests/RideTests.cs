/*
 * Tests riding: lane changes, speeding up, jumping, overheating and coolant pickups, holes and
 * coins, dust clouds, road tiles and gates, and the engine sounds. Most tests start with
 * Play.Ride, then set bike or game fields directly to reach a situation quickly, and poll with
 * Play.Until until the expected state appears within a time limit. LaneAndZ turns an obstacle's
 * world position back into a lane and course distance, so a test can steer the bike into it with A
 * presses.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class RideTests
{
    [Fact]
    public void A_and_D_change_lane_W_speeds_up_and_Space_jumps_while_the_bike_rides_on()
    {
        var gm = Play.Ride();
        float z0 = gm.Bike.Z;
        Play.Key(KeyCode.A);
        Play.Seconds(0.4f);
        // After one A the bike stands at X 0, and one D moves it to 3.3, so one lane step is 3.3
        // units.
        Assert.Equal(0f, gm.Bike.X, 2);
        Play.Key(KeyCode.D);
        Play.Seconds(0.4f);
        Assert.Equal(3.3f, gm.Bike.X, 2);

        Play.Seconds(1.6f);                      // the start's speed lock is over
        float v = gm.Bike.Speed;
        Player.Hold(KeyCode.W);
        Play.Seconds(0.6f);
        Player.Release(KeyCode.W);
        // Holding W for 0.6 s must add more than 4 units of speed.
        Assert.True(gm.Bike.Speed > v + 4f);

        Play.Key(KeyCode.Space);
        Play.Seconds(0.3f);
        Assert.True(gm.Bike.Y > 0.3f);
        // Waits until the bike is falling and near the ground, then runs one more frame so it
        // settles at exactly Y 0 and Vy 0.
        Assert.True(Play.Until(() => gm.Bike.Vy <= 0f && gm.Bike.Y < 0.01f, 5f));
        Player.Run(1);
        Assert.Equal(0f, gm.Bike.Vy);            // landed: settled on the road
        Assert.Equal(0f, gm.Bike.Y);
        Assert.True(gm.Bike.Z > z0 + 100f);
        Assert.Empty(Player.Errors);
    }

    [Fact]
    public void Riding_over_20_5_overheats_the_engine_and_a_coolant_cools_it()
    {
        var gm = Play.Ride();
        Play.Seconds(2.3f);
        // Heat starts at 0.95, so holding W pushes it over the overheat threshold within the 3 s
        // limit.
        gm.Bike.Heat = 0.95f;                    // close to the overheat
        Player.Hold(KeyCode.W);
        Assert.True(Play.Until(() => gm.Bike.Overheated, 3f));
        Assert.True(Play.Until(() => Play.Screen.Contains("Перегрев! Двигатель остывает"), 1f));
        Play.Seconds(1f);
        // While overheated the speed stays at or below 6 even with W held, and when cooling ends
        // the heat is back at 0.4.
        Assert.True(gm.Bike.Speed <= 6f);        // capped with the gas held
        Assert.True(Play.Until(() => !gm.Bike.Overheated, 2.5f));
        Assert.Equal(0.4f, gm.Bike.Heat, 2);
        Player.Release(KeyCode.W);

        // past the first delivery's quiet stretch coolants come; steer into the first one
        typeof(ObstacleField).GetField("coolHintShown", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
        // Placed at 760 with speed 18, the bike is beyond the first delivery's quiet stretch,
        // where coolants spawn.
        gm.Bike.Z = 760f; gm.Bike.Speed = 18f;
        Assert.True(Play.Until(() => GameObject.Find("Coolant") != null, 30f));
        var (lane, z) = LaneAndZ(GameObject.Find("Coolant").transform.position, gm.Bike.Z);
        Assert.True(Play.Until(() => gm.Bike.Z > z - 25f, 25f));
        // One A per lane between lane 2 and the coolant's lane; with a coolant in lane 0 that
        // means two presses. This assumes the bike is still in lane 2.
        for (int l = 2; l > lane; l--) Play.Key(KeyCode.A);
        Assert.True(Play.Until(() => gm.Bike.Z > z - 6f, 3f));
        // h holds the previous frame's heat, so drop is the change over a single frame, and a drop
        // above 0.3 marks the pickup frame.
        float h = gm.Bike.Heat = 0.8f, drop = 0f;
        Assert.True(Play.Until(() => { drop = h - gm.Bike.Heat; h = gm.Bike.Heat; return drop > 0.3f; }, 2f));
        Assert.InRange(drop, 0.44f, 0.47f);      // Cool(0.45) in one frame
        Assert.True(Play.Until(() => Play.Screen.Contains("Охладитель! Двигатель остыл"), 1f));
        Assert.Empty(Player.Errors);
    }

    [Fact]
    public void Cool_during_overheating_ends_the_cooling_early()
    {
        var gm = Play.Ride();
        Play.Seconds(2.3f);
        gm.Bike.Heat = 0.95f;
        Player.Hold(KeyCode.W);
        Assert.True(Play.Until(() => gm.Bike.Overheated, 3f));
        // A coolant taken during an overheat must end it within 0.6 s, leaving the heat at 0.4.
        gm.Bike.Cool(0.45f);
        Assert.True(Play.Until(() => !gm.Bike.Overheated, 0.6f));
        Assert.Equal(0.4f, gm.Bike.Heat, 2);
        Play.Seconds(1f);
        Assert.True(gm.Bike.Speed > 12f);        // the gas works again
        Player.Release(KeyCode.W);
    }

    [Fact]
    public void A_hole_in_the_lane_costs_50_tips_and_the_combo_and_coins_add_10_tips_each()
    {
        var gm = Play.Ride();
        gm.Tips = 120; gm.Combo = 3;
        Assert.True(Play.Until(() => gm.Coins > 0, 5f));
        // One coin adds 10 tips: 120 becomes 130.
        Assert.Equal(130, gm.Tips);
        Assert.True(Play.Until(() => gm.Combo == 0, 8f));    // the bike met a hole
        Assert.True(gm.Coins > 1);
        // Coins add 10 each and the hole takes 50. With 3 coins: 120 + 30 - 50 = 100.
        Assert.Equal(120 + 10 * gm.Coins - 50, gm.Tips);
        Assert.True(gm.Bike.Speed < 10f);
        Assert.True(Play.Until(() => Play.Screen.Contains("Дядя") && Play.Screen.Contains("Минус 50"), 2f));
        Assert.Empty(Player.Errors);
    }

    [Fact]
    public void Dust_in_the_lane_holds_the_bike_back_all_the_way_through_the_cloud()
    {
        var gm = Play.Ride();
        Play.Seconds(2.3f);
        gm.Bike.Z = 760f;
        // The bike is pushed 2 units forward on every polled frame, so it reaches a dust cloud
        // sooner.
        Assert.True(Play.Until(() => { gm.Bike.Z += 2f; return GameObject.Find("Dust") != null; }, 20f));
        // Heat is reset so the overheat cap cannot be what limits the speed inside the cloud.
        gm.Bike.Speed = 18f; gm.Bike.ResetHeat();
        // Index 1 skips the cloud's own Transform, which GetComponentsInChildren returns first.
        var slice = GameObject.Find("Dust").GetComponentsInChildren<Transform>()[1];   // the cloud's first slice
        var (lane, z) = LaneAndZ(slice.position, gm.Bike.Z);
        Assert.True(Play.Until(() => gm.Bike.Z > z - 25f, 40f));
        for (int l = 2; l > lane; l--) Play.Key(KeyCode.A);
        // 20 units past the first slice is deep inside the cloud, so the speed is checked there
        // rather than at its edge.
        Assert.True(Play.Until(() => gm.Bike.Z > z + 20f, 4f));
        Assert.InRange(gm.Bike.Speed, 10.9f, 11.1f);   // pulled down to 11 in the cloud, not only at its edge
        Assert.Contains("Пыль в двигателе!", Play.Screen);
        Assert.Empty(Player.Errors);
    }

    // The obstacle's lane and place along the course, from where it stands in the world.
    static (int, float) LaneAndZ(Vector3 p, float from)
    {
        // Brute-force search: every lane is sampled every 0.25 units over 200 units ahead of from,
        // which is 800 points per lane, and the point nearest p wins. An obstacle more than 200
        // units ahead gets the sample at the edge of that range.
        var best = (lane: 0, z: 0f, d: float.MaxValue);
        for (int l = 0; l < 3; l++)
            for (float z = from; z < from + 200f; z += 0.25f)
            {
                float d = (Course.ToWorld(ObstacleField.LaneX(l), 0f, z) - p).magnitude;
                if (d < best.d) best = (l, z, d);
            }
        return (best.lane, best.z);
    }
}

public class RoadTests
{
    [Fact]
    public void Road_and_gates_follow_the_bike_and_a_jump_into_a_beam_costs_50_tips()
    {
        var gm = Play.Ride();
        // A beam stands at every multiple of GateSpacing and reaches less than BeamDepth past it.
        // It is missing halfway between gates, and a gap added 10 units past the third gate
        // removes that gate's beam.
        Assert.True(RoadTiles.BeamAt(RoadTiles.GateSpacing));
        Assert.True(RoadTiles.BeamAt(2 * RoadTiles.GateSpacing + RoadTiles.BeamDepth * 0.4f));
        Assert.False(RoadTiles.BeamAt(1.5f * RoadTiles.GateSpacing));
        Assert.False(RoadTiles.BeamAt(2 * RoadTiles.GateSpacing + RoadTiles.BeamDepth));
        RoadTiles.AddGap(3 * RoadTiles.GateSpacing + 10f);
        Assert.False(RoadTiles.BeamAt(3 * RoadTiles.GateSpacing));

        gm.Tips = 120;
        // 2 units before the first gate, at height 4.5 and still rising, the bike flies into the
        // beam: 120 - 50 = 70 tips.
        gm.Bike.Z = RoadTiles.GateSpacing - 2f; gm.Bike.Y = 4.5f; gm.Bike.Vy = 0.5f;
        Play.Seconds(0.3f);
        Assert.Equal(70, gm.Tips);
        Assert.True(Play.Until(() => Play.Screen.Contains("Врезалась в ворота! Минус 50 чаевых"), 2f));

        gm.Bike.Z = 1000f;
        Player.Run(2);
        float bz = gm.Bike.Z;
        var parts = Object.FindObjectsOfType<Transform>();
        // Once the bike jumps to Z 1000 the gate at 7 × GateSpacing must exist. Tiles sit on
        // 8-unit steps, so with bz ≈ 1000.5 a tile is expected at floor(1000.5 / 8) × 8 = 1000.
        Assert.Contains(parts, t => t.name == "Gate" && Near(t.position, Course.ToWorld(0f, 0f, 7 * RoadTiles.GateSpacing)));
        Assert.Contains(parts, t => t.name == "RoadTile" && Near(t.position, Course.ToWorld(0f, 0f, 8f * Mathf.Floor(bz / 8f))));

        // Booting again must bring back the beam removed by AddGap.
        Play.Boot();                              // a new ride scene clears the gaps
        Assert.True(RoadTiles.BeamAt(3 * RoadTiles.GateSpacing));
        Assert.Empty(Player.Errors);
    }

    /// <summary>
    /// Positions match when they lie within 0.01 units of each other.
    /// </summary>
    static bool Near(Vector3 a, Vector3 b) { return (a - b).magnitude < 0.01f; }
}

public class EngineSoundTests
{
    [Fact]
    public void The_start_clip_plays_at_the_engine_start_and_the_loop_follows_the_speed()
    {
        var gm = Play.Boot();
        var sources = gm.gameObject.GetComponentsInChildren<AudioSource>();
        // Single throws unless exactly one source has that clip name.
        var start = sources.Single(s => s.clip.name == "engine_start");
        var loop = sources.Single(s => s.clip.name == "engine_loop");
        Player.Run(2);
        Assert.False(start.isPlaying);
        Assert.True(Play.Until(() => start.isPlaying, 12f));
        Assert.True(gm.Intro);
        Assert.Equal(0f, loop.volume);
        Assert.True(Play.Until(() => loop.volume > 0f, 4f));
        // The loop volume rises by 1.4 per second, about 0.0233 per 60 fps frame, so the first
        // non-zero value is at most one step.
        Assert.True(loop.volume <= 1.4f / 60f + 0.001f);      // rising at 1.4/s
        Assert.True(Play.Until(() => !gm.Intro, 6f));

        Play.Seconds(2.5f);
        Player.Hold(KeyCode.S);
        Play.Seconds(1.5f);
        // Values are taken after 1.5 s of braking with S. The following 3 s of W must raise the
        // volume by more than 0.05 and the pitch by more than 0.5.
        float lowVol = loop.volume, lowPitch = loop.pitch;
        Player.Release(KeyCode.S);
        Player.Hold(KeyCode.W);
        Play.Seconds(3f);
        Player.Release(KeyCode.W);
        Assert.True(loop.isPlaying);
        Assert.True(loop.volume > lowVol + 0.05f);
        Assert.True(loop.pitch > lowPitch + 0.5f);
        Assert.Empty(Player.Errors);
    }
}
