/*
 * Drives a motorbike down a course as a three-lane runner, keeping its state in course
 * coordinates: X is across, Y is height above the road and Z is distance along it. Course.ToWorld
 * and Course.Rot turn that state into a world pose every frame. Awake builds a brick bike, a glow
 * halo with a point light, and a hidden stack of boxes. TryUseModel may swap in a resource model,
 * rescale it and move the seat and rack offsets, and TryGirl may add a rider model. Each moving
 * frame, Update reads keys, applies speed overrides, boost, dust and heat, integrates jumps and
 * crests, then sets the exhaust, lean and wheel spin. While the GameManager is missing or not
 * moving, Update only places the bike, with optional shake, and returns.
 */
using UnityEngine;

/// Мотоцикл: рельсовый раннер с прыжками (вперёд движение по Z, полоса X, высота Y).
public class BikeController : MonoBehaviour
{
    /// <summary>
    /// Speed is in units per second along Z. MinSpeed is enforced at the end of every moving frame,
    /// and while boosting the cap is MaxSpeed plus 6.
    /// </summary>
    public float               Speed = 15f, JumpSpeed = 2.8f, MinSpeed = 3f, MaxSpeed = 20f;
    public float RampSpeed = 3.6f;
    /// <summary>
    /// Course-space state that Update integrates and converts through Course.ToWorld. Vy is the
    /// vertical velocity.
    /// </summary>
    public float X, Z, Y, Vy;
    /// <summary>
    /// Filled by Awake with the procedural wheel pivots and nulled by TryUseModel, so Update's
    /// wheel spin skips them once a model replaces the bricks.
    /// </summary>
    readonly Transform[] wheels = new Transform[2];
    /// <summary>
    /// Local offsets for the rider and the box stack, reapplied every frame. TryUseModel overwrites
    /// them and F2 flips their z.
    /// </summary>
    public Vector3 SeatLocal = new Vector3(0f, 1.62f, -0.7f), RackLocal = new Vector3(0f, 1.5f, -1.7f);
    readonly Transform[] boxes = new Transform[3];
    /// <summary>
    /// lane is 0..2 and starts in the middle. While lockSpeed &gt; 0, Speed is steered to it and
    /// throttle, boost, dust and heat are skipped. While jamCap &gt; 0, speed is capped at
    /// min(MaxSpeed, jamCap).
    /// </summary>
    int lane = 1; float lockSpeed, jamCap;
    /// <summary>
    /// Both tests are needed: once Vy is made positive, the bike counts as airborne even at Y = 0,
    /// and that is how jumps, ramps and crests begin.
    /// </summary>
    public bool Grounded => Y <= 0.001f && Vy <= 0f;
    /// <summary>
    /// Halves speed with MinSpeed as the floor: 15 becomes 7.5, and 5 becomes 3 instead of 2.5.
    /// </summary>
    public void Slow() { Speed = Mathf.Max(MinSpeed, Speed * 0.5f); }
    public bool Locked => lockSpeed > 0f;
    public bool Jammed => jamCap > 0f;
    public void Lock(float v) { lockSpeed = v; }
    public void Jam(float cap) { jamCap = cap; }
    public void ClearLock() { lockSpeed = 0f; jamCap = 0f; }

    /// <summary>
    /// Target length of an imported model along the road, also used in the halo's length.
    /// </summary>
    Transform procedural; public const float ModelLength = 3.3f;   // длина после авто-масштаба

