using System.Linq;
using UnityEngine;
using Xunit;

public class BootTests
{
    [Fact]
    public void Ride_scene_shows_the_loading_cover_then_the_intro_and_a_click_starts_the_ride()
    {
        var gm = Play.Boot();
        Player.Run(5);
        Assert.Contains("Загрузка...", Play.Screen);
        Play.Seconds(1.5f);
        Assert.DoesNotContain("Загрузка...", Play.Screen);
        Assert.True(gm.Intro);
        Assert.Contains("Сорок восемь тысяч за Академию", Play.Screen);
        foreach (var part in new[] { "Ground", "RoadTile", "Gate", "Lamp", "Crater", "Sky", "Earth", "Bike", "Blirbi", "Pizzeria" })
            Assert.NotNull(GameObject.Find(part));
        // Distinct compares these Vector3 positions with Equals, which is exact, so two panes
        // count as stacked only at identical coordinates.
        var panes = Object.FindObjectsOfType<Transform>().Where(t => t.name == "Window").Select(t => t.position).ToList();
        Assert.Equal(panes.Count, panes.Distinct().Count());   // spread over the buildings' faces, none stacked

        Play.Key(KeyCode.Escape);                     // no pause in the intro: a click still skips it
        Assert.False(gm.Paused);
        Player.Click();
        Player.Run(2);
        float z = gm.Bike.Z;
        Play.Seconds(1f);
        Assert.Equal(GState.Playing, gm.State);
        Assert.False(gm.Intro);
        // Within the one second after the click frames, the bike must gain more than 5 units of Z.
        Assert.True(gm.Bike.Z > z + 5f);
        Assert.Contains("Рикс", Play.Screen);
        Assert.Contains("км/ч", Play.Screen);
        Assert.Empty(Player.Errors);
    }

    [Fact]
    public void Intro_shows_the_captions_in_turn_then_hands_the_ride_over_at_a_locked_18()
    {
        var gm = Play.Boot();
        Play.Seconds(2f);
        Assert.Contains("Блирби", Play.Screen);
        Play.Seconds(3f);                             // 5 с: дядя отвечает
        Assert.Contains("Будут. Сегодня целых три", Play.Screen);
        Play.Seconds(3.5f);                           // 8.5 с: коробки на багажнике
        Assert.Contains("Воздуха на Луне нет", Play.Screen);
        Assert.True(gm.Intro);
        Assert.Equal(3, System.Array.FindAll(gm.Bike.gameObject.GetComponentsInChildren<Transform>(), b => b.name == "PizzaBox").Length);
        Play.Seconds(4f);                             // 12.5 с: поехали
        Assert.Contains("Поняла. Поехали!", Play.Screen);
        Assert.Equal(0f, gm.Bike.Speed);

        Play.Seconds(1f);
        Assert.False(gm.Intro);
        Assert.NotNull(gm.Bike.Rider);
        Assert.True(gm.Bike.Locked);
        Play.Seconds(1.5f);
        // Times here are cumulative: the intro has ended by 13.5 s, the lock holds the speed near
        // 18 at 15 s, and it is released by 16 s.
        Assert.InRange(gm.Bike.Speed, 17.5f, 18f);
        Play.Seconds(1f);
        Assert.False(gm.Bike.Locked);
    }
}
