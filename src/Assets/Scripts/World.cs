/*
 * Generates a procedural lunar roadside scene once in Start, then re-places it every frame in
 * LateUpdate around the camera and the bike. Roadside props are recorded through Reg with a
 * lateral position, a height and a distance on a 640-unit loop. Each frame they are wrapped into a
 * window that starts 90 units behind the bike and mapped onto the track with Course.ToWorld and
 * Course.Rot. The ground, sky and far layers are centred on the camera; the sky and far layers
 * also turn by a fraction of the course yaw. LateUpdate animates the ships, motes, shooting star
 * and speed streaks, and it relies on fields that only Start assigns.
 */
using System.Collections.Generic;
using UnityEngine;

public class World : MonoBehaviour
{
    /// <summary>
    /// One registered prop: offset is its distance along the loop, bx and by are its lateral
    /// position and height, and rot is its starting rotation, which is composed with the course
    /// rotation each frame.
    /// </summary>
    class Item { public Transform t; public float offset, bx, by; public Quaternion rot; }
    /// <summary>
    /// Filled by Reg. LateUpdate repositions every entry, and house placement in Start scans it for
    /// occupied footprints, so houses have to be placed after all other props are registered.
    /// </summary>
    readonly List<Item> items = new List<Item>();
    /// <summary>
    /// Receives transforms through Follow; in this file only the ground is added.
    /// </summary>
    readonly List<Transform> followers = new List<Transform>();
    /// <summary>
    /// The window starts Behind + 10 units behind the bike and is LoopLength long. For bikeZ 1000,
    /// props occupy distances 910 up to 1550, and each repeats every 640 units.
    /// </summary>
    const float Behind = 80f, LoopLength = 640f;
    Transform ground, sky;
    /// <summary>
    /// Streak and mote transforms, with parallel arrays holding each one's lateral position, height
    /// and course distance.
    /// </summary>
    Transform[] streaks, motes;
    float[] sx, sy, sz, mx, my, mz;
    /// <summary>
    /// shootNext counts down the seconds to the next shooting star, shootT times the current
    /// flight, and shootDir is its sky-local direction.
    /// </summary>
    Transform shoot; float shootNext, shootT; Vector3 shootDir;
    Material ringMat;
    /// <summary>
    /// The Win lambda stores the window it just built here, so the caller can register it with its
    /// building's loop offset.
    /// </summary>
    GameObject winPending;
    /// <summary>
    /// LateUpdate shifts this material's texture offset as the ground quad follows the camera.
    /// </summary>
    Material groundMat;
    /// <summary>
    /// World units per ground texture repeat, used for both the UVs and the per-frame offset.
    /// </summary>
    const float GroundTile = 150f;
    Texture2D earthTex;
    Transform earth;
    Transform far;
    readonly List<Flyer> flyers = new List<Flyer>();

    /// <summary>
    /// Folds the object's current z into its loop offset, so a window created at local z 3 on a
    /// building at offset 200 sits at distance 203. The current x and y become the lateral position
    /// and height.
    /// </summary>
    void Reg(GameObject g, float offset)
    {
        var p = g.transform.position;
        items.Add(new Item { t = g.transform, offset = offset + p.z, bx = p.x, by = p.y, rot = g.transform.rotation });
    }
    Transform Follow(GameObject g) { followers.Add(g.transform); return g.transform; }

    /// <summary>
    /// Cycles through four colours by index modulo 4, so 5 gives the second colour.
    /// </summary>
    static Color Neon(int i)
    {
        Color[] c = { new Color(0.3f, 0.95f, 1f), new Color(1f, 0.2f, 0.7f), new Color(1f, 0.85f, 0.2f), new Color(0.6f, 0.4f, 1f) };
        return c[i % c.Length];
    }
    static float RandomSign() { return Random.value < 0.5f ? 1f : -1f; }

    /// <summary>
    /// Builds a 4200-unit-wide quad centred at the origin, slightly below y 0. Its UVs are the
    /// vertex positions divided by GroundTile, so the texture repeats 28 times across it.
    /// LateUpdate slides the quad under the camera and shifts the texture offset by the same
    /// amount, which keeps the pattern fixed in world space.
    /// </summary>
    void BuildGround()
    {
        var g = new GameObject("Ground");
        g.transform.position = new Vector3(0, -0.02f, 0);
        var mesh = new Mesh();
        mesh.vertices = new Vector3[] { new Vector3(-2100, 0, -2100), new Vector3(-2100, 0, 2100), new Vector3(2100, 0, 2100), new Vector3(2100, 0, -2100) };
        mesh.uv = new Vector2[] { new Vector2(-2100, -2100) / GroundTile, new Vector2(-2100, 2100) / GroundTile, new Vector2(2100, 2100) / GroundTile, new Vector2(2100, -2100) / GroundTile };
        // The vertices run clockwise seen from above, which Unity treats as front-facing, so the
        // quad faces up.
        mesh.triangles = new int[] { 0, 1, 2, 0, 2, 3 };
        mesh.normals = new Vector3[] { Vector3.up, Vector3.up, Vector3.up, Vector3.up };
        mesh.RecalculateBounds();
        g.AddComponent<MeshFilter>().sharedMesh = mesh;
        var mr = g.AddComponent<MeshRenderer>();
        groundMat = Util.Mat(new Color(0.47f, 0.39f, 0.61f), false);
        // If the texture is absent, the material keeps its plain tinted colour.
        var tex = Resources.Load<Texture2D>("Textures/moon_ground");
        if (tex != null)
        {
            tex.wrapMode = TextureWrapMode.Repeat; tex.anisoLevel = 8;
            groundMat.color = Color.white; groundMat.mainTexture = tex;
            // The texture is also set under _BaseMap and the colour under _BaseColor when the
            // shader has those properties, so the tint is white with either shader property
            // layout.
            if (groundMat.HasProperty("_BaseMap")) groundMat.SetTexture("_BaseMap", tex);
            if (groundMat.HasProperty("_BaseColor")) groundMat.SetColor("_BaseColor", Color.white);
        }
        // Gloss and specular are switched off under whichever property names the shader exposes.
        if (groundMat.HasProperty("_Smoothness")) groundMat.SetFloat("_Smoothness", 0);
        if (groundMat.HasProperty("_Glossiness")) groundMat.SetFloat("_Glossiness", 0);
        if (groundMat.HasProperty("_SpecularHighlights")) groundMat.SetFloat("_SpecularHighlights", 0);
        groundMat.EnableKeyword("_SPECULARHIGHLIGHTS_OFF");
        mr.sharedMaterial = groundMat;
        ground = Follow(g);
    }