    void Awake()
    {
        // Root scale; every child built below is multiplied by it.
        transform.localScale = Vector3.one * BodyScale;
        //  1) ПРОЦЕДУРНЫЙ мотоцикл — кирпичи, всегда есть. Положи модель в Assets/Resources/Models/moto — подменит.
        var m = new GameObject("Model").transform; procedural = m;
        m.SetParent(transform, false);
        m.localScale = Vector3.one * 1.8f;
        // The -90° yaw turns the model's +X onto the root's +Z, so the brick parts below are laid
        // out with X as their length.
        m.localRotation = Quaternion.Euler(0, -90, 0);   // нос модели (+X) — вдоль дороги
        // корпус/бак/седло
        Part(m, PrimitiveType.Cube, new Color(.15f, .15f, .2f), new Vector3(0, .65f, 0), new Vector3(1.6f, .25f, .3f));
        Part(m, PrimitiveType.Cube, new Color(1f, .25f, .5f),  new Vector3(0.2f, .95f, 0), new Vector3(0.7f, .3f, .36f));
        Part(m, PrimitiveType.Cube, new Color(.1f, .1f, .12f), new Vector3(-0.4f, .85f, 0), new Vector3(.55f, .12f, .34f));
        Part(m, PrimitiveType.Cube, Color.gray,                new Vector3(.85f, .75f, 0), new Vector3(.08f, .8f, .1f), false, new Vector3(0, 0, 20));  // вилка
        Part(m, PrimitiveType.Cube, new Color(.12f, .1f, .18f), new Vector3(-.95f, .78f, 0), new Vector3(.6f, .06f, .5f));   // багажник
        Part(m, PrimitiveType.Cube, new Color(1, .1f, .1f),    new Vector3(-1, .7f, 0), new Vector3(.08f, .1f, .3f), true);  // задняя фара
        Part(m, PrimitiveType.Sphere, new Color(1, .95f, .5f), new Vector3(1.05f, .95f, 0), Vector3.one * .18f, true);        // передняя
        Part(m, PrimitiveType.Cube, new Color(.3f, .95f, 1f),  new Vector3(0, .25f, 0), new Vector3(1.9f, .05f, .5f), true);    // сияющая полоса
        int wi = 0;
        // Two wheels at ±0.85 on the model's length axis; wi fills the wheels array in order.
        foreach (float wx in new[] { -.85f, .85f })
        {
            var wp = new GameObject("Wheel").transform; wp.SetParent(m, false);
            wp.localPosition = new Vector3(wx, .4f, 0);
            // The cylinder's axis is turned onto the model's Z, which the parent's yaw makes
            // sideways, so the spin around local Z in Update rolls the wheel forward.
            Part(wp, PrimitiveType.Cylinder, new Color(.08f, .08f, .1f),  Vector3.zero, new Vector3(.8f, .12f, .8f), false, new Vector3(90, 0, 0));
            Part(wp, PrimitiveType.Cube,     new Color(.7f, .7f, .75f),   new Vector3(0, 0, -.14f), new Vector3(.7f, .07f, .04f));
            wheels[wi++] = wp;
        }
        //  2) ЕСЛИ положишь ассет мотоцикла — он заменит кирпичи (авто-масштаб).
        TryUseModel();
        //  3) Подсветка под мотоциклом — только снизу, у дороги.
        var plane  = new GameObject("HoverGlow").transform; plane.SetParent(transform, false);
        // The collider is removed so the halo quad is visual only.
        var disk = GameObject.CreatePrimitive(PrimitiveType.Quad); Destroy(disk.GetComponent<Collider>());
        disk.name = "GlowHalo"; disk.transform.SetParent(plane, false);
        disk.transform.localPosition = new Vector3(0, .07f, 0);   // почти вплотную под рамой
        disk.transform.localRotation = Quaternion.Euler(90, 0, 0);
        // The quad is tipped flat, so its Y scale becomes its length along the road: 3 wide by
        // 0.75·(3.3/3.3)·5.5 = 4.125 long.
        disk.transform.localScale = new Vector3(3f, 0.75f * ModelLength / 3.3f * 5.5f, 1f);   // под ДЛИННУЮ раму
        var haloRend = disk.GetComponent<Renderer>(); haloRend.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off; haloRend.sharedMaterial = HaloMat();
        var dl = new GameObject("GlowLight").AddComponent<Light>(); dl.transform.SetParent(plane, false);
        dl.transform.localPosition = new Vector3(0, .5f, 0); dl.type = LightType.Point;
        dl.color = new Color(1, .6f, .2f); dl.range = 5f; dl.intensity = 1.4f; dl.shadows = LightShadows.None;
        //  пицца-боксы на багажнике (до трёх)
        boxRoot = new GameObject("Boxes").transform; boxRoot.SetParent(transform, false);
        boxRoot.localScale = Vector3.one * BoxScale;   // стопка подстроена под багажник
        for (int b = 0; b < boxes.Length; b++)
        {
            boxes[b] = PizzaBox.Make(); boxes[b].SetParent(boxRoot, false);
            // Boxes are stacked 0.18 apart in boxRoot space and stay hidden until ShowBoxes.
            boxes[b].localPosition = new Vector3(0, .08f + b * .18f, 0);
            boxes[b].gameObject.SetActive(false);
        }
    }
    /// <summary>
    /// Clamps to 0..2 and snaps X straight away, unlike key input, which glides X in Update.
    /// </summary>
    public void SetLane(int l) { lane = Mathf.Clamp(l, 0, 2); X = ObstacleField.LaneX(lane); }
    /// <summary>
    /// Shows the first n boxes: n ≤ 0 shows none and n ≥ 3 shows all three.
    /// </summary>
    public void ShowBoxes(int n) { for (int i = 0; i < boxes.Length; i++) boxes[i].gameObject.SetActive(i < n); }

