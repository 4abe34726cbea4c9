using UnityEngine;
using Rend = UnityEngine.Rendering;

/// <summary>
/// Helpers for building scene objects out of Unity's primitive meshes and for
/// drawing the immediate-mode UI. Materials come from whatever shader is usable.
/// </summary>
public static class Util
{
    static Shader litShader;

    static Shader Lit()
    {
        // A destroyed shader compares equal to null, which triggers a fresh probe.
        if (litShader == null)
        {
            // A throwaway cube exposes the default shader of the active render pipeline. Destroy
            // is deferred to the end of the frame.
            GameObject probe = GameObject.CreatePrimitive(PrimitiveType.Cube);
            litShader = probe.GetComponent<Renderer>().sharedMaterial.shader;
            Object.Destroy(probe);
        }
        return litShader;
    }

    // ---- materials --------------------------------------------------------

    // Flat colour material; falls back to a glow material when the shader is missing.
    public static Material Flat(Color c)
    {
        Shader s = Resources.Load<Shader>("Shaders/MoonFlat");
        return s == null ? Mat(c, true) : new Material(s) { color = c };
    }

    // `glow` material that emits its own colour
    public static Material Mat(Color c, bool glow = false)
    {
        // MoonGlow: colour without scene lights, when it is available.
        if (glow)
        {
            Shader g = Resources.Load<Shader>("Shaders/MoonGlow");
            if (g != null)
                return new Material(g) { color = c };
        }

        Material m = new Material(Lit());
        Matte(m);
        if (glow)
        {
            // Make the base colour black and carry everything in the emission
            // instead: the emission term is added to the output unconditionally.
            m.color = Color.black;
            // Smoothness and specular are zeroed so lit highlights add nothing to the emission.
            if (m.HasProperty("_Smoothness")) m.SetFloat("_Smoothness", 0f);
            if (m.HasProperty("_Glossiness")) m.SetFloat("_Glossiness", 0f);
            if (m.HasProperty("_SpecularHighlights")) m.SetFloat("_SpecularHighlights", 0f);
            m.EnableKeyword("_SPECULARHIGHLIGHTS_OFF");
            m.EnableKeyword("_EMISSION");
            m.SetColor("_EmissionColor", c);
        }
        else
        {
            m.color = c;
        }
        return m;
    }

    // Mute the reflection term instead of turning the lighting model off: low
    // smoothness, no metal and environment reflections switched off.
    public static void Matte(Material m)
    {
        if (m.HasProperty("_Smoothness")) m.SetFloat("_Smoothness", 0.16f);
        if (m.HasProperty("_Glossiness")) m.SetFloat("_Glossiness", 0.16f);
        if (m.HasProperty("_Metallic")) m.SetFloat("_Metallic", 0f);
        if (m.HasProperty("_EnvironmentReflections")) m.SetFloat("_EnvironmentReflections", 0f);
        if (m.HasProperty("_GlossyReflections")) m.SetFloat("_GlossyReflections", 0f);
        m.EnableKeyword("_ENVIRONMENTREFLECTIONS_OFF");
    }

    // Transparent lit material for scene geometry. Opaque surface types don't
    // blend the alpha channel.
    public static Material Fade(Color c)
    {
        Shader s = Resources.Load<Shader>("Shaders/MoonFade");
        if (s != null)
            return new Material(s) { color = c, renderQueue = 3000 };

        Material m = new Material(Lit());
        m.color = c;
        if (m.HasProperty("_Surface"))
        {
            // URP Lit: transparent surface with alpha blending.
            m.SetFloat("_Surface", 1f);
            m.SetFloat("_Blend", 0f);
            m.SetOverrideTag("RenderType", "Transparent");
            m.EnableKeyword("_SURFACE_TYPE_TRANSPARENT");
        }
        else if (m.HasProperty("_Mode"))
        {
            // Standard shader transparent mode.
            m.SetFloat("_Mode", 3f);
            m.EnableKeyword("_ALPHABLEND_ON");
        }
        if (m.HasProperty("_SrcBlend")) m.SetInt("_SrcBlend", (int)Rend.BlendMode.SrcAlpha);
        if (m.HasProperty("_DstBlend")) m.SetInt("_DstBlend", (int)Rend.BlendMode.OneMinusSrcAlpha);
        // Without depth writes, the faded object does not hide what is behind it.
        if (m.HasProperty("_ZWrite")) m.SetInt("_ZWrite", 0);
        // The transparent queue draws after opaque geometry.
        m.renderQueue = 3000;
        return m;
    }

    // ---- meshes -----------------------------------------------------------

    public static GameObject Prim(PrimitiveType type, Color color, Vector3 pos,
                                  Vector3 scale, string name = "obj", bool glow = false)
    {
        GameObject go = GameObject.CreatePrimitive(type);
        go.name = name;
        Collider co = go.GetComponent<Collider>();
        // Destroy takes effect at the end of the frame, so the collider still exists until then.
        if (co) Object.Destroy(co);
        go.transform.position = pos;
        go.transform.localScale = scale;
        Renderer r = go.GetComponent<Renderer>();
        r.material = Mat(color, glow);
        // Emissive objects cast no shadows.
        if (glow) r.shadowCastingMode = Rend.ShadowCastingMode.Off;
        return go;
    }