    /// <summary>
    /// Builds a crater from five concentric rings of 28 vertices. The radii shrink from 1.35 to
    /// 0.66 and the heights go 0, 0.72, 1, 0.35, 0, which forms a raised rim around a pit. The mesh
    /// has 141 vertices, and a given seed always yields the same shape.
    /// </summary>
    static Mesh CraterMesh(int seed)
    {
        float[] rad = { 1.35f, 1.12f, 0.98f, 0.82f, 0.66f };
        float[] ht = { 0f, 0.72f, 1f, 0.35f, 0f };
        var rand = new System.Random(seed);
        float[] noise = new float[28];
        // Each angle gets one random value in [0.75, 1.25], shared by every ring, so a high spot
        // lines up across the whole rim.
        for (int k = 0; k < 28; k++) noise[k] = 0.75f + 0.5f * (float)rand.NextDouble();
        var v = new List<Vector3>(); var tri = new List<int>();
        for (int i = 0; i < rad.Length; i++) for (int s = 0; s < 28; s++)
            {
                float a = s * Mathf.PI * 2 / 28;
                // The outermost and innermost rings stay flat. The three middle rings scale their
                // height by noise remapped to [0.875, 1.125].
                float n = (i == 0 || i == rad.Length - 1) ? 1 : noise[s] * 0.5f + 0.5f;
                v.Add(new Vector3(Mathf.Sin(a) * rad[i], ht[i] * n, Mathf.Cos(a) * rad[i]));
            }
        for (int i = 0; i < rad.Length - 1; i++) for (int s = 0; s < 28; s++)
            {
                // (s + 1) % 28 joins the last segment back to the first, which closes each ring.
                int a = i * 28 + s, b = i * 28 + (s + 1) % 28, c = (i + 1) * 28 + s, d = (i + 1) * 28 + (s + 1) % 28;
                // Two triangles join each segment of ring i to the matching segment of ring i + 1.
                tri.Add(a); tri.Add(c); tri.Add(d); tri.Add(a); tri.Add(d); tri.Add(b);
            }
        // A centre vertex at the origin is fanned to the innermost ring, which sits at height 0
        // and radius 0.66, and this closes the floor.
        int center = v.Count; v.Add(Vector3.zero);
        int topRing = (rad.Length - 1) * 28;
        for (int s = 0; s < 28; s++) { tri.Add(center); tri.Add(topRing + (s + 1) % 28); tri.Add(topRing + s); }
        var m = new Mesh { vertices = v.ToArray(), triangles = tri.ToArray() };
        m.RecalculateNormals(); m.RecalculateBounds();
        return m;
    }

    /// <summary>
    /// Adds a sphere flattened to depth halfZ * 2 on the earth root, oriented along nrm. Its centre
    /// sits at 400 + poke - halfZ, so its outer face lies poke units above the 400-radius ocean.
    /// With halfZ 25 and poke 1.5, the centre is at 376.5 and the face at 401.5. A random roll
    /// about the normal varies the patch shapes.
    /// </summary>
    static void AddEarthPatch(Transform root, Vector3 nrm, float size, float aspect, float halfZ, float poke, Material m)
    {
        var q = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        Object.Destroy(q.GetComponent<Collider>());
        q.GetComponent<Renderer>().sharedMaterial = m;
        q.GetComponent<Renderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        q.transform.SetParent(root, false);
        // LookRotation needs an up vector that is not parallel to forward, so near the poles
        // Vector3.right is used instead.
        Vector3 up = Mathf.Abs(nrm.y) > 0.95f ? Vector3.right : Vector3.up;
        q.transform.localRotation = Quaternion.LookRotation(nrm, up) * Quaternion.Euler(0, 0, Random.Range(0f, 180f));
        q.transform.localPosition = nrm * (400f + poke - halfZ);
        q.transform.localScale = new Vector3(size, size * aspect, halfZ * 2f);
    }

    static float Pn(float x, float y) { return Mathf.PerlinNoise(x + 31.4f, y + 17.7f); }
    /// <summary>
    /// Sums oct octaves of Perlin noise, doubling the frequency and halving the amplitude each
    /// time, and divides by the total amplitude so the result stays in Perlin's range. Each octave
    /// blends the sample at x with the one at x - f by u. At u = 1 the blend reads the same value
    /// as at u = 0, so the texture has no seam at the longitude wrap.
    /// </summary>
    static float Fbm(float u, float v, float ox, float oy, int oct)
    {
        float s = 0, amp = 0.5f, f = 2f, sum = 0;
        for (int o = 0; o < oct; o++)
        {
            float x = u * f + ox, y = v * f * 0.5f + oy;
            float a = Pn(x, y), b = Pn(x - f, y), n = a * (1 - u) + b * u; // wrap longitude -> seamless
            s += n * amp; sum += amp; amp *= 0.5f; f *= 2f;
        }
        return s / sum;
    }

    /// <summary>
    /// Paints a 512 x 256 equirectangular earth texture from the noise above: oceans and land split
    /// at elevation 0.5, noisy polar caps and a cloud layer on top.
    /// </summary>
    static Texture2D MakeEarth()
    {
        const int W = 512, H = 256;
        var px = new Color32[W * H];
        for (int y = 0; y < H; y++)
        {
            // lat is 0 at the equator row and 1 at either pole.
            float v = (y + 0.5f) / H, lat = Mathf.Abs(v - 0.5f) * 2f;
            for (int x = 0; x < W; x++)
            {
                float u = (x + 0.5f) / W;
                float h = Fbm(u, v, 3.1f, 7.7f, 5);
                Color c;
                if (h > 0.5f)
                {
                    float desert = Fbm(u, v, 40f, 12f, 3);
                    c = Color.Lerp(new Color(0.20f, 0.50f, 0.20f), new Color(0.62f, 0.50f, 0.30f), Mathf.SmoothStep(0.35f, 0.7f, desert));
                    // Land shades from green to sand by a second noise field, then to grey rock as
                    // elevation approaches 0.78.
                    c = Color.Lerp(c, new Color(0.42f, 0.40f, 0.36f), Mathf.SmoothStep(0.62f, 0.78f, h));
                }
                else c = Color.Lerp(new Color(0.04f, 0.15f, 0.48f), new Color(0.12f, 0.45f, 0.78f), Mathf.SmoothStep(0.36f, 0.5f, h));
                // The cap edge is jittered by up to ±0.1 in latitude, so the ice line is ragged.
                float pole = Mathf.SmoothStep(0.82f, 0.92f, lat + (Fbm(u, v, 55f, 3f, 3) - 0.5f) * 0.2f);
                c = Color.Lerp(c, new Color(0.95f, 0.97f, 1f), pole);
                // cloud layer
                float cl = Fbm(u, v, 21f, 66f, 5);
                // Cloud cover is capped at 0.8, so the surface still shows through the thickest
                // cloud.
                float cloud = Mathf.SmoothStep(0.52f, 0.72f, cl) * 0.8f;
                c = Color.Lerp(c, Color.white, cloud);
                px[y * W + x] = c;
            }
        }
        var tex = new Texture2D(W, H, TextureFormat.RGBA32, true);
        tex.wrapMode = TextureWrapMode.Repeat;
        tex.SetPixels32(px);
        tex.Apply();
        return tex;
    }

    /// <summary>
    /// Builds an open cylinder wall of radius r from y0 to y1 in 72 segments: 146 vertices and 432
    /// indices. The last column repeats angle 2π, so no modulo is needed. The triangles are wound
    /// so the faces point toward the axis, and the wall is seen from inside.
    /// </summary>
    static Mesh RingMesh(float r, float y0, float y1)
    {
        var v = new Vector3[(72 + 1) * 2];
        var tri = new int[72 * 6];
        for (int i = 0; i <= 72; i++)
        {
            float a = i * Mathf.PI * 2 / 72;
            v[i * 2] = new Vector3(Mathf.Sin(a) * r, y0, Mathf.Cos(a) * r);
            v[i * 2 + 1] = new Vector3(Mathf.Sin(a) * r, y1, Mathf.Cos(a) * r);
        }
        for (int i = 0; i < 72; i++)
        {
            int a = i * 2, b = a + 1, c = a + 2, d = a + 3, k = i * 6;
            tri[k] = a; tri[k + 1] = b; tri[k + 2] = d; tri[k + 3] = a; tri[k + 4] = d; tri[k + 5] = c;
        }
        var m = new Mesh { vertices = v, triangles = tri }; m.RecalculateBounds(); return m;
    }