    /// <summary>
    /// Uses Models/moto only if it loads and has renderers; otherwise the brick bike stays. pivot
    /// is set only on success.
    /// </summary>
    void TryUseModel()
    {
        var pre = Resources.Load<GameObject>("Models/moto");
        if (pre == null) return;
        pivot = new GameObject("MotoPivot").transform; pivot.SetParent(transform, false);
        var inst = Object.Instantiate(pre, pivot); inst.transform.localPosition = Vector3.zero;
        inst.transform.localRotation = Quaternion.identity;
        inst.transform.localScale = Vector3.one;
        // у модели может быть своя камера/свет — выкидываем, у нас свои
        foreach (var cam in inst.GetComponentsInChildren<Camera>(true)) Destroy(cam.gameObject);
        foreach (var lt in inst.GetComponentsInChildren<Light>(true))  Destroy(lt.gameObject);
        var rs = inst.GetComponentsInChildren<Renderer>();
        if (rs.Length == 0) { Destroy(pivot.gameObject); pivot = null; return; }   // пустой prefab — мотоцикл не меняем
        Bounds b = Bound(rs);
        // Bounds are in world space. If the model is at least as wide in X as long in Z, a -90°
        // yaw puts its long side along the road, and bounds are measured again after the turn.
        bool sideways = b.size.x >= b.size.z;                        // длинная ось модели → поверни, чтоб была по Z (дороге)
        pivot.localRotation = Quaternion.Euler(0, sideways ? -90f : 0f, 0);  // длина модели — вдоль дороги
        b = Bound(rs);
        // Scale starts at 1, so s maps the longest horizontal side to ModelLength: a side 6.6 long
        // gives s = 0.5 and a final length of 3.3.
        float s = ModelLength / Mathf.Max(b.size.x, b.size.z);     // длина строго по дороге, ширина пропорциональна
        inst.transform.localScale = Vector3.one * s;
        b = Bound(rs);
        Vector3 wp = transform.position;
        // Centres the model over the root in X and Z and rests its lowest point on the root's
        // height.
        inst.transform.position += new Vector3(wp.x - b.center.x, wp.y - b.min.y, wp.z - b.center.z);
        // текстура: первая найденная из BaseColorNames
        Texture2D tex = null;
        foreach (var nm in BaseColorNames) { tex = Resources.Load<Texture2D>(nm); if (tex != null) break; }
        // White when a texture is found, so the texture is not tinted; otherwise a flat colour.
        var mat = Util.Mat(tex != null ? Color.white : new Color(.66f, .5f, .86f), false);
        // Sets both _BaseMap and _MainTex so either common shader naming picks up the texture, and
        // reuses it as a 0.55-grey emission map.
        if (tex != null) { if (mat.HasProperty("_BaseMap")) mat.SetTexture("_BaseMap", tex); if (mat.HasProperty("_MainTex")) mat.SetTexture("_MainTex", tex);
                           mat.EnableKeyword("_EMISSION"); if (mat.HasProperty("_EmissionMap")) mat.SetTexture("_EmissionMap", tex);
                           if (mat.HasProperty("_EmissionColor")) mat.SetColor("_EmissionColor", new Color(.55f, .55f, .55f)); }
        // Every material slot of every renderer gets the one shared material, with at least one
        // slot each.
        foreach (var r in rs) { var ms = new Material[Mathf.Max(1, r.sharedMaterials.Length)]; for (int i = 0; i < ms.Length; i++) ms[i] = mat; r.sharedMaterials = ms; }
        if (tex == null) Debug.LogWarning("[moto] Текстур нет: положи texture_pbr_20250901.png в Assets/Resources/Models/ (сейчас мотоцикл однотонный).");
        // седло и багажник — по размеру модели
        SeatLocal = new Vector3(0, b.size.y * .6f, 0);
        RackLocal = new Vector3(0, Mathf.Max(b.size.y * .62f, .95f), -0.99f);
        TryGirl(inst.transform); 
        // The bricks are hidden and the wheel references cleared, since the imported model has no
        // separate wheels here.
        procedural.gameObject.SetActive(false);
        for (int i = 0; i < wheels.Length; i++) wheels[i] = null;
    }