    // ---- screen-space UI --------------------------------------------------
    // The GUI is laid out for a 720 px tall screen and scaled to fit.

    static readonly Color gradTop    = new Color(1f, 1f, 1f);
    static readonly Color gradBottom = new Color(0.9764706f, 0.79607844f, 0.73333335f);

    public static float UI()
    {
        // At 1920x1080, s is 1.5 and the returned layout width is 1280.
        float s = Screen.height / 720f;
        GUI.matrix = Matrix4x4.Scale(new Vector3(s, s, 1f));
        return Screen.width / s;
    }

    public static void Box(Rect r, Color c)
    {
        Color old = GUI.color;
        GUI.color = c;
        GUI.DrawTexture(r, Texture2D.whiteTexture);
        GUI.color = old;
    }


    // Fonts come from Resources/Fonts. In the editor a missing font is looked
    // up again on every call.
    static Font gameFont;
    static bool fontLooked;

    public static bool HasFont { get { LoadFont(); return gameFont != null; } }

    static void LoadFont()
    {
        // Players look the font up once, even when none exists. The editor retries until one is
        // found.
        if (fontLooked && (gameFont != null || !Application.isEditor)) return;
        fontLooked = true;
        Font[] fonts = Resources.LoadAll<Font>("Fonts");
        if (fonts == null || fonts.Length == 0) { gameFont = null; return; }
        gameFont = fonts[0];
        // Order is unstable between builds, so always prefer the heaviest cut.
        foreach (Font f in fonts)
            if (f.name.IndexOf("ExtraBold", System.StringComparison.OrdinalIgnoreCase) >= 0)
            { gameFont = f; return; }
        // ExtraBold is searched first because its name also contains Bold.
        foreach (Font f in fonts)
            if (f.name.IndexOf("Bold", System.StringComparison.OrdinalIgnoreCase) >= 0)
            { gameFont = f; return; }
    }

    // GUI.*() only ever asks for one colour per string.  White text is drawn
    // with a vertical gradient instead, so every glyph maps to its position
    // inside the whole STRING: strip k copies the unclipped text with both ends
    // extended 40 px so no glyph overhangs a strip boundary, then clips to its
    // own band.
    static Color[] stripCols;

    public static void Label(Rect r, string s, GUIStyle st)
    {
        Color real = st.normal.textColor;
        bool white = real.r >= 0.97f && real.g >= 0.97f && real.b >= 0.97f;
        // Only Repaint draws. Other events get one plain label so layout and input see a single
        // control.
        if (Event.current.type != EventType.Repaint || string.IsNullOrEmpty(s) || !white)
        {
            GUI.Label(r, s, st);
            return;
        }

        // With no wrapping the width is huge, so the height counts only explicit line breaks.
        float h = st.CalcHeight(new GUIContent(s), st.wordWrap ? r.width : 100000f);
        float y0;                               // y the glyph block really starts at
        // TextAnchor runs row by row, three per row, so dividing by 3 gives the row: 0 upper, 1
        // middle, 2 lower. MiddleRight (5) gives 1 and centres the glyph block in the rect.
        switch ((int)st.alignment / 3)
        {
            case 1:  y0 = r.y + (r.height - h) * 0.5f; break;
            case 2:  y0 = r.yMax - h; break;
            default: y0 = r.y; break;
        }
        // Roughly one strip per 7 px of text height, from 1 to 8. A 40 px block gives 6 strips,
        // and a 10 px block gives 1.
        int k = Mathf.Clamp(Mathf.RoundToInt(h / 7f), 1, 8);
        if (k == 1 || real.a < 0.99f)           // fades are single strip
        {
            Color mid = Color.Lerp(gradTop, gradBottom, 0.4f);
            mid.a = real.a;
            // The style belongs to the caller, so its colour is put back after drawing.
            st.normal.textColor = mid;
            GUI.Label(r, s, st);
            st.normal.textColor = real;
            return;
        }

        float band = h / k;
        for (int i = 0; i < k; i++)
        {
            float mid = (i + 0.5f) / k;
            Color c = Color.Lerp(gradTop, gradBottom, mid);
            c.a = real.a;
            st.normal.textColor = c;
            float top = i == 0     ? y0 - 40f : y0 + i * band;
            float bot = (real.a >= 0.99f || i == k - 1) ? y0 + h + 40f : y0 + (i + 1) * band;
            // The clip is widened 400 px each side so glyphs are never cut horizontally. Inside
            // the clip coordinates are relative, so x 400 and y r.y - top put the text back at r.
            GUI.BeginClip(new Rect(r.x - 400f, top, r.width + 800f, bot - top));
            GUI.Label(new Rect(400f, r.y - top, r.width, r.height), s, st);
            GUI.EndClip();
        }
        st.normal.textColor = real;
    }

    public static GUIStyle Style(int size, TextAnchor anchor = TextAnchor.UpperLeft,
                                 bool wrap = false)
    {
        LoadFont();
        GUIStyle st = new GUIStyle(GUI.skin.label)
        {
            fontSize  = size,
            fontStyle = gameFont != null ? FontStyle.Normal : FontStyle.Bold,
            alignment = anchor,
            wordWrap  = wrap,
        };
        if (gameFont != null) st.font = gameFont;
        // White text takes the gradient path in Label.
        st.normal.textColor = Color.white;   // tint layers on top, never wash out
        return st;
    }
}
