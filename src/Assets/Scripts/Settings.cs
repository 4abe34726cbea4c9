/*
 * Keeps volume and brightness as static values, loads them from PlayerPrefs before the first scene
 * loads, and draws an IMGUI panel that edits them. Volume takes effect at once through
 * AudioListener. Brightness is only read by DrawBrightness, which has to be drawn over the scene
 * to tint it. DrawPanel marks edits as unsaved and writes PlayerPrefs only on a mouse-up event, so
 * a slider drag does not write on every frame.
 */
using UnityEngine;

/// <summary>
/// Общие настройки игры: громкость и яркость.
/// Хранятся в PlayerPrefs.
/// Звук вешается на AudioListener, а не на каждый источник.
/// Яркость это чёрное (или светлое) полотно поверх всего экрана.
/// </summary>
public static class Settings
{
    public static float Volume = 1f;
    public static float Brightness = 1f;
    const string KVol = "set_volume", KBri = "set_brightness";
    /// <summary>
    /// The flag outlives a single OnGUI call, so a change made while dragging is saved on the later
    /// release.
    /// </summary>
    static bool unsaved;   // ползунок сдвинут, но ещё не отпущен

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    static void Boot()
    {
        Volume = Mathf.Clamp01(PlayerPrefs.GetFloat(KVol, 1f));
        // The 0.5–1.5 range matches the slider mapping in DrawPanel and the two tint branches in
        // DrawBrightness.
        Brightness = Mathf.Clamp(PlayerPrefs.GetFloat(KBri, 1f), 0.5f, 1.5f);
        Apply();
    }

    public static void Apply()
    {
        AudioListener.volume = Volume;
    }

