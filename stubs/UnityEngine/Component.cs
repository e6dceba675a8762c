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

        public string tag
        {
            get => owner.tag;
            set => owner.tag = value;
        }

        public bool CompareTag(string t) => owner.tag == t;

        // Called once a frame while the object is active in hierarchy (and, for behaviours, enabled), after Update and OnGUI.
        protected internal virtual void OnEngineFrame()
        {
        }

        // Called on each component of a clone after all fields are copied and remapped.
        protected internal virtual void OnCloned(Component original)
        {
        }

        public T GetComponent<T>() => owner.GetComponent<T>();

        public Component GetComponent(Type type) => owner.GetComponent(type);

        public T[] GetComponents<T>() => owner.GetComponents<T>();

        public T GetComponentInChildren<T>(bool includeInactive = false) => owner.GetComponentInChildren<T>(includeInactive);

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => owner.GetComponentsInChildren<T>(includeInactive);

        public T GetComponentInParent<T>(bool includeInactive = false) => owner.GetComponentInParent<T>(includeInactive);

        public void SendMessage(string methodName) => owner.SendMessage(methodName);

        public void SendMessage(string methodName, object value) => owner.SendMessage(methodName, value);

        public void SendMessage(string methodName, SendMessageOptions options) => owner.SendMessage(methodName, options);

        public void SendMessage(string methodName, object value, SendMessageOptions options) => owner.SendMessage(methodName, value, options);

        public void BroadcastMessage(string methodName) => owner.BroadcastMessage(methodName);

        public void BroadcastMessage(string methodName, object parameter) => owner.BroadcastMessage(methodName, parameter);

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

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null && routine.owner == this)
            {
                routine.done = true;
            }
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine co in EngineHost.coroutines)
            {
                if (ReferenceEquals(co.owner, this))
                {
                    co.done = true;
                }
            }
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        private readonly IEnumerator routine;
        private object waitFor;
        private Coroutine waiter;
        private int frame;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
        }

        // A yielded value waits a frame; a WWW, AsyncOperation or Coroutine waits until it is done.
        internal bool Ready
        {
            get
            {
                if (done || frame >= Time.frameCount)
                {
                    return false;
                }
                return waitFor is WWW w ? w.isDone
                    : waitFor is AsyncOperation op ? op.isDone
                    : waitFor is Coroutine co ? co.done
                    : true;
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
                // A coroutine waiting for this one goes on at once.
                if (waiter != null && !waiter.done && waiter.waitFor == this)
                {
                    waiter.Advance();
                }
                return;
            }
            waitFor = routine.Current;
            if (waitFor is IEnumerator nested)
            {
                waitFor = owner.StartCoroutine(nested);
            }
            if (waitFor is Coroutine child)
            {
                child.waiter = this;
            }
        }
    }
}
