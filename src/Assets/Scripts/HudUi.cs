/*
 * Draws the game's immediate-mode HUD with Unity's GUI calls, so every public method is meant to
 * run inside OnGUI on each GUI event. It bakes three 64×64 sprites (disc, star, pizza slice) once
 * and reuses them by tinting GUI.color. It caches textures from Resources/UI and falls back to
 * code-drawn plates, discs and boxes when an asset is missing. A spinning 3D coin is rendered on
 * demand by a hidden camera on layer 31. Static state shared across calls is limited to these
 * sprites, the texture caches, the coin rig and the animated score value.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Globalization;

/// <summary>Элементы игрового интерфейса (IMGUI): плашки, текст с тенью, иконки и индикаторы.</summary>
public static class HudUi
{
    public static readonly Color Panel = new Color(0.43f, 0.34f, 0.63f, 0.92f);
    public static readonly Color PanelDark = new Color(0.26f, 0.19f, 0.43f, 0.92f);
    public static readonly Color Edge = new Color(0.90f, 0.84f, 1.00f, 0.95f);
    public static readonly Color Cream = new Color(1f, 0.94f, 0.88f);
    public static readonly Color Gold = new Color(1f, 0.78f, 0.15f);
    public static readonly Color Orange = new Color(1f, 0.62f, 0.20f);
    public static readonly Color Cyan = new Color(0.30f, 0.95f, 1f);

    // ---------- процедурные спрайты (круг / звезда / пицца) ----------
    static Texture2D circle, star, slice;

    /// <summary>
    /// Clamp wrapping keeps bilinear sampling at a sprite's edge from pulling in texels from the
    /// opposite edge. No mipmaps are built.
    /// </summary>
    static Texture2D NewTex(int n)
    {
        var t = new Texture2D(n, n, TextureFormat.RGBA32, false);
        t.wrapMode = TextureWrapMode.Clamp;
        t.filterMode = FilterMode.Bilinear;
        return t;
    }

    /// <summary>
    /// Even-odd ray casting: for each edge (v[j], v[i]) that straddles the horizontal line at y, it
    /// tests whether the crossing lies to the right of x, and an odd number of crossings means
    /// inside. Horizontal edges fail the straddle test, so the division by their zero height never
    /// runs.
    /// </summary>
    static bool InPoly(float x, float y, Vector2[] v)
    {
        bool inside = false;
        for (int i = 0, j = v.Length - 1; i < v.Length; j = i++)
            if ((v[i].y > y) != (v[j].y > y) && x < (v[j].x - v[i].x) * (y - v[i].y) / (v[j].y - v[i].y) + v[i].x)
                inside = !inside;
        return inside;
    }

    /// <summary>покрытие пикселя многоугольником с шагом 3×3</summary>
    static float Cover(Vector2[] poly, int px, int py)
    {
        // Samples a 3×3 grid of sub-pixel centres (offsets 1/6, 1/2, 5/6), so coverage comes in
        // ninths. For example, 5 samples inside gives 0.556, which becomes the pixel's alpha for
        // antialiased edges.
        int c = 0;
        for (int sy = 0; sy < 3; sy++) for (int sx = 0; sx < 3; sx++)
                if (InPoly(px + (sx + 0.5f) / 3f, py + (sy + 0.5f) / 3f, poly)) c++;
        return c / 9f;
    }

    static void Build()
    {
        // Builds lazily on the first draw and rebuilds all three sprites if any of them has become
        // null.
        if (circle != null && star != null && slice != null) return;
        const int N = 64;
        circle = NewTex(N);
        var c = new Color[N * N];
        for (int y = 0; y < N; y++) for (int x = 0; x < N; x++)
            {
                // Distance is measured from the pixel centre to the texture centre (32, 32). Alpha
                // is 31.5 − d clamped to 0..1: 1 inside radius 30.5, 0 beyond 31.5, with a
                // one-pixel soft rim between.
                float dx = x + 0.5f - 32, dy = y + 0.5f - 32, d = Mathf.Sqrt(dx * dx + dy * dy);
                c[y * N + x] = new Color(1, 1, 1, Mathf.Clamp01(31 - d + 0.5f));
            }
        circle.SetPixels(c); circle.Apply();

        star = NewTex(N);
        var sp = new Vector2[10];
        for (int i = 0; i < 10; i++)
        {
            // Ten vertices 36° apart alternate between outer radius 30 and inner radius 12.5,
            // which makes a five-pointed star. Vertex 0 sits at 90°, i.e. (32, 62).
            float a = (90 + 36f * i) * Mathf.Deg2Rad, r = (i % 2 == 0) ? 30f : 12.5f;
            sp[i] = new Vector2(32 + r * Mathf.Cos(a), 32 + r * Mathf.Sin(a));
        }
        c = new Color[N * N];
        for (int y = 0; y < N; y++) for (int x = 0; x < N; x++) c[y * N + x] = new Color(1, 1, 1, Cover(sp, x, y));
        star.SetPixels(c); star.Apply();

        slice = NewTex(N);
        // The triangle's wide edge lies at y = 58 and its tip at y = 4. Rows with y > 48 get the
        // darker crust colour.
        var tri = new Vector2[] { new Vector2(6, 58), new Vector2(58, 58), new Vector2(32, 4) };
        c = new Color[N * N];
        var holes = new Vector2[] { new Vector2(24, 42), new Vector2(40, 42), new Vector2(32, 26) };
        for (int y = 0; y < N; y++) for (int x = 0; x < N; x++)
            {
                float cov = Cover(tri, x, y);
                // Pixels outside the triangle are written fully transparent. The loop needs this
                // explicit write because `c` was just reallocated.
                if (cov <= 0f) { c[y * N + x] = new Color(0, 0, 0, 0); continue; }
                Color col = (y > 48) ? new Color(0.88f, 0.55f, 0.20f) : new Color(1f, 0.84f, 0.32f);
                // Any pixel within radius 6 of a hole centre (squared distance < 36) is recoloured
                // red. The triangle coverage still sets its alpha on the next line.
                foreach (var h in holes) if ((x - h.x) * (x - h.x) + (y - h.y) * (y - h.y) < 36f) col = new Color(0.86f, 0.15f, 0.12f);
                col.a = cov;
                c[y * N + x] = col;
            }
        slice.SetPixels(c); slice.Apply();
    }

    // ---------- примитивы ----------
    static void RoundRect(Rect r, Color col, float rad)
    {
        // The radius is capped at half the shorter side. For example, a 40×20 rect asked for
        // radius 14 gets 10, so the corners never overlap.
        rad = Mathf.Min(rad, Mathf.Min(r.width, r.height) * 0.5f);
        // This DrawTexture overload takes border widths (all zero, so the rect is filled) and
        // per-corner radii, tinting the white texture with `col`.
        GUI.DrawTexture(r, Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0, col, Vector4.zero,
            new Vector4(rad, rad, rad, rad));
    }

    public static void Plate(Rect r, float rad, Color fill, Color edge = default(Color))
    {
        // A default `edge` has alpha 0, which selects a single fill. Otherwise the edge colour
        // fills the full rect and the fill is drawn inset by 2 px on every side with its radius
        // reduced by 2, which leaves a 2-px rim. The inner radius is kept at least 2.
        if (edge.a > 0f) { RoundRect(r, edge, rad); RoundRect(new Rect(r.x + 2, r.y + 2, r.width - 4, r.height - 4), fill, Mathf.Max(2, rad - 2)); }
        else RoundRect(r, fill, rad);
    }

    /// <summary>
    /// Shorthand for the standard panel look: Panel fill with the Edge rim.
    /// </summary>
    public static void Plate(Rect r, float rad) { Plate(r, rad, Panel, Edge); }

    static void Disc(Vector2 c, float rad, Color col)
    {
        Build();
        // GUI.color tints the white disc sprite and is restored afterwards, so callers' tint is
        // unaffected.
        var o = GUI.color; GUI.color = col;
        GUI.DrawTexture(new Rect(c.x - rad, c.y - rad, rad * 2, rad * 2), circle);
        GUI.color = o;
    }

    static void Star(Vector2 c, float size, Color col)
    {
        Build();
        var o = GUI.color;
        // A black shadow at 55% alpha is drawn 2 px larger on every side first, so it shows as a
        // dark outline behind the tinted star.
        GUI.color = new Color(0, 0, 0, 0.55f);
        GUI.DrawTexture(new Rect(c.x - size * 0.5f - 2, c.y - size * 0.5f - 2, size + 4, size + 4), star);
        GUI.color = col;
        GUI.DrawTexture(new Rect(c.x - size * 0.5f, c.y - size * 0.5f, size, size), star);
        GUI.color = o;
    }

    static void SliceIcon(Rect r)
    {
        Build();
        var o = GUI.color;
        // The slice carries its own colours, so the tint is forced to white to draw it unaltered.
        GUI.color = Color.white;
        GUI.DrawTexture(r, slice);
        GUI.color = o;
    }

    // ---------- монетка, крутящаяся рядом с очками (отдельный слой + RenderTexture) ----------
    static RenderTexture coinRT;
    /// <summary>
    /// Instance of the coin template that is rendered for the HUD. When Unity destroys it, CoinTex
    /// rebuilds the rig.
    /// </summary>
    static Transform coinT;
    /// <summary>
    /// Disabled camera that renders only layer 31 into coinRT when CoinTex calls Render.
    /// </summary>
    static Camera coinCam;
    /// <summary>
    /// Set after one build attempt so a missing template is not retried every frame. It is cleared
    /// whenever coinT is gone.
    /// </summary>
    static bool coinTried;

    static Texture CoinTex()
    {
        // A destroyed coin (for example after the scene changes) compares equal to null, which
        // re-arms the build below.
        if (coinT == null) coinTried = false;
        if (!coinTried)
        {
            coinTried = true;
            // Any render texture left from a previous rig is released before a new one is
            // allocated.
            if (coinRT != null) { coinRT.Release(); coinRT = null; }
            var src = ObstacleField.CoinTemplate();
            if (src != null)
            {
                var go = Object.Instantiate(src);
                go.SetActive(true);
                go.name = "HudCoin";
                coinT = go.transform;
                // The coin is parked far from the play area, and it and all its children, inactive
                // ones included, move to layer 31.
                coinT.position = new Vector3(5000, 5000, 5000);
                foreach (var t in go.GetComponentsInChildren<Transform>(true)) t.gameObject.layer = 31;

                var camGo = new GameObject("HudCoinCam");
                // The camera sits 3 units behind the coin on −Z. With an orthographic half-height
                // of 0.56 it frames a 1.12-unit square.
                camGo.transform.position = coinT.position + new Vector3(0, 0, -3f);
                coinCam = camGo.AddComponent<Camera>();
                coinCam.orthographic = true;
                coinCam.orthographicSize = 0.56f;
                coinCam.clearFlags = CameraClearFlags.SolidColor;
                // Clearing to transparent black lets the coin composite over the HUD art with no
                // background square.
                coinCam.backgroundColor = new Color(0, 0, 0, 0);
                coinCam.cullingMask = 1 << 31;
                coinCam.nearClipPlane = 0.1f; coinCam.farClipPlane = 10f;
                coinRT = new RenderTexture(128, 128, 16, RenderTextureFormat.ARGB32);
                coinCam.targetTexture = coinRT;
                // Disabled so the camera renders only when Render() is called below, into a
                // 128×128 target with a 16-bit depth buffer.
                coinCam.enabled = false;

                // Layer 31 is removed from the culling mask of every camera other than coinCam
                // that exists at this moment, so those cameras do not show the parked coin.
                foreach (var c in Camera.allCameras)
                    if (c != coinCam) c.cullingMask &= ~(1 << 31);
                var lg = new GameObject("HudCoinLight");
                var l = lg.AddComponent<Light>();
                l.type = LightType.Directional;
                l.intensity = 1.1f;
                // This light affects only layer 31 and casts no shadows.
                l.cullingMask = 1 << 31;
                l.shadows = LightShadows.None;
                lg.transform.rotation = Quaternion.Euler(25, -30, 0);
            }
        }
        if (coinT == null || coinCam == null || coinRT == null) return null;
        // Rotation uses unscaled time at 140° per second, so the coin keeps spinning while the
        // game is paused. Each call renders one fresh frame.
        coinT.rotation = Quaternion.Euler(0f, Time.unscaledTime * 140f, 0f);
        coinCam.Render();
        return coinRT;
    }

    /// <summary>плоская пицца-монета, запасной вариант вместо 3D-рендера</summary>
    public static void CoinIcon(Rect r)
    {
        var c = r.center;
        // The icon is built from the rect's width only: an outer gold disc, a 78% orange disc, and
        // a slice sprite half the width across, centred.
        float rad = r.width * 0.5f;
        Disc(c, rad, new Color(1f, 0.82f, 0.20f));
        Disc(c, rad * 0.78f, new Color(1f, 0.56f, 0.10f));
        SliceIcon(new Rect(c.x - rad * 0.5f, c.y - rad * 0.5f, rad, rad));
    }

    // ---------- текст с тенью ----------
    public static void Text(Rect r, string s, int size, Color c, TextAnchor a = TextAnchor.MiddleLeft, bool italic = false)
    {
        // Draws the label twice: a shadow offset by 1.5 px whose alpha is 55% of the text colour's
        // alpha, then the text itself in `c`.
        var st = Util.Style(size, a);
        // Without a custom font, italic is drawn as bold-italic instead.
        if (italic) st.fontStyle = Util.HasFont ? FontStyle.Italic : FontStyle.BoldAndItalic;
        st.normal.textColor = new Color(0, 0, 0, 0.55f * c.a);
        GUI.Label(new Rect(r.x + 1.5f, r.y + 1.5f, r.width, r.height), s, st);
        st.normal.textColor = c;
        Util.Label(r, s, st);
    }

    static string Fmt(float v)
    {
        // Truncates toward zero and groups thousands with spaces. For example, 12345.7 → 12345 →
        // "12,345" → "12 345".
        return ((int)v).ToString("N0", CultureInfo.InvariantCulture).Replace(',', ' ');
    }

    // ---------- голограммная подложка ----------
    /// <summary>Фоновый голограммный слой: неоновые уголки, тонкая подложка по площади ("dystopian HUD" вместо плит поверх арта)</summary>
    public static void Holo(Rect r, Color accent, float a, float t, float fill = 0.55f)
    {
        // Layers, in order: a dark fill scaled by `fill`×`a`, a faint accent tint over the top
        // 40%, and a scan line.
        Util.Box(r, new Color(0.02f, 0.09f, 0.17f, fill * a));
        Util.Box(new Rect(r.x, r.y, r.width, r.height * 0.4f), new Color(accent.r, accent.g, accent.b, 0.06f * a));
        // Repeat(t × 0.9, 1) moves the 1.5-px scan line from top to bottom once every ~1.11 s of
        // `t`, then it jumps back.
        float scan = r.y + Mathf.Repeat(t * 0.9f, 1f) * r.height;
        Util.Box(new Rect(r.x, scan, r.width, 1.5f), new Color(0.7f, 1f, 1f, 0.20f * a));

        var c = new Color(accent.r, accent.g, accent.b, 0.95f * a);
        // Each corner gets two 16×2 boxes forming an L; eight boxes in total.
        float L = 16f, th = 2f;
        Util.Box(new Rect(r.x, r.y, L, th), c);
        Util.Box(new Rect(r.x, r.y, th, L), c);
        Util.Box(new Rect(r.xMax - L, r.y, L, th), c);
        Util.Box(new Rect(r.xMax - th, r.y, th, L), c);
        Util.Box(new Rect(r.x, r.yMax - th, L, th), c);
        Util.Box(new Rect(r.x, r.yMax - L, th, L), c);
        Util.Box(new Rect(r.xMax - L, r.yMax - th, L, th), c);
        Util.Box(new Rect(r.xMax - th, r.yMax - L, th, L), c);

        // A thin accent line runs across the top, inset past the corner brackets. A brighter bar a
        // quarter of that width sits near the bottom left.
        Util.Box(new Rect(r.x + L + 6f, r.y + 6f, r.width - 2 * (L + 6f), 1f), new Color(accent.r, accent.g, accent.b, 0.22f * a));
        Util.Box(new Rect(r.x + L + 6f, r.yMax - 7f, (r.width - 2 * (L + 6f)) * 0.25f, 1f), new Color(accent.r, accent.g, accent.b, 0.35f * a));
    }

    static readonly Dictionary<string, Texture2D> portraits = new Dictionary<string, Texture2D>();
    static readonly Dictionary<string, Texture2D> hudTex = new Dictionary<string, Texture2D>();

    /// <summary>Текстура из Resources/UI (hud_*). Кэшируется. null — если не найдена, покажется запасная отрисовка кодом</summary>
    static Texture2D HudTex(string name)
    {
        if (hudTex.TryGetValue(name, out var t)) return t;
        t = Resources.Load<Texture2D>("UI/" + name);
        // A failed load is cached as null too, so a missing asset costs one Resources.Load and
        // then falls back to code drawing on every call.
        hudTex[name] = t;
        return t;
    }

    /// <summary>Отрисовка только на этапе Repaint, чтобы на этапе Layout не было лишних вызовов DrawTexture</summary>
    static void Pic(Rect r, Texture2D t, float alpha = 1f)
    {
        // Also returns silently when `t` is null, which lets callers pass a missing asset straight
        // through.
        if (t == null || Event.current.type != EventType.Repaint) return;
        var o = GUI.color;
        GUI.color = new Color(1f, 1f, 1f, alpha);
        GUI.DrawTexture(r, t, ScaleMode.StretchToFill, true);
        GUI.color = o;
    }

    /// <summary>Портрет персонажа из Resources/UI/portrait_*. null — если не найден (тогда рисуется код-волосатик)</summary>
    static Texture2D Portrait(string who)
    {
        if (string.IsNullOrEmpty(who)) return null;
        if (portraits.TryGetValue(who, out var t)) return t;
        // Only five known names map to a portrait asset. Any other name maps to null.
        string n = who == "Рикс" ? "portrait_rix" : who == "Мира" ? "portrait_mira" : who == "Ворн" ? "portrait_vorn"
            : who == "Блирби" ? "portrait_blirbi" : who == "Дядя" ? "portrait_uncle" : null;
        t = n != null ? Resources.Load<Texture2D>("UI/" + n) : null;
        // As in HudTex, null results are cached per name.
        portraits[who] = t;
        return t;
    }

    // ---------- аватар 80×80 «волосатик» ----------
    public static void Avatar(Rect av, Color face, string who = null)
    {
        // `u` scales a design drawn for an 80-px-wide avatar. Only the width drives it, so a
        // taller rect such as 80×92 keeps the same proportions horizontally.
        float u = av.width / 80f;
        Plate(av, 10 * u, PanelDark, Edge);
        var port = Portrait(who);
        if (port != null)
        {
            // The portrait is inset by 2u inside the plate's rim and fitted without stretching.
            // The code-drawn face is skipped entirely.
            if (Event.current.type == EventType.Repaint)
                GUI.DrawTexture(new Rect(av.x + 2 * u, av.y + 2 * u, av.width - 4 * u, av.height - 4 * u), port, ScaleMode.ScaleToFit);
            return;
        }
        // Fallback face: an antenna stalk with an orange tip, a head disc of radius 29u centred
        // 52u below the top, white eyes with pupils 1u lower, and an edgeless dark mouth plate.
        Vector2 cen = new Vector2(av.center.x, av.y + 52 * u);
        Util.Box(new Rect(cen.x - 1.5f * u, av.y + 6 * u, 3 * u, 14 * u), face);
        Disc(new Vector2(cen.x, av.y + 8 * u), 5 * u, Orange);
        Disc(cen, 29 * u, face);
        Disc(new Vector2(cen.x - 10 * u, cen.y - 5 * u), 7 * u, Color.white);
        Disc(new Vector2(cen.x + 10 * u, cen.y - 5 * u), 7 * u, Color.white);
        Disc(new Vector2(cen.x - 10 * u, cen.y - 4 * u), 3.2f * u, new Color(0.10f, 0.06f, 0.18f));
        Disc(new Vector2(cen.x + 10 * u, cen.y - 4 * u), 3.2f * u, new Color(0.10f, 0.06f, 0.18f));
        Plate(new Rect(cen.x - 11 * u, cen.y + 10 * u, 22 * u, 9 * u), 4.5f * u, new Color(0.15f, 0.07f, 0.22f),
            new Color(0, 0, 0, 0));
    }

    // ---------- карточка «Текущий заказ» ----------
    /// <summary>Карточка текущего заказа: портрет персонажа, имя, место и полоска оставшегося времени.</summary>
    public static void OrderCard(float x, float y, string name, string place, string eta, float frac, Color face)
    {
        var bg = HudTex("hud_order");
        if (bg != null)
        {
            // S converts the art's native width of 389 px down to 262 on screen. The background
            // height is 237 × S ≈ 159.6, and the bar anchor below uses the same scale.
            const float S = 262f / 389f;
            Pic(new Rect(x, y, 262f, 237f * S), bg);
            Avatar(new Rect(x + 14f, y + 55f, 80f, 92f), face, name);
            Text(new Rect(x + 102f, y + 52f, 150, 34), name, 26, Cream, TextAnchor.MiddleLeft);
            Text(new Rect(x + 102f, y + 84f, 150, 26), place, 19, new Color(1f, 0.94f, 0.88f, 0.85f), TextAnchor.MiddleLeft);
            // The bar is anchored on the background art's native coordinates (146, 177, 206×43)
            // scaled by S.
            Rect anch = new Rect(x + 146f * S, y + 177f * S, 206f * S, 43f * S);
            float w = anch.width * Mathf.Clamp01(frac);
            // A dark plate covers the unfilled remainder of the bar instead of drawing the fill.
            // For example, frac 0.5 gives w ≈ 69.4 of ≈ 138.8, so the last ≈ 69.4 px are darkened.
            // The plate starts no earlier than 10 px and is skipped when less than 1 px would
            // remain.
            if (w < anch.width - 1f) Plate(new Rect(anch.x + Mathf.Max(w, 10f), anch.y, anch.width - Mathf.Max(w, 10f), anch.height),
                8, new Color(0.30f, 0.17f, 0.22f, 0.95f), new Color(0, 0, 0, 0));
            Text(anch, eta, 20, Cream, TextAnchor.MiddleCenter);
            return;
        }
        Plate(new Rect(x, y, 262, 38), 12);
        Text(new Rect(x + 16, y, 240, 38), "Текущий заказ", 22, Cream, TextAnchor.MiddleLeft);
        var card = new Rect(x, y + 46, 262, 112);
        Plate(card, 14);
        Avatar(new Rect(card.x + 10, card.y + 10, 80, 92), face, name);
        Text(new Rect(card.x + 100, card.y + 6, 154, 36), name, 26, Cream, TextAnchor.MiddleLeft);
        Text(new Rect(card.x + 100, card.y + 40, 154, 28), place, 19, new Color(1f, 0.94f, 0.88f, 0.85f), TextAnchor.MiddleLeft);
        var bar = new Rect(card.x + 100, card.y + 70, 152, 30);
        Plate(bar, 8, new Color(0.30f, 0.17f, 0.22f, 0.95f), new Color(0, 0, 0, 0));
        // The orange fill is at least 16 px wide, so at frac 0 its radius-8 corners still form a
        // full pill.
        Plate(new Rect(bar.x, bar.y, Mathf.Max(16, bar.width * Mathf.Clamp01(frac)), bar.height), 8, Orange,
            new Color(0, 0, 0, 0));
        Text(bar, eta, 20, Cream, TextAnchor.MiddleCenter);
    }

    public static void PizzaCounter(float x, float y, int have, int max)
    {
        Plate(new Rect(x, y, 150, 46), 14);
        var sl = new Rect(x + 8, y + 6, 38, 34);
        Plate(sl, 7, new Color(1f, 0.6f, 0.15f), new Color(1f, 0.85f, 0.5f));
        SliceIcon(new Rect(sl.x + 5, sl.y + 2, 28, 28));
        Text(new Rect(x + 54, y, 90, 46), have + " / " + max, 26, Cream, TextAnchor.MiddleLeft);
    }

    // ---------- очки с монеткой и комбо ----------
    static float dispScore;
    /// <summary>
    /// dispScore is static, so the displayed total otherwise carries over between runs.
    /// </summary>
    public static void ResetScore() { dispScore = 0f; }   // новая поездка начинает счёт с нуля

    public static void Score(float right, int score, int combo, float flash)
    {
        // Advances only on Repaint, so several GUI events in one frame do not advance it several
        // times. The speed is max(40, 4 × gap) per second, which makes it catch up roughly
        // exponentially. For example, a gap of 1000 starts at 4000/s and the last few points tick
        // at 40/s.
        if (Event.current.type == EventType.Repaint)
            dispScore = Mathf.MoveTowards(dispScore, score, Mathf.Max(40f, Mathf.Abs(score - dispScore) * 4f) * Time.unscaledDeltaTime);
        // The height keeps the score art's aspect ratio at a width of 200.
        const float W = 200f, H = 32.891247f;
        var r = new Rect(right - W, 30, W, H);
        var bg = HudTex("hud_score");
        // The coin camera renders only on Repaint. On other events icon stays null.
        var icon = Event.current.type == EventType.Repaint ? CoinTex() : null;
        if (bg != null)
        {
            // вспышка подложки при начислении очков
            var o = GUI.color;
            // flash × 4 is clamped, so any flash ≥ 0.25 gives the full warm tint, fading linearly
            // below that.
            GUI.color = Color.Lerp(Color.white, new Color(1f, 0.85f, 0.5f), Mathf.Clamp01(flash * 4f));
            if (Event.current.type == EventType.Repaint) GUI.DrawTexture(r, bg, ScaleMode.StretchToFill, true);
            GUI.color = o;
        }
        else Plate(r, 12, new Color(Panel.r, Panel.g, Panel.b, 0.72f), Color.Lerp(Edge, Gold, Mathf.Clamp01(flash * 4f)));
        // The number is right-aligned 44 px short of the right edge, leaving room for the 30-px
        // coin.
        Text(new Rect(r.x, r.y, r.width - 44, r.height), Fmt(dispScore), 24, Color.white, TextAnchor.MiddleRight);
        var ic = new Rect(r.xMax - 40, r.center.y - 15, 30, 30);
        if (icon != null) GUI.DrawTexture(ic, icon);
        else if (Event.current.type == EventType.Repaint) CoinIcon(new Rect(r.xMax - 38, r.y + 2, 30, 30));
        // The multiplier only appears from a combo of 2 upward.
        if (combo >= 2)
        {
            Text(new Rect(right - 180, 72, 180, 50), "x" + combo, 40, Orange, TextAnchor.UpperRight, true);
            Text(new Rect(right - 250, 136, 250, 28), "КОМБО", 18, Gold, TextAnchor.UpperRight, true);
        }
    }

    // ---------- кнопка паузы: растровая иконка, при наведении ярче ----------
    public static bool PauseButton(Rect r)
    {
        var e = Event.current;
        bool hov = r.Contains(e.mousePosition);
        var t = HudTex("hud_pause");
        // With art, hovering raises alpha from 0.88 to 1. Without art, a plate with two cream bars
        // stands in.
        if (t != null) Pic(r, t, hov ? 1f : 0.88f);
        else
        {
            Plate(r, 12, hov ? new Color(0.55f, 0.45f, 0.78f, 0.95f) : Panel, Orange);
            Util.Box(new Rect(r.center.x - 12, r.center.y - 13, 7, 26), Cream);
            Util.Box(new Rect(r.center.x + 5, r.center.y - 13, 7, 26), Cream);
        }
        // Only a left MouseDown inside the rect counts. Use() consumes it, so the click returns
        // true once and later controls do not see it.
        if (hov && e.type == EventType.MouseDown && e.button == 0) { e.Use(); return true; }
        return false;
    }

    /// <summary>Кнопка из текстур def / hover / press; без текстуры def — обычная кнопка с подписью fallback</summary>
    public static bool ImgButton(Rect r, string def, string hover, string press, string fallback)
    {
        // The def texture decides the mode. If it is missing, the button is drawn as a plain
        // labelled Button.
        if (HudTex(def) == null) return Button(r, fallback);
        var e = Event.current;
        bool hov = r.Contains(e.mousePosition);
        // The pressed look reads the live mouse state through Input rather than the GUI event. A
        // missing press or hover texture falls back to def.
        var t = hov && Input.GetMouseButton(0) ? (HudTex(press) ?? HudTex(def)) : (hov ? (HudTex(hover) ?? HudTex(def)) : HudTex(def));
        Pic(r, t);
        if (hov && e.type == EventType.MouseDown && e.button == 0) { e.Use(); return true; }
        return false;
    }

    public static bool Button(Rect r, string label)
    {
        var e = Event.current;
        bool hov = r.Contains(e.mousePosition);
        // Hover switches both the fill and the rim, to orange.
        Plate(r, 14, hov ? new Color(0.58f, 0.46f, 0.82f, 0.97f) : Panel, hov ? Orange : Edge);
        Text(r, label, 26, Cream, TextAnchor.MiddleCenter);
        if (hov && e.type == EventType.MouseDown && e.button == 0)
        {
            e.Use();
            return true;
        }
        return false;
    }

    // ---------- шкала прогресса уровня: точки заказов, клетчатый финишный флажок, маркер игрока ----------
    public static void Progress(float W, float prog, float[] pos, int[] state)
    {
        // The 420-px track is centred horizontally at y = 52. `prog` and each pos[i] are fractions
        // of its length.
        const float bw = 420, by = 52;
        float bx = (W - bw) * 0.5f;
        Util.Box(new Rect(bx - 3, by - 4, bw + 6, 8), new Color(0.2f, 0.12f, 0.32f, 0.8f));
        Util.Box(new Rect(bx, by - 2, bw, 4), new Color(1f, 0.96f, 0.92f));
        Util.Box(new Rect(bx, by - 2, bw * Mathf.Clamp01(prog), 4), Orange);
        // pos and state are read with the same index, so state needs at least pos.Length entries.
        // State 1 draws orange, 2 a muted red, and any other value cream.
        for (int i = 0; i < pos.Length; i++)
        {
            var c = new Vector2(bx + bw * pos[i], by);
            var col = state[i] == 1 ? Orange : state[i] == 2 ? new Color(0.5f, 0.28f, 0.36f) : new Color(1f, 0.93f, 0.86f);
            Disc(c, 17, new Color(0.2f, 0.12f, 0.32f, 0.85f));
            Disc(c, 15, Cream);
            Disc(c, 11.5f, col);
        }
        float fx = bx + bw + 10;
        Util.Box(new Rect(fx, by - 14, 3, 28), Cream);
        // Squares alternate white and black by the parity of i + j, which makes a 3×3 checkered
        // flag of 6-px squares beside the flagpole.
        for (int j = 0; j < 3; j++) for (int i = 0; i < 3; i++)
                Util.Box(new Rect(fx + 3 + i * 6, by - 14 + j * 6, 6, 6), ((i + j) % 2 == 0) ? Color.white : Color.black);
        // The player marker uses the same clamped progress as the orange fill, so the two stay
        // aligned.
        var mp = new Vector2(bx + bw * Mathf.Clamp01(prog), by);
        Disc(mp, 8, Color.white);
        Disc(mp, 5, new Color(0.4f, 0.25f, 0.72f));
    }

    // ---------- информационная плашка «Район…» ----------
    public static void ZoneBanner(float W, float y, string text, int count)
    {
        var bg = HudTex("hud_zone");
        // With the banner art, `text` is not drawn; only the code fallback prints it.
        if (bg != null) Pic(new Rect(W * 0.5f - 260, y, 520, 82.244896f), bg);
        else
        {
            Plate(new Rect(W * 0.5f - 270, y, 540, 84), 18);
            Text(new Rect(W * 0.5f - 270, y, 540, 84), text, 54, Cream, TextAnchor.MiddleCenter);
        }
        // A positive count adds a large orange italic number under the banner. Zero or less hides
        // it.
        if (count > 0) Text(new Rect(W * 0.5f - 100, y + 88, 200, 84), count.ToString(), 64, Orange, TextAnchor.MiddleCenter, true);
    }

    // ---------- подсказка управления ----------
    static void Cap(Rect r, string label, int size)
    {
        // Labels other than A, D, W and S all map to the space-key art.
        var t = HudTex(label == "A" ? "hud_key_a" : label == "D" ? "hud_key_d" : label == "W" ? "hud_key_w" : label == "S" ? "hud_key_s" : "hud_key_space");
        if (t != null) { Pic(r, t); return; }
        Plate(r, 10, Panel, Edge);
        Text(r, label, size, Cream, TextAnchor.MiddleCenter);
    }

    public static void Keys(float x, float y)
    {
        // Three rows 54 px apart: turn keys, throttle/brake keys, and a wide space key, with a
        // small pause hint below.
        Cap(new Rect(x, y, 52, 42), "A", 24);
        Cap(new Rect(x + 58f, y, 52, 42), "D", 24);
        Text(new Rect(x + 124f, y, 260, 42), "Поворот", 30, Cream, TextAnchor.MiddleLeft);
        Cap(new Rect(x, y + 54f, 52, 42), "W", 24);
        Cap(new Rect(x + 58f, y + 54f, 52, 42), "S", 24);
        Text(new Rect(x + 124f, y + 54f, 260, 42), "Газ / Тормоз", 30, Cream, TextAnchor.MiddleLeft);
        Cap(new Rect(x, y + 108f, 130, 42), "SPACE", 20);
        Text(new Rect(x + 144f, y + 108f, 260, 42), "Прыжок", 30, Cream, TextAnchor.MiddleLeft);
        Text(new Rect(x, y + 158f, 360, 24), "P или Esc: пауза", 14, new Color(1f, 1f, 1f, 0.75f), TextAnchor.UpperLeft);
    }

    // ---------- спидометр (дуга делений) ----------
    public static void Speedo(float W, float speedMs, float maxMs)
    {
        const float R = 62f;
        // The centre is pinned to y = 588 and the right margin. Heat uses the same centre so its
        // arc shares the dial.
        var c = new Vector2(W - MarginX - 88f, 588f);
        var ring = HudTex("hud_speed");
        if (ring != null)
        {
            // The ring art is offset so its own centre lands on c.
            Pic(new Rect(c.x - 99.71223f, c.y - 97.29496f, 195.79855f, 192.77698f), ring);
        }
        else
        {
            Disc(c, 84, Edge);
            Disc(c, 81, new Color(0.45f, 0.36f, 0.66f, 0.96f));
        }
        float frac = Mathf.Clamp01(speedMs / maxMs);
        // Tick i is at fraction f = i/21. Tick 0 is rotated −165° and tick 21 is rotated +40°, a
        // 205° sweep. A tick is lit when f ≤ frac: for example, frac 0.5 lights ticks 0–10,
        // because 11/21 ≈ 0.524 is past it.
        for (int i = 0; i < 22; i++)
        {
            float f = i / 21f;
            float ang = -165f + f * 205f;
            var col = f <= frac + 0.001f ? Color.Lerp(Orange, Cream, f) : new Color(1, 1, 1, 0.16f);
            var old = GUI.matrix;
            // The matrix moves the pivot to c, rotates by ang and moves back. The box drawn
            // straight above the centre therefore lands on the arc. The previous matrix is
            // restored after each tick.
            GUI.matrix = old * Matrix4x4.TRS(new Vector3(c.x, c.y, 0), Quaternion.Euler(0, 0, ang), Vector3.one) *
                Matrix4x4.TRS(new Vector3(-c.x, -c.y, 0), Quaternion.identity, Vector3.one);
            Util.Box(new Rect(c.x - 4.5f, c.y - R - 6, 9, 19), col);
            GUI.matrix = old;
        }
        // Speed arrives in metres per second and is shown as km/h (× 3.6), rounded.
        Text(new Rect(c.x - 60, c.y - 40, 120, 52), Mathf.RoundToInt(speedMs * 3.6f).ToString(), 44, Cream, TextAnchor.MiddleCenter);
        Text(new Rect(c.x - 40, c.y + 7, 80, 24), "км/ч", 19, Cream, TextAnchor.MiddleCenter);
    }

    // ---------- индикатор перегрева двигателя ----------
    public static void Heat(float W, float heat, bool cooling)
    {
        var ring = HudTex("hud_speed");
        // The tick arc is drawn only when the dial art exists. Otherwise a plain bar is drawn left
        // of the speedometer.
        if (ring != null)
        {
            var c = new Vector2(W - MarginX - 88f, 588f);
            float h = Mathf.Clamp01(heat);
            // The colour runs from cyan to full orange at h = 0.625, stays orange until 0.7, then
            // blends to red at 1.0. Above 0.8 it flashes white whenever sin(14t) > 0, about every
            // 0.45 s.
            var col = Color.Lerp(Cyan, Orange, Mathf.Clamp01(h * 1.6f));
            if (h > 0.70f) col = Color.Lerp(Orange, new Color(1f, 0.25f, 0.2f), (h - 0.70f) / 0.30f);
            if (h > 0.8f && Mathf.Sin(Time.unscaledTime * 14f) > 0f) col = Color.white;
            // 18 ticks step from 122° down to 16° and are rotated by the negated angle. They sit
            // at radius 82 with 11 px inside and outside it. Lit ticks use the shared heat colour;
            // the rest are dim.
            for (int i = 0; i < 18; i++)
            {
                float f = i / 17f;
                float ang = 122f - f * 106f;
                var c2 = f <= h + 0.001f ? col : new Color(0.12f, 0.06f, 0.2f, 0.35f);
                var old = GUI.matrix;
                GUI.matrix = old * Matrix4x4.TRS(new Vector3(c.x, c.y, 0), Quaternion.Euler(0, 0, -ang), Vector3.one) *
                    Matrix4x4.TRS(new Vector3(-c.x, -c.y, 0), Quaternion.identity, Vector3.one);
                Util.Box(new Rect(c.x - 4.2f, c.y - 82f - 11f, 8.4f, 22), c2);
                GUI.matrix = old;
            }
            if (cooling) Text(new Rect(c.x - 230, c.y + 36f, 150, 26), "ПЕРЕГРЕВ", 20, new Color(1f, 0.35f, 0.30f), TextAnchor.MiddleRight);
            return;
        }
        // The fallback bar sits 190 px left of the speedometer's ring. Its fill width is w × heat,
        // clamped to 0..1, with the same colour rules as above.
        float x = W - MarginX - 88f - 84f - 190f, w = 170f;
        float by = 628f;
        Text(new Rect(x, by - 30, w, 26), cooling ? "ПЕРЕГРЕВ" : "Двигатель", 20,
            cooling ? new Color(1f, 0.35f, 0.30f) : Cream, TextAnchor.MiddleLeft);
        Util.Box(new Rect(x - 3, by - 3, w + 6, 26), PanelDark);
        float h2 = Mathf.Clamp01(heat);
        var col2 = Color.Lerp(Cyan, Orange, Mathf.Clamp01(h2 * 1.6f));
        if (h2 > 0.7f) col2 = Color.Lerp(Orange, new Color(1f, 0.25f, 0.2f), (h2 - 0.7f) / 0.3f);
        if (h2 > 0.8f && Mathf.Sin(Time.unscaledTime * 14f) > 0f) col2 = Color.white;
        Util.Box(new Rect(x, by, w * h2, 20), col2);
    }

    // ---------- пульсирующая прицельная рамка из четырёх уголков ----------
    public static void Reticle(Vector2 c, float half)
    {
        // Alpha oscillates between 0.5 and 1 in unscaled time, so the reticle also pulses while
        // paused.
        float pulse = 0.75f + 0.25f * Mathf.Sin(Time.unscaledTime * 6f);
        var col = new Color(1f, 1f, 1f, pulse);
        float L = half * 0.5f, th = 4f;
        var old = GUI.color;
        for (int sy = -1; sy <= 1; sy += 2) for (int sx = -1; sx <= 1; sx += 2)
            {
                // (ex, ey) is the corner point and (dx, dy) points back toward the centre. Each
                // corner's two L-shaped boxes extend inward from the corner, L = half/2 long and 4
                // px thick.
                float ex = c.x + sx * half, ey = c.y + sy * half;
                float dx = -sx, dy = -sy;
                Util.Box(new Rect(dx > 0 ? ex : ex - L, dy > 0 ? ey : ey - th, L, th), col);
                Util.Box(new Rect(dx > 0 ? ex : ex - th, dy > 0 ? ey : ey - L, th, L), col);
            }
        GUI.color = old;
    }

    /// <summary>
    /// MarginX also sets where Speedo and Heat place the dial.
    /// </summary>
    public const float MarginX = 36f, MarginTop = 28f;
}
