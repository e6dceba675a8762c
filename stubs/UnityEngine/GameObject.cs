// Stand-in for the engine (UnityEngine): game objects holding components in a hierarchy, for running the game's scripts off the engine.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum SendMessageOptions
    {
        RequireReceiver = 0,
        DontRequireReceiver = 1,
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool selfActive = true;
        internal bool keepOnLoad;
        internal bool destroying;
        private Transform tr;

        public GameObject(string name) : this(name, typeof(Transform), false)
        {
        }

        // A RectTransform among the types replaces the Transform.
        public GameObject(string name, params Type[] components)
            : this(name, Array.IndexOf(components, typeof(RectTransform)) >= 0 ? typeof(RectTransform) : typeof(Transform), false)
        {
            foreach (Type t in components)
            {
                if (!typeof(Transform).IsAssignableFrom(t))
                {
                    AddComponent(t);
                }
            }
        }

        internal GameObject(string name, Type transformType, bool internalCtor)
        {
            this.name = name;
            tr = (Transform)CreateComponent(transformType);
            EngineHost.live.Add(this);
        }

        public Transform transform => tr;

        /// <summary>
        /// Any string is accepted as a tag here, while Unity rejects, with an error, a tag the
        /// project does not define.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        /// <summary>
        /// Any int is stored here, while Unity refuses a layer outside 0 to 31 and logs an error.
        /// </summary>
        public int layer { get; set; }

        public bool activeSelf => selfActive;

        public bool activeInHierarchy
        {
            get
            {
                for (GameObject g = this; !ReferenceEquals(g, null); g = ReferenceEquals(g.tr.parentT, null) ? null : g.tr.parentT.gameObject)
                {
                    if (!g.selfActive || g.destroyed)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (selfActive != value)
            {
                selfActive = value;
                EngineHost.Refresh(this);
            }
        }

        // Creates a component without messages; the caller decides when Awake may run.
        internal Component CreateComponent(Type t)
        {
            GameObject previous = Component.constructing;
            Component.constructing = this;
            Component c;
            try
            {
                c = (Component)Activator.CreateInstance(t, true);
            }
            finally
            {
                Component.constructing = previous;
            }
            components.Add(c);
            return c;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (destroyed || componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
            {
                Debug.LogError("AddComponent failed: " + componentType + " on " + name);
                return null;
            }
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                Debug.LogError("Can't add a second Transform to " + name);
                return null;
            }
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (ReferenceEquals(GetComponent(req.m_Type0), null))
                {
                    AddComponent(req.m_Type0);
                }
            }
            Component c = CreateComponent(componentType);
            EngineHost.Refresh(this);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
            {
                if (c is T t && !c.destroyed)
                {
                    return t;
                }
            }
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
            {
                if (type.IsInstanceOfType(c) && !c.destroyed)
                {
                    return c;
                }
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            List<T> found = new List<T>();
            foreach (Component c in components)
            {
                if (c is T t && !c.destroyed)
                {
                    found.Add(t);
                }
            }
            return found.ToArray();
        }

        // Depth first, self included; only objects active in hierarchy unless includeInactive.
        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            T[] all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> found = new List<T>();
            foreach (GameObject go in EngineHost.Subtree(this))
            {
                if (includeInactive || go.activeInHierarchy)
                {
                    found.AddRange(go.GetComponents<T>());
                }
            }
            return found.ToArray();
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = tr; !ReferenceEquals(t, null); t = t.parentT)
            {
                if (t.gameObject.activeInHierarchy)
                {
                    T found = t.gameObject.GetComponent<T>();
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
            return default(T);
        }

        public void SendMessage(string methodName, object value) => Deliver(methodName, value, true, SendMessageOptions.RequireReceiver, false);

        public void SendMessage(string methodName, object value, SendMessageOptions options) => Deliver(methodName, value, true, options, false);

        public void BroadcastMessage(string methodName, SendMessageOptions options) => Deliver(methodName, null, false, options, true);

        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) => Deliver(methodName, parameter, true, options, true);

        private void Deliver(string methodName, object value, bool hasValue, SendMessageOptions options, bool broadcast)
        {
            bool received = false;
            foreach (GameObject go in broadcast ? EngineHost.Subtree(this) : new List<GameObject> { this })
            {
                if (!go.activeInHierarchy)
                {
                    continue;
                }
                foreach (Component c in go.components.ToArray())
                {
                    if (c is MonoBehaviour && !c.destroyed && EngineHost.Call(c, methodName, value, hasValue))
                    {
                        received = true;
                    }
                }
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }

        // The first object active in hierarchy with that name.
        public static GameObject Find(string name)
        {
            // A name holding '/' is compared whole here, while Unity reads it as a path through
            // the hierarchy.
            foreach (GameObject go in EngineHost.live)
            {
                if (go.activeInHierarchy && go.name == name)
                {
                    return go;
                }
            }
            return null;
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            GameObject[] all = FindGameObjectsWithTag(tag);
            return all.Length > 0 ? all[0] : null;
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            // A tag that is not defined just matches nothing here, unlike Unity, which throws for
            // it.
            List<GameObject> found = new List<GameObject>();
            foreach (GameObject go in EngineHost.live)
            {
                if (go.activeInHierarchy && go.tag == tag)
                {
                    found.Add(go);
                }
            }
            return found.ToArray();
        }
    }
}