    // ============================ девушка ===============================

    GameObject girlModel; bool girlOn;

    /// <summary>
    /// Parented to pivot so it turns with the F2 flip. It copies the bike's scale and world
    /// position and stays inactive until ApplyGirl.
    /// </summary>
    void TryGirl(Transform inst)
    {
        var pre = Resources.Load<GameObject>("Models/girl");
        if (pre == null) return;
        girlModel = Object.Instantiate(pre, pivot);
        girlModel.transform.localRotation = Quaternion.identity;
        girlModel.transform.localScale    = inst.localScale;   // такой же масштаб, как у мотоцикла
        girlModel.transform.position      = inst.position;
        foreach (var c in girlModel.GetComponentsInChildren<Camera>(true)) Destroy(c.gameObject);
        foreach (var l in girlModel.GetComponentsInChildren<Light>(true))  Destroy(l.gameObject);
        girlModel.SetActive(false);
    }

    void ApplyGirl()
    {
        // The rider model shows only when both it and a Heroine are present; the active state is
        // changed only when that answer changes.
        bool want = girlModel != null && Rider != null;
        if (want == girlOn) return;
        girlOn = want; girlModel.SetActive(want);
    }

    // ============================ свет под мотоциклом ============================

    public const float BodyScale = 1.22f;
    public const float BoxScale  = .68f;
    public Heroine Rider;   // наездница
    public float Shake;
    Transform boxRoot;
    static Material haloMat;
    /// <summary>
    /// Built once and cached in a static, so every bike shares one texture and material.
    /// </summary>
    static Material HaloMat()   // мягкое пятно света под днищем
    {
        if (haloMat != null) return haloMat;
        const int N = 64; var tex = new Texture2D(N, N, TextureFormat.RGBA32, false);
        tex.wrapMode = TextureWrapMode.Clamp;
        for (int y = 0; y < N; y++) for (int x = 0; x < N; x++)
        {
            // Pixel centres are mapped to [-1, 1]. Alpha falls as (1-d)^2.2, so d = 0.5 gives
            // about 0.22, and the colour moves from deeper orange at the rim to paler at the
            // centre.
            float fx = (x + .5f) / N * 2f - 1f, fy = (y + .5f) / N * 2f - 1f;
            float d  = Mathf.Clamp01(Mathf.Sqrt(fx * fx + fy * fy));
            float a  = Mathf.Pow(1f - d, 2.2f);
            float gg = Mathf.Lerp(.55f, .85f, a), bl = Mathf.Lerp(.15f, .4f, a);
            tex.SetPixel(x, y, new Color(1f, gg, bl, a * .85f));    // 85% alpha halo
        }
        tex.Apply();
        var sh = Shader.Find("Sprites/Default");
        // Sprites/Default when the shader is found, otherwise Util.Fade.
        haloMat = sh != null ? new Material(sh) : Util.Fade(Color.white);
        haloMat.mainTexture = tex;
        if (haloMat.HasProperty("_BaseMap")) haloMat.SetTexture("_BaseMap", tex);
        return haloMat;
    }

    // ============================ примитив-кирпич ============================

    float boostT;

    /// <summary>
    /// pivot is non-null only while an imported model is in use, which gates the F2 flip and the
    /// rider model.
    /// </summary>
    Transform pivot; public static readonly string[] BaseColorNames = { "Models/texture_pbr_20250901", "Models/moto_base" };