    /// <summary>
    /// Orbit state for a far ship: radius r, base height y, angle theta, linear speed, direction ±1
    /// and bob phase.
    /// </summary>
    class Flyer { public Transform t; public float r, y, theta, speed, dir, phase; }

    /// <summary>
    /// Fills the camera-centred far layer. A fixed seed of 7 puts 260 buildings in a ring 850–1750
    /// units out, merged into one town mesh and one lights mesh. Then 14 ships are assembled from
    /// primitives, and LateUpdate flies them along circles.
    /// </summary>
    void BuildFar()
    {
        far = new GameObject("FarLayer").transform;
        var cube = Resources.GetBuiltinResource<Mesh>("Cube.fbx");
        var sphere = Resources.GetBuiltinResource<Mesh>("Sphere.fbx");
        var cyl = Resources.GetBuiltinResource<Mesh>("Cylinder.fbx");
        var townList = new List<CombineInstance>(); var lightList = new List<CombineInstance>();
        var rnd = new System.Random(7);
        System.Func<float, float, float> RF = (lo, hi) => lo + (float)rnd.NextDouble() * (hi - lo);
        for (int i = 0; i < 260; i++)
        {
            float a = RF(0f, Mathf.PI * 2);
            float r = RF(850f, 1750f);
            // Every 7th building is tall and narrow. Every 3rd is a cylinder; its y scale is h *
            // 0.5 because the built-in cylinder is 2 units tall. The base of each building sits 2
            // units below ground.
            bool tall = (i % 7 == 0);
            float w = tall ? RF(10f, 22f) : RF(25f, 70f), h = tall ? RF(90f, 260f) : RF(12f, 70f);
            Vector3 p = new Vector3(Mathf.Sin(a) * r, h * 0.5f - 2f, Mathf.Cos(a) * r);
            Quaternion q = Quaternion.Euler(0, a * Mathf.Rad2Deg, 0);
            bool dome = (i % 3 == 0);
            townList.Add(new CombineInstance { mesh = dome ? cyl : cube, transform = Matrix4x4.TRS(p, q, dome ? new Vector3(w, h * 0.5f, w) : new Vector3(w, h, w * RF(0.6f, 1.2f))) });
            // Only indices divisible by 6 get a sphere cap on top, and those are always cylinders
            // as well.
            if (dome && i % 6 == 0)
                townList.Add(new CombineInstance { mesh = sphere, transform = Matrix4x4.TRS(p + Vector3.up * (h * 0.5f), q, new Vector3(w * 1.1f, w * 0.7f, w * 1.1f)) });
            if (i % 2 == 0)
            {
                // The unit vector pointing back toward the centre. The light strip is pushed that
                // way by just over half the width, at a random height on the building.
                Vector3 rad = -new Vector3(Mathf.Sin(a), 0, Mathf.Cos(a));
                lightList.Add(new CombineInstance { mesh = cube, transform = Matrix4x4.TRS(p + rad * (w * 0.52f) + Vector3.up * RF(-h * 0.35f, h * 0.4f), q, new Vector3(w * 0.5f, 3f, 1f)) });
            }
        }
        AddCombined("FarTown", townList, Util.Mat(new Color(0.24f, 0.15f, 0.44f), true));
        AddCombined("FarLights", lightList, Util.Mat(new Color(1f, 0.8f, 0.45f), true));
        // few cruising ships
        var hull = Util.Mat(new Color(0.55f, 0.52f, 0.75f), true);
        var wing = Util.Mat(new Color(0.35f, 0.3f, 0.6f), true);
        var bmat = Util.Mat(new Color(1f, 0.6f, 0.25f), true);
        var beam = Util.Fade(new Color(1f, 0.65f, 0.35f, 0.45f));
        for (int i = 0; i < 14; i++)
        {
            var sg = new GameObject("FlyShip"); var s = sg.transform; s.SetParent(far, false);
            // Every third ship is drawn 2.2 times larger.
            float size = (i % 3 == 0) ? 2.2f : 1f;
            Part(s, PrimitiveType.Sphere, hull, new Vector3(0, 0, 0), new Vector3(5, 2.4f, 16) * size);
            Part(s, PrimitiveType.Cube, wing, new Vector3(0, -0.2f, -1f * size), new Vector3(16, 0.4f, 4) * size);
            Part(s, PrimitiveType.Cube, wing, new Vector3(0, 1.8f * size, -5 * size), new Vector3(0.5f, 3, 3) * size);
            Part(s, PrimitiveType.Sphere, bmat, new Vector3(0, 0, -8 * size), new Vector3(2.2f, 2.2f, 2.2f) * size);
            // The beam is 80 * size long and centred 40 * size behind the engine, so it trails
            // from the engine back to -88 * size.
            Part(s, PrimitiveType.Cube, beam, new Vector3(0, 0, -8 * size - 40f * size), new Vector3(1.2f, 1.2f, 80f) * size);
            flyers.Add(new Flyer { t = s, r = RF(380f, 900f), y = RF(70f, 330f), theta = RF(0f, Mathf.PI * 2), speed = RF(30f, 70f), dir = rnd.NextDouble() < 0.5 ? -1f : 1f, phase = RF(0f, 6f) });
        }
    }
    /// <summary>
    /// Builds one unshadowed, collider-free primitive and places it in the parent's local space.
    /// </summary>
    static void Part(Transform parent, PrimitiveType t, Material m, Vector3 lp, Vector3 sc)
    {
        var g = GameObject.CreatePrimitive(t); Object.Destroy(g.GetComponent<Collider>());
        g.GetComponent<Renderer>().sharedMaterial = m; g.GetComponent<Renderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        g.transform.SetParent(parent, false); g.transform.localPosition = lp; g.transform.localScale = sc;
    }
    void AddCombined(string name, List<CombineInstance> list, Material m)
    {
        // 32-bit indices let the merged mesh exceed 65,535 vertices. Submeshes are merged, and
        // each instance's matrix is applied.
        var mesh = new Mesh { indexFormat = UnityEngine.Rendering.IndexFormat.UInt32 };
        mesh.CombineMeshes(list.ToArray(), true, true);
        var go = new GameObject(name); go.transform.SetParent(far, false);
        go.AddComponent<MeshFilter>().sharedMesh = mesh;
        var r = go.AddComponent<MeshRenderer>(); r.sharedMaterial = m; r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
    }

