using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// <summary>The route's last segment, the story dialog "Заказ из ниоткуда", and the end screen after it.</summary>
public class StoryTests
{
    static Line[] StoryLines { get { return Stages.Build().Find(s => s.title == "Заказ из ниоткуда").lines; } }

    /// <summary>
    /// Rides the whole route the way the game runs it, sped up by moving the bike: each delivery's
    /// throw zone is entered and then driven past ("Проехала мимо!"), or, with hitFirst, Рикс is
    /// hit with one pizza; once the radio line is over the bike is moved on through the cooldown
    /// until the next segment starts; the ride home is moved on to where the bike starts to slow
    /// before the pizzeria and ridden in from there.
    /// </summary>
    static GameManager RideToStoryDialog(bool hitFirst = false)
    {
        var gm = RideHome(hitFirst);
        Assert.True(Play.Until(() => gm.State == GState.Dialog, 20));
        return gm;
    }

    /// <summary>The route up to where the ride home starts to slow before the pizzeria; resolved(i) after each delivery.</summary>
    static GameManager RideHome(bool hitFirst = false, System.Action<int> resolved = null)
    {
        var gm = Play.Ride();
        Play.Seconds(2.5f);                 // the start pull is over, the speed is kept at 18
        for (int i = 0; i < 3; i++)
        {
            var t = gm.Targets[0];
            var o = t.Def;
            // The throw zone runs from zoneBefore + zoneHalf before the target to zoneBefore −
            // zoneHalf before it. This puts the bike 2 units past the zone's start.
            gm.Bike.Z = t.Pos.z - o.zoneBefore - o.zoneHalf + 2f;     // just inside the throw zone
            Player.Run(1);
            Assert.True(gm.AimActive);
            if (hitFirst && i == 0)
            {
                Player.MouseTo(914, 660);   // 38° to the right, 14° up
                Player.Run(1);
                Player.MouseDown();
                Player.Run(65);             // full strength
                Player.MouseUp();
                Assert.True(Play.Until(() => t.Resolved, 10));
                // The route starts with three pizzas, and this one throw uses one.
                Assert.Equal(2, gm.PizzaLeft);
            }
            else
            {
                // This is 1 unit past the zone's far end, so the delivery resolves as a miss
                // without a throw.
                gm.Bike.Z = t.Pos.z - o.zoneBefore + o.zoneHalf + 1f; // just past it
                Player.Run(1);
                Assert.True(t.Resolved);
            }
            resolved?.Invoke(i);
            // the customer's radio line, then the cooldown distance: the next segment starts
            Assert.True(Play.Until(() => !gm.RadioBusy, 40));
            // For the first two deliveries the bike is pushed on until the next customer's target
            // appears; after the last one it is pushed until the bike jams, which is where the
            // ride home starts to slow before the pizzeria. Leaving the Playing state also ends
            // the loop.
            while (gm.State == GState.Playing && (i < 2 ? gm.Targets.Count == 0 : !gm.Bike.Jammed))
            {
                gm.Bike.Z += 4f;
                Player.Run(1);
            }
        }
        return gm;
    }

    /// <summary>The part of a dialog line typed so far ("" before the first letter).</summary>
    static string Typed(string line)
    {
        // Size 26 picks out the dialog text. StartsWith also matches a line that is only partly
        // typed.
        return Player.Shown().Where(t => t.size == 26 && line.StartsWith(t.text)).Select(t => t.text).FirstOrDefault() ?? "";
    }

    static void Through(GameManager gm)
    {
        // Each line takes two presses, one to finish typing it and one to go on. After the last
        // line the second press leads to the end screen.
        for (int i = 0; i < 2 * StoryLines.Length; i++) Play.Key(KeyCode.Return);
        Assert.Equal(GState.End, gm.State);
    }