    /// <summary>
    /// Union of the renderers' world bounds. It reads rs[0], so callers must pass a non-empty
    /// array.
    /// </summary>
    static Bounds Bound(Renderer[] rs)
    {
        Bounds b = rs[0].bounds;
        for (int i = 1; i < rs.Length; i++) b.Encapsulate(rs[i].bounds);
        return b;
    }

    /// <summary>
    /// Parenting with worldPositionStays false makes pos and rot local to parent; the default rot
    /// gives no rotation.
    /// </summary>
    void Part(Transform parent, PrimitiveType t, Color c, Vector3 pos, Vector3 scale, bool glow = false, Vector3 rot = default)
    {
        var p = Util.Prim(t, c, Vector3.zero, scale, "Part", glow);
        p.transform.SetParent(parent, false);
        p.transform.localPosition = pos;
        p.transform.localRotation = Quaternion.Euler(rot);
    }

    // ============================ разгон и пыль ===============================

    float dustT;
    bool crestAir;
    float smokeT;
    /// <summary>
    /// Heat runs 0..1. coolT is the remaining overheat cooldown in seconds.
    /// </summary>
    public float Heat;
    float coolT;
    public bool Boosting => boostT > 0f;
    /// <summary>
    /// Boost lasts 2.4 s. Its own heat step stops at 0.95, so it cannot reach the overheat point of
    /// 1 by itself.
    /// </summary>
    public void Boost() { boostT = 2.4f; Heat = Mathf.Min(.95f, Heat + .12f); }
    public bool Overheated => coolT > 0f;

    /// <summary>
    /// Lowers heat, and also cuts any running cooldown to at most 0.5 s.
    /// </summary>
    public void Cool(float amount) { Heat = Mathf.Max(0f, Heat - amount); if (coolT > 0f) coolT = Mathf.Min(coolT, .5f); }
    public void ResetHeat() { Heat = 0f; coolT = 0f; }

    /// <summary>
    /// Each call restarts a 0.12 s drag window, so repeated calls keep it going.
    /// </summary>
    public void Dust() { dustT = .12f; }

    /// <summary>Трамплин: только с поверхности, вверх и езди дальше.</summary>
    public void LaunchRamp()
    {
        // Only from the ground; the positive Vy then makes Grounded false and the air branch in
        // Update carries the jump.
        if (!Grounded) return;
        Vy = RampSpeed;
        GameManager.I.Puff(new Vector3(X, .4f, Z), new Color(1f, .6f, .15f), .7f, 8);
    }

    /// <summary>Выхлоп: синий в норме, оранжевый при перегреве.</summary>
    TrailRenderer[] exhaust;
    Material exIon, exHot;
    bool exIsHot;

    /// <summary>
    /// Built lazily on the first moving frame. Offsets are divided by BodyScale so they stay in
    /// world units under the scaled root.
    /// </summary>
    void BuildExhaust()
    {
        exIon = Util.Mat(new Color(.3f, .95f, 1f), true);
        exHot = Util.Mat(new Color(1f, .5f, .15f), true);
        exhaust = new TrailRenderer[2];
        for (int i = 0; i < 2; i++)
        {
            var go = new GameObject("ExhaustTrail");
            go.transform.SetParent(transform, false);
            float ex = i == 0 ? -.28f : .28f;
            go.transform.localPosition = new Vector3(ex / BodyScale, .4f / BodyScale, -1.3f / BodyScale);
            var tr = go.AddComponent<TrailRenderer>();
            tr.time = .25f; tr.minVertexDistance = .12f;
            tr.widthCurve = new AnimationCurve(new Keyframe(0f, .10f), new Keyframe(.35f, .045f), new Keyframe(.75f, .010f), new Keyframe(1f, 0f));
            tr.numCapVertices = 3; tr.numCornerVertices = 3; tr.alignment = LineAlignment.View;
            tr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off; tr.receiveShadows = false;
            tr.sharedMaterial = exIon; tr.emitting = false;
            exhaust[i] = tr;
        }
    }

