using System.Collections.Generic;
using UnityEngine;

// Las casas se instancian de los modelos lowpoly (Resources/Models/house_a|b|c),
// orientados, escalados a una huella de 1 unidad, centrados y apoyados en el
// suelo. Cada plantilla se construye una vez y se cachea. Sin prefab, null.
public static class HouseModels
{
    /// <summary>
    /// When a prefab is missing, the template stays null, and tried keeps it from being loaded
    /// again on every call.
    /// </summary>
    static readonly GameObject[] tpl = new GameObject[3];
    static readonly bool[] tried = new bool[3];
    static readonly string[] names = { "house_a", "house_b", "house_c" };
    public static int Count { get { return names.Length; } }

    public static GameObject Instance(int kind)
    {
        // Any int maps to a valid index, for example -4 gives 1.
        kind = Mathf.Abs(kind) % names.Length;
        if (tpl[kind] == null && !tried[kind]) { tried[kind] = true; tpl[kind] = Build(names[kind]); }
        if (tpl[kind] == null) return null;
        var go = Object.Instantiate(tpl[kind]);
        // Copies inherit the template's inactive state, so each one is switched on here.
        go.SetActive(true);
        go.name = "House";
        return go;
    }

    static GameObject Build(string file)
    {
        var pref = Resources.Load<GameObject>("Models/" + file);
        if (pref == null) return null;
        // instancia de trabajo bajo una raiz inactiva que sobrevive a
        // cambios de escena
        var root = new GameObject("Tpl_" + file);
        // The working copy sits under an inactive root, so it never runs while it is being
        // adjusted.
        root.SetActive(false);
        Object.DontDestroyOnLoad(root);
        var m = Object.Instantiate(pref, root.transform);
        m.transform.localPosition = Vector3.zero;
        m.transform.localRotation = Quaternion.identity;
        // These are removed at once, so they are gone before meshes and bounds are gathered below.
        foreach (var c in m.GetComponentsInChildren<Camera>(true)) Object.DestroyImmediate(c.gameObject);
        foreach (var l in m.GetComponentsInChildren<Light>(true)) Object.DestroyImmediate(l.gameObject);
        var rends = m.GetComponentsInChildren<Renderer>(true);
        if (rends.Length == 0) { Object.Destroy(root); return null; }

        // material comun con la textura del modelo, sin sombras
        var tex = Resources.Load<Texture2D>("Models/" + file + "_tex");
        // One material is shared by every renderer of this kind. The texture goes to whichever
        // slot the shader has: _BaseMap in URP, _MainTex in the built-in pipeline.
        var mat = Util.Mat(Color.white, false);
        if (tex != null)
        {
            if (mat.HasProperty("_BaseMap")) mat.SetTexture("_BaseMap", tex);
            if (mat.HasProperty("_MainTex")) mat.SetTexture("_MainTex", tex);
        }
        if (mat.HasProperty("_Glossiness")) mat.SetFloat("_Glossiness", 0.15f);
        foreach (var r in rends)
        {
            r.sharedMaterial = mat;
            r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            r.receiveShadows = false;
        }

        // frente: el eje +Y local de la primera malla; se gira para que,
        // tras orientar la casa, mire hacia +Z
        var fwd = Vector3.forward;
        // Without a MeshFilter, the front is taken as +Z.
        var firstMesh = m.GetComponentInChildren<MeshFilter>(true);
        if (firstMesh != null) fwd = firstMesh.transform.TransformDirection(Vector3.up);
        var q = Orient(m, rends);
        var flat = q * fwd; flat.y = 0;
        // 0.04 is a squared length. A horizontal part shorter than 0.2 gives no usable facing, so
        // the turn is skipped.
        if (flat.sqrMagnitude > 0.04f) q = Quaternion.FromToRotation(flat.normalized, Vector3.forward) * q;
        m.transform.rotation = q;
        var b = Bound(rends);
        float hs = Mathf.Max(b.size.x, b.size.z);
        // The largest horizontal side becomes 1. A house 4 by 2.5 wide is scaled by 0.25, giving a
        // footprint of 1 by 0.625.
        m.transform.localScale *= 1f / Mathf.Max(0.0001f, hs);   // huella de 1 unidad
        // Bounds are taken again after scaling, then the box is centered on x/z with its bottom at
        // y = 0.
        b = Bound(rends);
        m.transform.position += new Vector3(-b.center.x, -b.min.y, -b.center.z);
        var par = new GameObject("House_" + file);
        par.SetActive(false);
        Object.DontDestroyOnLoad(par);
        // World position is kept, so the baked rotation, scale and offset survive the move out of
        // the working root.
        m.transform.SetParent(par.transform, true);
        Object.Destroy(root);
        return par;
    }

