/*
 * Runs one delivery shift: Awake turns Stages.Build into an ordered list of segments, and NextSeg
 * walks that list until the End state. Dialog segments show typed lines to click through. Each
 * ride segment either places a target with a throw zone or ends at a pizzeria, and a one-time
 * intro runs before the first ride segment. Update steps the current state, LateUpdate places the
 * camera and OnGUI draws the matching screen. Resolve and StartSeg share a forecast of the next
 * segment's end (predEnd, predLo), which CurveOk reads to keep the road straight near upcoming
 * stops. Time.timeScale eases toward SlowScale while aiming, is 0 while paused and is set back to
 * 1 before every scene load and in OnDestroy.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections.Generic;

public enum GState { Menu, Dialog, Playing, End }

public class GameManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so each new manager replaces the previous one as the global instance.
    /// </summary>
    public static GameManager I;

    // мир
    public Camera Cam;
    public BikeController Bike;

    /// <summary>
    /// StartSeg adds the target of each order segment and Resolve removes it again; AssistAim scans
    /// every unresolved entry.
    /// </summary>
    public List<Target> Targets = new List<Target>();
    public List<Hull> Hulls = new List<Hull>();
    /// <summary>
    /// Launch adds every thrown pizza. Aiming, the zone-leave failure and the out-of-pizzas failure
    /// all treat a nonzero Count as a pizza still in the air.
    /// </summary>
    public List<Pizza> Pizzas = new List<Pizza>();
    /// <summary>
    /// StartSeg resets this to 3 for each ride segment and Launch takes one per throw; the bike
    /// rack mirrors the value through ShowBoxes.
    /// </summary>
    public int PizzaLeft = 3;

    public GState State = GState.Menu;
    /// <summary>
    /// Segments in play order; segIndex points into it and seg caches segs[segIndex].
    /// </summary>
    List<Seg> segs;
    int segIndex;
    Seg seg;
    /// <summary>
    /// Index of the shown line within seg.lines while a dialog segment is active.
    /// </summary>
    int lineIndex;
    /// <summary>
    /// Approach lasts until the bike first enters the zone, Zone while throws count, and Cooldown
    /// from Resolve until NextSeg.
    /// </summary>
    enum Phase { Approach, Zone, Cooldown }
    Phase phase;
    /// <summary>
    /// Seconds since the current dialog line started. DrawDialog reveals 36 characters per second,
    /// and UpdateDialog sets it to 999 to show the whole line at once.
    /// </summary>
    float typeT;

    // результаты
    public int Tips, Combo, Coins;
    /// <summary>
    /// -1 means no forecast. Otherwise predEnd is the z where the next ride segment is expected to
    /// end, and predLo is the point before it from which CurveOk keeps the road straight.
    /// </summary>
    float predEnd = -1f, predLo = -1f;   // прогноз конца следующего сегмента
    public const float G = 1.6f;           // ускорение свободного падения на Луне, м/с²
    public const float ThrowHeight = 1.8f; // с какой высоты кидает почтальон

    /// <summary>
    /// World z where the current ride segment ends: the target's z for an order, or the approach to
    /// the pizzeria otherwise.
    /// </summary>
    float segEndZ;
    /// <summary>
    /// Bike z at the moment Resolve ran; the cooldown distance in UpdateRide is measured from here.
    /// </summary>
    float cooldownZ;
    /// <summary>
    /// Z range kept free of obstacles (ObstaclesAllowed) and of curves (CurveOk, padded by 30 m on
    /// each side).
    /// </summary>
    float quietLo, quietHi;
    Target target;
    Transform zoneGo;
    ObstacleField obstacles;
    /// <summary>
    /// Tallies for the end screen: hits/throws gives accuracy, and okDeliveries/deliveries gives
    /// orders delivered.
    /// </summary>
    int throws, hits, deliveries, okDeliveries;
    float playTime;
    float helpTimer;
    /// <summary>
    /// Seconds of camera jitter left. HoleHit sets it to 0.45, and LateUpdate also uses it as the
    /// jitter amplitude, so the shaking shrinks as it runs out.
    /// </summary>
    float shake;
    float coinFlash;
    /// <summary>
    /// Realtime point until which the loading cover is drawn and dialog input is ignored.
    /// </summary>
    float coverUntil;
    public bool Paused;
    /// <summary>
    /// Time scale held while aiming; Update eases toward it instead of jumping.
    /// </summary>
    const float SlowScale = 0.25f;
    const float PizzeriaYaw = -90f;
    EngineAudio sfx;

    // прогресс маршрута
    float[] cumDist;
    /// <summary>
    /// Order markers for the route bar: markPos is a 0..1 position, markSeg is the owning segment
    /// index, and markState is 0 pending, 1 delivered or 2 failed (set in Resolve).
    /// </summary>
    float[] markPos;
    int[] markSeg;
    int[] markState;
    float routeTotal;
    float segStartZ;

    /// <summary>
    /// Counts segments that carry an order; it gives 0 before segs exists.
    /// </summary>
    public int OrdersTotal { get { int n = 0; if (segs != null) foreach (var s in segs) if (s.order != null) n++; return n; } }
    /// <summary>
    /// True only during actual riding: not in menus, not paused and not in the intro.
    /// </summary>
    public bool Moving { get { return State == GState.Playing && !Paused && !Intro; } }
    public int HintMode { get { return 0; } }
    /// <summary>
    /// Example: a 100 m order, then a dialog, then a 200 m ride, then a 300 m order gives cumDist
    /// {0,100,100,300}, a total of 600 and markers at 0.167 and 1.0. Max(1, c) keeps routeTotal
    /// nonzero when no segment has distance.
    /// </summary>
    void BuildRoute()
    {
        cumDist = new float[segs.Count];
        var pos = new List<float>();
        var idx = new List<int>();
        float c = 0;
        for (int i = 0; i < segs.Count; i++)
        {
            cumDist[i] = c;
            if (segs[i].dialog) continue;
            c += segs[i].dist;
            if (segs[i].order != null) { pos.Add(c); idx.Add(i); }
        }
        routeTotal = Mathf.Max(1, c);
        markPos = new float[pos.Count];
        for (int i = 0; i < pos.Count; i++) markPos[i] = pos[i] / routeTotal;
        markSeg = idx.ToArray();
        markState = new int[idx.Count];
    }

    /// <summary>
    /// z0 is the far edge of the zone: its centre (target z minus zoneBefore) plus zoneHalf.
    /// Example: target at 1000, zoneBefore 40 and zoneHalf 20 give z0 = 980; a bike at 930 moving
    /// at 25 shows 2 s. The speed floor of 3 keeps the count finite when stopped.
    /// </summary>
    int ZoneSecondsLeft()
    {
        if (target == null || seg == null || seg.order == null) return 0;
        float z0 = target.Pos.z - seg.order.zoneBefore + seg.order.zoneHalf;
        return Mathf.Max(0, Mathf.CeilToInt((z0 - Bike.Z) / Mathf.Max(3, Bike.Speed)));
    }
    /// <summary>
    /// True only while the bike is inside the zone during the Zone phase; Resolve, StartSeg and
    /// NextSeg clear it.
    /// </summary>
    public bool AimActive { get; private set; }
    Heroine hero;
    Transform[] introBoxes;
    public bool Intro { get; private set; }
    bool introDone;
    /// <summary>
    /// Intro timeline in seconds of introT: boxes lift at 4.4, the walk runs 5–6.8, loading runs
    /// 6.8–7.6, the hop runs 7.6–8.7, the engine starts at 8.7 and the intro ends at 13.
    /// </summary>
    const float tPick = 4.4f, tWalk = 5f, tLoad = 6.8f, tHop = 7.6f, tStart = 8.7f, IntroLen = 13f;
    /// <summary>
    /// The idempotent steps (engine start, box loading, mounting) are guarded by these flags, so
    /// skipping and the normal timeline can both call them.
    /// </summary>
    bool engineOn, engineStarted, boxesLoaded, heroMounted;
    /// <summary>
    /// pullT is the seconds after the intro during which Bike.Lock stays on; Update calls ClearLock
    /// once it runs out.
    /// </summary>
    float introT, pullT;
    int introPuffs;
    Vector3 camFromPos;
    Quaternion camFromRot;
    /// <summary>
    /// Progress from 0 to 1 of the blend from the camera pose captured in EndIntro to the chase
    /// camera; 1 means no blend.
    /// </summary>
    float camBlend = 1f;
    static readonly Vector3 TablePos = new Vector3(7.6f, 0, 14.2f);
    static readonly Vector3 HeroHome = new Vector3(6.3f, 0, 14.2f);
    static readonly Vector3 HeroBikeSide = new Vector3(4.7f, 0, 11f);
    /// <summary>
    /// Avatar tint per speaker; the default also covers the uncle speaker.
    /// </summary>
    static Color FaceColor(string who)
    {
        switch (who)
        {
            case "Блирби": return new Color(1f, .65f, .25f); // оранжевый
            case "Рикс": return new Color(.45f, .85f, 1f);
            case "Мира": return new Color(1f, .55f, .8f);
            case "Ворн": return new Color(.6f, .95f, .4f);
            default: return new Color(1f, .8f, .4f);       // дядя — кремовый
        }
    }
    /// <summary>
    /// Intro caption shown while introT lies within [a, b].
    /// </summary>
    struct Cap { public float a, b; public string who, text; }
    static readonly Cap[] caps = new[]
    {
        new Cap{a=.4f,b=4f,who="Блирби",text="Сорок восемь тысяч за Академию, а на счету тысяча двести сорок восемь. Нужно больше заказов."},
        new Cap{a=4.2f,b=7.4f,who="Дядя",text="Будут. Сегодня целых три, чаевые твои. Коробки уже на столе."},
        new Cap{a=7.6f,b=11.9f,who="Дядя",text="Воздуха на Луне нет, пицца сама не затормозит. Бросай заранее. В светящейся зоне время замедлится: целься мышкой, держи левую кнопку, потом отпусти."},
        new Cap{a=12f,b=12.9f,who="Блирби",text="Поняла. Поехали!"}
    };
    /// <summary>
    /// Builds the counter and three boxes that the intro later carries to the bike; PrepareIntro
    /// puts them back on the table each time.
    /// </summary>
    void BuildIntroProps()
    {
        Util.Prim(PrimitiveType.Cube, new Color(.3f, .2f, .45f), TablePos + new Vector3(0, .5f, 0), new Vector3(1.1f, 1, 2.2f), "Counter", false);
        Util.Prim(PrimitiveType.Cube, new Color(1f, .55f, .15f), TablePos + new Vector3(0, 1.02f, 0), new Vector3(1.14f, .05f, 2.24f), "CounterEdge", true);
        introBoxes = new Transform[3];
        for (int i = 0; i < 3; i++) { introBoxes[i] = PizzaBox.Make(); introBoxes[i].position = TableBoxPos(i); }
    }
    /// <summary>
    /// Box i sits 0.18 m above box i-1, starting just above the counter top.
    /// </summary>
    static Vector3 TableBoxPos(int i) { return TablePos + new Vector3(0, 1.13f + i * 0.18f, 0); }
    /// <summary>
    /// Resets the scene for the intro: bike stopped in lane 2 at z 11 with an empty rack, heroine
    /// standing at home and unparented, and all three boxes back on the table.
    /// </summary>
    void PrepareIntro()
    {
        Bike.SetLane(2); Bike.Z = 11f; Bike.Speed = 0; Bike.ResetHeat();
        Bike.ShowBoxes(0);
        hero.transform.SetParent(null);
        hero.transform.position = HeroHome;
        hero.transform.rotation = Quaternion.Euler(0, 90, 0);
        hero.Walking = hero.Carrying = hero.Seated = false;
        hero.gameObject.SetActive(true);
        heroMounted = false;
        Bike.Rider = null;
        for (int i = 0; i < 3; i++) { introBoxes[i].gameObject.SetActive(true); introBoxes[i].position = TableBoxPos(i); introBoxes[i].rotation = Quaternion.identity; }
    }
    /// <summary>
    /// Called from StartSeg for the first ride segment only, because introDone stays false until
    /// EndIntro.
    /// </summary>
    void BeginIntro()
    {
        Intro = true; introT = 0f; introPuffs = 0; engineStarted = false; boxesLoaded = false;
        Bike.ShowBoxes(0);
    }
    /// <summary>
    /// Parents the heroine to the bike with her hips at the seat. The early return makes repeated
    /// calls from UpdateIntro and EndIntro harmless.
    /// </summary>
    void MountNow()
    {
        if (heroMounted) return;
        heroMounted = true;
        hero.Walking = false; hero.Carrying = false; hero.Seated = true;
        hero.transform.SetParent(Bike.transform, false);
        hero.transform.localPosition = Bike.SeatLocal - Vector3.up * Heroine.HipY;
        hero.transform.localRotation = Quaternion.identity;
        Bike.Rider = hero;
    }
    /// <summary>
    /// Hides the table boxes and shows PizzaLeft boxes on the rack instead; runs at most once per
    /// intro.
    /// </summary>
    void LoadBoxes()
    {
        if (boxesLoaded) return;
        boxesLoaded = true;
        foreach (var t in introBoxes) t.gameObject.SetActive(false);
        Bike.ShowBoxes(PizzaLeft);
    }
    /// <summary>
    /// Each box goes through two chained lerps: table to hands by toHands, then hands to rack by
    /// toRack. (0,0) leaves it on the table, (1,0) in her arms and (1,1) on the rack, 0.18 m apart
    /// as on the table.
    /// </summary>
    void CarryBoxes(float toHands, float toRack)
    {
        var ht = hero.transform;
        for (int i = 0; i < 3; i++)
        {
            Vector3 inHands = ht.position + ht.forward * 0.55f + Vector3.up * (1.15f + i * 0.18f);
            Vector3 onRack = Bike.transform.TransformPoint(Bike.RackLocal + Vector3.up * (0.08f + i * 0.18f));
            Vector3 p = Vector3.Lerp(Vector3.Lerp(TableBoxPos(i), inHands, toHands), onRack, toRack);
            Quaternion q = Quaternion.Slerp(Quaternion.identity, ht.rotation, toHands);
            introBoxes[i].position = p;
            introBoxes[i].rotation = Quaternion.Slerp(q, Bike.transform.rotation, toRack);
        }
    }
    /// <summary>
    /// Clamping first makes the ease return 0 before its window and 1 after it, so callers can pass
    /// raw (t - start)/length.
    /// </summary>
    static float Ease(float u) { return Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(u)); }
    /// <summary>
    /// Each branch owns one window of the timeline. Example: at t = 4.7 the boxes are Ease(0.3/0.6)
    /// = 0.5 of the way from table to hands; before 4.4 the value clamps to 0 and they stay put.
    /// </summary>
    void UpdateIntro(float udt)
    {
        introT += udt;
        float t = introT;
        // Skip input counts only after the first half second of the intro.
        if (t > 0.5f && (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter) || Input.GetMouseButtonDown(0)))
        {
            EndIntro(true);
            return;
        }
        var ht = hero.transform;
        if (t < tWalk)
        {
            hero.Walking = false; hero.Carrying = t > tPick;
            CarryBoxes(Ease((t - tPick) / 0.6f), 0f);
        }
        else if (t < tLoad)
        {
            hero.Walking = true; hero.Carrying = true;
            // 1.8 s is the whole walk window (tLoad - tWalk), so she reaches the bike side exactly
            // as loading starts.
            ht.position = Vector3.Lerp(HeroHome, HeroBikeSide, Ease((t - tWalk) / 1.8f));
            Vector3 dir = HeroBikeSide - HeroHome;
            ht.rotation = Quaternion.Slerp(ht.rotation, Quaternion.LookRotation(dir), 8f * udt);
            CarryBoxes(1f, 0);
        }
        else if (t < tHop)
        {
            hero.Walking = false;
            Vector3 to = Bike.transform.position - ht.position;
            to.y = 0;
            ht.rotation = Quaternion.Slerp(ht.rotation, Quaternion.LookRotation(to), 8f * udt);
            // 0.8 s matches tLoad..tHop; the boxes leave her hands halfway through the transfer.
            float k = Ease((t - tLoad) / 0.8f);
            hero.Carrying = k < 0.5f;
            CarryBoxes(1f, k);
        }
        else if (t < tStart)
        {
            LoadBoxes();
            hero.Walking = false; hero.Carrying = false;
            // 1.1 s spans tHop..tStart. The sine adds an arc up to 0.9 m at k = 0.5, which is also
            // when she switches to the seated pose.
            float k = (t - tHop) / 1.1f;
            Vector3 seat = Bike.transform.TransformPoint(Bike.SeatLocal) - Vector3.up * Heroine.HipY;
            ht.position = Vector3.Lerp(HeroBikeSide, seat, Ease(k)) + Vector3.up * Mathf.Sin(Mathf.PI * Mathf.Clamp01(k)) * 0.9f;
            ht.rotation = Quaternion.Slerp(ht.rotation, Quaternion.identity, 10f * udt);
            if (k > 0.5f) hero.Seated = true;
        }
        else
        {
            LoadBoxes();
            MountNow();
            float k = t - tStart;
            if (!engineStarted) { engineStarted = true; engineOn = true; sfx.StartEngine(); }
            // Idles at 0.03 until 1.85 s after start, then jumps to 0.07 and eases down to 0.012
            // over the next 1.2 s.
            Bike.Shake = k < 1.85f ? 0.03f : Mathf.Lerp(0.07f, 0.012f, Mathf.Clamp01((k - 1.85f) / 1.2f));
            Vector3 nozzle = new Vector3(Bike.X, 0.45f, Bike.Z - 2.1f);
            Color dust = new Color(.72f, .70f, .76f);
            // Three dust puffs at 1.85, 2.10 and 2.50 s behind the bike, each smaller; introPuffs
            // makes each fire once.
            if (k > 1.85f && introPuffs == 0) { introPuffs = 1; Puff(nozzle, dust, .55f, 6); }
            if (k > 2.10f && introPuffs == 1) { introPuffs = 2; Puff(nozzle, dust, .45f, 4); }
            if (k > 2.50f && introPuffs == 2) { introPuffs = 3; Puff(nozzle, dust, .35f, 3); }
            if (t >= IntroLen) EndIntro(false);
        }
    }
    /// <summary>
    /// Shared finish for skipping and the natural end. It forces boxes, mount and engine into their
    /// final state, gives the bike speed 6 with an 18 lock for 2.2 s, and starts the camera blend
    /// from wherever the intro camera is.
    /// </summary>
    void EndIntro(bool skipped)
    {
        LoadBoxes(); MountNow();
        foreach (var t in introBoxes) t.gameObject.SetActive(false);
        if (!engineStarted) { engineStarted = true; engineOn = true; sfx.StartEngine(); }
        if (skipped) sfx.SkipStart();
        Bike.Shake = 0;
        Intro = false; introDone = true;
        Bike.Speed = 6; Bike.Lock(18); pullT = 2.2f;
        camFromPos = Cam.transform.position; camFromRot = Cam.transform.rotation; camBlend = 0f;
        radioDelay = 1.2f;
    }
    /// <summary>
    /// Two camera legs: an eased move from pA to p1 until the engine starts, then p1 to pG until
    /// IntroLen. The look-at points move in parallel.
    /// </summary>
    void IntroCam(out Vector3 pos, out Quaternion rot)
    {
        Vector3 pA = new Vector3(-3.5f, 3.2f, 2.0f), lA = new Vector3(8f, 2.5f, 12.5f);
        Vector3 p1 = new Vector3(-1f, 2.2f, 5f), l1 = new Vector3(4f, 1.6f, 11f);
        Vector3 pG = new Vector3(1.2f, 3.4f, 2.5f), lG = new Vector3(3.3f, 1.6f, 12f);
        Vector3 p, l;
        if (introT < tStart)
        {
            float k = Ease(introT / tStart);
            p = Vector3.Lerp(pA, p1, k); l = Vector3.Lerp(lA, l1, k);
        }
        else
        {
            float k = Ease((introT - tStart) / (IntroLen - tStart));
            p = Vector3.Lerp(p1, pG, k); l = Vector3.Lerp(l1, lG, k);
        }
        pos = p;
        rot = Quaternion.LookRotation(l - p);
    }
    /// <summary>
    /// Letterbox bars 64 units tall at top and bottom, captions active at the current introT, and a
    /// dark overlay whose alpha drops from 1 to 0 over the first 0.7 s.
    /// </summary>
    void DrawIntro()
    {
        float W = Util.UI();
        Color bar = new Color(.04f, .02f, .10f, .96f);
        float fade = 1f - Mathf.Clamp01(introT / 0.7f);
        Util.Box(new Rect(0, 0, W, 64), bar);
        Util.Box(new Rect(0, 720 - 64, W, 64), bar);
        foreach (var c in caps)
        {
            if (introT < c.a || introT > c.b) continue;
            float tw = 640;
            var st = Util.Style(24, TextAnchor.UpperLeft, true);
            float th = st.CalcHeight(new GUIContent(c.text), tw);
            // The box grows with wrapped text height but is never under 110 units, and its bottom
            // edge stays at 630.
            float ch = Mathf.Max(110f, 62f + th);
            Rect box = new Rect((W - tw - 150) / 2f, 630f - ch, tw + 150, ch);
            HudUi.Holo(box, WhoColor(c.who), 1f, introT, 0.62f);
            // Keeps the avatar at a 70:80 width-to-height ratio of the box's inner height.
            float avW = 70f * (ch - 28f) / 80f;
            HudUi.Avatar(new Rect(box.x + 16, box.y + 14, avW, ch - 28), FaceColor(c.who), c.who);
            float tx = box.x + 16 + avW + 16;
            Util.Label(new Rect(tx, box.y + 8, 400, 36), c.who, NameStyle(c.who));
            Util.Label(new Rect(tx, box.y + 44, tw, th + 6), c.text, st);
        }
        HudUi.Text(new Rect(W - HudUi.MarginX - 360, 720 - 64 + 20, 360, 30), "Клик: пропустить", 18, HudUi.Cream, TextAnchor.MiddleRight);
        if (fade > 0f)
            Util.Box(new Rect(0, 0, W, 720), new Color(.05f, .02f, .12f, fade));
    }

    /// <summary>
    /// Order matters here: BuildRoute needs segs, and SetupWorld assigns Cam before Bike, the
    /// helper components and the intro props exist. The menu scene runs this too, with the heroine
    /// hidden.
    /// </summary>
    void Awake()
    {
        I = this;
        Time.timeScale = 1f;
        Course.Reset();
        HudUi.ResetScore();
        segs = Stages.Build();
        BuildRoute();
        SetupWorld();

        var go = new GameObject("Bike");
        Bike = go.AddComponent<BikeController>();
        gameObject.AddComponent<World>();
        gameObject.AddComponent<Thrower>();
        obstacles = gameObject.AddComponent<ObstacleField>();
        sfx = gameObject.AddComponent<EngineAudio>();

        var hgo = new GameObject("Blirbi");
        hero = hgo.AddComponent<Heroine>();
        hgo.SetActive(false);               // в меню героиня не видна
        BuildIntroProps();
        RoadTiles.Gaps.Clear();
        // Places a pizzeria by the start area at z 12 on the positive side, after clearing road
        // gaps left by an earlier scene.
        BuildPizzeria(12f, 1f);

        State = GState.Menu;
    }
    void Start()
    {
        // The loading cover stays up for 1.4 s of real time while WarmUp and WarmGlyphs run behind
        // it.
        coverUntil = Time.realtimeSinceStartup + 1.4f;
        if (SceneManager.GetActiveScene().buildIndex != 0) StartRoute();   // в главном меню маршрут не начинается
        StartCoroutine(WarmUp());
    }
    public bool Loading { get { return Time.realtimeSinceStartup < coverUntil; } }

    /// <summary>
    /// Заранее показывает коробку, бросок и материалы частиц, чтобы первый показ в пути
    /// не дёргал кадр. Пока идёт прогрев, экран скрыт завесой.
    /// </summary>
    System.Collections.IEnumerator WarmUp()
    {
        // Spawning waits two frames after Start.
        yield return null;
        yield return null;
        if (Cam == null) yield break;
        var spawned = new List<GameObject>();
        // The warm-up objects sit 2.5 m in front of the camera at 1% scale, so they render once
        // without being noticeable.
        Vector3 p = Cam.transform.position + Cam.transform.forward * 2.5f;
        var box = PizzaBox.Make(); box.position = p; box.localScale = Vector3.one * 0.01f;
        spawned.Add(box.gameObject);
        var th = GetComponent<Thrower>();
        if (th != null) th.Warm(p);
        for (int i = 0; i < 4; i++)
        {
            // Requests materials for all four atlas cells. A null result means the atlas is
            // missing, and Puff then uses spheres instead.
            var mat = FxMat(i, i == 0 ? new Color(.30f, .95f, 1f) : Color.white);
            if (mat == null) continue;
            var go = GameObject.CreatePrimitive(PrimitiveType.Quad);
            Destroy(go.GetComponent<Collider>());
            go.GetComponent<Renderer>().sharedMaterial = mat;
            go.transform.position = p;
            go.transform.localScale = Vector3.one * 0.01f;
            spawned.Add(go);
        }
        // Objects live for two rendered frames before being destroyed.
        yield return null;
        yield return null;
        foreach (var go in spawned) if (go != null) Destroy(go);
        var snd = Resources.Load<AudioClip>("Audio/sfx_end");
        // Preloads the end sound's audio data.
        if (snd != null) snd.LoadAudioData();
    }

    void OnDestroy()
    {
        // Update can leave the global time scale at 0 (pause) or 0.25 (aim); resetting it here
        // keeps the next scene from starting frozen or slowed.
        Time.timeScale = 1f;
    }

    /// <summary>
    /// Reuses the scene's first directional light, a light object named EarthShine and the main
    /// camera when present, and creates each one otherwise, then overwrites their settings.
    /// </summary>
    void SetupWorld()
    {
        Light sun = null;
        foreach (var l in FindObjectsOfType<Light>()) if (l.type == LightType.Directional) { sun = l; break; }
        if (sun == null) { sun = new GameObject("Sun").AddComponent<Light>(); sun.type = LightType.Directional; }
        sun.transform.rotation = Quaternion.Euler(24, 200, 0);
        sun.intensity = 1.6f;
        sun.color = new Color(1f, 0.74f, 0.58f);
        sun.shadows = LightShadows.Soft;
        sun.shadowStrength = 0.5f;
        // теневая сторона слегка подсвечена Землёй
        Light shine = null;
        var gshine = GameObject.Find("EarthShine");
        if (gshine != null) shine = gshine.GetComponent<Light>();
        if (shine == null)
        {
            var gs = new GameObject("EarthShine");
            shine = gs.AddComponent<Light>();
            shine.type = LightType.Directional;
        }
        shine.transform.rotation = Quaternion.Euler(32f, 14f, 0);
        shine.intensity = 0.7f;
        shine.color = new Color(.45f, .6f, 1f);
        shine.shadows = LightShadows.None;
        RenderSettings.ambientMode = UnityEngine.Rendering.AmbientMode.Trilight;
        RenderSettings.ambientSkyColor = new Color(.30f, .28f, .58f);
        RenderSettings.ambientEquatorColor = new Color(.52f, .34f, .60f);
        RenderSettings.ambientGroundColor = new Color(.22f, .16f, .34f);

        Cam = Camera.main;
        if (Cam == null)
        {
            var cgo = new GameObject("Main Camera");
            cgo.tag = "MainCamera";
            Cam = cgo.AddComponent<Camera>();
            cgo.AddComponent<AudioListener>();
        }
        Cam.fieldOfView = 65f;
        Cam.nearClipPlane = 0.3f;
        Cam.farClipPlane = 3500;
        Cam.clearFlags = CameraClearFlags.SolidColor;
        Cam.backgroundColor = new Color(0.002f, 0.001f, 0.01f);
    }

    /// <summary>Масштаб маркера, чтобы виделся на любом удалении.</summary>
    public float ScaleAt(Vector3 p, float k)
    {
        // The marker grows linearly with camera distance and never goes below 0.3. Example: 50 m
        // with k = 0.02 gives 1.0.
        return Mathf.Max(0.3f, Vector3.Distance(Cam.transform.position, Course.ToWorld(p)) * k);
    }

    /// <summary>
    /// Parallel arrays indexed by button: the texture key, its three visual states and the fallback
    /// caption.
    /// </summary>
    static readonly string[] btnKeys = { "play", "saves", "settings", "exit" };
    static readonly string[] btnStates = { "normal", "hover", "pressed" };
    static readonly string[] btnTitles = { "ИГРАТЬ", "СОХРАНЕНИЯ", "НАСТРОЙКИ", "ВЫХОД" };
    Texture2D menuBg, menuLogo;
    Texture2D[,] menuBtn;
    bool menuLoaded;
    string menuNote = "";
    float menuNoteTimer;

    /// <summary>
    /// Loads once. Textures that are absent stay null, and the draw code falls back to plain boxes
    /// and buttons.
    /// </summary>
    void LoadMenu()
    {
        if (menuLoaded) return;
        menuLoaded = true;
        menuBg = Resources.Load<Texture2D>("UI/menu_bg");
        menuLogo = Resources.Load<Texture2D>("UI/logo");
        menuBtn = new Texture2D[4, 3];
        for (int i = 0; i < 4; i++)
            for (int s = 0; s < 3; s++)
                menuBtn[i, s] = Resources.Load<Texture2D>("UI/btn_" + btnKeys[i] + "_" + btnStates[s]);
    }
    bool menuSettings;
    /// <summary>Главное меню: фон, логотип, пляшущая пицца и четыре кнопки.</summary>
    void DrawMenu()
    {
        LoadMenu();
        float W = Util.UI();
        if (menuBg != null) GUI.DrawTexture(new Rect(0, 0, W, 720), menuBg, ScaleMode.ScaleAndCrop);
        else Util.Box(new Rect(0, 0, W, 720), new Color(.05f, .02f, .12f, .7f));
        if (menuLogo != null) GUI.DrawTexture(new Rect(W / 2f - 300, 30, 600, 200), menuLogo, ScaleMode.ScaleToFit);
        else HudUi.Text(new Rect(0, 80, W, 100), "MOON SLICE", 72, HudUi.Cream, TextAnchor.MiddleCenter);
        DancingPizza.Draw(W * 0.8f, 620f, 320f);
        // With the settings panel open, the buttons are not drawn; only Back returns to them.
        if (menuSettings)
        {
            HudUi.Holo(new Rect(W / 2f - 320f, 190f, 640f, 240f), new Color(.4f, .95f, 1f), 1f, Time.unscaledTime, 0.55f);
            Settings.DrawPanel(W, 215);
            if (HudUi.Button(new Rect(W / 2f - 140, 458, 280, 60), "Назад")) menuSettings = false;
            return;
        }
        for (int i = 0; i < btnKeys.Length; i++)
        {
            if (!MenuButton(i, new Rect(W / 2f - 160, 250 + i * 84, 320, 66))) continue;
            // Button 0 loads build scene 1, whose Start calls StartRoute because its index is not
            // 0.
            if (i == 0) SceneManager.LoadScene(1);
            else if (i == 1) { menuNote = "Сохранений нет: каждая смена начинается заново"; menuNoteTimer = 3f; }
            else if (i == 2) menuSettings = true;
            else Application.Quit();
        }
        if (menuNoteTimer > 0f)
            HudUi.Text(new Rect(0, 600, W, 40), menuNote, 24, new Color(1f, .94f, .88f, Mathf.Clamp01(menuNoteTimer)), TextAnchor.MiddleCenter);
    }
    // кнопка меню из текстур normal / hover / pressed; без текстуры — обычная с подписью
    bool MenuButton(int i, Rect r)
    {
        var e = Event.current;
        bool hov = r.Contains(e.mousePosition);
        var t = menuBtn[i, hov ? (Input.GetMouseButton(0) ? 2 : 1) : 0] ?? menuBtn[i, 0];
        if (t == null) return HudUi.Button(r, btnTitles[i]);
        if (e.type == EventType.Repaint) GUI.DrawTexture(r, t, ScaleMode.ScaleToFit);
        if (hov && e.type == EventType.MouseDown && e.button == 0) { e.Use(); return true; }
        return false;
    }
    /// <summary>
    /// Frame and name colour per speaker; a shade differs slightly from FaceColor for some
    /// speakers.
    /// </summary>
    static Color WhoColor(string who)
    {
        switch (who)
        {
            case "Блирби": return new Color(1f, .65f, .25f);
            case "Дядя": return new Color(1f, .9f, .45f);
            case "Рикс": return new Color(.45f, .9f, 1f);
            case "Мира": return new Color(1f, .5f, .8f);
            case "Ворн": return new Color(.6f, 1f, .45f);
            default: return new Color(.8f, .85f, 1f);
        }
    }
    static GUIStyle NameStyle(string who)
    {
        var s = Util.Style(24, TextAnchor.UpperLeft);
        s.normal.textColor = WhoColor(who);
        return s;
    }
    /// <summary>Экран диалога из сюжета: реплика печатается по буквам.</summary>
    void DrawDialog()
    {
        LoadMenu();
        float W = Util.UI();
        if (menuBg != null) GUI.DrawTexture(new Rect(0, 0, W, 720), menuBg, ScaleMode.ScaleAndCrop);
        Util.Box(new Rect(0, 0, W, 720), new Color(.05f, .02f, .12f, .55f));
        Util.Label(new Rect(HudUi.MarginX, HudUi.MarginTop, W - 72, 44), seg.title, Util.Style(26, TextAnchor.UpperLeft));
        var ln = seg.lines[lineIndex];
        float tw = Mathf.Min(1000f, W - 72f);
        var st = Util.Style(26, TextAnchor.UpperLeft, true);
        float th = st.CalcHeight(new GUIContent(ln.text), tw - 186f);
        // The box grows with the text height, but never below 220, and stays anchored 676 units
        // down.
        float bh = Mathf.Max(220f, 112f + th);
        Rect box = new Rect((W - tw) / 2f, 676f - bh, tw, bh);
        HudUi.Holo(box, WhoColor(ln.who), 1f, Time.unscaledTime, 0.7f);
        HudUi.Avatar(new Rect(box.x + 34, box.y + 18, 96, 110), FaceColor(ln.who), ln.who);
        Util.Label(new Rect(box.x + 150, box.y + 12, 600, 40), ln.who, NameStyle(ln.who));
        // Same 36 characters-per-second rate that UpdateDialog checks. Example: typeT 0.5 reveals
        // 18 characters.
        int n = Mathf.Min(ln.text.Length, (int)(typeT * 36f));
        Util.Label(new Rect(box.x + 150, box.y + 58, tw - 186f, th + 6), ln.text.Substring(0, n), st);
        Util.Label(new Rect(box.xMax - 350, box.yMax - 40, 330, 30), (lineIndex + 1) + " / " + seg.lines.Length + "     Enter или ЛКМ: дальше",
            Util.Style(16, TextAnchor.MiddleRight));
    }

    /// <summary>
    /// Системное сообщение: бирюзовая рамка с уголками раскрывается от центра,
    /// текст печатается по буквам.
    /// </summary>
    string sayText = "";
    /// <summary>
    /// The frame opens with an ease-out over 0.22 s (u = 1 - (1-u)²). It flickers between full and
    /// half alpha for the first 0.4 s and fades during the last 0.3 s of sayTimer.
    /// </summary>
    void DrawSystem(float W, float y)
    {
        Color teal = new Color(.4f, .95f, 1f);
        float tw = Mathf.Min(Util.Style(26, TextAnchor.MiddleCenter).CalcSize(new GUIContent(sayText)).x + 96, W - 72);
        float u = Mathf.Clamp01(sayAge / 0.22f);
        u = 1f - (1f - u) * (1f - u);
        float w = Mathf.Max(6f, tw * u), ch = 70f;
        float flick = sayAge < 0.4f ? (Mathf.Repeat(sayAge * 28f, 1f) > 0.45f ? 1f : 0.5f) : 1f;
        flick *= Mathf.Clamp01(sayTimer / 0.3f);
        Rect box = new Rect((W - w) / 2, y, w, ch);
        Util.Box(box, new Color(.02f, .12f, .20f, .42f * flick));
        Util.Box(new Rect(box.x, box.y, box.width, ch * 0.45f), new Color(.4f, .95f, 1f, .07f * flick));
        // A scan line sweeps the frame top to bottom every 0.625 s.
        float scan = box.y + Mathf.Repeat(sayAge * 1.6f, 1f) * ch;
        Util.Box(new Rect(box.x, scan, box.width, 2), new Color(.6f, 1f, 1f, .28f * flick));
        Color tc = new Color(teal.r, teal.g, teal.b, .95f * flick);
        float L = 18f, T = 2f;
        // Eight thin boxes form an L-shaped corner bracket at each of the four corners.
        Util.Box(new Rect(box.x, box.y, L, T), tc);
        Util.Box(new Rect(box.x, box.y, T, L), tc);
        Util.Box(new Rect(box.xMax - L, box.y, L, T), tc);
        Util.Box(new Rect(box.xMax - T, box.y, T, L), tc);
        Util.Box(new Rect(box.x, box.yMax - T, L, T), tc);
        Util.Box(new Rect(box.x, box.yMax - L, T, L), tc);
        Util.Box(new Rect(box.xMax - L, box.yMax - T, L, T), tc);
        Util.Box(new Rect(box.xMax - T, box.yMax - L, T, L), tc);
        Util.Box(new Rect(box.x + L + 6, box.y + 7, box.width - 2 * (L + 6), 1), new Color(teal.r, teal.g, teal.b, 0.25f * flick));
        // The label, blinking dot and text appear once the frame is 80% open; the text types at 70
        // characters per second.
        if (u > 0.8f)
        {
            Util.Box(new Rect(box.x + 14, box.y + 14, 7, 7), new Color(teal.r, teal.g, teal.b,
                (Mathf.Repeat(sayAge, 0.8f) < 0.5f ? 1f : 0.3f) * flick));
            HudUi.Text(new Rect(box.x + 28, box.y + 8, 160, 20), "СИСТЕМА", 13, new Color(teal.r, teal.g, teal.b, 0.8f * flick), TextAnchor.MiddleLeft);
            int n = Mathf.Min(sayText.Length, (int)(sayAge * 70f));
            HudUi.Text(new Rect(box.x, box.y + 18, box.width, ch - 18), sayText.Substring(0, n), 26, new Color(.88f, 1f, 1f, flick), TextAnchor.MiddleCenter);
        }
    }
    /// <summary>
    /// The panel slides down from above the screen as age grows and back up as left runs out, each
    /// over 0.28 s. k is the smaller of the ease-in and the smoothstep-out. Example: age 0.14 with
    /// plenty of time left gives k = 0.75.
    /// </summary>
    void DrawComm(float W, Line cur, float age, float left, float y)
    {
        var st = Util.Style(21, TextAnchor.UpperLeft, true);
        float tw = Mathf.Min(620f, W - 72f - 180f);
        float th = st.CalcHeight(new GUIContent(cur.text), tw);
        float ch = Mathf.Max(104f, 52f + th);
        float w = tw + 150f;
        const float slideTime = 0.28f;
        float u = Mathf.Clamp01(age / slideTime), d = Mathf.Clamp01(left / slideTime);
        float k = Mathf.Min(1f - (1f - u) * (1f - u), d * d * (3f - 2f * d));
        float yy = Mathf.Lerp(-ch - 20f, y, k);
        Rect box = new Rect((W - w) / 2f, yy, w, ch);
        Color c = WhoColor(cur.who);
        HudUi.Holo(box, c, 1f, age, 0.62f);
        float avW = 80f * (ch - 24f) / 92f;
        HudUi.Avatar(new Rect(box.x + 14, box.y + 12, avW, ch - 24), FaceColor(cur.who), cur.who);
        float tx = box.x + 14 + avW + 16;
        float blink = Mathf.Repeat(age, 0.9f) < 0.55f ? 1f : 0.25f;
        Util.Box(new Rect(box.xMax - 26, box.y + 14, 10, 10), new Color(c.r, c.g, c.b, blink));
        Util.Label(new Rect(tx, box.y + 8, 360, 34), cur.who, NameStyle(cur.who));
        // Types at 60 characters per second from the moment the line appeared.
        int n = Mathf.Min(cur.text.Length, (int)(age * 60f));
        Util.Label(new Rect(tx, box.y + 42, tw, th + 6), cur.text.Substring(0, n), st);
    }
    /// <summary>
    /// The toast timer runs in any state. The radio advances only while riding, and only when no
    /// toast is showing. A radio line lasts 3.4 s plus 0.075 s per character (40 characters: 6.4 s)
    /// and is followed by radioDelay before the next one.
    /// </summary>
    void UpdateRadio(float udt)
    {
        if (toastCur != null)
        {
            toastAge += udt; toastT -= udt;
            if (toastT <= 0) toastCur = null;
        }
        if (State != GState.Playing || Intro) return;
        if (toastCur != null) return;   // сначала реплика клиента, потом очередь рации
        // radioAge keeps counting during the delay pause, so the slide animation is measured from
        // when the line appeared.
        if (radioCur != null) radioAge += udt;
        if (radioDelay > 0f) { radioDelay -= udt; return; }
        if (radioTimer > 0f)
        {
            radioTimer -= udt;
            if (radioTimer <= 0f) radioCur = null;
            return;
        }
        if (radioQ.Count > 0)
        {
            radioCur = radioQ.Dequeue();
            radioAge = 0f;
            radioTimer = 3.4f + radioCur.text.Length * 0.075f;
        }
    }

    // бросок
    /// <summary>
    /// Подправляет направление броска к ближайшей цели, если траектория проходит рядом с ней.
    /// </summary>
    Vector3 AssistAim(Vector3 p0, Vector3 v)
    {
        Target best = null;
        float bestErr = 1e9f, bestT = 0f;
        Vector3 bestErrV = Vector3.zero;
        foreach (var t in Targets)
        {
            if (t == null || t.Resolved) continue;
            // Samples flight times from 0.2 to 9 s in 0.05 s steps, with the pizza falling under
            // lunar G with no drag and each target moving along z at vz. It keeps the single
            // closest approach over all targets.
            for (float dt = 0.2f; dt <= 9f; dt += 0.05f)
            {
                Vector3 p = p0 + v * dt + new Vector3(0, -G * 0.5f * dt * dt, 0);
                Vector3 tp = t.Pos + new Vector3(0, 0, t.vz * dt);
                Vector3 err = tp - p;
                float m = err.magnitude;
                if (m < bestErr) { bestErr = m; best = t; bestT = dt; bestErrV = err; }
            }
        }
        // Throws whose best approach misses by more than 11 m are left untouched.
        if (best == null || bestErr > 11f) return v;
        // Adds 45% of the velocity that would cancel the miss at that time. Example: a 4 m miss at
        // 2 s adds 0.45 × 2 m/s = 0.9 m/s toward the target.
        return v + bestErrV / bestT * 0.45f;
    }
    public void Launch(Vector3 pos, Vector3 vel)
    {
        // Ignored with no pizzas left or outside riding; the count drops only after the aim
        // correction.
        if (PizzaLeft <= 0 || State != GState.Playing) return;
        vel = AssistAim(pos, vel);
        PizzaLeft--;
        Bike.ShowBoxes(PizzaLeft);
        throws++;
        var go = new GameObject("Pizza");
        var p = go.AddComponent<Pizza>();
        p.Init(pos, vel);
        Pizzas.Add(p);
    }
    public void PizzaHit(Target t, bool perfect)
    {
        if (State != GState.Playing || t == null || t.Resolved) return;
        hits++;
        Combo++;
        // Example: a perfect hit that raises Combo to 3 gives 100 + 15 = 115. The combo bonus
        // stops growing at Combo 10 (+50).
        int pts = (perfect ? 100 : 50) + Mathf.Min(Combo, 10) * 5;
        Tips += pts;
        Puff(t.Pos, new Color(1, .9f, .3f), ScaleAt(t.Pos, .02f), 8);
        Resolve(true, (perfect ? "Идеально! " : "Хорошо! ") + Comments.Get(CustomerName, perfect ? Comments.Perfect : Comments.Edge));
    }
    public void PizzaMiss(Target t, MissKind k)
    {
        // Unlike PizzaHit, this does not check Resolved, so a miss on a finished target still
        // resets Combo and shows a line.
        if (State != GState.Playing || t == null) return;
        string line;
        switch (k)
        {
            case MissKind.Under: line = Comments.Get(CustomerName, Comments.Under); break;
            case MissKind.Over: line = Comments.Get(CustomerName, Comments.Over); break;
            default: line = Comments.Get(CustomerName, Comments.Smash); break;
        }
        string head = k == MissKind.Under ? "Недолёт!" : k == MissKind.Over ? "Перелёт!" : "Мимо!";
        line = head + " " + line;
        Combo = 0;

        // The order fails only when the last pizza has missed and none is still flying; otherwise
        // the miss is just a customer line.
        if (PizzaLeft <= 0 && Pizzas.Count == 0)
            Resolve(false, line);
        else
            Toast(CustomerName, line);
    }

    /// <summary>
    /// Falls back to the uncle speaker outside order segments.
    /// </summary>
    string CustomerName { get { return seg != null && seg.order != null ? seg.order.name : "Дядя"; } }

    void Resolve(bool ok, string line)
    {
        // Guards against resolving twice, for example when a hit and the zone-leave failure land
        // on the same target.
        if (target == null || target.Resolved) return;
        AimActive = false;
        target.Finish(ok, "");
        Toast(CustomerName, line);
        Targets.Remove(target);
        deliveries++;
        if (ok) okDeliveries++;
        // Updates the route-bar marker of the current segment: 1 delivered, 2 failed.
        for (int i = 0; i < markSeg.Length; i++)
            if (markSeg[i] == segIndex) markState[i] = ok ? 1 : 2;
        phase = Phase.Cooldown;
        cooldownZ = Bike.Z;
        // Forecasts where the next ride segment will end, using the same cooldown lengths
        // UpdateRide waits for (260 before an order, 110 otherwise). Example: cooldownZ 1000 and a
        // 400 m next order give predEnd 1660 and predLo 1490.
        if (segIndex + 1 < segs.Count && !segs[segIndex + 1].dialog)
        {
            var n = segs[segIndex + 1];
            predEnd = cooldownZ + (n.order != null ? 260f : 110f) + n.dist;
            predLo = predEnd - (n.order != null ? 170f : 100f);
        }
        if (zoneGo != null) Destroy(zoneGo.gameObject);
        radioDelay = 1.2f;
        QueueRadio(seg.after);
    }

    /// <summary>
    /// A null list queues nothing; lines play in array order after any already queued.
    /// </summary>
    void QueueRadio(Line[] ls)
    {
        if (ls == null) return;
        foreach (var l in ls) radioQ.Enqueue(l);
    }
    /// <summary>
    /// Cooldown waits on this, so a segment does not advance while radio lines are showing or
    /// queued.
    /// </summary>
    public bool RadioBusy { get { return radioCur != null || radioQ.Count > 0; } }

    // очередь рации и всплывающие реплики
    readonly Queue<Line> radioQ = new Queue<Line>();
    Line radioCur;
    float radioTimer;
    Line toastCur;
    float toastT;
    float sayTimer;
    float radioAge, toastAge, sayAge;
    float radioDelay;   // пауза перед следующей репликой рации

    /// <summary>
    /// Replaces any toast still showing. It lasts 3 s plus 0.06 s per character.
    /// </summary>
    public void Toast(string who, string text)
    {
        toastCur = new Line(who, text);
        toastT = 3f + text.Length * 0.06f;
        toastAge = 0f;
    }
    /// <summary>
    /// The requested time is raised to at least 1.5 s plus 0.03 s per character.
    /// </summary>
    public void Say(string text, float time)
    {
        sayText = text;
        sayTimer = Mathf.Max(time, 1.5f + text.Length * 0.03f);
        sayAge = 0f;
    }

    public void HoleHit(Vector3 p, string msg = null)
    {
        if (State != GState.Playing) return;
        // Tips never drop below zero.
        Tips = Mathf.Max(0, Tips - 50);
        Combo = 0;
        Bike.Slow();
        shake = 0.45f;
        Toast("Дядя", msg ?? Pick(holeLines));
        Puff(p + Vector3.up * 0.5f, new Color(1, .45f, .1f), 0.8f, 10);
    }
    static string Pick(string[] a) { return a[Random.Range(0, a.Length)]; }
    static readonly string[] holeLines = { "Яма! Минус 50 чаевых", "Осторожнее! Минус 50 чаевых", "Это были мои чаевые! Минус 50" };
    static readonly string[] perfectLines = { "Горяченькая!", "Чаевые за стиль!", "Прямо в окно! Ты кто, снайпер?" };
    static readonly string[] edgeLines = { "Поймал! Чуть не уронил.", "Горячая? Остыла за три секунды!", "Ладно, сойдёт." };
    static readonly string[] underLines = { "Ты что, на Земле?!", "Пицца упала на трассу!", "Не долетела!" };
    static readonly string[] overLines = { "Куда?!", "Пицца улетела на Землю!", "Это был перелёт!" };
    static readonly string[] missedLines = { "Ты проехала мимо!", "Я ждал целых пять секунд!", "Ставлю одну звезду." };

    // след двигателя: обычный — холодный голубой, при перегреве — оранжевый
    static Material ionMat, hotMat;
    /// <summary>
    /// Spawns two streaks 0.28 m either side of x, each stretched back from z by length. Above heat
    /// 0.6 they use the orange material. Both materials are created once and shared by every
    /// streak.
    /// </summary>
    public void Exhaust(float x, float y, float z, float heat, float length)
    {
        if (ionMat == null)
        {
            ionMat = Util.Mat(new Color(.30f, .95f, 1f), true);
            hotMat = Util.Mat(new Color(1f, .50f, .15f), true);
        }
        for (int s = -1; s <= 1; s += 2)
        {
            var go = GameObject.CreatePrimitive(PrimitiveType.Cube);
            Destroy(go.GetComponent<Collider>());
            var r = go.GetComponent<Renderer>();
            r.sharedMaterial = heat > 0.6f ? hotMat : ionMat;
            r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            go.name = "Streak";
            Course.Place(go.transform, new Vector3(x + s * 0.28f, y, z - length * 0.5f), Quaternion.identity);
            go.transform.localScale = new Vector3(0.07f, 0.07f, length + 0.15f);
            go.AddComponent<FxStreak>().Init(0.55f);
        }
    }

    // всплеск
    /// <summary>
    /// Ячейка атласа частиц по цвету: 0 — мягкий клуб, 1 — вспышка, 2 — искры, 3 — пыль.
    /// </summary>
    static int FxCell(Color c)
    {
        if (c.r > 0.9f && c.g > 0.75f && c.b < 0.45f) return 1; // жёлтая вспышка
        if (c.r > 0.9f && c.g < 0.7f) return 2;                // красные частицы столкновения
        if (Mathf.Abs(c.r - c.g) < 0.14f && Mathf.Abs(c.g - c.b) < 0.14f) return 3; // пыль и прочее серое
        // Anything else, for example the cyan (0.30, 0.95, 1) used in WarmUp, uses cell 0. By the
        // rules above, the hit flash colour maps to cell 1, the pothole colour to cell 2 and the
        // intro dust to cell 3.
        return 0;
    }
    static Material FxMat(int cell, Color c)
    {
        // fxMissing stops repeated load attempts after the first failure.
        if (fxAtlas == null && !fxMissing)
        {
            fxAtlas = Resources.Load<Texture2D>("Fx/fx_atlas");
            fxMissing = fxAtlas == null;
        }
        if (fxAtlas == null) return null;
        // Cells 1–3 each share one white material (keys 7, 14, 21). Cell 0 has two keys split by
        // red above 0.5, and each key keeps the tint of the first colour that created it.
        int key = cell * 7 + (cell == 0 ? (c.r > 0.5f ? 1 : 0) : 0);
        Material m;
        if (fxMats.TryGetValue(key, out m) && m != null) return m;
        // мягкий клуб тонируется цветом, остальные ячейки — белые
        Color tint = cell == 0 ? new Color(c.r, c.g, c.b, 0.8f) : new Color(1, 1, 1, cell == 3 ? 0.75f : 0.95f);
        m = Util.Fade(tint);
        if (m.HasProperty("_MainTex")) m.SetTexture("_MainTex", fxAtlas);
        if (m.HasProperty("_BaseMap")) m.SetTexture("_BaseMap", fxAtlas);
        // атлас 2×2: ячейка — половина текстуры, доступ по смещению
        Vector2 off = new Vector2(cell % 2 == 0 ? 0f : 0.5f, cell < 2 ? 0.5f : 0f);
        m.mainTextureScale = new Vector2(0.5f, 0.5f);
        m.mainTextureOffset = off;
        if (m.HasProperty("_EmissionColor"))
        {
            m.EnableKeyword("_EMISSION");
            m.SetColor("_EmissionColor", new Color(tint.r, tint.g, tint.b) * 0.7f);
        }
        fxMats[key] = m;
        return m;
    }
    // разделяемые материалы вместо копий на каждую частицу
    static readonly Dictionary<int, Material> fxMats = new Dictionary<int, Material>();
    static readonly Dictionary<Color, Material> puffMats = new Dictionary<Color, Material>();
    /// <summary>
    /// Cached per exact colour, so every puff of one colour shares a single material.
    /// </summary>
    static Material PuffMat(Color c)
    {
        Material m;
        if (!puffMats.TryGetValue(c, out m))
        {
            m = Util.Fade(new Color(c.r, c.g, c.b, .32f));
            puffMats[c] = m;
        }
        return m;
    }

    /// <summary>
    /// With the atlas, n billboard quads are spawned, 2.4× size or 3.2× for dust. Without it the
    /// first loop never runs and n spheres use the per-colour material. Each particle starts within
    /// a 2 × 0.6 × 2 box around pos and gets a random upward-biased velocity.
    /// </summary>
    public void Puff(Vector3 pos, Color c, float size, int n)
    {
        int cell = FxCell(c);
        var fm = FxMat(cell, c);
        for (int i = 0; i < n && fm != null; i++)
        {
            var mgo = GameObject.CreatePrimitive(PrimitiveType.Quad);
            Destroy(mgo.GetComponent<Collider>());
            mgo.name = "Puff";
            mgo.transform.position = Course.ToWorld(pos) + new Vector3(Random.Range(-1f, 1f), Random.Range(0f, .6f), Random.Range(-1f, 1f));
            mgo.transform.localScale = Vector3.one * size * (cell == 3 ? 3.2f : 2.4f);
            var mr = mgo.GetComponent<Renderer>();
            mr.sharedMaterial = fm;
            mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            var fx = mgo.AddComponent<FxPuff>();
            fx.billboard = true;
            fx.roll = Random.Range(0f, 360f);
            fx.Init(new Vector3(Random.Range(-4f, 4f), Random.Range(1f, 5f), Random.Range(-4f, 4f)), Random.Range(0.7f, 1.2f));
        }
        if (fm != null) return;
        // запасной путь, если атласа нет: разделяемые материалы и настоящие шары
        for (int i = 0; i < n; i++)
        {
            var go = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            Destroy(go.GetComponent<Collider>());
            go.name = "Puff";
            go.transform.position = Course.ToWorld(pos) + new Vector3(Random.Range(-1f, 1f), Random.Range(0f, .6f), Random.Range(-1f, 1f));
            go.transform.localScale = Vector3.one * size;
            var r = go.GetComponent<Renderer>();
            r.sharedMaterial = PuffMat(c);
            r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            var p = go.AddComponent<FxPuff>();
            p.Init(new Vector3(Random.Range(-4f, 4f), Random.Range(1f, 5f), Random.Range(-4f, 4f)), Random.Range(0.7f, 1.2f));
        }
    }

    /// <summary>
    /// Runs after Update so it sees this frame's bike position. Intro uses the scripted camera;
    /// otherwise a chase camera follows the bike.
    /// </summary>
    void LateUpdate()
    {
        if (Cam == null || Bike == null) return;
        float udt = Time.unscaledDeltaTime;
        // в интро своя камера; при прицеливании поле зрения сужается
        bool aimOn = State == GState.Playing && AimActive && Pizzas.Count == 0 && PizzaLeft > 0;
        float tgtFov = Intro ? 62f : aimOn ? 55f : 66f + Mathf.Clamp((Bike.Speed - 12f) * 0.55f, -2f, 8f);
        // Exponential smoothing that does not depend on frame rate. Off aim, the target is 66 plus
        // up to +8 with speed: at 26 it is 66 + 7.7 = 73.7.
        Cam.fieldOfView = Mathf.Lerp(Cam.fieldOfView, tgtFov, 1f - Mathf.Exp(-6f * udt));
        if (Intro)
        {
            Vector3 p0;
            Quaternion r0;
            IntroCam(out p0, out r0);
            Cam.transform.position = p0; Cam.transform.rotation = r0;
            return;
        }
        Vector3 sh = shake > 0 ? new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f), 0) * shake * 0.6f : Vector3.zero;
        // на скорости камера чуть ниже и дальше от байка
        float spdK = Mathf.Clamp01((Bike.Speed - 10f) / 16f);
        // The camera sits 9.5 m behind and 4 m above the bike and follows half its lateral offset.
        // At full speed (26, spdK = 1) it drops 0.3 m and falls back another 1.5 m.
        Vector3 tgt = Course.ToWorld(Bike.X * 0.5f, 4f + Bike.Y * 0.6f - spdK * 0.3f, Bike.Z - 9.5f - spdK * 1.5f) + sh;
        tgt.y += Mathf.Sin(Time.time * 37f) * 0.02f * spdK;   // микродрожь — мотор не стоит на месте
        // The roll follows road curvature times speed, capped at ±5°.
        float lean = Mathf.Clamp(-Course.Curvature(Bike.Z) * Bike.Speed * 40f, -5f, 5f);
        // The yaw looks along the road 4 m ahead of the bike, with a fixed 9° downward pitch.
        Quaternion rot = Quaternion.Euler(9f, Course.Yaw(Bike.Z + 4f) * Mathf.Rad2Deg, lean);
        if (camBlend < 1f)
        {
            // Blends from the pose captured in EndIntro over 1.5 s of real time.
            camBlend = Mathf.Min(1f, camBlend + udt / 1.5f);
            float ck = Mathf.SmoothStep(0f, 1f, camBlend);
            tgt = Vector3.Lerp(camFromPos, tgt, ck);
            rot = Quaternion.Slerp(camFromRot, rot, ck);
        }
        Cam.transform.position = tgt;
        Cam.transform.rotation = rot;
    }

    /// <summary>
    /// All timers here use unscaled time so they keep running during aim slow motion.
    /// </summary>
    void Update()
    {
        float udt = Time.unscaledDeltaTime;

        // системное сообщение отсчитывает своё время
        if (sayTimer > 0f) { sayTimer -= udt; sayAge += udt; }
        // подсказка меню гаснет сама
        if (menuNoteTimer > 0f) menuNoteTimer -= udt;
        if (shake > 0) shake -= udt;
        if (coinFlash > 0) coinFlash -= udt;
        // Escape toggles pause while riding. In Dialog or End it returns to the main menu, with
        // time scale restored first.
        if (State == GState.Playing && !Intro && Input.GetKeyDown(KeyCode.Escape)) Paused = !Paused;
        else if (State != GState.Menu && State != GState.Playing && Input.GetKeyDown(KeyCode.Escape))
        {
            Time.timeScale = 1;
            SceneManager.LoadScene("MainMenu");
            return;
        }
        if (State == GState.Playing && !Intro && Input.GetKeyDown(KeyCode.P)) Paused = !Paused;
        // Leaving the Playing state always clears pause, so a menu or end screen never starts
        // frozen.
        if (State != GState.Playing) Paused = false;
        AudioListener.pause = Paused;
        // While paused, nothing below runs, including radio, engine sound and time-scale easing.
        if (Paused) { Time.timeScale = 0; return; }
        // Extends the course to 620 m ahead of the bike, asking CurveOk which stretches may bend.
        if (State == GState.Playing)
            Course.EnsureTo(Bike.Z + 620f, CurveOk);

        switch (State)
        {
            case GState.Dialog:
                UpdateDialog(udt);
                break;
            case GState.Playing:
                if (Intro) UpdateIntro(udt);
                else UpdateRide();
                break;
            case GState.End:
                if (Input.GetKeyDown(KeyCode.R))
                {
                    Time.timeScale = 1;
                    SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
                }
                break;
        }

        UpdateRadio(udt);

        // Engine audio plays only once the intro has started the engine; pitch input is speed over
        // 26.
        sfx.On = engineOn && State == GState.Playing;
        sfx.Speed01 = Mathf.Clamp01(Bike.Speed / 26f);

        if (pullT > 0 && State == GState.Playing && !Intro)
        {
            // Scaled time here, so the pull-away lock lasts longer while aiming slows time.
            pullT -= Time.deltaTime;
            if (pullT <= 0) Bike.ClearLock();
        }

        // при прицеливании время замедляется
        bool aim = State == GState.Playing && AimActive && Pizzas.Count == 0 && PizzaLeft > 0;
        float want = aim ? SlowScale : 1f;
        // Moves 8 scale units per real second. Example: 1 to 0.25 takes about 0.09 s.
        Time.timeScale = Mathf.MoveTowards(Time.timeScale, want, 8f * udt);
    }

    /// <summary>
    /// The first click while a line is still typing reveals it fully; the next click advances.
    /// Example: a 72-character line types in 2 s.
    /// </summary>
    void UpdateDialog(float udt)
    {
        // реплики листаются только после того, как спадёт завеса загрузки
        if (Time.realtimeSinceStartup < coverUntil) { typeT = 0; return; }
        typeT += udt;
        if (!Input.GetKeyDown(KeyCode.Return) && !Input.GetKeyDown(KeyCode.KeypadEnter) && !Input.GetMouseButtonDown(0)) return;
        string now = seg.lines[lineIndex].text;
        if ((int)(typeT * 36f) < now.Length) { typeT = 999f; return; }
        lineIndex++;
        typeT = 0;
        // Past the last line, the next segment starts.
        if (lineIndex >= seg.lines.Length) NextSeg();
    }

    void UpdateRide()
    {
        // Play time for the end screen counts scaled time.
        playTime += Time.deltaTime;
        if (helpTimer > 0) helpTimer -= Time.unscaledDeltaTime;

        float z = Bike.Z;
        var o = seg.order;
        if (o != null)
        {
            if (phase != Phase.Cooldown && target != null && !target.Resolved)
            {
                // Recomputed each frame from the target's current z, and the zone marker is moved
                // to match.
                float zone = target.Pos.z - o.zoneBefore;
                if (zoneGo != null) Course.Place(zoneGo, new Vector3(0, 0, zone), Quaternion.identity);

                // Entering the zone switches Approach to Zone once and shows the throw prompt.
                bool inZone = Mathf.Abs(z - zone) < o.zoneHalf;
                if (inZone && phase == Phase.Approach)
                {
                    phase = Phase.Zone;
                    Say("Зона броска! Целься мышкой, держи ЛКМ", 3f);
                }
                AimActive = inZone && phase == Phase.Zone;

                // Leaving the zone during Zone with no pizza flying fails the order. A pizza still
                // in the air defers the decision to its hit or miss.
                if (phase == Phase.Zone && !inZone && Pizzas.Count == 0)
                {
                    Combo = 0;
                    Resolve(false, "Проехала мимо! " + Comments.Get(CustomerName, Comments.Missed));
                }
            }
            // Cooldown lasts 110 m before a plain ride segment and 260 m otherwise, matching the
            // forecast in Resolve.
            float cooldownLen = segIndex + 1 < segs.Count && !segs[segIndex + 1].dialog && segs[segIndex + 1].order == null ? 110f : 260f;
            if (phase == Phase.Cooldown && z - cooldownZ >= cooldownLen && !RadioBusy)
                NextSeg();
        }
        else
        {
            float left = segEndZ - z;
            // к концу сегмента байк притормаживает
            if (left < 70f) Bike.Jam(Mathf.Clamp(left * 0.45f, 3f, 40f));
            if (left <= 3f) NextSeg();
        }
    }

    // миникарта маршрута
    float RouteProgress()
    {
        // Progress stays 0 on dialog segments.
        if (seg == null || seg.dialog) return 0;
        // Adds the distance ridden in this segment, clamped to the segment length, to the distance
        // before it.
        float a = cumDist[segIndex] + Mathf.Clamp(Bike.Z - segStartZ, 0, seg.dist);
        return Mathf.Clamp01(a / routeTotal);
    }

    void StartRoute()
    {
        // Only scenes other than the menu call this, from Start.
        PrepareIntro();
        StartSeg(0);
    }

    void StartSeg(int i)
    {
        segIndex = i;
        seg = segs[i];
        AimActive = false;
        // Each segment starts with an empty radio queue and no toast.
        radioQ.Clear(); radioCur = null; toastCur = null;
        radioTimer = 0;
        if (seg.dialog)
        {
            State = GState.Dialog;
            lineIndex = 0;
            typeT = 0f;
            return;
        }
        State = GState.Playing;
        phase = Phase.Approach;
        PizzaLeft = 3;
        // The first ride segment starts the intro. Later ones just refill the rack.
        if (introDone) Bike.ShowBoxes(PizzaLeft);
        else BeginIntro();
        // Help gets a 10 s timer when the segment has help text.
        helpTimer = string.IsNullOrEmpty(seg.help) ? 0 : 10f;
        Bike.ClearLock();
        segStartZ = Bike.Z;
        Bike.MaxSpeed = 26f;
        // Outside the intro, a slow bike is kicked to 16 so a new segment never starts near a
        // standstill.
        if (!Intro && Bike.Speed < 14f) Bike.Speed = 16f;

        // конец сегмента: по прогнозу прошлого сегмента, иначе через его длину
        segEndZ = predEnd > 0f ? Mathf.Max(predEnd, Bike.Z + (seg.order != null ? 350f : 150f)) : Bike.Z + seg.dist;
        predEnd = -1f;
        predLo = -1f;
        // Forecasts the next ride segment's end 300 m plus its length past this end. A dialog next
        // leaves the forecast at -1.
        if (segIndex + 1 < segs.Count && !segs[segIndex + 1].dialog)
        {
            var n = segs[segIndex + 1];
            predEnd = segEndZ + 300f + n.dist;
            predLo = predEnd - (n.order != null ? 170f : 100f);
        }

        if (seg.order != null)
        {
            var tgo = new GameObject("Target");
            var t = tgo.AddComponent<Target>();
            t.Init(seg.order, segEndZ, seg.order.side);
            Targets.Add(t);
            target = t;
            BuildZone();
            // Quiet range for an order: 170 m before the target to 30 m past it, with existing
            // obstacles there removed.
            quietLo = segEndZ - 170f;
            quietHi = segEndZ + 30f;
            obstacles.ClearRange(quietLo, quietHi);
        }
        else
        {
            target = null;
            // The pizzeria sits 8 m past the segment end, and everything from 100 m before the end
            // onward is kept clear.
            BuildPizzeria(segEndZ + 8f, 1f);
            quietLo = segEndZ - 100f;
            quietHi = float.MaxValue;   // до пиццерии — дорога без помех
            obstacles.ClearRange(quietLo, float.MaxValue);
        }

        radioDelay = 1.5f;
        QueueRadio(seg.before);

    }

    /// <summary>Можно ли изгибать путь на участке: не в тихой зоне и не у конца следующего сегмента.</summary>
    public bool CurveOk(float z0, float z1)
    {
        if (seg == null || seg.dialog) return false;
        // Rejects any stretch overlapping the quiet range widened by 30 m on each side.
        if (z1 > quietLo - 30f && z0 < quietHi + 30f) return false;
        // With a forecast, nothing from 60 m before predLo onward may bend. Example: predLo 1490
        // blocks stretches reaching past 1430.
        if (predLo > 0f && z1 > predLo - 60f) return false;
        return true;
    }
    /// <summary>
    /// Obstacles may appear only outside the quiet range; past the final pizzeria quietHi is
    /// float.MaxValue, so none appear.
    /// </summary>
    public bool ObstaclesAllowed(float z)
    {
        return z <= quietLo || z >= quietHi;
    }
    public bool IntroFinished { get { return introDone; } }

    readonly List<Vector3> pizzeriaSigns = new List<Vector3>();   // надписи пиццерий

    void NextSeg()
    {
        // After the last segment the run ends and the finish music plays.
        if (segIndex + 1 >= segs.Count)
        {
            State = GState.End;
            AimActive = false;
            Music.PlayFinish();
            return;
        }
        StartSeg(segIndex + 1);
    }

    /// <summary>
    /// side is +1 or -1 and mirrors every x offset, so the building is centred 20 m to that side
    /// with its entrance facing the road. Only a positive side adds a road gap at z. All parts go
    /// under one root placed at z.
    /// </summary>
    void BuildPizzeria(float z, float side)
    {
        float mid = side * 20f;
        if (side > 0) RoadTiles.AddGap(z);

        // всё здание — в одном контейнере
        var root = new GameObject("Pizzeria").transform;
        Course.Place(root, new Vector3(0, 0, z), Quaternion.identity);
        // Creates a primitive, parents it to root and positions it in root-local space.
        System.Func<PrimitiveType, Color, Vector3, Vector3, string, bool, GameObject> mk =
            (t, c, lp, sc, n, glow) =>
            {
                var g = Util.Prim(t, c, Vector3.zero, sc, n, glow);
                g.transform.SetParent(root, false);
                g.transform.localPosition = lp;
                return g;
            };

        Material glass = Util.Fade(new Color(.5f, .9f, 1f, .28f));
        Color cHall = new Color(.97f, .88f, .92f);
        Color cNeon = new Color(1f, .30f, .72f);
        Color cCyan = new Color(.30f, .95f, 1f);
        Color cGold = new Color(1f, .8f, .42f);
        // если модель загрузилась — вместо сборки из примитивов ставится она
        var mdl = PizzeriaModel.Make();
        if (mdl != null)
        {
            mdl.transform.SetParent(root, false);
            mdl.transform.localScale = Vector3.one * 24f;
            mdl.transform.localPosition = new Vector3(mid + side * 4f, 0f, 0f);
            // The loaded model is scaled 24× and turned by PizzeriaYaw on the positive side, or
            // 90° on the other.
            mdl.transform.localRotation = Quaternion.Euler(0f, side > 0 ? PizzeriaYaw : 90f, 0);
            // тротуар перед входом модели
            const float walkOff = 10f;
            float wx = mid + side * 4f - side * walkOff;
            mk(PrimitiveType.Cube, new Color(.20f, .14f, .34f), new Vector3(wx - side * 1.5f, .06f, 0f), new Vector3(5.2f, .12f, 3.6f), "Walkway", false);
            for (int i = 0; i < 4; i++)
                mk(PrimitiveType.Cube, cGold, new Vector3(wx - side * 1.5f + side * (i - 1.5f) * 1.2f, .14f, 0f), new Vector3(.5f, .05f, .5f), "WalkLight", true);
        }
        else
        {
            // корпус: ножка, зал, тарелка с неоновым кольцом, купол и мачта
            mk(PrimitiveType.Cylinder, new Color(.24f, .17f, .40f), new Vector3(mid, 2.2f, 0f), new Vector3(5.5f, 2.2f, 5.5f), "Stem", false);
            mk(PrimitiveType.Cylinder, cGold, new Vector3(mid, 2f, 0f), new Vector3(13.2f, 1.7f, 13.2f), "Hall", true);
            mk(PrimitiveType.Cylinder, Color.white, new Vector3(mid, 2.1f, 0), new Vector3(14f, 1.9f, 14f), "HallGlass", false).GetComponent<Renderer>().sharedMaterial = glass;
            mk(PrimitiveType.Cylinder, cHall, new Vector3(mid, 4.5f, 0), new Vector3(22f, 0.6f, 22f), "Saucer", false);
            mk(PrimitiveType.Cylinder, cNeon, new Vector3(mid, 3.85f, 0), new Vector3(21f, .08f, 21f), "SaucerGlow", true);
            mk(PrimitiveType.Cylinder, cCyan, new Vector3(mid, 4.5f, 0), new Vector3(22.5f, 0.12f, 22.5f), "SaucerRim", true);
            mk(PrimitiveType.Sphere, Color.white, new Vector3(mid, 5.1f, 0), new Vector3(13, 7, 13), "Dome", false).GetComponent<Renderer>().sharedMaterial = glass;
            mk(PrimitiveType.Sphere, cGold, new Vector3(mid, 5.7f, 0), new Vector3(6, 3, 6), "DomeLight", true);
            mk(PrimitiveType.Cube, new Color(.24f, .17f, .40f), new Vector3(mid, 10.2f, 0), new Vector3(.25f, 3.2f, .25f), "Mast", false);
            mk(PrimitiveType.Sphere, new Color(1f, .2f, .25f), new Vector3(mid, 11.9f, 0), Vector3.one * .7f, "MastLight", true);
            // вход со стороны дорожки, с козырьком
            float doorX = mid - side * 6.75f;
            Material neonMat = Util.Mat(cCyan, true);
            mk(PrimitiveType.Cube, new Color(1f, .9f, .6f), new Vector3(doorX, 1.95f, 0), new Vector3(.3f, 3.2f, 2.6f), "Door", true);   // просвет двери
            mk(PrimitiveType.Cube, new Color(.12f, .08f, .22f), new Vector3(doorX - side * .02f, 1.95f, 0), new Vector3(.34f, 3.2f, .12f), "DoorSplit", false);
            foreach (float dz in new[] { -1.4f, 1.4f })
                mk(PrimitiveType.Cube, cCyan, new Vector3(doorX - side * .05f, 1.95f, dz), new Vector3(.36f, 3.4f, .14f), "DoorFrame", true).GetComponent<Renderer>().sharedMaterial = neonMat;
            mk(PrimitiveType.Cube, cCyan, new Vector3(doorX - side * .05f, 3.65f, 0), new Vector3(.36f, .14f, 2.9f), "DoorFrameTop", true).GetComponent<Renderer>().sharedMaterial = neonMat;
            mk(PrimitiveType.Cube, cNeon, new Vector3(doorX - side * 1f, 4f, 0), new Vector3(2.4f, .18f, 3.6f), "Canopy", true).transform.localRotation = Quaternion.Euler(0, 0, side * 8f);
            // тротуар перед входом
            const float axisOff = 10.9f;
            float wX = mid - side * axisOff;
            mk(PrimitiveType.Cube, new Color(.20f, .14f, .34f), new Vector3(wX, .06f, 0), new Vector3(5.2f, .12f, 3.6f), "Walkway", false);
            foreach (float dz in new[] { -1.7f, 1.7f })
                mk(PrimitiveType.Cube, cCyan, new Vector3(wX, .13f, dz), new Vector3(5.2f, .06f, .12f), "WalkEdge", true).GetComponent<Renderer>().sharedMaterial = neonMat;
            for (int i = 0; i < 4; i++)   // световой ковёр перед дверью
                mk(PrimitiveType.Cube, cGold, new Vector3(wX + side * (i - 1.5f) * 1.2f, .14f, 0), new Vector3(.5f, .05f, .5f), "WalkLight", true);
            // гирлянда по кольцу тарелки
            for (int i = 0; i < 28; i++)
            {
                float a = i * Mathf.PI * 2f / 28f;
                mk(PrimitiveType.Cube, i % 2 == 0 ? cNeon : cGold, new Vector3(mid + Mathf.Cos(a) * 11.3f, 4.5f, Mathf.Sin(a) * 11.3f), new Vector3(.35f, .35f, .35f), "RimLight", true);
            }
            // вывеска-пицца на столбе: диски корочки, сыра, пепперони и зелени
            float signX = mid - side * 8f, signY = 15.5f;
            // Each sign disc is a cylinder turned 90° about z so its face points across the road.
            // off pushes a layer toward the road, and dy/dz place it on the face.
            System.Func<PrimitiveType, Color, float, float, float, float, float, GameObject> signSeg =
                (t, c, off, dia, th, dy, dz) =>
                {
                    var g = mk(t, c, new Vector3(signX - side * off, signY + dy, dz), new Vector3(dia, th, dia), "PizzaSign", true);
                    g.transform.localRotation = Quaternion.Euler(0, 0, 90);
                    return g;
                };
            mk(PrimitiveType.Cylinder, new Color(.22f, .16f, .36f), new Vector3(signX + side * .3f, 7.3f, 0), new Vector3(.7f, 2.6f, .7f), "SignPole", false);
            signSeg(PrimitiveType.Cylinder, cCyan, 0f, 13f, .12f, 0f, 0f);
            signSeg(PrimitiveType.Cylinder, new Color(.85f, .5f, .15f), .2f, 12f, .45f, 0f, 0f);
            signSeg(PrimitiveType.Cylinder, new Color(1f, .78f, .22f), .5f, 10.4f, .4f, 0f, 0f);
            float[] dx = { 2.6f, 1.2f, -1.5f, -3f, .2f, 3.2f, -.2f, -2.2f, 1.9f }, dy0 = { -1f, 2.8f, 2.4f, -.2f, -2.6f, 1.6f, .5f, -2.8f, -3.6f };
            for (int i = 0; i < dx.Length; i++) signSeg(PrimitiveType.Cylinder, new Color(.92f, .12f, .10f), .75f, 1.7f, .12f, dx[i], dy0[i]);
            float[] kx = { .9f, -2.2f, 2f, -.8f, 3.5f, -3.5f }, ky = { 1.1f, -1.4f, -3.4f, 3.7f, .2f, 2.6f };
            for (int i = 0; i < kx.Length; i++) signSeg(PrimitiveType.Cylinder, new Color(.3f, .75f, .3f), .77f, .6f, .1f, kx[i], ky[i]);
            // объёмная надпись из кубиков по маске 5×7, буквами к дорожке
            var glyphs = new[] {
                new[]{"11110","10001","10001","11110","10000","10000","10000"}, // P
                new[]{"11111","00100","00100","00100","00100","00100","11111"}, // I
                new[]{"11111","00001","00010","00100","01000","10000","11111"}, // Z
                new[]{"11111","00001","00010","00100","01000","10000","11111"}, // Z
                new[]{"01110","10001","10001","11111","10001","10001","10001"}};// A
            Material letterMat = Util.Mat(cNeon, true);
            float cell = .5f, w = 14.5f, by = 5.7f;
            float gx = mid - side * 10.6f;
            mk(PrimitiveType.Cube, new Color(.2f, .14f, .34f), new Vector3(gx + side * .15f, by, 0), new Vector3(.2f, .3f, w + .6f), "LetterBase", false);
            for (int ch = 0; ch < 5; ch++)
                for (int ci = 0; ci < 7; ci++)
                    for (int d = 0; d < 5; d++)
                        if (glyphs[ch][ci][d] == '1')
                        {
                            // Each letter takes 3 m along z with 0.5 m cells. Example: letter 1,
                            // column 2 gives oz = -7.25 + 3 + 1 + 0.25 = -3.0. The -side factor
                            // mirrors the order so the word reads correctly from the road on
                            // either side.
                            float oz = -w * .5f + ch * 3f + d * cell + 0.25f;
                            var g = mk(PrimitiveType.Cube, Color.white, new Vector3(gx, by + 3.5f - ci * cell, -side * oz), new Vector3(.18f, cell * .92f, cell * .92f), "Letter", true);
                            g.GetComponent<Renderer>().sharedMaterial = letterMat;
                        }
        }
        // тёплый точечный свет у корпуса, чтобы пиццерия читалась издалека
        var lgo = new GameObject("PizzeriaLight");
        var lamp = lgo.AddComponent<Light>();
        lamp.type = LightType.Point;
        lamp.color = new Color(1f, .65f, .3f);
        lamp.intensity = 3.5f;
        lamp.range = 40f;
        lgo.transform.SetParent(root, false);
        lgo.transform.localPosition = new Vector3(mid - side * 12f, 4f, 0);
        var glgo = new GameObject("PizzeriaGlow");                          // неоновый ореол
        var glow = glgo.AddComponent<Light>();
        glow.type = LightType.Point;
        glow.color = cNeon;
        glow.intensity = 2.5f;
        glow.range = 30f;
        glgo.transform.SetParent(root, false);
        glgo.transform.localPosition = new Vector3(mid - side * 8f, 2.5f, 0);

        // The label anchor sits higher above a loaded model (26) than above the primitive build
        // (23). DrawPizzeriaLabels draws a tag for each stored anchor.
        Vector3 sp = new Vector3(mid - side * 8f, mdl != null ? 26f : 23f, z);
        pizzeriaSigns.Add(sp);
    }

    public void CoinPicked()
    {
        Coins++;
        Tips += 10;
        coinFlash = 0.25f;
    }

    /// <summary>
    /// The strip is 11 m wide and 2 × zoneHalf long, with bars every 6 m from 2 m inside its near
    /// end and a gate and pylons at the near edge. Example: zoneHalf 20 gives 7 bars at -18…18. It
    /// starts at segEndZ - zoneBefore, and UpdateRide re-places it every frame.
    /// </summary>
    void BuildZone()
    {
        var o = seg.order;
        zoneGo = new GameObject("DeliveryZone").transform;
        Color c = new Color(.15f, .85f, 1f);

        var strip = Util.Prim(PrimitiveType.Cube, new Color(.08f, .5f, .7f), Vector3.zero, new Vector3(11, 0.03f, o.zoneHalf * 2), "Strip", true);
        strip.transform.SetParent(zoneGo, false);
        strip.transform.localPosition = new Vector3(0, 0.12f, 0);
        for (float ox = -o.zoneHalf + 2; ox < o.zoneHalf; ox += 6)
        {
            var bar = Util.Prim(PrimitiveType.Cube, c, Vector3.zero, new Vector3(11, 0.04f, 0.4f), "Bar", true);
            bar.transform.SetParent(zoneGo, false);
            bar.transform.localPosition = new Vector3(0, 0.14f, ox);
        }
        foreach (float px in new float[] { -5.8f, 5.8f })
        {
            var pylon = Util.Prim(PrimitiveType.Cube, c, Vector3.zero, new Vector3(.4f, 6, .4f), "Pylon", true);
            pylon.transform.SetParent(zoneGo, false);
            pylon.transform.localPosition = new Vector3(px, 3, -o.zoneHalf);
        }
        var gate = Util.Prim(PrimitiveType.Cube, c, Vector3.zero, new Vector3(12.0f, 0.4f, 0.4f), "Gate", true);
        gate.transform.SetParent(zoneGo, false);
        gate.transform.localPosition = new Vector3(0, 6, -o.zoneHalf);

        Course.Place(zoneGo, new Vector3(0, 0, segEndZ - o.zoneBefore), Quaternion.identity);
    }

    // HUD
    void DrawHud()
    {
        float W = Util.UI();
        string who, place, clock;
        float prog;
        if (seg.order != null)
        {
            who = seg.order.name; place = seg.order.place;
            // Distance to the target, turned into an mm:ss countdown at the current speed (floor
            // 3). From the zone on, the clock shows a status word instead.
            float rem = target != null ? target.Pos.z - Bike.Z : 0;
            prog = 1f - Mathf.Clamp01(rem / seg.dist);
            int sec = Mathf.Max(0, Mathf.RoundToInt(rem / Mathf.Max(3, Bike.Speed)));
            if (phase == Phase.Approach)
                clock = (sec / 60).ToString("00") + ":" + (sec % 60).ToString("00");
            else
                clock = phase == Phase.Zone ? "БРОСАЙ!" : "Готово";
            // с зоны броска полоса заказа заполнена
            if (phase != Phase.Approach) prog = 1f;
        }
        else
        {
            who = "Дядя"; place = "MOON SLICE";
            float rem = Mathf.Max(0f, segEndZ - Bike.Z);
            prog = 1f - Mathf.Clamp01(rem / seg.dist);
            // On plain ride segments the countdown runs to segEndZ, the approach to the pizzeria.
            int s = Mathf.RoundToInt(rem / Mathf.Max(3f, Bike.Speed));
            clock = (s / 60).ToString("00") + ":" + (s % 60).ToString("00");
        }
        HudUi.OrderCard(HudUi.MarginX, HudUi.MarginTop, who, place, clock, prog, FaceColor(who));
        if (seg.order != null) HudUi.PizzaCounter(HudUi.MarginX, 196, PizzaLeft, 3);
        HudUi.Progress(W, RouteProgress(), markPos, markState);
        HudUi.Score(W - HudUi.MarginX - 73 - 14, Tips, Combo, coinFlash);
        if (HudUi.PauseButton(new Rect(W - HudUi.MarginX - 73, HudUi.MarginTop, 73, 58))) Paused = true;
        HudUi.Keys(HudUi.MarginX, 518);
        HudUi.Speedo(W, Bike.Speed, 26f);
        HudUi.Heat(W, Bike.Heat, Bike.Overheated);

        // The aiming overlay and hint hide while a pizza is in flight, and the comm and system
        // panels move lower to make room.
        bool aiming = AimActive && Pizzas.Count == 0;
        if (aiming)
        {
            Util.Box(new Rect(0, 0, W, 720), new Color(.6f, .4f, .9f, .06f));
            HudUi.ZoneBanner(W, 96, "ЗОНА БРОСКА", ZoneSecondsLeft());
            HudUi.Text(new Rect(0, 268, W, 30), "Мышка: прицел.  ЛКМ: чем дольше держишь, тем сильнее бросок.  Q или ПКМ: бросок назад", 18, HudUi.Cream, TextAnchor.UpperCenter);
        }

        // прицельное кольцо на цели
        if (target != null && !target.Resolved && phase == Phase.Zone && Cam != null)
        {
            float unit = Screen.height / 720f;
            Vector3 c = Course.ToWorld(target.Pos);
            Vector3 sp = Cam.WorldToScreenPoint(c);
            if (sp.z > 1f)
            {
                Vector3 spr = Cam.WorldToScreenPoint(c + Cam.transform.right * 2.1f);
                // Reticle radius is the on-screen width of 2.1 m at the target, converted to
                // 720-high units and clamped to 28–170. sp.z > 1 skips targets behind or too near
                // the camera.
                float rr = Mathf.Clamp(Mathf.Abs(spr.x - sp.x) / unit * 1.1f, 28f, 170f);
                HudUi.Reticle(new Vector2(sp.x / unit, (Screen.height - sp.y) / unit), rr);
            }
        }

        // реплика клиента важнее рации
        var line = toastCur != null ? toastCur : radioCur;
        if (line != null)
        {
            float fage = toastCur != null ? toastAge : radioAge;
            float fleft = toastCur != null ? toastT : radioTimer;
            DrawComm(W, line, fage, fleft, aiming ? 300f : 104f);
        }
        if (sayTimer > 0f) DrawSystem(W, aiming ? 400f : 290f);

        if (Paused) DrawPause(W);
    }

    /// <summary>
    /// Drawn over the HUD. Continue clears pause; the menu button restores time scale before
    /// loading.
    /// </summary>
    void DrawPause(float W)
    {
        Util.Box(new Rect(0, 0, W, 720), new Color(.05f, .02f, .12f, .7f));
        HudUi.Text(new Rect(0, 90, W, 70), "ПАУЗА", 60, HudUi.Cream, TextAnchor.MiddleCenter);
        // рамка под панелью настроек
        HudUi.Holo(new Rect(W / 2f - 320f, 190f, 640f, 240f), new Color(.4f, .95f, 1f), 1f, Time.unscaledTime, 0.55f);
        Settings.DrawPanel(W, 215);
        if (HudUi.ImgButton(new Rect(W / 2f - 160, 458, 320, 57.32174f),
            "btn_con_def", "btn_con_mouseenter", "btn_con_press", "Продолжить")) Paused = false;
        if (HudUi.ImgButton(new Rect(W / 2f - 140, 536, 280, 59.0396652f),
            "btn_menu_def", "btn_menu_mouseenter", "btn_menu_press", "В меню"))
        {
            Time.timeScale = 1;
            SceneManager.LoadScene("MainMenu");
        }
    }

    /// <summary>Подписи над пиццериями, что видны впереди.</summary>
    void DrawPizzeriaLabels()
    {
        Util.UI();
        float unit = Screen.height / 720f;
        foreach (var s in pizzeriaSigns)
        {
            Vector3 sp = Cam.WorldToScreenPoint(Course.ToWorld(s));
            // Signs behind the camera, more than 220 m ahead or more than 40 m behind the bike get
            // no label.
            if (sp.z < 0) continue;
            float dz = s.z - Bike.Z;
            if (dz > 220f || dz < -40f) continue;
            float x = sp.x / unit, y = (Screen.height - sp.y) / unit;
            Color c = new Color(1f, .7f, .3f);
            Rect r = new Rect(x - 90, y - 14, 180, 28);
            HudUi.Holo(r, c, 0.9f, Time.unscaledTime, 0.5f);
            HudUi.Text(r, "MOON SLICE", 18, new Color(1f, .92f, .8f, 0.95f), TextAnchor.MiddleCenter);
        }
    }

    void DrawEnd()
    {
        float W = Util.UI();
        if (menuBg != null) GUI.DrawTexture(new Rect(0, 0, W, 720), menuBg, ScaleMode.ScaleAndCrop);
        Util.Box(new Rect(0, 0, W, 720), new Color(.05f, .02f, .12f, .7f));
        // Accuracy is 0 with no throws. Example: 5 of 8 is 62.5, shown as 62 because
        // Mathf.RoundToInt rounds halves to even; 125 s of play shows as 2:05.
        float acc = throws > 0 ? 100f * hits / throws : 0;
        int seconds = Mathf.RoundToInt(playTime);
        Util.Label(new Rect(0, 110, W, 60), "ИТОГИ", Util.Style(44, TextAnchor.UpperCenter));
        Util.Label(new Rect(0, 240, W, 300),
            "Чаевые: " + Tips + "\nМонеты: " + Coins + "\nДоставлено: " + okDeliveries + " из " + deliveries +
            "\nТочность бросков: " + Mathf.RoundToInt(acc) + "%  (" + hits + " из " + throws + ")" +
            "\nВремя в пути: " + (seconds / 60) + ":" + (seconds % 60).ToString("00"),
            Util.Style(30, TextAnchor.UpperCenter));
        Util.Label(new Rect(0, 600, W, 40), "R: заново     Esc: главное меню", Util.Style(22, TextAnchor.UpperCenter));
    }

    static Texture2D vig;
    /// <summary>
    /// The 96×96 texture is built once and stretched over the screen. Alpha is 0 within 0.55 of the
    /// centre and reaches 0.5 at 1.35; the middle of an edge (r ≈ 0.99) gets about 0.29.
    /// </summary>
    void DrawVignette()
    {
        if (vig == null)
        {
            vig = new Texture2D(96, 96, TextureFormat.RGBA32, false);
            vig.wrapMode = TextureWrapMode.Clamp;
            for (int y = 0; y < 96; y++)
            {
                for (int x = 0; x < 96; x++)
                {
                    float dx = (x + 0.5f) / 96f * 2f - 1f, dy = (y + 0.5f) / 96f * 2f - 1f;
                    float r = Mathf.Sqrt(dx * dx + dy * dy);
                    // затемнение только к краям экрана
                    float a = Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(0.55f, 1.35f, r)) * 0.5f;
                    vig.SetPixel(x, y, new Color(0.06f, 0.02f, 0.14f, a));
                }
            }
            vig.Apply();
        }
        GUI.DrawTexture(new Rect(0, 0, Util.UI(), 720), vig, ScaleMode.StretchToFill, true);
    }

    static Texture2D fxAtlas;
    static bool fxMissing;

    // символы для прогрева шрифтового атласа: второй проход — курсивом
    const string glyphChars = "АБВГДЕЁЖЗИЙКЛМНОПРСТУФХЦЧШЩЪЫЬЭЮЯабвгдеёжзийклмнопрстуфхцчшщъыьэюя" +
        "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789 .,:;!?-+()%/«»\"'…×№";
    /// <summary>
    /// 19 sizes, each drawn upright and then italic: 38 steps at 4 per Repaint, so 10 repaints.
    /// </summary>
    static readonly int[] glyphSizes = { 13, 14, 16, 18, 19, 20, 22, 24, 26, 28, 30, 32, 36, 40, 44, 48, 54, 60, 64 };
    int glyphIdx;
    /// <summary>
    /// Draws the full character set at nearly zero alpha so each size's glyphs enter the font atlas
    /// early; it works only on Repaint events.
    /// </summary>
    void WarmGlyphs()
    {
        if (glyphIdx >= glyphSizes.Length * 2 || Event.current.type != EventType.Repaint) return;
        // не больше четырёх размеров за кадр
        int budget = 4;
        while (budget-- > 0 && glyphIdx < glyphSizes.Length * 2)
        {
            var st = Util.Style(glyphSizes[glyphIdx % glyphSizes.Length], TextAnchor.UpperLeft);
            if (glyphIdx >= glyphSizes.Length)
                st.fontStyle = Util.HasFont ? FontStyle.Italic : FontStyle.BoldAndItalic;
            var col = Color.white;
            col.a = 0.01f;   // почти невидимо, но глифы попадают в атлас
            st.normal.textColor = col;
            GUI.Label(new Rect(0, 0, Util.UI(), 80), glyphChars, st);
            glyphIdx++;
        }
    }

    /// <summary>
    /// Draw order: glyph warm-up, the screen for the current state, the brightness slider, then the
    /// loading cover on top.
    /// </summary>
    void OnGUI()
    {
        WarmGlyphs();
        switch (State)
        {
            case GState.Menu:
                DrawMenu();
                break;
            case GState.Dialog:
                DrawDialog();
                break;
            case GState.Playing:
                DrawVignette();
                DrawPizzeriaLabels();
                if (Intro) DrawIntro();
                else DrawHud();
                break;
            case GState.End:
                DrawEnd();
                break;
        }
        Settings.DrawBrightness(Util.UI());   // ползунок яркости — поверх всего
        // завеса скрывает первую сборку и прогрев графики от игрока
        float cover = coverUntil - Time.realtimeSinceStartup;
        if (cover > 0f && Event.current.type == EventType.Repaint)
        {
            // The cover stays fully opaque until its last 0.35 s, then fades out.
            float a = Mathf.Clamp01(cover / 0.35f);
            Util.Box(new Rect(0, 0, Util.UI(), 720), new Color(.02f, .01f, .06f, a));
            HudUi.Text(new Rect(0, 330, Util.UI(), 60), "Загрузка...", 40, new Color(1, 1, 1, a), TextAnchor.MiddleCenter);
        }
    }
}