    void Update()
    {
        var g = GameManager.I; float dt = Time.deltaTime;
        ApplyGirl();
        // When the rider model is shown, the separate Heroine object is hidden.
        if (girlOn && Rider != null) Rider.gameObject.SetActive(false);
        if (pivot != null && Input.GetKeyDown(KeyCode.F2)) { pivot.Rotate(0, 180, 0); SeatLocal.z = -SeatLocal.z; RackLocal.z = -RackLocal.z; }   // развернуть на 180 — на случай если модель стоит задом наперёд
        if (boxRoot != null) boxRoot.localPosition = RackLocal;   // стопка следует за багажником
        // Hips are placed on the seat point.
        if (Rider != null) { Rider.transform.localPosition = SeatLocal - Vector3.up * Heroine.HipY; Rider.transform.localRotation = Quaternion.identity; }
        // Idle pose: negative Shake counts as zero. Vertical jitter is Shake·0.5 and roll is up to
        // Shake·20°.
        if (g == null || !g.Moving) { var sh = Shake > 0 ? Shake : 0; transform.position = Course.ToWorld(X, Y + Mathf.Sin(Time.time * 55f) * sh * .5f, Z); transform.rotation = Course.Rot(Z) * Quaternion.Euler(0, 0, Mathf.Sin(Time.time * 41f) * sh * 20f); return; }
        // ввод полосы (A/D / ←/→): плавно без рывка
        if (Input.GetKeyDown(KeyCode.A) || Input.GetKeyDown(KeyCode.LeftArrow)) lane = Mathf.Max(0, lane - 1);
        if (Input.GetKeyDown(KeyCode.D) || Input.GetKeyDown(KeyCode.RightArrow)) lane = Mathf.Min(2, lane + 1);
        // X glides toward the lane at 14 units/s on the ground and 9 in the air.
        float tx = ObstacleField.LaneX(lane); X = Mathf.MoveTowards(X, tx, (Grounded ? 14f : 9f) * dt);
        if (lockSpeed > 0) Speed = Mathf.MoveTowards(Speed, lockSpeed, 12f * dt);
        else
        {   // газ и тормоз — только на земле
            // Throttle +9 and brake -16 (-7 when both are held), applied only while grounded.
            float acc = 0; if (Input.GetKey(KeyCode.W) || Input.GetKey(KeyCode.UpArrow) || Input.GetKey(KeyCode.LeftShift)) acc += 9f;
            if (Input.GetKey(KeyCode.S) || Input.GetKey(KeyCode.DownArrow) || Input.GetKey(KeyCode.LeftControl)) acc -= 16f;
            if (Grounded) Speed += acc * dt;
        }
        if (lockSpeed <= 0)
        {   // буст и пыль
            // Boost drives speed toward MaxSpeed + 6 at 28 units/s per second.
            if (boostT > 0) { boostT -= dt; Speed = Mathf.MoveTowards(Speed, MaxSpeed + 6f, 28f * dt);
            }
            // Dust drags speed toward 11, adds 0.06 heat per second, and puffs on about 40% of
            // frames.
            if (dustT > 0) { dustT -= dt; Speed = Mathf.MoveTowards(Speed, 11f, 10f * dt); Heat += .06f * dt;
                                          if (Random.value < .4f) g.Puff(new Vector3(X + Random.Range(-.8f, .8f), .8f, Z - .8f), new Color(.62f, .6f, .57f), .5f, 1); }
        }
        // A jam cap ignores the boost bonus. Excess speed bleeds at 40/s instead of snapping: with
        // a cap of 10, a speed of 20 falls to 16 after 0.1 s.
        float cap = jamCap > 0 ? Mathf.Min(MaxSpeed, jamCap) : MaxSpeed + (boostT > 0 ? 6f : 0);
        if (Speed > cap) Speed = Mathf.MoveTowards(Speed, cap, 40f * dt);
        // перегрев
        if (lockSpeed <= 0)
        {
            if (coolT > 0)
            {
                // During the cooldown speed is held at 6 or below, and heat resets to 0.4 when it
                // ends.
                coolT -= dt; Speed = Mathf.Min(Speed, 6f);
                if (Random.value < .5f) g.Puff(new Vector3(X, .9f, Z - .8f), new Color(1f, .55f, .2f), .4f, 1);
                if (coolT <= 0) Heat = .4f;
            }
            else
            {
                float over = Speed - 20.5f;
                // Example: at 26 on a straight, heat rises by 5.5·0.011 ≈ 0.06 per second; a
                // curvature of 0.01 multiplies that by 1.9. At 20.5 or below, heat falls by 0.12
                // per second.
                if (over > 0) Heat += over * .011f * (1f + Mathf.Abs(Course.Curvature(Z)) * 90f) * dt;
                else Heat = Mathf.Max(0f, Heat - .12f * dt);
                if (Heat >= 1f) { Heat = 1f; coolT = 3f; g.Say("Перегрев! Двигатель остывает", 2.6f); g.Puff(new Vector3(X, .9f, Z), new Color(1f, .55f, .2f), .5f, 10); }
            }
        }
        Speed = Mathf.Max(MinSpeed, Speed);
        // Above 8 units/s, when -G - Curv2·Speed² exceeds 0.3, a tiny Vy lifts the bike off and
        // the air branch takes over.
        if (Grounded && lockSpeed <= 0 && Speed > 8f && (-GameManager.G - Course.Curv2(Z) * Speed * Speed) > .3f) { Vy = .05f; crestAir = true; }   // на гребне холма отрываемся от земли
        if (Grounded && Input.GetKeyDown(KeyCode.Space)) Vy = JumpSpeed;   // прыжок
        // воздух: гравитация с учётом изгиба трассы
        if (!Grounded)
        {
            // Effective gravity adds the course's vertical curvature times speed squared, the same
            // term used in the crest test.
            Vy -= (GameManager.G + Course.Curv2(Z) * Speed * Speed) * dt;
            Y += Vy * dt;
            // врезаешься в ворота (брус, нависающий над дорогой): отбой
            if (Y + 1.9f > RoadTiles.BeamY && Vy > -1f && RoadTiles.BeamAt(Z)) { Y = 4.2f; Vy = -2f; crestAir = false; g.HoleHit(new Vector3(X, Y + 1.5f, Z), "Врезалась в ворота! Минус 50 чаевых"); }
            // Landing snaps Y and Vy to zero; a landing faster than 1 downward kicks up dust.
            if (Y <= 0f || (Y <= 0.001f && Vy < 0f)) { Y = 0f; crestAir = false; if (Vy < -1f) g.Puff(new Vector3(X, .3f, Z), new Color(.75f, .74f, .7f), .8f, 8); Vy = 0f; }
        }
        Z += Speed * dt;
        transform.position = Course.ToWorld(X, Y, Z);
        // выхлоп за мотоциклом: синий ровно, оранжевый на жаре
        if (exhaust == null) BuildExhaust();
        bool hot = Heat > .6f;
        // Materials are swapped only when the Heat > 0.6 state changes.
        if (hot != exIsHot) { exIsHot = hot; foreach (var tr in exhaust) tr.sharedMaterial = hot ? exHot : exIon; }
        bool puff = Speed > 3f;
        // Clearing before emission restarts keeps the trail from joining a stale position. Trail
        // life grows from 0.14 to 0.28 s as speed rises to 26.
        foreach (var tr in exhaust) { if (puff && !tr.emitting) tr.Clear(); tr.emitting = puff; tr.time = Mathf.Lerp(.14f, .28f, Mathf.Clamp01(Speed / 26f)); }
        // Lean follows the gap to the target lane (×5, ±14°) plus a curve lean of up to ±6°.
        float tilt = Mathf.Clamp((X - tx) * 5f, -14f, 14f); tilt += Mathf.Clamp(-Course.Curvature(Z) * Speed * 40f, -6f, 6f);
        // Pitch is Vy·4 clamped to ±12°, minus the road's slope angle.
        transform.rotation = Course.Rot(Z) * Quaternion.Euler(Mathf.Clamp(-Vy * 4f, -12f, 12f) - Mathf.Atan(Course.Slope(Z)) * Mathf.Rad2Deg, 0, tilt);
        // Distance over a 0.7 radius in degrees: at 15 units/s and 60 fps, 0.25 units gives about
        // 20.5° per frame.
        float spin = Speed * dt / .7f * Mathf.Rad2Deg;
        foreach (var w in wheels) if (w != null) w.Rotate(0, 0, -spin);
    }
}
