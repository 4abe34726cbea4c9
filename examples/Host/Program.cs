// The host program: it does the Unity player's part for MOON SLICE on the
// engine stand-in (stubs/UnityEngine). Scene 0 "MainMenu" and scene 1 "Game"
// each hold one GameObject with GameManager, which builds all the rest itself.
// It loads scene 0 or the scene named on the command line, then reads typed
// input, one command a line:
//   run N | wait SECONDS          run N frames (1/60 s each) | for that long
//   press KEY | hold KEY | release KEY   a key tapped | held down | let go (A, D, W, Space, Return, Escape, P, R, ...)
//   mouse X Y                    the mouse to X, Y (pixels from the top-left of the 1280x720 screen)
//   click [X Y] | down | up      the left button clicked (after moving there) | pressed | released
//   print                        the text the screen shows
//   quit
using System;
using System.Globalization;
using UnityEngine;

public static class Program
{
    public static readonly string[] Scenes = { "MainMenu", "Game" };

    /// <summary>Starts the player as the built game starts: scene 0, or the scene named.</summary>
    public static void Boot(string scene = null, int seed = 12345)
    {
        // The factory ignores the scene index, so every scene gets the same single GameManager
        // object, which builds everything else.
        Player.Start(typeof(GameManager).Assembly, Scenes,
            i => new GameObject("GameManager").AddComponent<GameManager>(), scene, seed);
    }

    public static int Main(string[] args)
    {
        Boot(args.Length > 0 ? args[0] : null);
        string line;
        // Reading stops at end of input, on "quit", or as soon as the game itself asks to quit.
        while (!Player.QuitRequested && (line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) continue;
            if (line == "quit") break;
            // A bad number, an unknown key name or a missing argument throws one of these and is
            // reported as "? line" like an unknown command, so the session keeps reading.
            try { if (!Execute(line.Split(' ', StringSplitOptions.RemoveEmptyEntries))) Console.WriteLine("? " + line); }
            catch (Exception e) when (e is FormatException || e is OverflowException || e is ArgumentException || e is IndexOutOfRangeException) { Console.WriteLine("? " + line); }
        }
        if (Player.QuitRequested) Console.WriteLine("[the game quit]");
        // Errors the player collected go to stderr after the session; the exit code is 0 either
        // way.
        foreach (var e in Player.Errors) Console.Error.WriteLine(e);
        return 0;
    }

    /// <summary>
    /// Invariant culture, so "0.5" parses the same on any machine locale.
    /// </summary>
    static float F(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }
    /// <summary>
    /// Case-insensitive, so "space" and "Space" both give KeyCode.Space; an unknown name throws
    /// ArgumentException, which Main catches.
    /// </summary>
    static KeyCode Key(string s) { return (KeyCode)Enum.Parse(typeof(KeyCode), s, true); }

    static bool Execute(string[] w)
    {
        switch (w[0])
        {
            // With no count, one frame runs; a non-integer count throws FormatException.
            case "run": Player.Run(w.Length > 1 ? int.Parse(w[1]) : 1); return true;
            case "wait": Player.RunSeconds(F(w[1])); return true;
            case "press": Player.Press(Key(w[1])); Player.Run(2); return true;
            case "hold": Player.Hold(Key(w[1])); Player.Run(1); return true;
            case "release": Player.Release(Key(w[1])); Player.Run(1); return true;
            case "mouse": Player.MouseTo(F(w[1]), F(w[2])); Player.Run(1); return true;
            case "click":
                // The pointer moves only when both X and Y are given; "click 100" with one
                // coordinate clicks wherever the mouse already is.
                if (w.Length > 2) { Player.MouseTo(F(w[1]), F(w[2])); Player.Run(1); }
                Player.Click(); Player.Run(2); return true;
            case "down": Player.MouseDown(); Player.Run(1); return true;
            case "up": Player.MouseUp(); Player.Run(1); return true;
            case "print": Print(); return true;
        }
        return false;
    }

    static void Print()
    {
        Console.WriteLine("--- frame " + Player.FrameCount + ", " + Time.realtimeSinceStartup.ToString("0.00", CultureInfo.InvariantCulture)
            + " s, scene " + Player.ActiveScene + " ---");
        foreach (var t in Player.Shown()) Console.WriteLine(t.text);
    }
}