    /// <summary>
    /// Needs at least one renderer; both callers check this first.
    /// </summary>
    static Bounds Bound(Renderer[] rends)
    {
        var b = rends[0].bounds;
        foreach (var r in rends) b.Encapsulate(r.bounds);
        return b;
    }

    // Busca el eje cuyos extremos difieren mas en anchura (distancia media
    // de los vertices al eje) y pone abajo el extremo mas ancho. Si no hay
    // suficientes vertices o ninguna diferencia clara, gira 90 grados en X.
    static Quaternion Orient(GameObject m, Renderer[] rends)
    {
        var pts = new List<Vector3>();
        foreach (var mf in m.GetComponentsInChildren<MeshFilter>(true))
        {
            var me = mf.sharedMesh;
            if (me == null || !me.isReadable) continue;
            var v = me.vertices;
            // Every second vertex is taken, in world space. Unreadable meshes add nothing.
            for (int i = 0; i < v.Length; i += 2)
                pts.Add(mf.transform.TransformPoint(v[i]));
        }
        var fallback = Quaternion.Euler(90f, 0f, 0f);        // rotacion por defecto
        if (pts.Count < 100) return fallback;
        var cen = Vector3.zero;
        foreach (var p in pts) cen += p;
        cen /= pts.Count;
        // Starting at 1, only an axis whose ends actually differ can win. The final test then asks
        // for at least 15%.
        float best = 1f;
        var bestAxis = Vector3.zero;
        for (int ax = 0; ax < 3; ax++)
        {
            float amin = float.MaxValue, amax = float.MinValue;
            foreach (var p in pts) { amin = Mathf.Min(amin, p[ax]); amax = Mathf.Max(amax, p[ax]); }
            float h = amax - amin;
            if (h < 0.0001f) continue;
            float rLow = 0f, rHigh = 0f;
            int nL = 0, nH = 0;
            foreach (var p in pts)
            {
                // Only points in the lowest and highest 15% of the axis count. Each point's
                // distance from the centroid uses the other two axes.
                float t = (p[ax] - amin) / h;
                if (t > 0.15f && t < 0.85f) continue;  // solo los extremos
                float rr = 0f;
                for (int k = 0; k < 3; k++) if (k != ax) rr += (p[k] - cen[k]) * (p[k] - cen[k]);
                rr = Mathf.Sqrt(rr);
                if (t <= 0.15f) { rLow += rr; nL++; } else { rHigh += rr; nH++; }
            }
            if (nL == 0 || nH == 0) continue;
            rLow /= nL; rHigh /= nH;
            // For example, rLow 2 and rHigh 1.5 give a ratio of 1.33, and the axis gets -1,
            // pointing at the wider low end.
            float ratio = Mathf.Max(rLow, rHigh) / Mathf.Max(0.0001f, Mathf.Min(rLow, rHigh));
            if (ratio > best)
            {
                best = ratio;
                bestAxis = Vector3.zero; bestAxis[ax] = rHigh > rLow ? 1f : -1f;
            }
        }
        // sin diferencia clara entre extremos
        if (best < 1.15f || bestAxis == Vector3.zero) return fallback;
        return Quaternion.FromToRotation(bestAxis, Vector3.down);   // extremo ancho abajo
    }
}
