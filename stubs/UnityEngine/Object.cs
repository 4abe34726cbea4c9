// Stand-in for the Unity engine: the base of every engine object, with the
// engine's null for destroyed objects, Destroy, DestroyImmediate, Instantiate and the object finders.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        string objectName = "";
        internal bool destroyed;

        public string name { get { return NameOf(); } set { Rename(value); } }
        internal virtual string NameOf() { return objectName; }
        internal virtual void Rename(string n) { objectName = n; }

        static bool Dead(Object o) { return ReferenceEquals(o, null) || o.destroyed; }

        public static bool operator ==(Object a, Object b)
        {
            bool an = Dead(a), bn = Dead(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !Dead(o); }
        public override bool Equals(object o) { return o is Object other ? this == other : o == null && destroyed; }
        public override int GetHashCode() { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this); }

        public static void Destroy(Object o) { Destroy(o, 0f); }
        public static void Destroy(Object o, float t)
        {
            if (!Dead(o)) Player.ScheduleDestroy(o, t);
        }
        public static void DestroyImmediate(Object o)
        {
            if (!Dead(o)) Player.DestroyNow(o);
        }

        public static void DontDestroyOnLoad(Object o)
        {
            var go = o as GameObject ?? (o as Component)?.gameObject;
            if (go == null) return;
            var t = go.transform;
            while (t.parentT != null) t = t.parentT;
            t.gameObject.keepOnLoad = true;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var found = new List<T>();
            foreach (var go in Player.Objects())
            {
                if (!go.activeInHierarchy) continue;
                if (go is T g) found.Add(g);
                foreach (var c in go.components) if (c is T tc && !c.destroyed) found.Add(tc);
            }
            return found.ToArray();
        }

        public static T Instantiate<T>(T original) where T : Object { return Instantiate(original, null); }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            var go = original as GameObject ?? (original as Component)?.gameObject;
            // Other objects get a shallow field copy with the same name. Unity copies them through
            // serialisation and adds (Clone) to the name.
            if (go == null) return (T)original.MemberwiseClone();
            var copy = GameObject.CloneOf(go, parent);
            if (original is GameObject) return copy as T;
            return copy.GetComponent<T>();
        }

        internal Object ShallowCopy() { return (Object)MemberwiseClone(); }
    }
}
