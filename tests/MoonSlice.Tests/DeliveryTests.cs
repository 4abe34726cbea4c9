/*
 * Plays deliveries to the first customer. ToZone and SlowInZone put the bike 70 units short of a
 * target and ride on until aiming turns on. One fact then aims and throws with the mouse; the
 * others call Fly to send a pizza through a chosen point. Each fact checks how the target resolves
 * and what Tips, Combo and PizzaLeft become.
 */
using UnityEngine;
using Xunit;

public class DeliveryTests
{
    /// <summary>The bike put just before the first customer's throw zone, riding on until the aim comes on.</summary>
    static Target ToZone(GameManager gm)
    {
        var t = gm.Targets[0];
        gm.Bike.Z = t.Pos.z - 70f;
        Assert.True(Play.Until(() => gm.AimActive, 5f));
        return t;
    }

    [Fact]
    public void A_throw_at_the_window_from_the_zone_resolves_the_delivery_with_tips()
    {
        var gm = Play.Ride();
        var t = ToZone(gm);
        Play.Seconds(0.5f);
        Assert.Contains("Зона броска!", Play.Screen);
        Assert.Contains("ЗОНА БРОСКА", Play.Screen);
        Assert.Contains("3 / 3", Play.Screen);
        // While aiming is on, game time runs below half speed.
        Assert.True(Time.timeScale < 0.5f);

        Play.Until(() => gm.Bike.Z >= t.Pos.z - 31f, 10f);   // бросать заранее: пицца летит больше секунды
        Player.MouseTo(1280, 720);          // вправо и полого
        Player.Run(1);
        Assert.Contains("Курс: 90° вправо   Угол: 8°", Play.Screen);
        Player.MouseDown();
        Play.Seconds(1f);
        Player.MouseUp();
        Player.Run(1);
        // Holding the button for one second and then releasing throws one pizza: three left become
        // two, with one in flight.
        Assert.Equal(2, gm.PizzaLeft);
        Assert.Single(gm.Pizzas);
        Assert.True(Play.Until(() => t.Resolved, 5f));

        Player.Run(30);
        Assert.Matches("Идеально!|Хорошо!", Play.Screen);
        Assert.True(gm.Tips >= 50);
        Assert.Equal(1, gm.Combo);
        Assert.Empty(gm.Targets);
        Assert.Contains("2 / 3", Play.Screen);
    }

    // ---------- правила полёта пиццы ----------

    /// <summary>A pizza from the bike that reaches the target's side at `cross` one second later.</summary>
    static void Fly(GameManager gm, Target t, Vector3 cross)
    {
        var p0 = new Vector3(gm.Bike.X, GameManager.ThrowHeight, gm.Bike.Z);
        // Adding G/2 to the vertical speed cancels one second of fall. If G were 10 and cross lay
        // 2 below p0, v.y would be 3, and after one second the pizza would sit at 3 − 5 = −2
        // relative to p0.
        var v = new Vector3(cross.x - p0.x, cross.y - p0.y + GameManager.G / 2f, cross.z - p0.z);
        var p = new GameObject("Pizza").AddComponent<Pizza>();
        p.Init(p0, v);
        // Registering the pizza and taking one from PizzaLeft by hand matches what the mouse throw
        // above does.
        gm.Pizzas.Add(p);
        gm.PizzaLeft--;
    }

    static GameManager SlowInZone(out Target t)
    {
        var gm = Play.Ride();
        Play.Until(() => !gm.Bike.Locked, 5f);
        t = ToZone(gm);
        gm.Bike.Speed = gm.Bike.MinSpeed;
        return gm;
    }

    [Fact]
    public void Hits_within_the_perfect_radius_pay_100_and_within_the_edge_radius_50()
    {
        Target t;
        var gm = SlowInZone(out t);
        Fly(gm, t, t.Pos + new Vector3(0, 0, t.PerfectR - 0.3f));
        Assert.True(Play.Until(() => t.Resolved, 3f));
        Player.Run(30);
        Assert.Equal(105, gm.Tips);                    // 100 + комбо 1 × 5
        Assert.Contains("Идеально!", Play.Screen);

        // SlowInZone starts a new ride, so Tips starts again from zero: 50 for an edge hit plus
        // combo 1 × 5 gives 55.
        gm = SlowInZone(out t);
        // For this to score as an edge hit rather than a perfect one, EdgeR − 0.3 must exceed
        // PerfectR.
        Fly(gm, t, t.Pos + new Vector3(0, t.EdgeR - 0.3f, 0));
        Assert.True(Play.Until(() => t.Resolved, 3f));
        Player.Run(30);
        Assert.Equal(55, gm.Tips);
        Assert.Contains("Хорошо!", Play.Screen);
    }

    [Fact]
    public void Misses_say_short_long_or_smashed_and_only_the_last_pizza_fails_the_delivery()
    {
        Target t;
        var gm = SlowInZone(out t);
        Fly(gm, t, new Vector3(gm.Bike.X, -3f, t.Pos.z));           // до борта не долетает
        Assert.True(Play.Until(() => gm.Pizzas.Count == 0, 3f));
        Player.Run(60);
        Assert.Contains("Недолёт!", Play.Screen);
        // A miss that leaves pizzas in hand keeps the target open for another throw.
        Assert.False(t.Resolved);

        Fly(gm, t, t.Pos + new Vector3(0, 4f, 0));                  // над крышей дома
        Assert.True(Play.Until(() => gm.Pizzas.Count == 0, 3f));
        Player.Run(60);
        Assert.Contains("Перелёт!", Play.Screen);
        Assert.False(t.Resolved);

        Fly(gm, t, t.Pos + new Vector3(0, -1f, t.EdgeR + 0.1f));    // в стену рядом с окном, последняя пицца
        Assert.True(Play.Until(() => t.Resolved, 3f));
        Player.Run(60);
        Assert.Contains("Мимо!", Play.Screen);
        // When the last pizza misses, the target resolves as failed: no tips, the combo falls back
        // to 0, and aiming turns off.
        Assert.Equal(0, gm.Tips);
        Assert.Equal(0, gm.Combo);
        Assert.False(gm.AimActive);
    }
}
