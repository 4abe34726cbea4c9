// Stand-in for the Unity engine: game objects, their components and primitives.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool keepOnLoad;
        bool active = true;
        static Material defaultMaterial;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            Attach(transform);
            Player.Register(this);
        }

        public Transform transform { get; }
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        public bool activeSelf { get { return active; } }
        public bool activeInHierarchy
        {
            get { return active && !destroyed && (transform.parentT == null || transform.parentT.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            if (value == active) return;
            active = value;
            // Only activation is reported here; Unity also calls OnDisable on components when an
            // object is deactivated.
            if (activeInHierarchy) Player.Activated(this);
        }

        void Attach(Component c)
        {
            c.owner = this;
            components.Add(c);
        }

        public T AddComponent<T>() where T : Component
        {
            var c = (T)System.Activator.CreateInstance(typeof(T), true);
            Attach(c);
            Player.Added(c);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (var c in components) if (!c.destroyed && c is T t) return t;
            return default(T);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            var all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var found = new List<T>();
            Collect(this, includeInactive, found);
            return found.ToArray();
        }

        static void Collect<T>(GameObject go, bool includeInactive, List<T> found)
        {
            if (go.destroyed || (!includeInactive && !go.activeInHierarchy)) return;
            foreach (var c in go.components) if (!c.destroyed && c is T t) found.Add(t);
            foreach (var ch in go.transform.children.ToArray()) Collect(ch.gameObject, includeInactive, found);
        }

        public static GameObject Find(string name)
        {
            // Matches the exact name only; Unity's Find also accepts slash-separated hierarchy
            // paths.
            foreach (var go in Player.Objects()) if (go.activeInHierarchy && go.name == name) return go;
            return null;
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>().sharedMesh = Resources.GetBuiltinResource<Mesh>(type + ".fbx");
            if (defaultMaterial == null) defaultMaterial = new Material(Shader.Find("Standard"));
            go.AddComponent<MeshRenderer>().sharedMaterial = defaultMaterial;
            // Adds the base Collider here; Unity gives each primitive its own collider type, such
            // as BoxCollider for a cube.
            go.AddComponent<Collider>();
            return go;
        }

        // Копия иерархии: компоненты поверхностно, дети заново.
        internal static GameObject CloneOf(GameObject src, Transform parent)
        {
            var go = new GameObject(src.name + "(Clone)") { tag = src.tag, layer = src.layer, active = src.active };
            go.transform.SetParent(parent, false);
            go.transform.localPosition = src.transform.localPosition;
            go.transform.localRotation = src.transform.localRotation;
            go.transform.localScale = src.transform.localScale;
            foreach (var c in src.components)
            {
                if (c is Transform || c.destroyed) continue;
                // Components are copied shallowly, so reference fields still point at the source's
                // objects; Unity's Instantiate remaps references that lie inside the cloned
                // hierarchy.
                var cc = (Component)c.ShallowCopy();
                cc.awoken = cc.started = false;
                go.Attach(cc);
                Player.Added(cc);
            }
            foreach (var ch in src.transform.children.ToArray()) CloneOf(ch.gameObject, go.transform);
            return go;
        }
    }
}
