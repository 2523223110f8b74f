// Stand-in for Unity's player (engine not available here): the player loop on a virtual clock, scenes, prefabs, and the host API.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class EnginePlayer
    {
        /// <summary>
        /// Every frame advances the clock by exactly this, whatever real time passes; in Unity,
        /// deltaTime follows the measured length of each frame.
        /// </summary>
        internal const float FrameTime = 1f / 30f;
        const int MaxPlaceholderDepth = 4;
        const float TimeEpsilon = 1e-4f;

        internal class Invocation { internal MonoBehaviour owner; internal string methodName; internal float time; internal bool done; }

        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<Object> toDestroy = new List<Object>();
        internal static List<Coroutine> routines = new List<Coroutine>();
        internal static List<Invocation> invokes = new List<Invocation>();
        static Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static List<string> sceneNames = new List<string>();
        static Dictionary<(Type, string), KeyValuePair<MethodInfo, Type>[]> methods = new Dictionary<(Type, string), KeyValuePair<MethodInfo, Type>[]>();
        static string pendingLevel, asyncLevel, clickLabel, prefsFile;
        static AsyncOperation asyncLoad;
        static bool inEndOfFrame;
        static float fixedTime;
        internal static string loadedLevelName = "";

        public static List<string> GuiDrawn { get; private set; } = new List<string>();
        public static string DataPath { get; set; }
        public static string PrefsFile { get { return prefsFile; } set { prefsFile = value; PlayerPrefs.Unload(); } }
        public static bool QuitRequested { get; internal set; }

        public static void RegisterScene(string name, Action build)
        {
            if (!scenes.ContainsKey(name)) sceneNames.Add(name);
            scenes[name] = build;
        }

        public static GameObject NewPrefab(string name)
        {
            GameObject prefab = new GameObject(name);
            prefab.prefab = true;
            return prefab;
        }

        public static void PressKey(KeyCode key) { Input.Press(key); }

        public static void Tap(Vector2 screenPosition) { Input.Tap(screenPosition); }

        public static void Swipe(Vector2 from, Vector2 delta, int moveFrames) { Input.Swipe(from, delta, moveFrames); }

        public static void ClickGui(string label) { clickLabel = label; }

        public static void Run(float seconds)
        {
            for (int n = (int)Math.Ceiling(seconds / FrameTime - 1e-3); n > 0; n--) Frame();
        }

        static void DestroyPending()
        {
            while (toDestroy.Count > 0)
            {
                List<Object> batch = new List<Object>(toDestroy);
                toDestroy.Clear();
                foreach (Object o in batch) DestroyNow(o);
            }
        }

        // One frame: Start, FixedUpdate (+ physics), Update, Invoke, coroutines, LateUpdate, OnGUI, end of frame,
        // Destroy, then a requested level load.
        public static void Frame()
        {
            DestroyPending(); // what a host call (a button pressed between frames) destroyed, as at the end of its frame
            LoadPendingLevel();
            WWW.WaitForPending();
            Time.Advance(FrameTime);
            Input.NextFrame();
            foreach (MonoBehaviour m in Behaviours(true))
            {
                if (!m.live || m.started) continue;
                m.started = true;
                Call(m, "Start", null);
            }
            fixedTime += Time.deltaTime;
            // Catch-up stops after ten fixed steps a frame, and the time left over stays in
            // fixedTime for later frames; Unity instead clamps the frame's time to
            // Time.maximumDeltaTime.
            for (int steps = 0; fixedTime >= Time.fixedDeltaTime - 1e-5f && steps < 10; steps++)
            {
                fixedTime -= Time.fixedDeltaTime;
                Time.inFixedStep = true;
                Pass("FixedUpdate");
                Physics.Simulate(Time.fixedDeltaTime);
                Time.inFixedStep = false;
            }
            Pass("Update");
            RunInvokes();
            RunCoroutines(false);
            Pass("LateUpdate");
            GUI.FrameStart(clickLabel);
            clickLabel = null;
            // OnGUI runs once a frame here, with at most one simulated click matched by its label;
            // Unity calls OnGUI once per GUI event (layout, repaint, input), usually several times
            // a frame.
            Pass("OnGUI");
            GuiDrawn = GUI.FrameEnd();
            RunCoroutines(true);
            DestroyPending();
            LoadPendingLevel();
            objects.RemoveAll(g => g.destroyed);
            routines.RemoveAll(c => c.done);
            invokes.RemoveAll(i => i.done);
        }

        public static void Reset()
        {
            foreach (GameObject g in objects)
            {
                g.destroyed = true;
                foreach (Component c in g.components) c.destroyed = true;
            }
            objects.Clear(); toDestroy.Clear(); routines.Clear(); invokes.Clear(); scenes.Clear(); sceneNames.Clear();
            pendingLevel = asyncLevel = clickLabel = null;
            asyncLoad = null;
            loadedLevelName = "";
            fixedTime = 0f;
            QuitRequested = false;
            GuiDrawn = new List<string>();
            Time.Reset();
            Input.Reset();
            Application.Reset();
            PlayerPrefs.Unload();
            GUI.ResetState();
            AudioListener.volume = 1f;
            AudioListener.pause = false;
            RenderTexture.active = null;
        }

        // Every serialized field of the object's (and its children's) scripts that should hold a Unity object and is null
        // gets a blank: a child object (or, for a field named "...prefab...", a separate prefab) with that component, or a
        // new asset; null arrays and lists become empty, strings "", [Serializable] classes a new instance.
        public static void FillPlaceholders(GameObject go, Func<Component, FieldInfo, bool> keepNull = null)
        {
            Fill(go, keepNull, 0);
        }

        static void Fill(GameObject go, Func<Component, FieldInfo, bool> keepNull, int depth)
        {
            foreach (Component c in go.GetComponentsInChildren<Component>(true))
            {
                if (!Serializer.IsEngineType(c.GetType())) FillFields(c, c, c.GetType(), keepNull, depth);
            }
        }

        static void FillFields(Component owner, object target, Type type, Func<Component, FieldInfo, bool> keepNull, int depth)
        {
            foreach (FieldInfo f in Serializer.Fields(type))
            {
                if (Serializer.IsEngineType(f.DeclaringType) || f.GetValue(target) != null || (keepNull != null && keepNull(owner, f))) continue;
                object value = Placeholder(owner, f.FieldType, f.Name, keepNull, depth);
                if (value != null) f.SetValue(target, value);
            }
        }

        static object Placeholder(Component owner, Type t, string fieldName, Func<Component, FieldInfo, bool> keepNull, int depth)
        {
            if (t == typeof(string)) return "";
            if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
            if (Serializer.IsList(t)) return Activator.CreateInstance(t);
            if (t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t))
            {
                if (depth >= MaxPlaceholderDepth || t.IsAbstract || t == typeof(Component)) return null;
                bool asPrefab = fieldName.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0;
                GameObject g = asPrefab ? NewPrefab(fieldName) : new GameObject(fieldName);
                if (!asPrefab)
                {
                    g.SetActive(false);
                    g.transform.Attach(owner.transform);
                }
                Component c = t == typeof(GameObject) ? null : g.AddComponent(t);
                Fill(g, keepNull, depth + 1);
                g.SetActive(true);
                return t == typeof(GameObject) ? (object)g : c;
            }
            if (typeof(Object).IsAssignableFrom(t))
            {
                if (t.IsAbstract || t == typeof(Object) || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null) return null;
                return Activator.CreateInstance(t, true);
            }
            if (!t.IsValueType && Serializer.IsSerializable(t, false) && !(t.Namespace ?? "").StartsWith("UnityEngine") && depth < MaxPlaceholderDepth)
            {
                object o = Activator.CreateInstance(t, true);
                FillFields(owner, o, t, keepNull, depth + 1);
                return o;
            }
            return null;
        }

        // ---- the scene ----

        // Live objects of the scene (kept ones included): active, not prefabs, not destroyed.
        internal static IEnumerable<Object> SceneObjects(Type type, string tag = null)
        {
            for (int i = 0; i < objects.Count; i++)
            {
                GameObject go = objects[i];
                if (go.destroyed || (tag != null && go.tag != tag)) continue;
                if (type == typeof(GameObject)) { if (InScene(go)) yield return go; continue; }
                int inScene = 0;
                for (int j = 0; j < go.components.Count; j++)
                {
                    if (!type.IsInstanceOfType(go.components[j])) continue;
                    if (inScene == 0) inScene = InScene(go) ? 1 : -1;
                    if (inScene > 0) yield return go.components[j];
                }
            }
        }

        static bool InScene(GameObject go) { return go.activeInHierarchy && !go.IsPrefab; }

        // Scripts on active scene objects: those enabled (and awake), or all that are awake.
        static List<MonoBehaviour> Behaviours(bool enabledOnly)
        {
            List<MonoBehaviour> found = new List<MonoBehaviour>();
            foreach (GameObject go in objects)
            {
                if (go.destroyed || (!enabledOnly && (!go.activeInHierarchy || go.IsPrefab))) continue;
                foreach (Component c in go.components)
                {
                    MonoBehaviour m = c as MonoBehaviour;
                    if ((object)m != null && !m.destroyed && (enabledOnly ? m.live : m.awoken)) found.Add(m);
                }
            }
            return found;
        }

        static void Pass(string message)
        {
            foreach (MonoBehaviour m in Behaviours(true)) if (m.live && m.started) Call(m, message, null);
        }

        // Brings a script's messages in line with its state: Awake when it first is on an active scene object,
        // OnEnable / OnDisable when it becomes (in)active and enabled; its coroutines stop when its object goes inactive.
        internal static void Refresh(Component c)
        {
            MonoBehaviour m = c as MonoBehaviour;
            if ((object)m == null || m.destroyed || m.go == null) return;
            bool active = m.go.activeInHierarchy && !m.go.IsPrefab;
            if (active && !m.awoken)
            {
                m.awoken = true;
                Call(m, "Awake", null);
                active = !m.destroyed && m.go.activeInHierarchy;
            }
            bool on = active && m.isEnabled;
            if (on != m.live)
            {
                m.live = on;
                Call(m, on ? "OnEnable" : "OnDisable", null);
            }
            if (!active) foreach (Coroutine r in routines) if ((object)r.owner == m) r.done = true;
        }

        internal static void RefreshTree(Transform t)
        {
            List<Component> all = new List<Component>();
            foreach (Transform x in t.GetComponentsInChildren<Transform>(true)) all.AddRange(x.go.components);
            foreach (Component c in all) Refresh(c);
        }

        static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            GameObject g = o as GameObject;
            Component component = o as Component;
            if (g == null && component == null) { o.destroyed = true; return; }
            List<Component> all = new List<Component>();
            if (g != null) foreach (Transform x in g.GetComponentsInChildren<Transform>(true)) all.AddRange(x.go.components);
            else all.Add(component);
            foreach (Component c in all)
            {
                MonoBehaviour m = c as MonoBehaviour;
                if ((object)m != null && m.live) { m.live = false; Call(m, "OnDisable", null); }
            }
            foreach (Component c in all)
            {
                MonoBehaviour m = c as MonoBehaviour;
                if ((object)m != null && m.awoken && !m.destroyed) Call(m, "OnDestroy", null);
            }
            if (g != null) g.transform.Attach(null);
            else component.go.components.Remove(component);
            foreach (Component c in all)
            {
                c.destroyed = true;
                c.go.destroyed |= g != null;
                foreach (Coroutine r in routines) if ((object)r.owner == c) r.done = true;
                foreach (Invocation i in invokes) if ((object)i.owner == c) i.done = true;
            }
        }

        // ---- levels ----

        internal static bool IsLoading { get { return pendingLevel != null || asyncLoad != null; } }

        internal static bool CanLoad(string name)
        {
            if (name != null && scenes.ContainsKey(name)) return true;
            Debug.LogError("Level '" + name + "' (-1) couldn't be loaded because it has not been added to the build settings.");
            return false;
        }

        internal static void LoadLevel(string name) { if (CanLoad(name)) pendingLevel = name; }

        internal static AsyncOperation LoadLevelAsync(string name)
        {
            if (!CanLoad(name)) return null;
            asyncLevel = name;
            return asyncLoad = new AsyncOperation();
        }

        static void LoadPendingLevel()
        {
            string name = pendingLevel;
            AsyncOperation done = null;
            if (name == null && asyncLoad != null && asyncLoad.allowSceneActivation)
            {
                name = asyncLevel;
                done = asyncLoad;
                asyncLoad = null;
            }
            pendingLevel = null;
            if (name == null) return;
            foreach (GameObject go in objects.ToArray())
            {
                if (!go.destroyed && go.transform.parent == null && !go.prefab && !go.keep) DestroyNow(go);
            }
            objects.RemoveAll(g => g.destroyed);
            bool first = loadedLevelName == "";
            loadedLevelName = name;
            try { scenes[name](); }
            catch (Exception e) { Debug.LogException(e); }
            if (done != null) done.isDone = true;
            // As in Unity's player, the first scene is not announced.
            int level = sceneNames.IndexOf(name);
            if (!first) foreach (MonoBehaviour m in Behaviours(false)) Call(m, "OnLevelWasLoaded", level);
        }

        // ---- messages ----

        // Methods of that name on the type and its bases (the script's own classes), most derived first, with the type of
        // their one parameter (null: none).
        static KeyValuePair<MethodInfo, Type>[] Methods(Type type, string name)
        {
            (Type, string) key = (type, name);
            KeyValuePair<MethodInfo, Type>[] found;
            if (methods.TryGetValue(key, out found)) return found;
            List<KeyValuePair<MethodInfo, Type>> list = new List<KeyValuePair<MethodInfo, Type>>();
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    ParameterInfo[] ps = m.GetParameters();
                    if (m.Name == name && !m.IsGenericMethodDefinition && ps.Length <= 1)
                    {
                        list.Add(new KeyValuePair<MethodInfo, Type>(m, ps.Length == 1 ? ps[0].ParameterType : null));
                    }
                }
            }
            return methods[key] = list.ToArray();
        }

        internal static MethodInfo FindMethod(Type type, string name)
        {
            foreach (KeyValuePair<MethodInfo, Type> m in Methods(type, name)) if (m.Value == null) return m.Key;
            return null;
        }

        // Calls the script's method of that name (with the argument if it takes one); a returned IEnumerator runs as a
        // coroutine; an exception is logged, as Unity does. False if the script has no such method.
        static bool Call(MonoBehaviour m, string name, object arg)
        {
            MethodInfo method = null;
            object[] args = null;
            foreach (KeyValuePair<MethodInfo, Type> candidate in Methods(m.GetType(), name))
            {
                if (candidate.Value != null && arg != null && candidate.Value.IsInstanceOfType(arg))
                {
                    method = candidate.Key;
                    args = new object[] { arg };
                    break;
                }
                if (candidate.Value == null && method == null) method = candidate.Key;
            }
            if (method == null) return false;
            try
            {
                IEnumerator routine = method.Invoke(m, BindingFlags.DoNotWrapExceptions, null, args, null) as IEnumerator;
                if (routine != null) StartCoroutine(m, routine);
            }
            catch (Exception e) { Debug.LogException(e); }
            return true;
        }

        internal static void SendMessage(GameObject go, string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            if (go.activeInHierarchy && !go.IsPrefab)
            {
                foreach (Component c in go.components.ToArray())
                {
                    MonoBehaviour m = c as MonoBehaviour;
                    if ((object)m != null && !m.destroyed && Call(m, methodName, value)) received = true;
                }
            }
            if (!received && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        static void RunInvokes()
        {
            foreach (Invocation i in invokes.ToArray())
            {
                if (i.done || i.time - TimeEpsilon > Time.time) continue;
                i.done = true;
                if (i.owner.destroyed) continue;
                if (FindMethod(i.owner.GetType(), i.methodName) == null)
                {
                    Debug.LogError("Trying to Invoke method: " + i.owner.GetType().Name + "." + i.methodName + " couldn't be called.");
                    continue;
                }
                Call(i.owner, i.methodName, null);
            }
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) { Debug.LogError("StartCoroutine - routine is null"); return null; }
            if (owner.destroyed || !owner.go.activeInHierarchy || owner.go.IsPrefab)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine { owner = owner, routine = routine };
            routines.Add(c);
            Resume(c);
            return c;
        }

        static void Resume(Coroutine c)
        {
            bool more;
            try { more = c.routine.MoveNext(); }
            catch (Exception e) { Debug.LogException(e); more = false; }
            if (!more || c.done)
            {
                c.done = true;
                // A coroutine that waited for this one (yield return StartCoroutine(...)) goes on at once.
                if (more) return;
                foreach (Coroutine waiting in routines.ToArray())
                {
                    if (!waiting.done && ReferenceEquals(waiting.wait, c) && !waiting.owner.destroyed && waiting.owner.go.activeInHierarchy) Resume(waiting);
                }
                return;
            }
            c.wait = c.routine.Current;
            c.frame = Time.frameCount;
            c.atEndOfFrame = inEndOfFrame;
            WaitForSeconds w = c.wait as WaitForSeconds;
            if (w != null) c.until = Time.time + w.seconds;
        }

        // WaitForEndOfFrame: the end of this frame; anything else at the earliest next frame: WaitForSeconds when its
        // (scaled) time is up, a Coroutine when it has finished, AsyncOperation and WWW when done, other values at once.
        static bool Ready(Coroutine c, bool endOfFrame)
        {
            if (c.wait is WaitForEndOfFrame) return endOfFrame && (c.frame < Time.frameCount || !c.atEndOfFrame);
            if (endOfFrame || c.frame >= Time.frameCount) return false;
            if (c.wait is WaitForSeconds) return Time.time >= c.until - TimeEpsilon;
            if (c.wait is Coroutine) return ((Coroutine)c.wait).done;
            if (c.wait is AsyncOperation) return ((AsyncOperation)c.wait).isDone;
            if (c.wait is WWW) return ((WWW)c.wait).isDone;
            return true;
        }

        static void RunCoroutines(bool endOfFrame)
        {
            inEndOfFrame = endOfFrame;
            foreach (Coroutine c in routines.ToArray())
            {
                if (c.done || !Ready(c, endOfFrame)) continue;
                if (c.owner.destroyed || !c.owner.go.activeInHierarchy) { c.done = true; continue; }
                Resume(c);
            }
            inEndOfFrame = false;
        }
    }
}
