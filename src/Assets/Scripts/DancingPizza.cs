/*
 * Builds, on the first Draw, an offscreen rig of a pizza model with a directional light and a
 * camera that renders into a 512x512 render texture. Each later Draw animates the Spin and Tilt
 * transforms from unscaled time and paints that texture into a GUI rect. Draw reads Event.current,
 * so it has to run inside an OnGUI pass.
 */
using UnityEngine;

public static class DancingPizza
{
    static GameObject root;
    static Transform tilt, spin;
    static RenderTexture rt;
    static Camera cam;

    static void Init()
    {
        root = new GameObject("MenuPizza");
        // The rig sits 1000 units along x. The camera at local z -6 looks along +z at the pizza at
        // the rig's origin.
        root.transform.position = new Vector3(1000f, 0f, 0f);
        tilt = new GameObject("Tilt").transform; tilt.SetParent(root.transform, false);
        // Spin is a child of Tilt, so the Y spin happens inside the tilted frame.
        spin = new GameObject("Spin").transform; spin.SetParent(tilt, false);
        var pz = PizzaBox.Make();
        pz.SetParent(spin, false);
        pz.localPosition = Vector3.zero;
        pz.localScale = Vector3.one * 2.3f;
        var l = new GameObject("PizzaLight").transform;
        l.SetParent(root.transform, false);
        l.localRotation = Quaternion.Euler(35f, -25f, 0f);
        var li = l.gameObject.AddComponent<Light>();
        li.type = LightType.Directional; li.intensity = 1.15f;
        li.color = new Color(1f, 0.92f, 0.82f); li.shadows = LightShadows.None;
        var cg = new GameObject("PizzaCam");
        cg.transform.SetParent(root.transform, false);
        cg.transform.localPosition = new Vector3(0f, 0f, -6f);
        cam = cg.AddComponent<Camera>();
        cam.fieldOfView = 30f;
        cam.clearFlags = CameraClearFlags.SolidColor;
        cam.backgroundColor = new Color(0f, 0f, 0f, 0f);
        cam.nearClipPlane = 0.3f; cam.farClipPlane = 30f;
        // The texture outlives a rebuilt rig, so a second Init reuses it instead of allocating
        // another.
        if (rt == null)
        {
            rt = new RenderTexture(512, 512, 16, RenderTextureFormat.ARGB32);  // 16-битный буфер глубины
            rt.antiAliasing = 4;
        }
        cam.targetTexture = rt;
    }

    public static void Draw(float cx, float floor, float size)
    {
        // Root reads as null again once its GameObject is destroyed, which triggers a rebuild.
        if (root == null) Init();
        float t = Time.unscaledTime;
        // The spin runs at 70 degrees per second, so at t = 2 s it is 140 degrees.
        spin.localRotation = Quaternion.Euler(0f, t * 70f, 0f);
        tilt.localRotation = Quaternion.Euler(-42f + Mathf.Sin(t * 1.3f) * 6f, 0f, Mathf.Sin(t * 0.9f) * 5f);
        tilt.localPosition = new Vector3(0f, Mathf.Sin(t * 2f) * 0.06f, 0f);
        // Only Repaint draws. The rect is centred on cx with its bottom at floor, so cx 400, floor
        // 300, size 200 gives (300, 100, 200, 200).
        if (Event.current.type == EventType.Repaint)
            GUI.DrawTexture(new Rect(cx - size * 0.5f, floor - size, size, size), rt,
                            ScaleMode.ScaleToFit, true);
    }
}