    /// <summary>
    /// Build order: ground and road, roadside props, craters, rocks, city, pods, then houses.
    /// Houses come after the other props because they avoid the footprints recorded in items. The
    /// sky, earth, effects, far layer and streaks follow.
    /// </summary>
    void Start()
    {
        BuildGround();
        gameObject.AddComponent<RoadTiles>();
        // 21 lamp-post pairs at x = ±12, spaced 30 units, at offsets 0 to 600 within the 640 loop.
        for (int i = 0; i < 21; i++) for (float side = -12f; side <= 12f; side += 24f)
            {
                float o = i * 30f;
                // The 9-tall pole is centred at 4.5 so its base is at ground level; the lamp sits
                // just above its top.
                Reg(Util.Prim(PrimitiveType.Cube, new Color(0.22f, 0.2f, 0.34f), new Vector3(side, 4.5f, 0), new Vector3(0.3f, 9f, 0.3f), "Pole", false), o);
                Reg(Util.Prim(PrimitiveType.Cube, Neon(i), new Vector3(side, 9.2f, 0), new Vector3(0.8f, 0.5f, 1.4f), "Lamp", true), o);
            }
        // craters
        var cm = Util.Mat(new Color(0.55f, 0.46f, 0.72f), false);
        var bm = Util.Mat(new Color(0.24f, 0.19f, 0.36f), false);
        var craterMeshes = new Mesh[3];
        for (int v = 0; v < 3; v++) craterMeshes[v] = CraterMesh(100 + v * 17);
        for (int i = 0; i < 230; i++)
        {
            // Indices divisible by 12 are large craters (20 of them) and other multiples of 3 are
            // medium (57). The remaining 153 are small.
            int kind = (i % 12 == 0) ? 2 : (i % 3 == 0) ? 1 : 0;
            float d = kind == 2 ? Random.Range(50f, 110f) : kind == 1 ? Random.Range(16f, 34f) : Random.Range(4f, 13f);
            // The mesh's outer radius of 1.35, scaled by d * 0.5, gives rim = 0.675d.
            float rim = d * 0.5f * 1.35f;
            // This keeps every rim edge at least 11 units from the road centre. A small crater
            // with d 10 has rim 6.75, so it sits at |x| of at least 17.75.
            float x = RandomSign() * (rim + 11f + (kind == 2 ? Random.Range(10f, 120f) : (Random.value < 0.4f ? Random.Range(0f, 14) : Random.Range(5f, 110f))));
            float oz = Random.Range(0, LoopLength);
            // Depth grows with diameter but is clamped: d 4 gives 0.088, raised to 0.12; d 100
            // gives 2.2, capped at 1.6.
            float depth = Mathf.Clamp(d * 0.022f, 0.12f, 1.6f);
            var cg = Util.Prim(PrimitiveType.Cube, Color.white, new Vector3(x, 0, 0), new Vector3(d * 0.5f, depth, d * 0.5f), "Crater", false);
            cg.GetComponent<MeshFilter>().sharedMesh = craterMeshes[i % 3];
            cg.GetComponent<Renderer>().sharedMaterial = cm;
            cg.transform.rotation = Quaternion.Euler(0, Random.Range(0, 360f), 0);
            Reg(cg, oz);
            // The built-in cylinder's 0.5 radius, scaled by 0.66d, gives a floor radius of 0.33d.
            // That equals the crater's innermost ring (0.66 × 0.5d).
            var fg = Util.Prim(PrimitiveType.Cylinder, Color.white, new Vector3(x, 0.03f, 0), new Vector3(d * 0.66f, 0.02f, d * 0.66f), "CraterFloor", false);
            fg.GetComponent<Renderer>().sharedMaterial = bm;
            Reg(fg, oz);
        }
        // boulders
        for (int i = 0; i < 130; i++)
        {
            float s = Random.Range(0.6f, 2.4f);
            // The centre height is s * 0.4, half of the s * 0.8 height, so each rock rests on the
            // ground.
            var rock = Util.Prim(PrimitiveType.Cube, new Color(0.30f, 0.28f, 0.40f), new Vector3(RandomSign() * Random.Range(16f, 100f), s * 0.4f, 0), new Vector3(s, s * 0.8f, s * 1.2f), "Rock", false);
            rock.transform.rotation = Quaternion.Euler(Random.Range(0, 30f), Random.Range(0, 360f), Random.Range(0, 30f));
            Reg(rock, Random.Range(0, LoopLength));
        }
        // city
        var winMats = new Material[] {
            Util.Mat(new Color(1f, 0.82f, 0.45f), true), Util.Mat(new Color(0.40f, 0.95f, 1f), true),
            Util.Mat(new Color(1f, 0.35f, 0.75f), true), Util.Mat(new Color(0.95f, 0.95f, 1f), true) };
        // Builds a 0.14-thick pane, ww wide along local z and wh tall, yawed by ang radians. A
        // negative ci picks the warm colour 55% of the time and otherwise one of the other three.
        // The caller must register winPending right after each call.
        System.Action<float, float, float, float, float, float, int> Win = (wx, wy, wz, ang, ww, wh, ci) =>
        {
            var w = Util.Prim(PrimitiveType.Cube, Color.white, new Vector3(wx, wy, wz),
                new Vector3(0.14f, wh, ww), "Window", false);
            w.GetComponent<Renderer>().sharedMaterial =
                winMats[ci >= 0 ? ci : (Random.value < 0.55f ? 0 : Random.Range(1, 4))];
            w.transform.rotation = Quaternion.Euler(0, ang * Mathf.Rad2Deg, 0);
            winPending = w;
        };
        for (int i = 0; i < 40; i++)
        {
            float side = RandomSign(), oz = Random.Range(0, LoopLength);
            if (i % 2 == 0)
            {
                float r = Random.Range(3.5f, 6.5f), h = Random.Range(12f, 55f);
                float x = side * Random.Range(36f, 150f);
                // Cylinder height h with its base at ground, two slightly wider neon bands at 72%
                // and 40% of the height, a dome on top, then an antenna.
                Reg(Util.Prim(PrimitiveType.Cylinder, new Color(0.4f, 0.3f, 0.58f), new Vector3(x, h * 0.5f, 0), new Vector3(r * 2, h * 0.5f, r * 2), "Tower", false), oz);
                Reg(Util.Prim(PrimitiveType.Cylinder, Neon(i), new Vector3(x, h * 0.72f, 0), new Vector3(r * 2 + 0.8f, 0.25f, r * 2 + 0.8f), "Ring", true), oz);
                Reg(Util.Prim(PrimitiveType.Cylinder, Neon(i + 2), new Vector3(x, h * 0.4f, 0), new Vector3(r * 2 + 0.5f, 0.15f, r * 2 + 0.5f), "Ring", true), oz);
                Reg(Util.Prim(PrimitiveType.Sphere, new Color(0.58f, 0.46f, 0.78f), new Vector3(x, h, 0), new Vector3(r * 2.4f, r * 1.4f, r * 2.4f), "Dome", false), oz);
                Reg(Util.Prim(PrimitiveType.Cube, Neon(i + 1), new Vector3(x, h + r * 0.7f + 2f, 0), new Vector3(0.3f, 4.0f, 0.3f), "Antenna", true), oz);
                // panes on the tower's road-facing side
                int windowRows = Random.Range(3, 7);
                for (int row = 0; row < windowRows; row++)
                {
                    float wy = Random.Range(3f, h - 2f);
                    int ci = Random.Range(0, 4);
                    int panes = Random.Range(1, 5);
                    bool vertical = Random.value < 0.2f;
                    for (int p = 0; p < panes; p++)
                    {
                        // along is the pane's offset on z, which Reg later folds into the loop
                        // distance. half is the tower surface's x distance at that z, plus 0.05 to
                        // sit outside it. With r 5 and along 3, half = 4.05. The pane goes on the
                        // side facing x = 0.
                        float along = Random.Range(-0.65f, 0.65f) * r;
                        float half = Mathf.Sqrt(r * r - along * along) + 0.05f;
                        float wx = -side * half;
                        float ww = vertical ? Random.Range(0.25f, 0.45f) : Random.Range(0.5f, 2.2f);
                        float wh = vertical ? Random.Range(3f, 7f) : Random.Range(0.8f, 2.8f);
                        // Yaw atan2(-along, wx) turns the pane's thin local x axis to the radial
                        // direction (wx, along), so it lies tangent to the tower.
                        Win(x + wx, wy + Random.Range(-0.8f, 0.8f), along, Mathf.Atan2(-along, wx),
                            ww, wh, Random.value < 0.75f ? ci : -1);
                        Reg(winPending, oz);
                    }
                }
            }
            else
            {
                // The block is 14 wide across x, so its road-facing face is at x - side * 7.
                // Strips and windows sit at 7.1, just outside it.
                float w = Random.Range(10f, 30f), h = Random.Range(12f, 50f);
                float x = side * Random.Range(45f, 170f);
                Reg(Util.Prim(PrimitiveType.Cube, new Color(0.32f, 0.24f, 0.5f), new Vector3(x, h * 0.5f, 0), new Vector3(14, h, w), "Building", false), oz);
                for (int e = 0; e < 2; e++)
                    Reg(Util.Prim(PrimitiveType.Cube, Neon(Random.Range(0, 4)), new Vector3(x - side * 7.1f, Random.Range(2f, h - 2), 0), new Vector3(0.15f, 0.5f, w * 0.8f), "Strip", true), oz);
                // windows: a band or columns on the building's road-facing side
                int levels = Mathf.Max(3, (int)(h / 4.5f));
                for (int lv = 0; lv < levels; lv++)
                {
                    // Rolls below 0.28 leave the level dark, 0.28 to 0.42 (14%) give one long
                    // band, and the rest give a run of columns.
                    float roll = Random.value;
                    if (roll < 0.28f) continue; // some levels dark
                    float wy = 2.5f + lv * 4.2f + Random.Range(-0.4f, 0.4f);
                    int ci = Random.Range(0, 4);
                    if (roll < 0.42f)
                    {
                        // atan2(0, -side) is 0 for side -1 and π for side 1, which turns the pane
                        // toward the road.
                        Win(x - side * 7.1f, wy, Random.Range(-0.15f, 0.15f) * w,
                            Mathf.Atan2(0, -side), w * Random.Range(0.45f, 0.85f), 0.55f, ci);
                        Reg(winPending, oz); continue;
                    }
                    // Walks a cursor across the facade from near the left edge. It advances by
                    // half a window, places it, then advances by the other half plus a 0.5–2.2
                    // gap. It stops once a centre would pass w/2 - 0.8. With w 10 and a start at
                    // -4, a 2-wide window lands at -3.
                    float cur = -w * 0.5f + 1f + Random.Range(0f, 2f);
                    int cols = Random.Range(2, 6);
                    for (int c = 0; c < cols; c++)
                    {
                        float cw = Random.Range(0.8f, 2.6f);
                        cur += cw * 0.5f;
                        if (cur > w * 0.5f - 0.8f) break;
                        Win(x - side * 7.1f, wy, cur, Mathf.Atan2(0, -side), cw, Random.Range(1.2f, 2.5f), Random.value < 0.7f ? ci : -1);
                        Reg(winPending, oz);
                        cur += cw * 0.5f + Random.Range(0.5f, 2.2f);
                    }
                }
            }
        }
        // futuristic pods / antenna clusters, detailed (neon)
        var podBase = Util.Mat(new Color(0.8f, 0.68f, 0.93f), false);
        var podStem = Util.Mat(new Color(0.38f, 0.29f, 0.55f), false);
        var podDome = Util.Fade(new Color(0.55f, 0.9f, 1f, 0.32f));
        var podLight = Util.Mat(new Color(1f, 0.8f, 0.4f), true);
        var podNeon = new Material[] { Util.Mat(Neon(0), true), Util.Mat(Neon(1), true), Util.Mat(Neon(2), true), Util.Mat(Neon(3), true) };
        // Creates a primitive, gives it the shared material and registers it at the pod's offset
        // in one call.
        System.Func<PrimitiveType, Material, Vector3, Vector3, float, string, GameObject> PodPart = (t, m, p, sc, o, n) =>
        {
            var g = Util.Prim(t, Color.white, p, sc, n, false);
            g.GetComponent<Renderer>().sharedMaterial = m;
            Reg(g, o); return g;
        };
        for (int k = 0; k < 22; k++)
        {
            float side = RandomSign(), oz = Random.Range(0, LoopLength);
            float cx = side * Random.Range(20f, 62f), rs = Random.Range(3f, 5.5f);
            var nm = podNeon[Random.Range(0, 4)];
            // k % 3 picks the design: 8 rover pods (0), 7 mushrooms (1) and 7 towers with pads
            // (2).
            switch (k % 3)
            {
                case 0: // rover pod
                    PodPart(PrimitiveType.Cylinder, podBase, new Vector3(cx, 0.5f, 0), new Vector3(rs * 2.2f, 0.5f, rs * 2.2f), oz, "PodBase");
                    PodPart(PrimitiveType.Sphere, podDome, new Vector3(cx, 1f, 0), new Vector3(rs * 2f, rs * 1.5f, rs * 2f), oz, "PodDome");
                    PodPart(PrimitiveType.Sphere, podLight, new Vector3(cx, 1.5f, 0), new Vector3(rs * 0.8f, rs * 0.6f, rs * 0.8f), oz, "PodLight");
                    PodPart(PrimitiveType.Cylinder, nm, new Vector3(cx, 1.02f, 0), new Vector3(rs * 2.26f, 0.05f, rs * 2.26f), oz, "PodRing");
                    break;
                case 1: // mushroom pod
                {
                    float sth = Random.Range(3f, 6f);
                    PodPart(PrimitiveType.Cylinder, podStem, new Vector3(cx, sth * 0.5f, 0), new Vector3(1.3f, sth * 0.5f, 1.3f), oz, "StemPod");
                    PodPart(PrimitiveType.Sphere, podBase, new Vector3(cx, sth + 0.2f, 0), new Vector3(rs * 2.4f, rs * 0.9f, rs * 2.4f), oz, "CapPod");
                    PodPart(PrimitiveType.Cylinder, podLight, new Vector3(cx, sth + 0.25f, 0), new Vector3(rs * 2.43f, 0.22f, rs * 2.43f), oz, "CapWindows");
                    PodPart(PrimitiveType.Cylinder, nm, new Vector3(cx, sth - 0.25f, 0), new Vector3(rs * 1.6f, 0.05f, rs * 1.6f), oz, "CapRing");
                    PodPart(PrimitiveType.Cube, nm, new Vector3(cx, sth + rs * 0.45f + 2.2f, 0), new Vector3(0.12f, 4.4f, 0.12f), oz, "PodAntenna");
                    break;
                }
                default: // tower + pad
                {
                    float h1 = Random.Range(2, 3.2f), h2 = Random.Range(1.6f, 2.6f);
                    PodPart(PrimitiveType.Cylinder, podBase, new Vector3(cx, h1 * 0.5f, 0), new Vector3(rs * 1.8f, h1 * 0.5f, rs * 1.8f), oz, "Ring1");
                    PodPart(PrimitiveType.Cylinder, nm, new Vector3(cx, h1 * 0.5f, 0), new Vector3(rs * 1.86f, 0.1f, rs * 1.86f), oz, "Ring1Neon");
                    PodPart(PrimitiveType.Cylinder, podStem, new Vector3(cx, h1 + h2 * 0.5f, 0), new Vector3(rs * 1.2f, h2 * 0.5f, rs * 1.2f), oz, "Ring2");
                    PodPart(PrimitiveType.Sphere, podDome, new Vector3(cx, h1 + h2, 0), new Vector3(rs * 1.2f, rs * 0.9f, rs * 1.2f), oz, "Ring2Dome");
                    PodPart(PrimitiveType.Cube, nm, new Vector3(cx, h1 + h2 + rs * 0.45f + 1.5f, 0), new Vector3(0.12f, 3, 0.12f), oz, "TowerAntenna");
                    // The pad is placed beside the tower on the road side, one unit past the tower
                    // base radius.
                    PodPart(PrimitiveType.Cylinder, podStem, new Vector3(cx - side * (rs * 1.8f + 1), 0.15f, 0), new Vector3(rs * 1.2f, 0.15f, rs * 1.2f), oz, "Pad");
                    PodPart(PrimitiveType.Cylinder, nm, new Vector3(cx - side * (rs * 1.8f + 1), 0.32f, 0), new Vector3(rs, 0.03f, rs), oz, "PadMark");
                    break;
                }
            }
        }
        // house models in free spots away from larger scenery
        var probe = HouseModels.Instance(0);   // only asks whether the models are there
        if (probe != null)
        {
            // If no models are available, the whole house pass is skipped.
            Object.Destroy(probe);
            var taken = new List<Vector3>();
            // Records footprints as (x, loop distance, radius) for props with a half-extent over
            // 3. Thin decorations and anything whose name starts with Crater are skipped, so
            // craters and their floors do not block houses.
            foreach (var it in items)
            {
                string n = it.t.name;
                if (n == "Window" || n == "Strip" || n == "Lamp" || n == "Pole" || n == "Ring"
                    || n == "Antenna" || n == "Rock" || n.StartsWith("Crater")) continue;
                float s = Mathf.Max(it.t.localScale.x, it.t.localScale.z) * 0.5f;
                if (s > 3f) taken.Add(new Vector3(it.bx, it.offset, s));
            }
            // Places up to 64 houses and stops early once the model source returns null.
            for (int hi = 0; hi < 64; hi++)
            {
                var house = HouseModels.Instance(hi);
                if (house == null) break;
                float size = Random.Range(15f, 26f);
                float rad = size * 0.5f + 2f;
                bool ok = false;
                float hx = 0f, hz = 0f;
                // Up to 60 random spots are tried; a spot is rejected if its circle comes within
                // 1.5 of any recorded footprint.
                for (int tries = 0; tries < 60 && !ok; tries++)
                {
                    hx = RandomSign() * Random.Range(28f, 110f);
                    hz = Random.Range(0, LoopLength);
                    ok = true;
                    foreach (var o in taken)
                    {
                        float dz = Mathf.Abs(hz - o.y);
                        // Distance along z wraps around the loop: hz 10 against 630 gives 620,
                        // then min(620, 20) = 20.
                        dz = Mathf.Min(dz, LoopLength - dz);
                        float dx = hx - o.x, min = rad + o.z + 1.5f;
                        if (dx * dx + dz * dz < min * min) { ok = false; break; }
                    }
                }
                // A house that finds no free spot in 60 tries is discarded, and the next model is
                // tried.
                if (!ok) { Object.Destroy(house); continue; }
                house.transform.localScale = Vector3.one * size;
                house.transform.position = new Vector3(hx, 0, 0);
                // Yaw ±90° turns the house toward the road (-90 on the +x side), with ±14° of
                // jitter.
                house.transform.rotation = Quaternion.Euler(0, (hx > 0 ? -90f : 90f) + Random.Range(-14f, 14f), 0);
                Reg(house, hz);
                // The new house's own footprint is added so later houses avoid it too.
                taken.Add(new Vector3(hx, hz, rad));
            }
        }

        sky = new GameObject("Sky").transform;
        float[] stopY = { -80f, 25f, 220f, 450f, 800f, 1400f, 2700f };
        Color[] sc = {
            new Color(0.52f,0.21f,0.54f), new Color(0.52f,0.21f,0.54f), new Color(0.20f,0.08f,0.30f),
            new Color(0.05f,0.02f,0.12f), new Color(0.008f,0.004f,0.03f), new Color(0.002f,0.001f,0.010f), new Color(0.002f,0.001f,0.010f) };
        for (int i = 0; i < 72; i++)
        {
            // 72 gradient bands span -80 to 2700. A power of 1.5 makes them thin near the horizon
            // and wider overhead: the first runs from -80 to about -75.5.
            float yBot = -80f + 2780f * Mathf.Pow(i / 72f, 1.5f), yTop = -80f + 2780f * Mathf.Pow((i + 1) / 72f, 1.5f);
            float y = (yBot + yTop) * 0.5f; int k = 0;
            while (k < stopY.Length - 2 && y > stopY[k + 1]) k++;
            float f = Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(stopY[k], stopY[k + 1], y));
            Color col = Color.Lerp(sc[k], sc[k + 1], f);
            // Each band gets its own flat material holding its interpolated colour.
            ringMat = Util.Flat(col);
            var g = new GameObject("SkyBand"); g.transform.SetParent(sky, false);
            g.AddComponent<MeshFilter>().sharedMesh = RingMesh(2400f, yBot, yTop);
            var mr = g.AddComponent<MeshRenderer>(); mr.sharedMaterial = ringMat;
            mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        }
        // stars: one combined mesh of small cube stars on a big sky shell
        var star = Resources.GetBuiltinResource<Mesh>("Cube.fbx");
        var starCol = new Color[] { new Color(0.75f, 0.8f, 1f), new Color(1f, 1f, 1f), new Color(1f, 0.92f, 0.7f) };
        int[] starCounts = { 1100, 700, 260 };
        float[] starMinSize = { 2.2f, 3.5f, 5.0f };
        float[] starMaxSize = { 4f, 6f, 9f };
        // Three star layers (1100, 700 and 260 stars) with increasing size, each merged into one
        // mesh on a shell of radius 1800.
        for (int layer = 0; layer < 3; layer++)
        {
            var combines = new CombineInstance[starCounts[layer]];
            for (int i = 0; i < combines.Length; i++)
            {
                // Azimuth covers ±2.3 rad around +z. The square root biases elevation toward its
                // upper limit of 1.15 rad, so fewer stars sit near the horizon.
                float az = Random.Range(-2.3f, 2.3f), el = Mathf.Lerp(0.03f, 1.15f, Mathf.Sqrt(Random.value));
                var dir = new Vector3(Mathf.Cos(el) * Mathf.Sin(az), Mathf.Sin(el), Mathf.Cos(el) * Mathf.Cos(az));
                float s = Random.Range(starMinSize[layer], starMaxSize[layer]);
                combines[i].mesh = star;
                combines[i].transform = Matrix4x4.TRS(dir * 1800, Quaternion.LookRotation(dir) * Quaternion.Euler(0, 0, 45), Vector3.one * s);
            }
            var bigMesh = new Mesh { indexFormat = UnityEngine.Rendering.IndexFormat.UInt32 };
            bigMesh.CombineMeshes(combines, true, true);
            var go = new GameObject("Stars" + layer); go.transform.SetParent(sky, false);
            go.AddComponent<MeshFilter>().sharedMesh = bigMesh;
            var r = go.AddComponent<MeshRenderer>();
            r.sharedMaterial = Util.Mat(starCol[layer], true);
            r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        }
        // earth with atmosphere
        Vector3 earthPos = new Vector3(700f, 780f, 2000f);
        var atmo = Util.Prim(PrimitiveType.Sphere, new Color(0.28f, 0.5f, 0.72f), Vector3.zero, Vector3.one * 850f, "EarthAtmosphere", true);
        atmo.transform.SetParent(sky, false);
        atmo.transform.localPosition = earthPos + earthPos.normalized * 70f;
        var earthRoot = new GameObject("Earth").transform;
        earthRoot.SetParent(sky, false);
        earthRoot.localPosition = earthPos;
        earth = earthRoot;
        var oceanMat = Util.Mat(new Color(0.07f, 0.31f, 0.68f), true);
        var oc = Util.Prim(PrimitiveType.Sphere, Color.white, Vector3.zero, Vector3.one * 800f, "Ocean", true);
        oc.GetComponent<Renderer>().sharedMaterial = oceanMat;
        oc.transform.SetParent(earthRoot, false);
        oc.transform.localPosition = Vector3.zero;
        var forestMat = Util.Mat(new Color(0.13f, 0.46f, 0.22f), true);
        var forestDk = Util.Mat(new Color(0.07f, 0.33f, 0.16f), true);
        var desertMat = Util.Mat(new Color(0.58f, 0.49f, 0.28f), true);
        var cloudMat = Util.Mat(new Color(0.72f, 0.75f, 0.82f), true);
        // The seeded generator fixes patch sizes and aspects, but the centres and normals come
        // from UnityEngine.Random and change each run.
        var rndE = new System.Random(11);
        System.Func<double, double, float> RD = (lo, hi) => (float)(lo + rndE.NextDouble() * (hi - lo));
        // Nine continents of nine patches each, scattered around a centre. A centre with |y| over
        // 0.85 has y halved before normalising, which pulls it away from the poles.
        for (int i = 0; i < 9; i++)
        {
            var center = Random.onUnitSphere;
            if (Mathf.Abs(center.y) > 0.85f) center.y *= 0.5f;
            center.Normalize();
            for (int j = 0; j < 9; j++)
            {
                var nrm = (center + Random.insideUnitSphere * 0.38f).normalized;
                float size = RD(70, 170);
                // j % 4 == 3 (j 3 and 7) gives desert; otherwise even j gives forest and odd j
                // dark forest.
                var mat = j % 4 == 3 ? desertMat : (j % 2 == 0 ? forestMat : forestDk);
                // poke rises 0.12 per patch, so later patches sit slightly above earlier ones,
                // from 1.5 up to 2.46.
                AddEarthPatch(earthRoot, nrm, size, RD(0.6, 1.0), 25f, 1.5f + j * 0.12f, mat);
            }
        }
        // drifting ash clouds
        for (int i = 0; i < 34; i++)
        {
            var nrm = Random.onUnitSphere;
            // Cloud patches sit 6 to 7.6 above the ocean, higher than any land patch.
            AddEarthPatch(earthRoot, nrm, RD(40, 110), RD(0.25, 0.5), 12f, 6f + (i % 5) * 0.4f, cloudMat);
        }
        // Fixed 250-wide patches cap both poles.
        AddEarthPatch(earthRoot, Vector3.up, 250f, 1f, 25f, 3f, cloudMat);
        AddEarthPatch(earthRoot, Vector3.down, 250f, 1f, 25f, 3f, cloudMat);
        // sun
        var sunDir = new Vector3(0.47f, 0.2f, 0.85f).normalized;
        Vector3 sunPos = sunDir * 2300f;
        // The sun is only built if this shader loads.
        var sunShader = Resources.Load<Shader>("Shaders/MoonSun");
        if (sunShader != null)
        {
            var sun = GameObject.CreatePrimitive(PrimitiveType.Quad);
            Object.Destroy(sun.GetComponent<Collider>());
            sun.name = "Sun";
            sun.transform.SetParent(sky, false);
            sun.transform.localPosition = sunPos;
            // The quad's forward points away from the origin. The built-in quad is seen from its
            // -z side, so it faces back toward the camera.
            sun.transform.localRotation = Quaternion.LookRotation(sunPos);
            sun.transform.localScale = Vector3.one * 1200f;
            // Render queue 3000 puts the sun in the transparent range.
            var sm = new Material(sunShader) { renderQueue = 3000 };
            var sr = sun.GetComponent<Renderer>();
            sr.sharedMaterial = sm;
            sr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            sr.receiveShadows = false;
        }
        var earthShader = Resources.Load<Shader>("Shaders/EarthShade");
        if (earthShader != null)
        {
            var shadow = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            Object.Destroy(shadow.GetComponent<Collider>());
            shadow.name = "EarthShade";
            shadow.transform.SetParent(sky, false);
            shadow.transform.localPosition = earthPos;
            // Slightly larger than the 800 ocean, so the shading shell wraps the patches.
            // _LightDir is the unit vector from the earth toward the sun.
            shadow.transform.localScale = Vector3.one * 822f;
            var em = new Material(earthShader);
            var ld = (sunPos - earthPos).normalized;
            em.SetVector("_LightDir", new Vector4(ld.x, ld.y, ld.z, 0));
            var er = shadow.GetComponent<Renderer>();
            er.sharedMaterial = em;
            er.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            er.receiveShadows = false;
        }
        // magenta horizon haze
        for (int i = 0; i < 6; i++)
        {
            var g = new GameObject("Haze"); g.transform.SetParent(sky, false);
            // Six faint rings just inside the 2400 sky wall, with tops rising from 40 to 300, so
            // the overlap is densest near the horizon.
            g.AddComponent<MeshFilter>().sharedMesh = RingMesh(2350f - i, -20f, 40f + i * 52f);
            var mr = g.AddComponent<MeshRenderer>(); mr.sharedMaterial = Util.Fade(new Color(0.95f, 0.5f, 0.8f, 0.04f));
            mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        }
        // distant city-glow mist rings
        float[] mistR = { 260f, 450f, 700f }; float[] mistY = { 28f, 70f, 120f };
        // Nine mist rings, one for each radius and top height pair.
        foreach (var r in mistR) foreach (var top in mistY)
            {
                var g = new GameObject("Mist"); g.transform.SetParent(sky, false);
                g.AddComponent<MeshFilter>().sharedMesh = RingMesh(r, -5f, top);
                var mr = g.AddComponent<MeshRenderer>(); mr.sharedMaterial = Util.Fade(new Color(0.55f, 0.28f, 0.58f, 0.06f));
                mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            }
        // shooting star
        shoot = Util.Prim(PrimitiveType.Cube, new Color(0.9f, 0.95f, 1), Vector3.zero, new Vector3(3, 3, 160), "ShootingStar", true).transform;
        shoot.SetParent(sky, false); shoot.gameObject.SetActive(false);
        shootNext = Random.Range(4f, 9f);
        // motes
        var moteMat = Util.Fade(new Color(0.85f, 0.82f, 0.95f, 0.5f));
        var moteTex = Resources.Load<Texture2D>("Fx/fx_atlas");
        // Scale 0.5 and offset (0.5, 0) show only the lower-right quarter of the texture.
        if (moteTex != null) { if (moteMat.HasProperty("_MainTex")) moteMat.SetTexture("_MainTex", moteTex); if (moteMat.HasProperty("_BaseMap")) moteMat.SetTexture("_BaseMap", moteTex); moteMat.mainTextureScale = new Vector2(0.5f, 0.5f); moteMat.mainTextureOffset = new Vector2(0.5f, 0f); }
        // motes are cheap unlit dots
        if (moteMat.HasProperty("_EmissionColor")) { moteMat.EnableKeyword("_EMISSION"); moteMat.SetColor("_EmissionColor", new Color(0.4f, 0.38f, 0.5f)); }
        motes = new Transform[80]; mx = new float[80]; my = new float[80]; mz = new float[80];
        for (int i = 0; i < motes.Length; i++)
        {
            var m = Util.Prim(PrimitiveType.Quad, Color.white, new Vector3(0, -50, 0), Vector3.one * Random.Range(0.12f, 0.4f), "Mote", false);
            m.GetComponent<Renderer>().sharedMaterial = moteMat;
            m.GetComponent<Renderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            // mz starts at -1000, which lies outside the live range for any bike distance above
            // -992. The first LateUpdate therefore respawns every mote.
            motes[i] = m.transform; mz[i] = -1000;
        }

