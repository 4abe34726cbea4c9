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

        Player.Click();
        Player.Run(2);
        float z = gm.Bike.Z;
        Play.Seconds(1f);
        Assert.Equal(GState.Playing, gm.State);
        Assert.False(gm.Intro);
        Assert.True(gm.Bike.Z > z + 5f);
        Assert.Contains("Рикс", Play.Screen);
        Assert.Contains("км/ч", Play.Screen);
        Assert.Empty(Player.Errors);
    }
}
