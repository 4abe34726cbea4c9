/*
 * Builds a pizza box under a new root object: it first tries a model prefab from Resources, fitted
 * to a 0.85 footprint, centered on the root and given one shared material, and otherwise assembles
 * a stylized box from cube primitives. The static fields keep the loaded prefab, the fact that
 * loading was attempted, and the material across calls.
 */
using UnityEngine;

public static class PizzaBox
{
    public const float Thickness = 0.16f;   // grosor de la caja
    static Material modelMat;
    static GameObject boxPrefab;
    /// <summary>
    /// Set on the first call so that Resources.Load runs only once, even when it finds no prefab.
    /// </summary>
    static bool prefabTried;

    static void Add(Transform parent, Color c, Vector3 pos, Vector3 size, float rotY)
    {
        var go = Util.Prim(PrimitiveType.Cube, c, Vector3.zero, size, "Part");
        go.transform.SetParent(parent, false);
        go.transform.localPosition = pos;
        go.transform.localRotation = Quaternion.Euler(0f, rotY, 0f);
    }

    // Caja 3D (Resources/Models/pizzabox). La escala a 0.85 de lado, la
    // centra y le asigna un material con su textura (o color carton).
    static bool TryModel(Transform root)
    {
        if (!prefabTried)
        {
            prefabTried = true;
            boxPrefab = Resources.Load<GameObject>("Models/pizzabox");
        }
        if (boxPrefab == null) return false;
        var inst = Object.Instantiate(boxPrefab, root);
        inst.transform.localPosition = Vector3.zero;
        inst.transform.localRotation = Quaternion.identity;
        inst.transform.localScale = Vector3.one;
        // El FBX puede traer camaras y luces embebidas: se eliminan.
        foreach (var c in inst.GetComponentsInChildren<Camera>(true)) Object.Destroy(c.gameObject);
        foreach (var l in inst.GetComponentsInChildren<Light>(true)) Object.Destroy(l.gameObject);
        var rends = inst.GetComponentsInChildren<Renderer>();
        // Without renderers there are no bounds to size the model by, so the instance is removed
        // and Make falls back to cubes.
        if (rends.Length == 0) { Object.Destroy(inst); return false; }
        var b = rends[0].bounds;
        foreach (var r in rends) b.Encapsulate(r.bounds);
        // The widest horizontal side sets the scale: for example, a width of 1.7 gives 0.5, so the
        // box ends up 0.85 across. The 0.01 floor avoids dividing by zero.
        float scale = 0.85f / Mathf.Max(0.01f, Mathf.Max(b.size.x, b.size.z));
        inst.transform.localScale = Vector3.one * scale;
        // Renderer bounds are in world space, so they are measured again after scaling before the
        // box center is moved onto the root position.
        b = rends[0].bounds;
        foreach (var r in rends) b.Encapsulate(r.bounds);
        inst.transform.position += root.position - b.center;

        // One material is shared by every box. It is tinted white when the texture exists, so the
        // texture shows unchanged, and cardboard cream when it does not.
        if (modelMat == null)
        {
            Texture2D tex = Resources.Load<Texture2D>("Models/pizzabox_tex");
            modelMat = Util.Mat(tex != null ? Color.white : new Color(0.96f, 0.9f, 0.74f), false);
            if (tex != null)
            {
                // URP usa _BaseMap, el pipeline integrado _MainTex
                if (modelMat.HasProperty("_BaseMap")) modelMat.SetTexture("_BaseMap", tex);
                if (modelMat.HasProperty("_MainTex")) modelMat.SetTexture("_MainTex", tex);
            }
        }
        foreach (var r in rends)
        {
            // Each material slot gets the shared material, with at least one slot.
            var mats = new Material[Mathf.Max(1, r.sharedMaterials.Length)];
            for (int i = 0; i < mats.Length; i++) mats[i] = modelMat;
            r.sharedMaterials = mats;
            r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        }
        return true;
    }

    // Caja estilizada: carton crema con una cruz naranja y un rombo morado
    // encima. 'Thickness' es la altura.
    public static Transform Make()
    {
        var t = new GameObject("PizzaBox").transform;
        if (TryModel(t)) return t;

        // carton
        Add(t, new Color(0.96f, 0.9f, 0.74f), Vector3.zero, new Vector3(0.85f, Thickness, 0.85f), 0);
        Color orange = new Color(1f, 0.45f, 0.12f);
        // cruz naranja
        Add(t, orange, new Vector3(0, Thickness / 2 + 0.005f, 0), new Vector3(0.87f, 0.02f, 0.2f), 0);
        Add(t, orange, new Vector3(0, Thickness / 2 + 0.005f, 0), new Vector3(0.2f, 0.02f, 0.87f), 0);
        // rombo morado
        Add(t, new Color(0.43f, 0.34f, 0.63f), new Vector3(0, 0.1f, 0), new Vector3(0.3f, 0.02f, 0.3f), 45f);
        return t;
    }
}