        BuildFar();
        // speed streaks
        streaks = new Transform[24]; sx = new float[24]; sy = new float[24]; sz = new float[24];
        for (int i = 0; i < streaks.Length; i++)
        {
            var s = Util.Prim(PrimitiveType.Cube, new Color(0.8f, 0.88f, 1), Vector3.zero, new Vector3(0.05f, 0.05f, 1f), "Streak", true);
            s.transform.position = new Vector3(0, -50, 0);
            // The same -1000 start forces each streak to respawn when first shown.
            streaks[i] = s.transform; sz[i] = -1000;
        }
    }

    void LateUpdate()
    {
        var gm = GameManager.I;
        // Nothing moves until the manager, camera and bike all exist.
        if (gm == null || gm.Cam == null || gm.Bike == null) return;
        var camPos = gm.Cam.transform.position;
        float bikeZ = gm.Bike.Z;
        float windowStart = bikeZ - 10f - Behind;

        foreach (var it in items)
        {
            // Mathf.Repeat maps each offset into [windowStart, windowStart + 640). With offset 35
            // and windowStart 910: Repeat(-875, 640) = 405, so d = 1315.
            float d = windowStart + Mathf.Repeat(it.offset - windowStart, LoopLength);
            it.t.position = Course.ToWorld(it.bx, it.by, d);
            // Props more than 14 units to the side keep their registered height instead of the
            // course height. Lamps at 12 follow the road.
            if (Mathf.Abs(it.bx) > 14f)
                it.t.position = new Vector3(it.t.position.x, it.by, it.t.position.z);
            it.t.rotation = Course.Rot(d) * it.rot;
        }
        // The ground follows the camera, and the texture shifts by the same amount in tiles.
        // Camera x 300 moves the quad 300 and the UVs by 2, so each world point keeps its UV.
        ground.position = new Vector3(camPos.x, ground.position.y, camPos.z);
        var groundOffset = new Vector2(camPos.x, camPos.z) / GroundTile;
        groundMat.mainTextureOffset = groundOffset; if (groundMat.HasProperty("_BaseMap")) groundMat.SetTextureOffset("_BaseMap", groundOffset);
        sky.position = new Vector3(camPos.x, 0, camPos.z);
        float yawDeg = Course.Yaw(bikeZ) * Mathf.Rad2Deg;
        // The sky turns at 0.3 and the far layer at 0.6 of the course yaw, so the far layer swings
        // more than the sky as the road bends.
        sky.rotation = Quaternion.Euler(0, yawDeg * 0.3f, 0);
        far.position = new Vector3(camPos.x, 0, camPos.z);
        far.rotation = Quaternion.Euler(0, yawDeg * 0.6f, 0);
        // The earth spins at 1.5 degrees per second.
        if (earth != null) earth.localRotation = Quaternion.Euler(0, Time.time * 1.5f, 0);

        // flying ships
        foreach (var fl in flyers)
        {
            // Angular step = linear speed / radius, so every ship moves speed units per second: 50
            // at radius 500 gives 0.1 rad/s.
            fl.theta += fl.dir * fl.speed / fl.r * Time.deltaTime;
            // Height bobs ±6 around y, with a period of about 21 seconds.
            var pos = new Vector3(Mathf.Sin(fl.theta) * fl.r, fl.y + Mathf.Sin(Time.time * 0.3f + fl.phase) * 6f, Mathf.Cos(fl.theta) * fl.r);
            // The derivative of (sin θ, cos θ) times dir gives the tangent in the direction of
            // travel.
            var fwd = new Vector3(Mathf.Cos(fl.theta), 0, -Mathf.Sin(fl.theta)) * fl.dir;
            fl.t.localPosition = pos; fl.t.localRotation = Quaternion.LookRotation(fwd);
        }
        // motes
        for (int i = 0; i < motes.Length; i++)
        {
            // A mote outside 8 behind to 75 ahead of the bike is respawned 5–75 ahead, within 28
            // of the bike's lateral position.
            if (mz[i] < bikeZ - 8 || mz[i] > bikeZ + 75)
            {
                mx[i] = gm.Bike.X + Random.Range(-28f, 28f); my[i] = Random.Range(0.4f, 9f); mz[i] = bikeZ + Random.Range(5f, 75f);
            }
            mx[i] += Mathf.Sin(Time.time * 0.4f + i) * 0.25f * Time.deltaTime;
            my[i] += Mathf.Cos(Time.time * 0.3f + i * 1.7f) * 0.2f * Time.deltaTime;
            motes[i].position = Course.ToWorld(mx[i], my[i], mz[i]);
            // Copying the camera rotation turns each quad to face the camera.
            if (Camera.main != null)
                motes[i].rotation = Camera.main.transform.rotation;
        }

        // shooting star
        if (shoot.gameObject.activeSelf)
        {
            shootT += Time.deltaTime;
            // It flies at 1500 units/s for 0.8 s, about 1200 units, then hides.
            shoot.localPosition += shootDir * 1500f * Time.deltaTime;
            if (shootT > 0.8f) shoot.gameObject.SetActive(false);
        }
        else
        {
            shootNext -= Time.deltaTime;
            if (shootNext <= 0f)
            {
                shootNext = Random.Range(7f, 16f); shootT = 0;
                float sSide = RandomSign();
                // Spawns high on a random side at z 1900 in sky space and heads toward the other
                // side and downward.
                float px = sSide * Random.Range(200f, 900f), py = Random.Range(450f, 900f);
                shoot.localPosition = new Vector3(px, py, 1900f);
                shootDir = new Vector3(-sSide, -0.35f, 0f).normalized;
                shoot.localRotation = Quaternion.LookRotation(shootDir);
                shoot.gameObject.SetActive(true);
            }
        }

        // speed streaks
        bool riding = gm.State == GState.Playing && gm.Bike != null;
        // Intensity is 0 up to speed 14 and 1 from 26; speed 20 gives 0.5.
        float intensity = riding ? Mathf.Clamp01((gm.Bike.Speed - 14f) / 12f) : 0f;
        for (int i = 0; i < streaks.Length; i++)
        {
            var s = streaks[i];
            // Below an intensity of 0.02, or when not playing, every streak is hidden.
            if (!riding || intensity <= 0.02f) { s.gameObject.SetActive(false); continue; }
            s.gameObject.SetActive(true);
            // A streak outside 6 behind to 80 ahead is respawned 15–70 ahead, at half the bike's
            // lateral position plus 3–9 to a random side.
            if (sz[i] < bikeZ - 6 || sz[i] > bikeZ + 80f)
            {
                sx[i] = gm.Bike.X * 0.5f + RandomSign() * Random.Range(3f, 9f);
                sy[i] = Random.Range(0.3f, 5f);
                sz[i] = bikeZ + Random.Range(15f, 70f);
            }
            s.position = Course.ToWorld(sx[i], sy[i], sz[i]);
            s.rotation = Course.Rot(sz[i]);
            // Length grows from 0.5 to 7 with intensity; 0.5 intensity gives 3.75.
            s.localScale = new Vector3(0.05f, 0.05f, Mathf.Lerp(0.5f, 7f, intensity));
        }
    }
}
