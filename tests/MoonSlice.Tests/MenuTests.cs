/*
 * Drives the pause menu, the settings panel and the main menu through simulated mouse and key
 * input, then checks the text on screen and the engine state. Slider and button positions are
 * worked out from fixed layout numbers, so they must move together with the panel and menu drawing
 * code. Each test begins and ends by deleting the prefs file, so every test starts from default
 * settings and none leaks saved values into the next.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>The pause with its settings panel, settings kept across start-ups, and the main menu.</summary>
public class MenuTests : IDisposable
{
    /// <summary>
    /// Screen width; every click uses x = W / 2 = 640, the centre where the buttons sit.
    /// </summary>
    const float W = 1280f;
    // Settings.DrawPanel(W, 215): sliders 250 px wide from x = W/2 - 270 + 200
    const float SliderX = W / 2f - 270f + 200f, VolumeY = 215f + 12f + 10f, BrightnessY = 215f + 64f + 12f + 10f;

    // the settings land in the prefs file: start and leave every test with none
    public MenuTests() { File.Delete(Play.Prefs); }
    public void Dispose() { File.Delete(Play.Prefs); }

    /// <summary>Presses the left button on a slider, drags it to x and lets it go.</summary>
    static void Drag(float y, float fromX, float toX)
    {
        // Each step runs a frame of its own, so the GUI sees hover, press, move and release
        // separately. With SliderX = 640 - 270 + 200 = 570, a drag to SliderX + 70 = 640 leaves
        // the knob 70 px into the 250 px track.
        Player.MouseTo(fromX, y); Player.Run(1);
        Player.MouseDown(); Player.Run(1);
        Player.MouseTo(toX, y); Player.Run(1);
        Player.MouseUp(); Player.Run(1);
    }

    /// <summary>
    /// Checks all four main-menu captions are in the screen text, which tells whether the menu is
    /// showing.
    /// </summary>
    static void MenuShowsItsFourButtons(string screen)
    {
        foreach (var caption in new[] { "ИГРАТЬ", "СОХРАНЕНИЯ", "НАСТРОЙКИ", "ВЫХОД" })
            Assert.Contains(caption, screen);
    }

    [Fact]
    public void Pause_stops_time_and_sound_its_slider_sets_the_volume_and_it_goes_on_or_back_to_the_menu()
    {
        var gm = Play.Ride();
        Play.Key(KeyCode.P);
        // Bike Z is taken after pausing, so an unchanged Z after half a second shows the ride is
        // frozen.
        float z = gm.Bike.Z;
        Play.Seconds(0.5f);
        Assert.True(gm.Paused);
        Assert.Contains("ПАУЗА", Play.Screen);
        Assert.Equal(0f, Time.timeScale);
        Assert.True(AudioListener.pause);
        Assert.Equal(z, gm.Bike.Z);

        // 70 / 250 = 0.28, so the volume becomes 0.28 and the label reads 28%.
        Drag(VolumeY, SliderX + 130f, SliderX + 70f);   // to 70 of 250 px
        Assert.Equal(0.28f, AudioListener.volume, 2);
        Assert.Contains("28%", Play.Screen);

        Play.Click(W / 2f, 458f + 28f);   // "Продолжить"
        Play.Seconds(0.5f);
        Assert.False(gm.Paused);
        Assert.DoesNotContain("ПАУЗА", Play.Screen);
        Assert.Equal(1f, Time.timeScale);
        Assert.False(AudioListener.pause);
        // More than 2 units covered in half a second shows the ride runs again after resuming.
        Assert.True(gm.Bike.Z > z + 2f);

        Play.Key(KeyCode.Escape);
        Assert.True(gm.Paused);
        // The scene switches at once on the click; the menu state and its buttons are checked only
        // after 1.5 s.
        Play.Click(W / 2f, 536f + 29f);   // "В меню"
        Assert.Equal("MainMenu", Player.ActiveScene);
        Play.Seconds(1.5f);
        Assert.Equal(GState.Menu, GameManager.I.State);
        Assert.Equal(1f, Time.timeScale);
        MenuShowsItsFourButtons(Play.Screen);
        Assert.Empty(Player.Errors);
    }

    [Fact]
    public void Volume_and_brightness_set_on_the_panel_come_back_at_the_next_start()
    {
        Play.Boot("MainMenu");
        Play.Seconds(1.5f);
        // Menu buttons are stacked 84 px apart from y = 250, and +33 aims inside one; the third
        // button (index 2) is clicked at y = 451.
        Play.Click(W / 2f, 250f + 2 * 84f + 33f);   // НАСТРОЙКИ
        Drag(VolumeY, SliderX + 200f, SliderX + 70f);        // 28%
        // Brightness is 0.5 plus the knob's share of the 250 px track: 210 / 250 = 0.84, so 1.34.
        Drag(BrightnessY, SliderX + 100f, SliderX + 210f);   // 0.5 + 0.84 = 134%
        Assert.Equal(0.28f, Settings.Volume, 2);
        Assert.Equal(1.34f, Settings.Brightness, 2);

        // The values in memory are overwritten before the reboot, so reading 0.28 and 1.34
        // afterwards proves they were loaded from the prefs file.
        Settings.Volume = 1f;
        Settings.Brightness = 1f;
        Play.Boot("MainMenu");
        Assert.Equal(0.28f, Settings.Volume, 2);
        Assert.Equal(1.34f, Settings.Brightness, 2);
        Assert.Equal(0.28f, AudioListener.volume, 2);
        Assert.Empty(Player.Errors);
    }

    [Fact]
    public void Main_menu_stays_put_with_four_buttons_and_ИГРАТЬ_loads_the_ride_with_its_cover_and_intro()
    {
        var gm = Play.Boot("MainMenu");
        Play.Seconds(3f);
        Assert.Equal(GState.Menu, gm.State);
        Assert.Contains("MOON SLICE", Play.Screen);   // the logo's caption where its picture is missing
        MenuShowsItsFourButtons(Play.Screen);

        // The first button (index 0) is clicked at y = 283.
        Play.Click(W / 2f, 250f + 33f);   // ИГРАТЬ
        Assert.Equal("Game", Player.ActiveScene);
        // The loading cover shows right after the scene switch and is gone 1.5 s later.
        Assert.Contains("Загрузка...", Play.Screen);
        Play.Seconds(1.5f);
        Assert.DoesNotContain("Загрузка...", Play.Screen);
        Assert.True(GameManager.I.Intro);
        Assert.Contains("Сорок восемь тысяч за Академию", Play.Screen);
        Assert.Empty(Player.Errors);
    }

    [Fact]
    public void Menu_buttons_show_the_saves_note_open_settings_and_back_and_quit()
    {
        const string note = "Сохранений нет: каждая смена начинается заново";
        Play.Boot("MainMenu");
        Play.Seconds(1.5f);

        // The note stays up for at least 2 s and is gone by 3.5 s.
        Play.Click(W / 2f, 250f + 84f + 33f);   // СОХРАНЕНИЯ
        Assert.Contains(note, Play.Screen);
        Play.Seconds(2f);
        Assert.Contains(note, Play.Screen);
        Play.Seconds(1.5f);
        Assert.DoesNotContain(note, Play.Screen);

        Play.Click(W / 2f, 250f + 2 * 84f + 33f);   // НАСТРОЙКИ
        var s = Play.Screen;
        foreach (var part in new[] { "Громкость", "Яркость", "Экран", "Назад" }) Assert.Contains(part, s);
        Assert.DoesNotContain("ИГРАТЬ", s);
        Play.Click(W / 2f, 458f + 30f);   // Назад
        MenuShowsItsFourButtons(Play.Screen);
        Assert.DoesNotContain("Громкость", Play.Screen);

        // The fourth button (index 3) is clicked at y = 250 + 252 + 33 = 535.
        Play.Click(W / 2f, 250f + 3 * 84f + 33f);   // ВЫХОД
        Assert.True(Player.QuitRequested);
        Assert.Empty(Player.Errors);
    }
}
