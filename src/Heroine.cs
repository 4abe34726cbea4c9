using UnityEngine;

/// <summary>
/// Character avatar: a cube figure built at unit scale, hidden when a "Models/blirbi" or
/// "Models/girl" prefab loads. Walking, Carrying and Seated set the limb pose every frame.
/// </summary>
public class Heroine : MonoBehaviour
{
    public const float Scale = 0.72f;
    public const float HipY = 0.576f;
    public bool Walking;              // anima los pasos
    public bool Carrying;             // brazos arriba con la pizza
    public bool Seated;               // brazos en el volante (conduciendo)
    Transform legL, legR, armL, armR;
    GameObject cubes;                 // avatar de cubos (se oculta si hay modelo)
    float phase;
    const float GirlScale = 1.46f;    // escala del modelo "girl"
    Transform girlTop;                // si hay modelo "girl", no se animan los cubos

    static Transform Part(Transform parent, Color c, Vector3 pos, Vector3 size, bool glow = false)
    {
        var g = Util.Prim(PrimitiveType.Cube, c, Vector3.zero, size, "Part", glow);
        g.transform.SetParent(parent, false);
        g.transform.localPosition = pos;
        return g.transform;
    }
    // pivote articulado con la pieza colgando hacia abajo
    static Transform Limb(Transform parent, Vector3 pivotPos, Vector3 size, Color c)
    {
        var pivot = new GameObject("Limb").transform;
        pivot.SetParent(parent, false);
        pivot.localPosition = pivotPos;
        // The piece hangs half its height below the pivot, so the pivot is the top end and
        // rotating it swings the limb from hip or shoulder. A 0.8 leg under a pivot at 0.8 spans 0
        // to 0.8.
        Part(pivot, c, new Vector3(0, -size.y / 2, 0), size);
        return pivot;
    }

    void Awake()
    {
        cubes = new GameObject("Cubes");
        cubes.transform.SetParent(transform, false);
        // Shrinks the whole cube figure. The hips at 0.8 end up at 0.8 * 0.72 = 0.576, the value
        // of HipY.
        cubes.transform.localScale = Vector3.one * Scale;
        var cr = cubes.transform;

        Color skin = new Color(1f, 0.55f, 0.15f);          // naranja
        Color blue = new Color(0.25f, 0.18f, 0.42f);       // azul oscuro
        Color cream = new Color(0.96f, 0.92f, 0.82f);      // crema

        // piernas
        legL = Limb(cr, new Vector3(-0.2f, 0.8f, 0), new Vector3(0.3f, 0.8f, 0.34f), blue);
        legR = Limb(cr, new Vector3(0.2f, 0.8f, 0), new Vector3(0.3f, 0.8f, 0.34f), blue);

        // tronco
        Part(cr, skin, new Vector3(0, 1.25f, 0), new Vector3(0.84f, 0.9f, 0.5f));
        // pelo morado
        Part(cr, new Color(0.43f, 0.34f, 0.63f), new Vector3(0, 1.30f, -0.37f), new Vector3(0.6f, 0.6f, 0.26f));
        // cinturon crema
        Part(cr, cream, new Vector3(0, 0.84f, 0), new Vector3(0.88f, 0.1f, 0.54f));

        // brazos y cabeza
        armL = Limb(cr, new Vector3(-0.55f, 1.62f, 0), new Vector3(0.22f, 0.8f, 0.26f), skin);
        armR = Limb(cr, new Vector3(0.55f, 1.62f, 0), new Vector3(0.22f, 0.8f, 0.26f), skin);
        Part(cr, cream, new Vector3(0, 2.05f, 0), new Vector3(0.72f, 0.72f, 0.72f));   // cabeza crema
        Part(cr, new Color(0.3f, 0.95f, 1f), new Vector3(0, 2.05f, 0.37f), new Vector3(0.56f, 0.22f, 0.05f), true);            // ojos cian
        Part(cr, skin, new Vector3(0, 2.46f, 0), new Vector3(0.12f, 0.2f, 0.12f));                      // puntita

        // Modelo 3D (Resources/Models/blirbi); si no esta, se prueba el
        // modelo "girl" y, en ultimo caso, queda el avatar de cubos.
        var pref = Resources.Load<GameObject>("Models/blirbi");
        if (pref != null)
        {
            var inst = Instantiate(pref, transform);
            inst.transform.localPosition = Vector3.zero;
            inst.transform.localRotation = Quaternion.identity;
            cubes.SetActive(false);
        }
        else if (TryGirl()) cubes.SetActive(false);
    }

    bool TryGirl()
    {
        var pref = Resources.Load<GameObject>("Models/girl");
        if (pref == null) return false;
        var top = Instantiate(pref, transform);
        top.transform.localRotation = Quaternion.identity;
        top.transform.localScale = Vector3.one * GirlScale;
        top.transform.localPosition = Vector3.zero;
        // Inactive children are included, so no stray camera or light from the prefab remains in
        // the scene.
        foreach (var c in top.GetComponentsInChildren<Camera>(true)) Destroy(c.gameObject);
        foreach (var l in top.GetComponentsInChildren<Light>(true)) Destroy(l.gameObject);
        var rends = top.GetComponentsInChildren<Renderer>();
        // With no renderers there are no bounds to place the model, so it is dropped and the cube
        // avatar stays.
        if (rends.Length == 0) { Destroy(top); return false; }
        // Bounds are in world space and taken after scaling by 1.46. The shift below puts the box
        // center on this object's x/z and its lowest point at this object's y.
        var b = rends[0].bounds;
        foreach (var r in rends) b.Encapsulate(r.bounds);
        // centrar en horizontal y apoyar los pies en el suelo
        top.transform.position += new Vector3(transform.position.x - b.center.x,
                                              transform.position.y - b.min.y,
                                              transform.position.z - b.center.z);
        girlTop = top.transform;
        return true;
    }

    void Update()
    {
        if (girlTop != null) return;     // el modelo lleva su propio pose
        float s = 0;
        // Phase advances 9 radians per second, about 1.4 steps per second, and legs swing ±38
        // degrees in opposite directions. When not walking, phase resets so the next walk starts
        // from the neutral pose.
        if (Walking) { phase += Time.deltaTime * 9f; s = Mathf.Sin(phase) * 38f; }
        else phase = 0;
        // piernas en silla van dobladas hacia delante
        legL.localRotation = Quaternion.Euler(Seated ? -85f : s, 0, 0);
        legR.localRotation = Quaternion.Euler(Seated ? -85f : -s, 0, 0);
        if (Carrying || Seated)          // brazos arriba con la pizza (o extendidos al volante)
        {
            // Carrying wins over Seated when both are set.
            float r = Carrying ? -80f : -55f;
            armL.localRotation = Quaternion.Euler(r, 0, 0);
            armR.localRotation = Quaternion.Euler(r, 0, 0);
        }
        else
        {
            // Arms swing at 0.8 of the leg angle (±30.4 degrees), each opposite the leg on its
            // side.
            armL.localRotation = Quaternion.Euler(-s * 0.8f, 0, 0);
            armR.localRotation = Quaternion.Euler(s * 0.8f, 0, 0);
        }
    }
}
