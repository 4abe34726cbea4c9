// Stand-in for the Unity engine: shaders and materials. Nothing is drawn; a
// material keeps the values set on it and gives them back.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        // the shaders the stand-in knows, with the properties each declares
        static readonly Dictionary<string, Shader> known = new Dictionary<string, Shader>
        {
            { "Standard", new Shader("Standard", "_Color", "_MainTex", "_Glossiness", "_Metallic", "_EmissionColor", "_EmissionMap",
                "_Mode", "_SrcBlend", "_DstBlend", "_ZWrite", "_GlossyReflections", "_SpecularHighlights") },
            { "Sprites/Default", new Shader("Sprites/Default", "_Color", "_MainTex") },
        };
        internal readonly HashSet<string> properties;

        Shader(string shaderName, params string[] props) { name = shaderName; properties = new HashSet<string>(props); }

        public static Shader Find(string name) { return known.TryGetValue(name, out var s) ? s : null; }
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        readonly HashSet<string> keywords = new HashSet<string>();

        public Material(Shader shader) { this.shader = shader; }

        T Get<T>(string key, T otherwise) { return values.TryGetValue(key, out var v) ? (T)v : otherwise; }

        public Shader shader { get; set; }
        /// <summary>
        /// Starts at 2000 for any shader here, whereas in Unity a queue that has not been set is
        /// read from the shader.
        /// </summary>
        public int renderQueue { get; set; } = 2000;
        public Color color { get { return Get("_Color", Color.white); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return Get<Texture>("_MainTex", null); } set { SetTexture("_MainTex", value); } }
        public Vector2 mainTextureOffset { get { return Get("_MainTex offset", new Vector2(0f, 0f)); } set { SetTextureOffset("_MainTex", value); } }
        public Vector2 mainTextureScale { get { return Get("_MainTex scale", new Vector2(1f, 1f)); } set { values["_MainTex scale"] = value; } }

        /// <summary>
        /// Any name written through one of the setters below counts as a property here, while Unity
        /// answers only from the properties the shader itself declares.
        /// </summary>
        public bool HasProperty(string name) { return values.ContainsKey(name) || (shader != null && shader.properties.Contains(name)); }
        public void EnableKeyword(string keyword) { keywords.Add(keyword); }
        public void SetColor(string name, Color value) { values[name] = value; }
        public void SetFloat(string name, float value) { values[name] = value; }
        public void SetInt(string name, int value) { values[name] = (float)value; }
        public void SetVector(string name, Vector4 value) { values[name] = value; }
        public void SetTexture(string name, Texture value) { values[name] = value; }
        public void SetTextureOffset(string name, Vector2 value) { values[name + " offset"] = value; }
        public void SetOverrideTag(string tag, string value) { values["tag " + tag] = value; }
    }
}
