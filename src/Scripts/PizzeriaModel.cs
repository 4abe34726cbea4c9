using UnityEngine;

// Пиццерия из модели Resources/Models/pizzeria: камеры и свет модели убраны,
// площадь основания 1, по центру и на земле. Без модели — null, и GameManager
// собирает пиццерию из примитивов.
public static class PizzeriaModel
{
    public static GameObject Make()
    {
        var pref = Resources.Load<GameObject>("Models/pizzeria");
        if (pref == null) return null;
        var root = new GameObject("PizzeriaModel");
        var m = Object.Instantiate(pref, root.transform);
        m.transform.localPosition = Vector3.zero;
        m.transform.localRotation = Quaternion.identity;
        foreach (var c in m.GetComponentsInChildren<Camera>(true)) Object.Destroy(c.gameObject);
        foreach (var l in m.GetComponentsInChildren<Light>(true)) Object.Destroy(l.gameObject);
        var rends = m.GetComponentsInChildren<Renderer>(true);
        if (rends.Length == 0) { Object.Destroy(root); return null; }
        var b = Bound(rends);
        m.transform.localScale *= 1f / Mathf.Max(0.0001f, Mathf.Max(b.size.x, b.size.z));   // основание 1×1
        b = Bound(rends);
        m.transform.position += new Vector3(-b.center.x, -b.min.y, -b.center.z);
        return root;
    }

    static Bounds Bound(Renderer[] rends)
    {
        var b = rends[0].bounds;
        foreach (var r in rends) b.Encapsulate(r.bounds);
        return b;
    }
}
