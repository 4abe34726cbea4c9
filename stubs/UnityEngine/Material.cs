// Part of the stand-in for the Unity engine: shaders and materials. Nothing is
// drawn; a material keeps the values set on it and gives them back.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        // The shaders the stand-in knows, with the properties each declares
        // and the render queue a material made from it starts with.
        static readonly Dictionary<string, Shader> known = new Dictionary<string, Shader>();

        internal readonly HashSet<string> properties;
        internal readonly int defaultRenderQueue;

        internal Shader(string shaderName, int queue, params string[] props)
        {
            name = shaderName;
            defaultRenderQueue = queue;
            properties = new HashSet<string>(props);
        }

        public static Shader Find(string name)
        {
            if (name == null) return null;
            lock (known)
            {
                if (known.TryGetValue(name, out Shader s)) return s;
                switch (name)
                {
                    case "Standard":
                        s = new Shader(name, 2000,
                            "_Color", "_MainTex", "_Glossiness", "_Metallic", "_EmissionColor", "_EmissionMap",
                            "_Mode", "_SrcBlend", "_DstBlend", "_ZWrite", "_GlossyReflections", "_SpecularHighlights");
                        break;
                    case "Sprites/Default":
                        s = new Shader(name, 3000, "_Color", "_MainTex");
                        break;
                    default:
                        return null;
                }
                known[name] = s;
                return s;
            }
        }
    }

    public class Material : Object
    {
        const string ColorProp = "_Color";
        const string MainTexProp = "_MainTex";

        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        readonly Dictionary<string, Vector4> vectors = new Dictionary<string, Vector4>();
        readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        readonly Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();
        readonly Dictionary<string, Vector2> scales = new Dictionary<string, Vector2>();
        readonly Dictionary<string, string> tags = new Dictionary<string, string>();
        readonly HashSet<string> keywords = new HashSet<string>();
        readonly HashSet<string> setProperties = new HashSet<string>();
        int queue = -1;

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Shader shader { get; set; }

        public Color color
        {
            get { return GetColor(ColorProp); }
            set { SetColor(ColorProp, value); }
        }

        public Texture mainTexture
        {
            get { return GetTexture(MainTexProp); }
            set { SetTexture(MainTexProp, value); }
        }

        public Vector2 mainTextureOffset
        {
            get { return offsets.TryGetValue(MainTexProp, out Vector2 o) ? o : new Vector2(0f, 0f); }
            set { SetTextureOffset(MainTexProp, value); }
        }

        public Vector2 mainTextureScale
        {
            get { return scales.TryGetValue(MainTexProp, out Vector2 s) ? s : new Vector2(1f, 1f); }
            set { scales[MainTexProp] = value; setProperties.Add(MainTexProp); }
        }

        // -1 (never set) reads as the shader's own queue.
        public int renderQueue
        {
            get
            {
                if (queue >= 0) return queue;
                Shader s = shader;
                return ReferenceEquals(s, null) ? 2000 : s.defaultRenderQueue;
            }
            set { queue = value; }
        }

        public void EnableKeyword(string keyword)
        {
            if (keyword != null) keywords.Add(keyword);
        }

        public bool IsKeywordEnabled(string keyword)
        {
            return keyword != null && keywords.Contains(keyword);
        }

        public bool HasProperty(string name)
        {
            if (name == null) return false;
            if (setProperties.Contains(name)) return true;
            Shader s = shader;
            return !ReferenceEquals(s, null) && s.properties.Contains(name);
        }

        public void SetColor(string name, Color value)
        {
            if (name == null) return;
            colors[name] = value;
            setProperties.Add(name);
        }

        public Color GetColor(string name)
        {
            if (name != null && colors.TryGetValue(name, out Color c)) return c;
            // Colour properties start out white.
            return new Color(1f, 1f, 1f, 1f);
        }

        public void SetFloat(string name, float value)
        {
            if (name == null) return;
            floats[name] = value;
            setProperties.Add(name);
        }

        public float GetFloat(string name)
        {
            return name != null && floats.TryGetValue(name, out float f) ? f : 0f;
        }

        // Integers are kept as floats, as the engine does.
        public void SetInt(string name, int value)
        {
            SetFloat(name, value);
        }

        public void SetOverrideTag(string tag, string val)
        {
            if (tag == null) return;
            tags[tag] = val;
        }

        public void SetTexture(string name, Texture value)
        {
            if (name == null) return;
            textures[name] = value;
            setProperties.Add(name);
        }

        public Texture GetTexture(string name)
        {
            return name != null && textures.TryGetValue(name, out Texture t) ? t : null;
        }

        public void SetTextureOffset(string name, Vector2 value)
        {
            if (name == null) return;
            offsets[name] = value;
            setProperties.Add(name);
        }

        public void SetVector(string name, Vector4 value)
        {
            if (name == null) return;
            vectors[name] = value;
            setProperties.Add(name);
        }

        // A copy with its own tables (a renderer's own material).
        internal Material CopyForInstance()
        {
            var m = new Material(shader);
            m.name = name + " (Instance)";
            foreach (var kv in colors) m.colors[kv.Key] = kv.Value;
            foreach (var kv in floats) m.floats[kv.Key] = kv.Value;
            foreach (var kv in vectors) m.vectors[kv.Key] = kv.Value;
            foreach (var kv in textures) m.textures[kv.Key] = kv.Value;
            foreach (var kv in offsets) m.offsets[kv.Key] = kv.Value;
            foreach (var kv in scales) m.scales[kv.Key] = kv.Value;
            foreach (var kv in tags) m.tags[kv.Key] = kv.Value;
            m.keywords.UnionWith(keywords);
            m.setProperties.UnionWith(setProperties);
            m.queue = queue;
            return m;
        }
    }
}