    public static void Save()
    {
        PlayerPrefs.SetFloat(KVol, Volume);
        PlayerPrefs.SetFloat(KBri, Brightness);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Своя полоска, не GUI.HorizontalSlider: зона нажатия шире самой полоски,
    /// чтобы её было легко взять пальцем.
    /// </summary>
    public static float Slider(Rect r, float v)
    {
        var e = Event.current;
        // The id has to be requested on every event, in the same order, so that hotControl still
        // matches between MouseDown, MouseDrag and MouseUp.
        int id = GUIUtility.GetControlID(FocusType.Passive);
        // The press zone is 12 px wider on each side and 14 px taller above and below; a 250×20
        // bar gets a 274×48 zone.
        var touch = new Rect(r.x - 12, r.y - 14, r.width + 24, r.height + 28);
        // The pointer x maps to 0–1 along the visible bar and is clamped, so a press in the extra
        // margin gives exactly 0 or 1.
        float q = Mathf.Clamp01(Mathf.InverseLerp(r.x, r.xMax, e.mousePosition.x));

        if (e.type == EventType.MouseDown && e.button == 0 && touch.Contains(e.mousePosition))
        {
            // Taking hotControl sends later drag events to this slider even after the pointer
            // leaves the zone.
            GUIUtility.hotControl = id;
            v = q;
            e.Use();
        }
        else if (e.type == EventType.MouseDrag && GUIUtility.hotControl == id)
        {
            v = q;
            e.Use();
        }
        else if (e.type == EventType.MouseUp && GUIUtility.hotControl == id)
        {
            GUIUtility.hotControl = 0;
            e.Use();
        }

        if (e.type == EventType.Repaint)
        {
            // Скруглённая капсула-подложка.
            HudUi.Plate(r, r.height * 0.5f, new Color(0.13f, 0.08f, 0.26f, 0.95f), new Color(0.9f, 0.84f, 1f, 0.5f));
            if (v > 0.01f)
            {
                // The fill is never narrower than a circle of the inner height; for a 250×20 bar
                // at v=0.5 it is max(16, 123) = 123.
                float vw = Mathf.Max(r.height - 4f, (r.width - 4f) * v);
                HudUi.Plate(new Rect(r.x + 2, r.y + 2, vw, r.height - 4), (r.height - 4f) * 0.5f,
                    HudUi.Orange);
            }
            // Бегунок круглый, чтобы его брали за точку, а не за кляксу.
            HudUi.Plate(new Rect(Mathf.Lerp(r.x + 6, r.xMax - 6, v) - 10, r.y - 7, 20, r.height + 14), 10,
                HudUi.Cream, HudUi.Orange);
        }
        return v;
    }

    /// <summary>
    /// Панель настроек: громкость, яркость и режим экрана.
    /// </summary>
    public static bool DrawPanel(float W, float y)
    {
        float x = W * 0.5f - 270f;
        bool touched = false;
        // This is read before the sliders run, because Slider calls Use() on MouseUp and that
        // changes the event type.
        bool letGo = Event.current.type == EventType.MouseUp;   // ползунок сам поглощает отпускание

        HudUi.Text(new Rect(x, y, 190, 44), "Громкость", 28, HudUi.Cream);
        float v1 = Slider(new Rect(x + 200, y + 12, 250, 20), Volume);
        // The small tolerance keeps float noise from counting as an edit.
        if (Mathf.Abs(v1 - Volume) > 1e-4f) { Volume = v1; Apply(); touched = true; }
        HudUi.Text(new Rect(x + 465, y, 80, 44), Mathf.RoundToInt(Volume * 100) + "%", 26, HudUi.Cream, TextAnchor.MiddleRight);

        float y2 = y + 64;
        HudUi.Text(new Rect(x, y2, 190, 44), "Яркость", 28, HudUi.Cream);
        // Brightness maps onto the 0–1 slider: 1.0 sits at 0.5, and a slider value of 0.8 gives
        // 1.3.
        float v2 = Mathf.Lerp(0.5f, 1.5f, Slider(new Rect(x + 200, y2 + 12, 250, 20),
            Mathf.InverseLerp(0.5f, 1.5f, Brightness)));
        if (Mathf.Abs(v2 - Brightness) > 1e-4f) { Brightness = v2; touched = true; }
        HudUi.Text(new Rect(x + 465, y2, 80, 44), Mathf.RoundToInt(Brightness * 100) + "%", 26, HudUi.Cream, TextAnchor.MiddleRight);

        float y3 = y + 128;
        HudUi.Text(new Rect(x, y3, 190, 44), "Экран", 28, HudUi.Cream);
        bool full = Screen.fullScreen;
        if (HudUi.ImgButton(new Rect(x + 200, y3 - 4, 250, 52.71399f),
            full ? "btn_window_def" : "btn_fullscreen_def",
            full ? "btn_window_mouseenter" : "btn_fullsize_mouseenter",
            full ? "btn_window_press" : "btn_fullscreen_press",
            full ? "Полный экран" : "В окне"))
        {
            // Toggles between a 1280×720 window and a borderless full-screen window at the desktop
            // resolution.
            if (Screen.fullScreen) Screen.SetResolution(1280, 720, FullScreenMode.Windowed);
            else Screen.SetResolution(Screen.currentResolution.width, Screen.currentResolution.height,
                FullScreenMode.FullScreenWindow);
        }

        unsaved |= touched;
        // Saves once per release, and only if some slider moved since the last save.
        if (letGo && unsaved) { unsaved = false; Save(); }
        return touched;
    }

    public static void DrawBrightness(float W)
    {
        // Draws only on Repaint, so layout and input events add nothing.
        if (Event.current.type != EventType.Repaint) return;
        // Between 0.995 and 1.005 nothing is drawn. At 0.5 the overlay is dark with alpha 0.45,
        // and at 1.5 it is light with alpha 0.15.
        if (Brightness < 0.995f)
            Util.Box(new Rect(0, 0, W, 720), new Color(0, 0, 0.03f, (1f - Brightness) * 0.9f));
        else if (Brightness > 1.005f)
            Util.Box(new Rect(0, 0, W, 720), new Color(0.85f, 0.8f, 1f, (Brightness - 1f) * 0.3f));
    }
}
