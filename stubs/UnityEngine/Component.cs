// Stand-in for the engine (UnityEngine): components, behaviours, scripts and coroutines, for running the game's scripts off the engine.
using System;
using System.Collections;

namespace UnityEngine
{
    public class Component : Object
    {
        // The object a component being created belongs to (components are made only by AddComponent).
        [ThreadStatic]
        internal static GameObject constructing;

        private readonly GameObject owner;
        internal bool awoken;
        internal bool started;
        internal bool enabledSent;
        internal bool destroying;

        public Component()
        {
            owner = constructing;
        }

        public GameObject gameObject => owner;

        public Transform transform => owner.transform;

        // Called once a frame while the object is active in hierarchy (and, for behaviours, enabled), after Update and OnGUI.
        protected internal virtual void OnEngineFrame()
        {
        }

        // Called on each component of a clone after all fields are copied and remapped.
        protected internal virtual void OnCloned(Component original)
        {
        }

        public T GetComponent<T>() => owner.GetComponent<T>();

        public T GetComponentInChildren<T>(bool includeInactive = false) => owner.GetComponentInChildren<T>(includeInactive);

        public T[] GetComponentsInChildren<T>() => owner.GetComponentsInChildren<T>();

        public T GetComponentInParent<T>() => owner.GetComponentInParent<T>();

        public void BroadcastMessage(string methodName, SendMessageOptions options) => owner.BroadcastMessage(methodName, options);

        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) => owner.BroadcastMessage(methodName, parameter, options);
    }

    public class Behaviour : Component
    {
        private bool isEnabled = true;

        public bool enabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled != value)
                {
                    isEnabled = value;
                    EngineHost.SyncEnabled(this);
                }
            }
        }

        public bool isActiveAndEnabled => isEnabled && !destroyed && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        // Runs to the first yield at once; resumes in later frames (see EngineHost.Step).
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
            {
                throw new ArgumentNullException("routine");
            }
            if (destroyed || !gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine(this, routine);
            EngineHost.coroutines.Add(co);
            co.Advance();
            return co;
        }
    }

    public sealed class Coroutine
    {
        internal readonly MonoBehaviour owner;
        private readonly IEnumerator routine;
        private object waitFor;
        private int frame;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
        }

        // A yielded value waits a frame; a WWW waits until it is done.
        internal bool Ready
        {
            get
            {
                if (done || frame >= Time.frameCount)
                {
                    return false;
                }
                return waitFor is WWW w ? w.isDone : true;
            }
        }

        internal void Advance()
        {
            frame = Time.frameCount;
            bool more;
            try
            {
                more = routine.MoveNext();
            }
            catch (Exception e)
            {
                EngineHost.Report(e);
                more = false;
            }
            if (!more)
            {
                done = true;
                return;
            }
            waitFor = routine.Current;
        }
    }
}
