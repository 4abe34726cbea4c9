using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts the game through the host program and plays it as a player does.</summary>
static class Play
{
    /// <summary>
    /// A file in the temp folder keeps test runs away from the user's own prefs.
    /// </summary>
    public static readonly string Prefs = Path.Combine(Path.GetTempPath(), "moonslice-tests-prefs.txt");

    /// <summary>
    /// Runs before any member of Play is used, so before the first Boot reads the prefs.
    /// </summary>
    static Play() { Environment.SetEnvironmentVariable("PLAYERPREFS_PATH", Prefs); }

    public static GameManager Boot(string scene = "Game")
    {
        Program.Boot(scene);
        return GameManager.I;
    }

    /// <summary>The ride scene past its loading cover, the intro skipped with a click.</summary>
    public static GameManager Ride()
    {
        var gm = Boot();
        Seconds(1.5f);
        Player.Click();
        Player.Run(2);
        Assert.False(gm.Intro);
        return gm;
    }

    public static void Seconds(float s) { Player.RunSeconds(s); }

    public static string Screen { get { return Player.ScreenText(); } }

    /// <summary>Runs frames until the condition holds; false if it never did within the time.</summary>
    public static bool Until(Func<bool> done, float seconds)
    {
        // seconds / FrameStep frames at most. The condition is checked before each frame and once
        // more after the last, so a condition that already holds costs no frame.
        for (int i = 0; i < seconds / Player.FrameStep; i++)
        {
            if (done()) return true;
            Player.Frame();
        }
        return done();
    }

    /// <summary>
    /// Two frames after the press, so the game's update has seen the key.
    /// </summary>
    public static void Key(KeyCode k) { Player.Press(k); Player.Run(2); }

    public static void Click(float x, float y)
    {
        Player.MouseTo(x, y);
        // One frame for the pointer to arrive before the click.
        Player.Run(1);
        Player.Click();
        Player.Run(2);
    }
}
