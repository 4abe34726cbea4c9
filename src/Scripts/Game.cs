/*
 * Defines order, dialogue-line and segment data, builds the fixed stage list, and provides two
 * play-time behaviours. Target assembles a roadside address from primitives at a course-local
 * position, moves it along the course at its own speed, and draws a screen marker with distance
 * and a speech bubble. Finish marks the target resolved and schedules its destruction. Thrower
 * turns mouse aim and a held charge into a launch through GameManager, and previews the parabola
 * with pooled dots and a landing disc. Both read shared state from GameManager.I and convert
 * course coordinates with Course.ToWorld.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Описание заказа: клиент, место и положение цели у дороги.
/// </summary>
public class OrderDef
{
    public TargetKind kind;
    public string name = "";
    public string place = "";
    /// <summary>
    /// Init places the target at (side × lat, height, z) in course space. Speed becomes the
    /// target's own forward speed only for the Ship kind.
    /// </summary>
    public float lat = 12f, side = 1f, height = 1.8f, speed = 0f;
    public float zoneBefore = 40f, zoneHalf = 16f;
}

public class Line
{
    public string who, text;
    public Line(string who, string text) { this.who = who; this.text = text; }
}

public class Seg
{
    public string title;
    public bool dialog;
    public Line[] lines;
    public Line[] before, after;
    public OrderDef order;
    public int hint;
    public string help;
    public float dist = 800f;
}

public static class Stages
{
    static Line L(string who, string text) { return new Line(who, text); }

    /// <summary>
    /// Returns a new list on each call, in play order: three deliveries, a short ride home, then a
    /// dialogue-only segment.
    /// </summary>
    public static List<Seg> Build()
    {
        var s = new List<Seg>();
        s.Add(new Seg()
        {
            title = "Доставка 1: Рикс", dist = 700f, hint = 0,
            help = "A/D: полоса, Пробел: прыжок, W/S: скорость",
            order = new OrderDef
            {
                name = "Рикс", place = "Старая станция", kind = TargetKind.Window,
                side = 1, lat = 12, height = 1.8f, zoneBefore = 40
            },
            after = new[] { L("Рикс", "Передай дяде, что я всё ещё жду. И коробку береги, на ней знак, который давно никто не рисует.") }
        });
        s.Add(new Seg()
        {
            title = "Доставка 2: Мира", dist = 800f, hint = 1,
            order = new OrderDef
            {
                name = "Мира", place = "Радиостанция", kind = TargetKind.Balcony,
                side = -1, lat = 12, height = 5.2f, zoneBefore = 46
            },
            after = new[] { L("Мира", "Мы ждём пятничную доставку. Как раньше. Так и скажи.") }
        });
        s.Add(new Seg()
        {
            title = "Доставка 3: Ворн", dist = 800f, hint = 2,
            order = new OrderDef
            {
                name = "Ворн", place = "Платформа", kind = TargetKind.Ship,
                side = 1, lat = 12, height = 3f, speed = 12, zoneBefore = 28
            },
            after = new[] { L("Ворн", "Держи карточку. SECTOR 0. Сохрани. Возможно, скоро пригодится.") }
        });

        // A segment with only a title and a distance, and no order, dialogue or help.
        s.Add(new Seg() { title = "Домой, в MOON SLICE", dist = 320f });

        // Marked as dialog and carries only lines, with no order or distance set here.
        s.Add(new Seg()
        {
            title = "Заказ из ниоткуда", dialog = true,
            lines = new[]
            {
                L("Блирби", "Дядя, а кто такие Рикс, Мира и Ворн? Они все тебя знают."),
                L("Дядя", "Старые клиенты."),
                L("Терминал", "Новый заказ. MOON SLICE, №0001. Фирменная пицца «Старая Луна». " +
                              "Адрес: Сектор 0. Комментарий: «Как обычно. На всех хватит»."),
                L("Терминал", "Статус адреса: не найден."),
                L("Дядя", "(достаёт старую клиентскую книгу) Иногда доставка важнее, чем то, что лежит в коробке.")
            }
        });
        return s;
    }
}

/// <summary>
/// Цель-адрес у дороги: дом с окном, балкон, корабль или большой корабль,
/// собранные из примитивов, с клиентом в окне и маркером на экране.
/// </summary>
public class Target : MonoBehaviour
{
    public OrderDef Def;
    /// <summary>
    /// Set only by Finish. Once set, OnGUI stops drawing the distance pill but can still show the
    /// bubble.
    /// </summary>
    public bool Resolved;          // исполнен, уезжает за спину
    /// <summary>
    /// Forward speed along the course, added to the local z each frame. It comes from Def.speed for
    /// ships and rises to 70 on a failed ship delivery.
    /// </summary>
    public float vz;
    public float age;
    public float Side;             // -1 слева, +1 справа
    /// <summary>
    /// Init raises these to 2.5 and 5.5 for the Mega kind.
    /// </summary>
    public float PerfectR = 1.5f, EdgeR = 3.5f;
    /// <summary>
    /// Everything in this list is destroyed when Finish runs.
    /// </summary>
    public List<Hull> Linked = new List<Hull>();

    /// <summary>
    /// Holds lateral offset, height and distance along the course. PlaceOnCourse converts it to a
    /// world pose every frame.
    /// </summary>
    Vector3 lpos;                 // локальные координаты на курсе
    public Vector3 Pos { get { return lpos; } }
    Transform customer;
    Renderer windowRend;
    string bubble = "";
    float bubbleTimer;
    float custScale = 1f;
    bool happy;

    void PlaceOnCourse()
    {
        transform.position = Course.ToWorld(lpos);
        // Follows the course heading at this z, then turns by Side × 90°, so left and right
        // targets turn opposite ways.
        transform.rotation = Course.Rot(lpos.z) * Quaternion.Euler(0, Side * 90f, 0);
    }

    /// <summary>
    /// The part is parented without keeping its world pose, so lp is local to p. The renderer is
    /// returned so builders can keep the window renderer.
    /// </summary>
    Renderer Add(Transform p, PrimitiveType t, Color c, Vector3 lp, Vector3 s, bool glow)
    {
        var o = Util.Prim(t, c, Vector3.zero, s, "p", glow);
        o.transform.SetParent(p, false);
        o.transform.localPosition = lp;
        return o.GetComponent<Renderer>();
    }

    public void Init(OrderDef d, float z, float side)
    {
        Def = d;
        Side = side;
        // The root sits at window height, so parts are offset down by top. The glowing beam at 30
        // − top with height 60 spans from the ground to 60 above it.
        float top = d.height;
        switch (d.kind)
        {
            // Rear uses the same house build as Window.
            case TargetKind.Window: case TargetKind.Rear: BuildPod(top, false); break;
            case TargetKind.Balcony: BuildPod(top, true); break;
            case TargetKind.Ship: BuildShip(); vz = d.speed; break;
            case TargetKind.Mega: BuildMega(); PerfectR = 2.5f; EdgeR = 5.5f; break;
        }
        if (d.kind != TargetKind.Mega)
            Add(transform, PrimitiveType.Cube, new Color(0.3f, 0.95f, 1f),
                new Vector3(0, 30f - top, 2.4f), new Vector3(0.4f, 60f, 0.4f), true);
        // Sets the root height to the window height.
        lpos = new Vector3(side * d.lat, top, z);
        PlaceOnCourse();
    }

    void MakeCustomer(float scale)
    {
        custScale = scale;
        var cu = new GameObject("Customer").transform;
        cu.SetParent(transform, false);
        // The customer sits 0.6 × scale below the window centre. Update later rewrites only its y.
        cu.localPosition = new Vector3(0, -0.6f * scale, 0.3f);
        cu.localScale = Vector3.one * scale;
        customer = cu;
        var g = new Color(0.55f, 0.95f, 0.3f);
        Add(cu, PrimitiveType.Sphere, g, Vector3.zero, Vector3.one * 1.8f, false);
        Add(cu, PrimitiveType.Sphere, Color.white, new Vector3(-0.35f, 0.25f, -0.8f), Vector3.one * 0.45f, false);
        Add(cu, PrimitiveType.Sphere, Color.white, new Vector3(0.35f, 0.25f, -0.8f), Vector3.one * 0.45f, false);
        Add(cu, PrimitiveType.Sphere, Color.black, new Vector3(-0.35f, 0.25f, -0.95f), Vector3.one * 0.2f, false);
        Add(cu, PrimitiveType.Sphere, Color.black, new Vector3(0.35f, 0.25f, -0.95f), Vector3.one * 0.2f, false);
        Add(cu, PrimitiveType.Cylinder, g, new Vector3(0, 1.1f, 0), new Vector3(0.08f, 0.4f, 0.08f), false);
        Add(cu, PrimitiveType.Sphere, new Color(1f, 0.3f, 0.6f), new Vector3(0, 1.55f, 0), Vector3.one * 0.3f, true);
    }

    // Дом: клиент высовывается из освещённого окна.
    void BuildPod(float y, bool tower)
    {
        var body = new Color(0.3f, 0.32f, 0.38f);
        // The block bottom lands on the ground. For height 1.8 the stack is 5.0 tall, centred at
        // −0.7 + 2.5 − 1.8... in local terms from −1.8 to 3.2.
        float stack = y + 3.2f;
        if (!tower)
        {
            Add(transform, PrimitiveType.Cube, body, new Vector3(0, stack * 0.5f - y, 2.4f), new Vector3(7.5f, stack, 4.8f), false);
        }
        else
        {
            // The tower is a narrow 3.4-wide column with a wider block around the window and a
            // slab 2.9 below it.
            Add(transform, PrimitiveType.Cube, body, new Vector3(0, stack * 0.5f - y, 2.4f), new Vector3(3.4f, stack, 4.8f), false);
            Add(transform, PrimitiveType.Cube, new Color(0.36f, 0.38f, 0.45f), new Vector3(0, 0f, 2.4f), new Vector3(7.5f, 5f, 4.8f), false);
            Add(transform, PrimitiveType.Cube, new Color(0.8f, 0.8f, 0.85f), new Vector3(0, -2.9f, 1.9f), new Vector3(9f, 0.5f, 6f), false);  // балкон
        }
        // окно, карниз и вывеска
        windowRend = Add(transform, PrimitiveType.Cube, new Color(1f, 0.9f, 0.45f), new Vector3(0, 0, -0.1f),
            new Vector3(4.2f, 3.2f, 0.12f), true);
        Add(transform, PrimitiveType.Cube, new Color(1f, 0.2f, 0.7f), new Vector3(0, 2.1f, -0.4f), new Vector3(5.2f, 0.35f, 1f), true);
        Add(transform, PrimitiveType.Cube, new Color(0.3f, 0.95f, 1f), new Vector3(0, 2.8f, -0.1f), new Vector3(2.6f, 0.5f, 0.15f), true);
        MakeCustomer(1f);
    }

    // Корабль: клиент в иллюминаторе.
    void BuildShip()
    {
        Add(transform, PrimitiveType.Sphere, new Color(0.38f, 0.42f, 0.55f), new Vector3(0, 0, 2.4f), new Vector3(10f, 3.6f, 5f), false);
        windowRend = Add(transform, PrimitiveType.Cube, new Color(1f, 0.9f, 0.45f), new Vector3(0, 0, -0.12f), new Vector3(3.6f, 2.2f, 0.12f), true);
        Add(transform, PrimitiveType.Cylinder, new Color(1f, 0.5f, 0.1f), new Vector3(-5.2f, 0, 2.4f), new Vector3(1.6f, 0.5f, 1.6f), true);
        Add(transform, PrimitiveType.Cube, new Color(0.25f, 0.28f, 0.38f), new Vector3(-3.6f, 2.2f, 2.4f), new Vector3(2.4f, 1.6f, 0.4f), false);
        Add(transform, PrimitiveType.Cube, new Color(0.3f, 0.95f, 1f), new Vector3(3.5f, -1f, -0.05f), new Vector3(1.2f, 0.2f, 0.1f), true);
        MakeCustomer(0.8f);
    }

    void BuildMega()
    {
        Add(transform, PrimitiveType.Sphere, new Color(0.35f, 0.38f, 0.5f), new Vector3(0, 0, 7f), new Vector3(34f, 22f, 14f), false);
        // светящаяся палуба
        Add(transform, PrimitiveType.Cylinder, new Color(0.3f, 0.95f, 1f), new Vector3(0, 0, 7f), new Vector3(46f, 0.5f, 16f), true);
        windowRend = Add(transform, PrimitiveType.Cube, new Color(1f, 0.9f, 0.45f), new Vector3(0, 0, -0.1f), new Vector3(13f, 8f, 0.2f), true);
        Add(transform, PrimitiveType.Cylinder, Color.gray, new Vector3(0, 13f, 7f), new Vector3(0.5f, 5f, 0.5f), false);
        Add(transform, PrimitiveType.Cube, new Color(1f, 0.2f, 0.7f), new Vector3(0, 5.2f, -0.3f), new Vector3(15f, 0.8f, 1.2f), true);
        MakeCustomer(3f);
    }

    /// <summary>
    /// Shows a line for 2.2 s without resolving the target.
    /// </summary>
    public void Shout(string line) { bubble = line; bubbleTimer = 2.2f; }

    public void Finish(bool ok, string line)
    {
        // An empty line gives a zero timer, so no bubble appears.
        Resolved = true; happy = ok; bubble = line; bubbleTimer = string.IsNullOrEmpty(line) ? 0f : 2.8f;
        // Null entries are skipped in case a linked hull is already gone.
        foreach (var l in Linked) if (l != null) Destroy(l.gameObject);
        Linked.Clear();
        if (!ok)
        {
            if (windowRend != null) windowRend.material = Util.Mat(new Color(0.05f, 0.05f, 0.08f), false); // мимо: окно гаснет
            if (customer != null) customer.gameObject.SetActive(false);                                   // мимо: клиент прячется
            if (Def.kind == TargetKind.Ship) vz = 70f;                                                    // корабль уплывает
        }
        // The 3.2 s delay outlasts the 2.8 s bubble, so the reply stays visible while the target
        // leaves.
        Destroy(gameObject, 3.2f);
    }

    void Update()
    {
        float dt = Time.deltaTime;
        age += dt;
        // Moves only along course z; houses keep vz at 0 and stay put.
        lpos += Vector3.forward * vz * dt;
        PlaceOnCourse();
        if (bubbleTimer > 0) bubbleTimer -= dt;
        if (customer != null)
        {
            // A happy customer bounces up to 0.8 units using |sin| at 8 rad/s; otherwise it sways
            // ±0.1. Both are scaled by custScale, so a Mega customer moves three times as far.
            float j = happy ? Mathf.Abs(Mathf.Sin(Time.time * 8f)) * 0.8f : Mathf.Sin(Time.time * 3f) * 0.1f;
            customer.localPosition = new Vector3(0, (-0.6f + j) * custScale, 0.3f);
        }
    }

    // Высота маркера над целью.
    float MarkerUp()
    {
        if (Def.kind == TargetKind.Mega) return 16f;
        if (Def.kind == TargetKind.Ship) return 4.5f;
        return 5f;
    }

    void OnGUI()
    {
        var gm = GameManager.I;
        if (gm == null || gm.Cam == null || gm.State != GState.Playing) return;
        float W = Util.UI();
        // Scales the 720-high virtual layout to the screen; dividing by s turns pixels into UI
        // units.
        float s = Screen.height / 720f;
        var wp = transform.position + Vector3.up * MarkerUp();
        var sp = gm.Cam.WorldToScreenPoint(wp);
        float dz = lpos.z - gm.Bike.Z;
        // Negative depth means the marker is behind the camera. It is then pinned at bottom
        // centre, (W/2, 700).
        bool behind = sp.z < 0;
        float x = sp.x / s, y = (Screen.height - sp.y) / s;
        if (behind) { x = W * 0.5f; y = 700f; }
        // Edge or behind markers are clamped inward and never show the bubble.
        bool clampedEdge = behind || x < 80 || x > W - 80 || y < 90 || y > 640;

        if (!Resolved)
        {
        // A null name becomes empty so the Length checks below are valid.
        string name = string.IsNullOrEmpty(Def.name) ? "" : Def.name;
        string label = Mathf.RoundToInt(dz) + " м, " + (Side < 0 ? "слева" : "справа");
        if (Mathf.Abs(vz) > 0.5f) label += ", " + Mathf.RoundToInt(vz) + " м/с";
        if (clampedEdge) { x = Mathf.Clamp(x, 110, W - 110); y = Mathf.Clamp(y, 100, 630); }
        // Alpha is 1 up to 120 m, then fades linearly to 0.6 at 520 m; at 320 m it is 0.8.
        float alpha = Mathf.Lerp(1f, 0.6f, Mathf.Clamp01((dz - 120f) / 400f));

        // Метка: оранжевая точка, имя клиента и расстояние.
        var nameStyle = Util.Style(16, TextAnchor.UpperLeft);
        var distStyle = Util.Style(15, TextAnchor.UpperLeft);
        float nameW = name.Length > 0 ? nameStyle.CalcSize(new GUIContent(name)).x + 10f : 0;
        float distW = distStyle.CalcSize(new GUIContent(label)).x;
        // The width is 30 px for the dot and padding, plus the name with a 10 px gap, plus the
        // label and 8 px. An empty name removes its part.
        float pillW = 30f + nameW + distW + 8f;
        var pill = new Rect(x - pillW * 0.5f, y - 13, pillW, 26);
        HudUi.Plate(pill, 13f, new Color(0.09f, 0.05f, 0.2f, 0.5f * alpha),
            new Color(0.78f, 0.68f, 1f, 0.25f * alpha));
        HudUi.Plate(new Rect(pill.x + 11, pill.y + 9, 8, 8), 4f, new Color(1f, 0.62f, 0.2f, 0.9f * alpha));
        if (name.Length > 0)
            HudUi.Text(new Rect(pill.x + 26, pill.y, nameW, pill.height), name, 16,
                new Color(1f, 0.94f, 0.88f, 0.92f * alpha), TextAnchor.MiddleLeft);
        HudUi.Text(new Rect(pill.x + 26 + nameW, pill.y, distW + 6, pill.height), label, 15,
            new Color(0.88f, 0.82f, 1f, 0.72f * alpha), TextAnchor.MiddleLeft);
        }

        if (bubbleTimer > 0 && !clampedEdge)
        {
            // реплика клиента на белой подложке
            var bb = new Rect(x - 160, y - 76, 320, 56);
            Util.Box(bb, new Color(1, 1, 1, 0.9f));
            var bs = Util.Style(18, TextAnchor.MiddleCenter, true);
            bs.normal.textColor = Color.black;
            Util.Label(bb, bubble, bs);
        }
    }
}

/// <summary>
/// Бросок пиццы: прицел мышью, сила копится, пока кнопка зажата,
/// точки показывают параболу полёта и место приземления.
/// </summary>
public class Thrower : MonoBehaviour
{
    public float Yaw { get; private set; }
    public float Pitch { get; private set; }
    public bool Back { get; private set; }

    /// <summary>
    /// Created once and reused. Preview fills dots from index 0 at 0.1 s steps and hides the rest.
    /// </summary>
    readonly GameObject[] dots = new GameObject[90];   // 90 точек на курсе 0.1-9 с
    GameObject landing;
    float charge;
    bool charging;

    /// <summary>
    /// Launch speeds, with S interpolating between them by the charge from 0 to 1.
    /// </summary>
    public float minS = 2, maxS = 7, chargeTime = 1f;
    public float S { get { return Mathf.Lerp(minS, maxS, charge); } }

    void Awake()
    {
        for (int i = 0; i < dots.Length; i++)
        {
            dots[i] = Util.Prim(PrimitiveType.Sphere, new Color(0.4f, 1, 1), Vector3.zero, Vector3.one * 0.4f, "Dot", true);
            dots[i].SetActive(false);
        }
        landing = Util.Prim(PrimitiveType.Cylinder, new Color(1f, 0.9f, 0.3f), Vector3.zero, new Vector3(3f, 0.05f, 3f), "Landing", true);
        landing.SetActive(false);
    }

    /// <summary>
    /// Shows every dot and the landing disc at p, shrunk to 0.01 scale.
    /// </summary>
    public void Warm(Vector3 p)
    {
        foreach (var d in dots)
        {
            d.transform.position = p;
            d.transform.localScale = Vector3.one * 0.01f;
            d.SetActive(true);
        }
        landing.transform.position = p;
        landing.transform.localScale = Vector3.one * 0.01f;
        landing.SetActive(true);
    }

    void HideAll()
    {
        foreach (var d in dots) d.SetActive(false);
        landing.SetActive(false);
    }

    // Старт броска на байке, скорость по направлению прицела плюс скорость байка.
    Vector3 Origin { get { return new Vector3(GameManager.I.Bike.X, GameManager.I.Bike.Y + GameManager.ThrowHeight, GameManager.I.Bike.Z); } }
    Vector3 LaunchVel(float s)
    {
        // Pitch lifts the throw and yaw turns it sideways. For s=4, pitch 30 and yaw 0, the result
        // is about 3.46 forward and 2 up, before bike speed is added.
        float pr = Pitch * Mathf.Deg2Rad, yr = Yaw * Mathf.Deg2Rad;
        float hz = s * Mathf.Cos(pr);
        float fwd = hz * Mathf.Cos(yr) * (Back ? -1f : 1f);
        // Adds the bike's vertical and forward speed. Back flips only the forward part of the
        // throw, not the sideways part.
        return new Vector3(hz * Mathf.Sin(yr), s * Mathf.Sin(pr) + GameManager.I.Bike.Vy, GameManager.I.Bike.Speed + fwd);
    }

    void Update()
    {
        var gm = GameManager.I;
        // Pausing drops any charge, so a release after unpausing launches nothing.
        if (gm.Paused) { charging = false; charge = 0; return; }
        // Без прицеливания или с пиццей в полёте ничего не показываем.
        if (!gm.AimActive || gm.Pizzas.Count > 0) { HideAll(); charging = false; charge = 0; return; }

        float mx = Mathf.Clamp01(Input.mousePosition.x / Screen.width), my = Mathf.Clamp01(Input.mousePosition.y / Screen.height);
        // Yaw spans −90° to 90° across the screen width. Pitch spans 8° at the bottom to 80° at
        // the top.
        Yaw = (mx - 0.5f) * 2f * 90f;
        Pitch = Mathf.Lerp(8f, 80f, my);
        Back = Input.GetKey(KeyCode.Q) || Input.GetMouseButton(1);   // бросок назад

        bool canShoot = gm.Targets.Count > 0 && gm.PizzaLeft > 0 && gm.Pizzas.Count == 0;

        if (Input.GetMouseButtonDown(0) && canShoot)
        {
            charging = true;
            charge = 0;
        }
        if (charging)
        {
            // Losing the ability to shoot mid-charge, such as when targets run out, cancels the
            // charge.
            if (!canShoot) { charging = false; charge = 0; }
            else
            {
                // Uses unscaled time, so the charge rate ignores timeScale and fills after
                // chargeTime seconds.
                charge = Mathf.Min(1f, charge + Time.unscaledDeltaTime / chargeTime);
                if (Input.GetMouseButtonUp(0))
                {
                    gm.Launch(Origin, LaunchVel(S));
                    charging = false;
                    charge = 0;
                }
            }
        }

        Preview();
    }

    void Preview()
    {
        var gm = GameManager.I;
        int mode = gm.HintMode;
        // HintMode 2 or higher hides the preview. Mode 1 shows one second of arc, and mode 0 shows
        // the full arc plus the landing disc.
        if (mode >= 2) { HideAll(); return; }

        const float step = 0.1f, horizon = 10f;
        // When not charging, the preview uses the midpoint speed, which is 4.5 with the default
        // limits.
        float ctrlS = charging ? S : Mathf.Lerp(minS, maxS, 0.5f);
        Vector3 v = LaunchVel(ctrlS), p0 = Origin;
        float dur = mode == 1 ? 1f : horizon;
        var camPos = gm.Cam.transform.position;

        int i = 0;
        for (float t = step; t <= dur && i < dots.Length; i++, t += step)
        {
            // The arc stops at the first sample below ground.
            if (p0.y + v.y * t - GameManager.G * 0.5f * t * t < 0) break;
            var wp = Course.ToWorld(new Vector3(p0.x + v.x * t, p0.y + v.y * t - GameManager.G * 0.5f * t * t, p0.z + v.z * t));
            dots[i].transform.position = wp;
            // Dots grow by 1.2% of their camera distance, so far dots stay visible, with 0.4 as
            // the smallest size.
            dots[i].transform.localScale = Vector3.one * Mathf.Max(0.4f, Vector3.Distance(camPos, wp) * 0.012f);
            dots[i].SetActive(true);
        }
        for (int j = i; j < dots.Length; j++) dots[j].SetActive(false);

        // Место приземления.
        if (mode == 0)
        {
            // This is the positive root of p0.y + v.y·t − G·t²/2 = 0, which gives the time the
            // pizza reaches the ground.
            float t = (v.y + Mathf.Sqrt(v.y * v.y + 2f * GameManager.G * p0.y)) / GameManager.G;
            var wp = Course.ToWorld(new Vector3(p0.x + v.x * t, 0.1f, p0.z + v.z * t));
            float s = Mathf.Max(3f, Vector3.Distance(gm.Cam.transform.position, wp) * 0.04f);
            landing.transform.position = wp;
            landing.transform.localScale = new Vector3(s, 0.05f, s);
            landing.SetActive(true);
        }
        else landing.SetActive(false);
    }

    // Полоса силы броска и строка с курсом, углом и силой.
    void OnGUI()
    {
        var gm = GameManager.I;
        if (gm == null || gm.Paused || !gm.AimActive || gm.Pizzas.Count > 0) return;
        float W = Util.UI();

        float w = 420, h = 24;
        float x = (W - w) / 2f, y = 646;
        Util.Box(new Rect(x - 4, y - 4, w + 8, h + 8), new Color(0, 0, 0, 0.6f));
        // The bar stays empty until the button is held.
        float p = charging ? charge : 0;
        Util.Box(new Rect(x, y, w * p, h), Color.Lerp(Color.yellow, Color.red, p));

        // Within 3° of straight it shows "прямо"; otherwise it shows the rounded angle and side.
        string dir = Mathf.Abs(Yaw) < 3 ? "прямо" : Yaw < 0
            ? Mathf.RoundToInt(-Yaw) + "° влево" : Mathf.RoundToInt(Yaw) + "° вправо";
        Util.Label(new Rect(x - 100, y - 32, w + 200, 26),
            "Курс: " + dir + "   Угол: " + Mathf.RoundToInt(Pitch) + "°   Сила: " + S.ToString("0.0") + " м/с" + (Back ? "   [НАЗАД]" : ""),
            Util.Style(18, TextAnchor.MiddleCenter));
    }
}
