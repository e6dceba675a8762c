// Stand-in for the engine (UnityEngine): the host's hooks and the frame loop (object lifetime, messages, coroutines, scenes), for running the game's scripts off the engine.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineHost
    {
        internal static readonly List<GameObject> live = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<Object> pendingDestroy = new List<Object>();
        private static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        private static readonly Dictionary<Type, Dictionary<string, MethodInfo[]>> messageCache = new Dictionary<Type, Dictionary<string, MethodInfo[]>>();
        private static readonly string[] builtinLayers = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" };
        private static string[] buildList = new string[0];
        private static Action<string> builder;
        private static string pendingScene;

        // Layer names by number (built-ins plus SetLayerName); LayerMask reads them.
        public static readonly string[] LayerNames = new string[32];

        // Exceptions thrown by scripts' messages and coroutines: logged and kept here, as the engine logs them and goes on.
        public static readonly List<Exception> Exceptions = new List<Exception>();

        public static bool QuitRequested { get; set; }

        public static string LastOpenedURL { get; set; }

        static EngineHost()
        {
            ResetLayers();
        }

        // Destroys every object at once (no messages) and clears the engine's state.
        public static void Reset()
        {
            foreach (GameObject go in live)
            {
                go.destroyed = true;
                foreach (Component c in go.components)
                {
                    c.destroyed = true;
                }
            }
            live.Clear();
            coroutines.Clear();
            pendingDestroy.Clear();
            pressed.Clear();
            keysDown.Clear();
            Exceptions.Clear();
            buildList = new string[0];
            builder = null;
            pendingScene = null;
            QuitRequested = false;
            LastOpenedURL = null;
            ResetLayers();
            Time.Reset();
            Application.loadedLevel = 0;
            Application.loadedLevelName = string.Empty;
            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None;
            Screen.sleepTimeout = SleepTimeout.SystemSetting;
            PlayerPrefs.Unload();
        }

        private static void ResetLayers()
        {
            Array.Clear(LayerNames, 0, LayerNames.Length);
            Array.Copy(builtinLayers, LayerNames, builtinLayers.Length);
        }

        public static void SetLayerName(int layer, string name) => LayerNames[layer] = name;

        public static void SetScenes(string[] buildList, Action<string> buildScene)
        {
            EngineHost.buildList = buildList ?? new string[0];
            builder = buildScene;
        }

        public static void PressKey(KeyCode key) => pressed.Add(key);

        public static void SetPaused(bool paused)
        {
            foreach (GameObject go in live.ToArray())
            {
                if (go.activeInHierarchy)
                {
                    foreach (Component c in go.components.ToArray())
                    {
                        if (c is MonoBehaviour && !c.destroyed)
                        {
                            Call(c, "OnApplicationPause", paused, true);
                        }
                    }
                }
            }
        }

        // Frames of 1/30 s.
        public static void Run(float seconds)
        {
            const float frame = 1f / 30f;
            int steps = (int)Math.Ceiling(seconds / frame - 1e-4);
            for (int i = 0; i < steps; i++)
            {
                Step(frame);
            }
        }

        // One frame: time, Start, Update, OnGUI, OnEngineFrame, coroutines; then destroys and a requested load.
        public static void Step(float seconds)
        {
            Time.Advance(seconds);
            keysDown.Clear();
            keysDown.UnionWith(pressed);
            pressed.Clear();

            foreach (MonoBehaviour b in Behaviours())
            {
                if (!b.started && b.awoken && b.isActiveAndEnabled)
                {
                    b.started = true;
                    Call(b, "Start", null, false);
                }
            }
            foreach (string message in new[] { "Update", "OnGUI" })
            {
                foreach (MonoBehaviour b in Behaviours())
                {
                    if (b.started && b.isActiveAndEnabled)
                    {
                        Call(b, message, null, false);
                    }
                }
            }
            foreach (GameObject go in live.ToArray())
            {
                foreach (Component c in go.components.ToArray())
                {
                    Behaviour b = c as Behaviour;
                    if (!c.destroyed && go.activeInHierarchy && (b == null || b.enabled))
                    {
                        try
                        {
                            c.OnEngineFrame();
                        }
                        catch (Exception e)
                        {
                            Report(e);
                        }
                    }
                }
            }
            // Coroutines resume only after OnGUI and the frame hooks, later in the frame than in
            // Unity, where a coroutine that yielded for a frame resumes right after Update.
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (co.owner.destroyed || !co.owner.gameObject.activeInHierarchy)
                {
                    co.done = true;
                }
                else if (co.Ready)
                {
                    co.Advance();
                }
            }
            coroutines.RemoveAll(co => co.done);
            keysDown.Clear();

            while (pendingDestroy.Count > 0)
            {
                Object[] batch = pendingDestroy.ToArray();
                pendingDestroy.Clear();
                foreach (Object o in batch)
                {
                    DestroyNow(o);
                }
            }
            if (pendingScene != null)
            {
                string scene = pendingScene;
                pendingScene = null;
                LoadScene(scene);
            }
        }

        private static List<MonoBehaviour> Behaviours()
        {
            List<MonoBehaviour> all = new List<MonoBehaviour>();
            foreach (GameObject go in live)
            {
                foreach (Component c in go.components)
                {
                    if (c is MonoBehaviour)
                    {
                        all.Add((MonoBehaviour)c);
                    }
                }
            }
            return all;
        }

        // Loads now: every object not kept by DontDestroyOnLoad goes, then the builder fills the scene.
        public static void LoadScene(string name)
        {
            foreach (GameObject go in live.ToArray())
            {
                if (ReferenceEquals(go.transform.parentT, null) && !go.keepOnLoad)
                {
                    DestroyNow(go);
                }
            }
            Application.loadedLevel = Array.IndexOf(buildList, name);
            Application.loadedLevelName = name;
            builder?.Invoke(name);
        }

        internal static void RequestLoad(string name)
        {
            if (builder == null || Array.IndexOf(buildList, name) < 0)
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it is not in the build list.");
                return;
            }
            pendingScene = name;
        }

        internal static string SceneAt(int index) => index >= 0 && index < buildList.Length ? buildList[index] : "#" + index;

        internal static List<GameObject> Subtree(GameObject root)
        {
            List<GameObject> all = new List<GameObject>();
            AddSubtree(root.transform, all);
            return all;
        }

        private static void AddSubtree(Transform t, List<GameObject> all)
        {
            all.Add(t.gameObject);
            foreach (Transform c in t.children)
            {
                AddSubtree(c, all);
            }
        }

        // After any change that may alter activeInHierarchy under root: Awake the newly active
        // components, send OnEnable/OnDisable, stop coroutines of objects gone inactive.
        internal static void Refresh(GameObject root)
        {
            foreach (GameObject go in Subtree(root))
            {
                foreach (Component c in go.components.ToArray())
                {
                    if (c.destroyed)
                    {
                        continue;
                    }
                    if (!c.awoken && go.activeInHierarchy)
                    {
                        c.awoken = true;
                        if (c is MonoBehaviour)
                        {
                            Call(c, "Awake", null, false);
                        }
                    }
                    SyncEnabled(c);
                }
            }
            foreach (Coroutine co in coroutines)
            {
                if (!co.owner.gameObject.activeInHierarchy)
                {
                    co.done = true;
                }
            }
        }

        internal static void SyncEnabled(Component c)
        {
            Behaviour b = c as Behaviour;
            bool on = c.awoken && !c.destroying && !c.destroyed && c.gameObject.activeInHierarchy && (b == null || b.enabled);
            if (on != c.enabledSent)
            {
                c.enabledSent = on;
                if (c is MonoBehaviour)
                {
                    Call(c, on ? "OnEnable" : "OnDisable", null, false);
                }
            }
        }

        internal static void QueueDestroy(Object o) => pendingDestroy.Add(o);

        internal static void DestroyNow(Object o)
        {
            if (o.destroyed)
            {
                return;
            }
            Component comp = o as Component;
            if (o is GameObject go)
            {
                if (go.destroying)
                {
                    return;
                }
                List<GameObject> all = Subtree(go);
                foreach (GameObject g in all)
                {
                    g.destroying = true;
                }
                foreach (GameObject g in all)
                {
                    foreach (Component c in g.components.ToArray())
                    {
                        EndComponent(c);
                    }
                }
                go.transform.Attach(null);
                foreach (GameObject g in all)
                {
                    g.destroyed = true;
                    foreach (Component c in g.components)
                    {
                        c.destroyed = true;
                    }
                }
                live.RemoveAll(g => g.destroyed);
            }
            else if (comp is Transform)
            {
                Debug.LogError("Destroying a Transform component is not permitted; destroy the GameObject instead.");
            }
            else if (!ReferenceEquals(comp, null))
            {
                if (!comp.destroying)
                {
                    EndComponent(comp);
                    comp.gameObject.components.Remove(comp);
                    comp.destroyed = true;
                }
            }
            else
            {
                o.destroyed = true;
            }
        }

        private static void EndComponent(Component c)
        {
            c.destroying = true;
            SyncEnabled(c);
            if (c.awoken && c is MonoBehaviour)
            {
                Call(c, "OnDestroy", null, false);
            }
        }

        // Calls a message by name (any access, inherited too) with no argument or one; false when the type has none.
        internal static bool Call(Component target, string name, object arg, bool hasArg)
        {
            MethodInfo[] candidates = FindMessage(target.GetType(), name);
            MethodInfo none = candidates[0], one = candidates[1];
            object[] args;
            MethodInfo m;
            Type p = one == null ? null : one.GetParameters()[0].ParameterType;
            bool fits = p != null && (arg == null ? !p.IsValueType : p.IsInstanceOfType(arg));
            if (hasArg && fits)
            {
                m = one;
                args = new[] { arg };
            }
            else if (none != null)
            {
                m = none;
                args = null;
            }
            else if (!hasArg && p != null)
            {
                m = one;
                args = new[] { p.IsValueType ? Activator.CreateInstance(p) : null };
            }
            else
            {
                return false;
            }
            try
            {
                m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Report(e.InnerException ?? e);
            }
            return true;
        }

        // [0]: the method without parameters, [1]: the one with one parameter; the most derived first.
        private static MethodInfo[] FindMessage(Type type, string name)
        {
            if (!messageCache.TryGetValue(type, out Dictionary<string, MethodInfo[]> byName))
            {
                byName = messageCache[type] = new Dictionary<string, MethodInfo[]>();
            }
            if (!byName.TryGetValue(name, out MethodInfo[] found))
            {
                found = new MethodInfo[2];
                for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Component); t = t.BaseType)
                {
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        int n = m.GetParameters().Length;
                        if (m.Name == name && n < 2 && found[n] == null && !m.IsGenericMethodDefinition)
                        {
                            found[n] = m;
                        }
                    }
                }
                byName[name] = found;
            }
            return found;
        }

        // Host hook too: an exception from a script, kept in Exceptions and logged.
        public static void Report(Exception e)
        {
            Exceptions.Add(e);
            Debug.LogException(e);
        }
    }
}
