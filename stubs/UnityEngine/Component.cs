// Stand-in for the Unity engine: components, behaviours and coroutines.
using System.Collections;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject owner;
        internal bool awoken, started;

        public GameObject gameObject { get { return owner; } }
        public Transform transform { get { return owner.transform; } }
        public T GetComponent<T>() { return owner.GetComponent<T>(); }

        internal override string NameOf() { return owner != null ? owner.name : base.NameOf(); }
        internal override void Rename(string n) { if (owner != null) owner.name = n; else base.Rename(n); }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class Coroutine
    {
        internal readonly IEnumerator routine;
        internal readonly MonoBehaviour owner;
        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; this.routine = routine; }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var co = new Coroutine(this, routine);
            // After the first step, the player resumes the routine once a frame whatever it
            // yields, so WaitForSeconds waits only one frame here, unlike in Unity.
            if (routine.MoveNext()) Player.AddCoroutine(co);
            return co;
        }
    }
}