    [Fact]
    public void Story_dialog_types_its_lines_Enter_or_a_click_completes_one_then_shows_the_next_and_the_last_leads_to_the_end_screen()
    {
        var gm = RideToStoryDialog();
        var lines = StoryLines;
        Assert.Equal(5, lines.Length);

        Player.Run(12);
        string early = Typed(lines[0].text);
        Player.Run(12);
        string later = Typed(lines[0].text);
        Assert.Contains("Заказ из ниоткуда", Play.Screen);
        Assert.Contains("Блирби", Play.Screen);
        Assert.Contains("1 / 5", Play.Screen);
        Assert.True(early.Length > 0 && later.Length > early.Length && later.Length < lines[0].text.Length,
            "typed: '" + early + "' then '" + later + "'");

        for (int i = 0; i < lines.Length; i++)
        {
            if (i < 3) Play.Key(KeyCode.Return); else Play.Click(640, 360);   // completes the line
            Assert.Equal(lines[i].text, Typed(lines[i].text));
            Assert.Contains((i + 1) + " / 5", Play.Screen);
            Assert.Equal(GState.Dialog, gm.State);

            if (i < 3) Play.Key(KeyCode.Return); else Play.Click(640, 360);   // the next line
            if (i + 1 < lines.Length)
            {
                Assert.Contains((i + 2) + " / 5", Play.Screen);
                Assert.Contains(lines[i + 1].who, Play.Screen);
                // The next line must not appear complete at once.
                Assert.NotEqual(lines[i + 1].text, Typed(lines[i + 1].text));  // typed from the start again
            }
        }
        Assert.Equal(GState.End, gm.State);
        Assert.Contains("ИТОГИ", Play.Screen);
        Assert.Empty(Player.Errors);
    }

    [Fact]
    public void After_a_delivery_the_customer_speaks_on_the_radio_and_the_ride_home_slows_in_at_the_pizzeria()
    {
        var gm = RideHome(resolved: i =>
        {
            // Only the first delivery's radio line is checked.
            if (i > 0) return;
            Assert.True(Play.Until(() => Play.Screen.Contains("Передай дяде, что я всё ещё жду."), 15f));
            Assert.Contains("Рикс", Play.Screen);
        });
        Assert.Contains("MOON SLICE", Play.Screen);          // the card's place and the label over the pizzeria
        Assert.Contains("Дядя", Play.Screen);
        float slowest = gm.Bike.Speed;
        // The lowest speed is tracked every frame until the dialog opens.
        Assert.True(Play.Until(() => { slowest = Mathf.Min(slowest, gm.Bike.Speed); return gm.State == GState.Dialog; }, 20f));
        Assert.True(slowest <= 4f, "slowest " + slowest);
        Assert.Empty(Player.Errors);
    }

    [Fact]
    public void End_screen_shows_the_route_results_plays_the_finish_sound_and_R_starts_the_ride_again()
    {
        var gm = RideToStoryDialog(hitFirst: true);
        Through(gm);
        int frames = Player.FrameCount;

        string s = Play.Screen;
        Assert.Contains("ИТОГИ", s);
        Assert.Contains("Чаевые: " + gm.Tips, s);
        Assert.Contains("Монеты: " + gm.Coins, s);
        // With hitFirst only the first delivery is hit, so the result is one delivered out of
        // three and one throw that hit out of one.
        Assert.Contains("Доставлено: 1 из 3", s);
        Assert.Contains("Точность бросков: 100%  (1 из 1)", s);
        var time = Regex.Match(s, @"Время в пути: (\d+):(\d\d)");
        Assert.True(time.Success, s);
        int seconds = int.Parse(time.Groups[1].Value) * 60 + int.Parse(time.Groups[2].Value);
        // The ride time must be at least 30 s and at most the frames run so far divided by 60. For
        // example, 3000 frames allow up to 50 s.
        Assert.InRange(seconds, 30, frames / 60);
        Assert.Contains(Object.FindObjectsOfType<AudioSource>(), a => a.clip != null && a.clip.name == "sfx_end" && a.isPlaying);

        Play.Key(KeyCode.R);
        Assert.Equal("Game", Player.ActiveScene);
        var fresh = GameManager.I;
        Assert.NotSame(gm, fresh);
        Assert.Equal(0, fresh.Tips);
        Play.Seconds(1.5f);
        Assert.Equal(GState.Playing, fresh.State);
        Assert.True(fresh.Intro);
        Assert.Contains("Сорок восемь тысяч за Академию", Play.Screen);
        Player.Click();
        Player.Run(1);
        // Size 24 is the HUD tips count.
        Assert.Contains(Player.Shown(), t => t.size == 24 && t.text == "0");   // the HUD's tips count from 0 again
        Assert.Empty(Player.Errors);
    }

    [Fact]
    public void End_screen_Esc_loads_the_main_menu()
    {
        var gm = RideToStoryDialog();
        Through(gm);
        Assert.Contains("Esc: главное меню", Play.Screen);

        Play.Key(KeyCode.Escape);
        Assert.Equal("MainMenu", Player.ActiveScene);
        Assert.NotSame(gm, GameManager.I);
        Assert.Equal(GState.Menu, GameManager.I.State);
        Play.Seconds(1.5f);
        Assert.Contains("ИГРАТЬ", Play.Screen);
        Assert.Empty(Player.Errors);
    }
}
