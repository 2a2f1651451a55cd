// Plain stand-in for the Unity player loop. Not a Unity type: host/ drives it to play the engine's
// part (assets, scenes by build index, frames, mouse input). It runs the scripts' lifecycle as Unity
// does: Awake, Start, FixedUpdate with the physics step, mouse events, Update, coroutines, delayed
// destruction and scene loads at the end of a frame, and a main-thread SynchronizationContext.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class Engine
    {
        public const float FixedDeltaTime = 0.02f;

        internal static bool buildingAssets;
        static int deferAwake;
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();
        static readonly List<KeyValuePair<string, Action>> scenes = new List<KeyValuePair<string, Action>>();
        static readonly Dictionary<string, MethodInfo> messages = new Dictionary<string, MethodInfo>();
        static MainThreadContext context;
        static int pendingScene = -1;
        static float fixedAccum;
        static Collider2D hovered, pressed;

        internal static int activeScene = -1;
        internal static int frameCount;
        internal static float time;

        public static bool QuitRequested { get; internal set; }
        public static IEnumerable<GameObject> Objects { get { return live(); } }
        public static string ActiveSceneName { get { return activeScene < 0 ? "" : scenes[activeScene].Key; } }

        // ---- set-up by the host ----

        /// <summary>Objects created inside build are prefab assets: they run no callback.</summary>
        public static void BuildAssets(Action build)
        {
            buildingAssets = true;
            try { build(); } finally { buildingAssets = false; }
        }

        public static void AddAsset(string path, Object asset) { assets[path] = asset; }

        public static void AddLayer(int index, string name) { LayerMask.names[index] = name; }

        /// <summary>Scenes take build indexes in the order they are added.</summary>
        public static void AddScene(string name, Action build) { scenes.Add(new KeyValuePair<string, Action>(name, build)); }

        /// <summary>Runs [RuntimeInitializeOnLoadMethod] methods around the load of the first scene.</summary>
        public static void Boot(int firstScene = 0)
        {
            context = new MainThreadContext();
            SynchronizationContext.SetSynchronizationContext(context);
            runInitMethods(RuntimeInitializeLoadType.BeforeSceneLoad);
            loadScene(firstScene);
            runInitMethods(RuntimeInitializeLoadType.AfterSceneLoad);
        }

        // ---- input from the host ----

        public static void SetMousePosition(Vector2 screen) { Input.mousePos = new Vector3(screen.x, screen.y, 0); }
        public static void SetMouseButton(bool down)
        {
            if (down == Input.held) return;
            Input.held = down;
            if (down) Input.down = true; else Input.up = true;
        }
        public static void Scroll(float delta) { Input.scroll = new Vector2(0, delta); }

        // ---- the frame ----

        public static void Frame(float dt)
        {
            frameCount++;
            time += dt;
            context.pump();
            foreach (MonoBehaviour mb in behaviours())
            {
                if (!mb.started && mb.awoken && mb.enabled && !mb.destroyed && mb.gameObject.activeInHierarchy)
                {
                    mb.started = true;
                    send(mb, "Start");
                }
            }
            // At most ten fixed steps, 0.2 s of game time, are caught up in one frame. Unity's
            // default Maximum Allowed Timestep allows about a third of a second.
            fixedAccum = Math.Min(fixedAccum + dt, 10 * FixedDeltaTime);
            while (fixedAccum >= FixedDeltaTime)
            {
                fixedAccum -= FixedDeltaTime;
                foreach (MonoBehaviour mb in running()) send(mb, "FixedUpdate");
                physicsStep(FixedDeltaTime);
            }
            mouseEvents();
            foreach (MonoBehaviour mb in running()) send(mb, "Update");
            context.pump();
            runCoroutines();
            endOfFrame();
        }

        /// <summary>On quit every object is destroyed, as when the player closes.</summary>
        public static void Shutdown()
        {
            // Quitting sends only OnDestroy, through destroyNow. Unity also sends
            // OnApplicationQuit and OnDisable first.
            foreach (GameObject g in live().Where(g => g.transform.parent == null).ToList()) destroyNow(g);
            context?.pump();
        }

        // ---- objects ----

        internal static IEnumerable<GameObject> live() { return objects.Where(g => !g.destroyed).ToList(); }

        static IEnumerable<MonoBehaviour> behaviours()
        {
            return live().SelectMany(g => g.components.OfType<MonoBehaviour>().ToList()).ToList();
        }

        static IEnumerable<MonoBehaviour> running()
        {
            return behaviours().Where(mb => mb.started && mb.enabled && !mb.destroyed && mb.gameObject.activeInHierarchy);
        }

        internal static void register(GameObject g)
        {
            if (!g.isAsset) objects.Add(g);
        }

        internal static void componentAdded(Component c)
        {
            if (deferAwake == 0 && !c.gameObject.isAsset && c is MonoBehaviour mb && c.gameObject.activeInHierarchy) awake(mb);
        }

        internal static void activeChanged(GameObject g, bool was)
        {
            if (g.isAsset || g.destroyed || was == g.activeInHierarchy) return;
            if (g.activeInHierarchy)
            {
                if (deferAwake == 0) awakeTree(g);
            }
            else
            {
                foreach (Coroutine c in coroutines.Where(c => !c.owner.gameObject.activeInHierarchy)) c.stopped = true;
            }
        }

        static void awake(MonoBehaviour mb)
        {
            if (mb.awoken) return;
            mb.awoken = true;
            send(mb, "Awake");
        }

        static void awakeTree(GameObject g)
        {
            if (g.destroyed || !g.activeInHierarchy) return;
            foreach (MonoBehaviour mb in g.components.OfType<MonoBehaviour>().ToList()) awake(mb);
            foreach (Transform child in g.transform.children.ToList()) awakeTree(child.gameObject);
        }

        /// <summary>Calls a message such as Awake or OnMouseDown; an exception is printed and the frame goes on.</summary>
        internal static void send(MonoBehaviour mb, string message)
        {
            Type type = mb.GetType();
            string key = type.FullName + "." + message;
            if (!messages.TryGetValue(key, out MethodInfo m))
            {
                for (Type t = type; m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                messages[key] = m;
            }
            if (m == null) return;
            // The return value is dropped, so a Start written as an IEnumerator does not run as a
            // coroutine. Unity starts such a Start as a coroutine.
            try { m.Invoke(mb, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        // ---- Instantiate and Destroy ----

        internal static Object instantiate(Object original, Vector3? position, Transform parent, bool worldPosition)
        {
            GameObject src = original as GameObject ?? ((Component)original).gameObject;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject clone;
            deferAwake++;
            try
            {
                clone = cloneTree(src, map);
                clone.name = src.name + "(Clone)";
                foreach (KeyValuePair<Object, Object> pair in map.Where(p => p.Key is Component && !(p.Key is Transform)).ToList())
                    copyFields(pair.Key, pair.Value, pair.Key.GetType(), map);
                if (parent != null) clone.transform.SetParent(parent, false);
                if (worldPosition) clone.transform.position = position.Value;
            }
            finally { deferAwake--; }
            if (!clone.isAsset) awakeTree(clone);
            return original is GameObject ? clone : map[original];
        }

        static GameObject cloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            GameObject dst = new GameObject(src.name) { tag = src.tag, layer = src.layer, activeSelf_ = src.activeSelf_ };
            map[src] = dst;
            map[src.transform] = dst.transform;
            dst.transform.localPosition = src.transform.localPosition;
            dst.transform.localScale = src.transform.localScale;
            dst.transform.eulerAngles = src.transform.eulerAngles;
            foreach (Component c in src.components.Where(c => !(c is Transform)))
            {
                Component n = (Component)Activator.CreateInstance(c.GetType(), true);
                dst.attach(n);
                map[c] = n;
            }
            foreach (Transform child in src.transform.children)
            {
                GameObject cc = cloneTree(child.gameObject, map);
                cc.transform.SetParent(dst.transform, false);
            }
            return dst;
        }

        // Public and [SerializeField] fields are copied as Unity serializes them; references into the
        // copied hierarchy point at the copies, other fields keep what their initializers give.
        static void copyFields(object src, object dst, Type type, Dictionary<Object, Object> map)
        {
            for (Type t = type; t != null && t != typeof(object) && t != typeof(Object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false)) || !serializable(f.FieldType)) continue;
                    f.SetValue(dst, copyValue(f.GetValue(src), f.FieldType, map));
                }
            }
        }

        static bool serializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (typeof(Delegate).IsAssignableFrom(t)) return false;
            if (t.IsArray) return t.GetArrayRank() == 1 && serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return serializable(t.GetGenericArguments()[0]);
            if (t.Namespace != null && t.Namespace.StartsWith("System")) return false;
            return t.IsDefined(typeof(SerializableAttribute), false);
        }

        static object copyValue(object v, Type t, Dictionary<Object, Object> map)
        {
            // A null value stays null in the clone, also for a field of a [Serializable] class.
            // Unity's serializer gives such a field a new, empty instance.
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out Object m) ? m : o;
            if (t.IsArray)
            {
                Array a = (Array)v;
                Array copy = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) copy.SetValue(copyValue(a.GetValue(i), t.GetElementType(), map), i);
                return copy;
            }
            if (v is IList list)
            {
                IList copy = (IList)Activator.CreateInstance(t);
                foreach (object e in list) copy.Add(copyValue(e, t.GetGenericArguments()[0], map));
                return copy;
            }
            if (t.IsValueType || t == typeof(string)) return v;
            object inst = Activator.CreateInstance(t, true);
            copyFields(v, inst, t, map);
            return inst;
        }

        internal static void scheduleDestroy(Object obj, float delay)
        {
            if (ReferenceEquals(obj, null)) return;
            GameObject go = obj as GameObject ?? (obj as Component)?.gameObject;
            if (go != null && go.isAsset) { Debug.LogError("Destroying assets is not permitted"); return; }
            destroyQueue.Add(new KeyValuePair<Object, float>(obj, time + delay));
        }

        static void destroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject g)
            {
                foreach (Transform child in g.transform.children.ToList()) destroyNow(child.gameObject);
                foreach (Component c in g.components.ToList()) destroyNow(c);
                g.destroyed = true;
                g.transform.SetParent(null);
                objects.Remove(g);
            }
            else if (obj is Component c)
            {
                if (c is Transform) { c.destroyed = true; return; }
                c.destroyed = true;
                c.gameObject.components.Remove(c);
                if (c is MonoBehaviour mb && mb.awoken) send(mb, "OnDestroy");
            }
        }

        // ---- coroutines ----

        internal static Coroutine startCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine c = new Coroutine { owner = owner, routine = routine };
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                c.done = true;
                return c;
            }
            advance(c);
            if (!c.done) coroutines.Add(c);
            return c;
        }

        static void advance(Coroutine c)
        {
            try
            {
                if (!c.routine.MoveNext()) { c.done = true; return; }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                c.done = true;
                return;
            }
            c.wait = c.routine.Current;
            c.readyFrame = frameCount + 1;
            if (c.wait is WaitForSeconds w) c.resumeTime = time + w.seconds;
            else if (c.wait is WaitForSecondsRealtime r) c.resumeTime = time + r.waitTime;
        }

        static bool ready(Coroutine c)
        {
            if (frameCount < c.readyFrame) return false;
            switch (c.wait)
            {
                case WaitForSeconds _:
                case WaitForSecondsRealtime _:
                    return time >= c.resumeTime;
                case CustomYieldInstruction y:
                    return !y.keepWaiting;
                case AsyncOperation op:
                    return op.isDone;
                case Coroutine other:
                    return other.done;
                default:
                    return true;
            }
        }

        static void runCoroutines()
        {
            foreach (Coroutine c in coroutines.ToList())
            {
                if (c.done) continue;
                if (c.stopped || c.owner.destroyed || c.owner.gameObject.destroyed || !c.owner.gameObject.activeInHierarchy) { c.done = true; continue; }
                if (ready(c)) advance(c);
            }
            coroutines.RemoveAll(c => c.done);
        }

        // ---- physics and mouse ----

        static void physicsStep(float dt)
        {
            // Bodies only move by their velocity under drag: there is no gravity and no collision
            // response. A Unity Rigidbody2D falls with gravity scale 1 and is pushed apart by
            // other colliders.
            foreach (Rigidbody2D rb in live().Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<Rigidbody2D>()).ToList())
            {
                rb.velocity *= 1f / (1f + dt * rb.drag);
                Vector3 p = rb.transform.position;
                rb.transform.position = new Vector3(p.x + rb.velocity.x * dt, p.y + rb.velocity.y * dt, p.z);
            }
        }

        internal static IEnumerable<Collider2D> collidersAt(Vector2 point)
        {
            return live().Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<Collider2D>())
                .Where(c => c.enabled && c.OverlapPoint(point)).OrderBy(c => c.transform.position.z).ToList();
        }

        static void sendMouse(Collider2D c, string message)
        {
            if (c == null) return;
            foreach (MonoBehaviour mb in c.gameObject.components.OfType<MonoBehaviour>().ToList())
                if (mb.enabled && mb.awoken) send(mb, message);
        }

        /// <summary>
        /// OnMouseOver and OnMouseUpAsButton are never sent, and the collider's layer is not
        /// checked. Unity sends OnMouseOver every frame while hovering, sends OnMouseUpAsButton on
        /// a release over the pressed collider, and skips the Ignore Raycast layer.
        /// </summary>
        static void mouseEvents()
        {
            Camera cam = Camera.main;
            Collider2D top = cam == null ? null : collidersAt(cam.ScreenToWorldPoint(Input.mousePosition)).FirstOrDefault();
            if (hovered != null && hovered.destroyed) hovered = null;
            if (top != hovered)
            {
                sendMouse(hovered, "OnMouseExit");
                hovered = top;
                sendMouse(hovered, "OnMouseEnter");
            }
            if (Input.down && hovered != null)
            {
                pressed = hovered;
                sendMouse(pressed, "OnMouseDown");
            }
            if (pressed != null && Input.held) sendMouse(pressed, "OnMouseDrag");
            if (pressed != null && Input.up)
            {
                Collider2D was = pressed;
                pressed = null;
                sendMouse(was, "OnMouseUp");
            }
        }

        // ---- scenes ----

        internal static void requestScene(string name)
        {
            int index = scenes.FindIndex(s => s.Key == name);
            if (index < 0) Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
            else pendingScene = index;
        }

        static void loadScene(int index)
        {
            foreach (GameObject g in live().Where(g => g.transform.parent == null && !g.persistent).ToList()) destroyNow(g);
            hovered = pressed = null;
            activeScene = index;
            List<GameObject> before = live().ToList();
            deferAwake++;
            try { scenes[index].Value(); }
            finally { deferAwake--; }
            foreach (GameObject g in live().Except(before).Where(g => g.transform.parent == null).ToList()) awakeTree(g);
        }

        static void endOfFrame()
        {
            foreach (KeyValuePair<Object, float> d in destroyQueue.Where(d => d.Value <= time).ToList())
            {
                destroyQueue.Remove(d);
                destroyNow(d.Key);
            }
            if (pendingScene >= 0)
            {
                int index = pendingScene;
                pendingScene = -1;
                loadScene(index);
            }
            Input.down = Input.up = false;
            Input.scroll = Vector2.zero;
        }

        /// <summary>
        /// Only the BeforeSceneLoad and AfterSceneLoad passes exist here, so a method marked with
        /// any other load type is never called. Unity also runs SubsystemRegistration,
        /// AfterAssembliesLoaded and BeforeSplashScreen passes earlier in startup.
        /// </summary>
        static void runInitMethods(RuntimeInitializeLoadType when)
        {
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies().Where(a => a.GetReferencedAssemblies().Any(n => n.Name == "UnityEngine")))
            {
                foreach (Type t in a.GetTypes())
                {
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                    {
                        RuntimeInitializeOnLoadMethodAttribute attr = m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>();
                        if (attr == null || attr.loadType != when) continue;
                        try { m.Invoke(null, null); }
                        catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
                    }
                }
            }
        }

        internal static Object loadAsset(string path)
        {
            return assets.TryGetValue(path, out Object o) ? o : null;
        }

        internal static T[] loadAll<T>(string folder) where T : Object
        {
            string prefix = folder.TrimEnd('/') + "/";
            return assets.Where(a => a.Key.StartsWith(prefix)).Select(a => a.Value).OfType<T>().ToArray();
        }

        /// <summary>Async continuations and network callbacks run here on the main thread, once a frame.</summary>
        sealed class MainThreadContext : SynchronizationContext
        {
            readonly ConcurrentQueue<KeyValuePair<SendOrPostCallback, object>> queue = new ConcurrentQueue<KeyValuePair<SendOrPostCallback, object>>();
            readonly int mainThread = Thread.CurrentThread.ManagedThreadId;

            public override void Post(SendOrPostCallback d, object state) { queue.Enqueue(new KeyValuePair<SendOrPostCallback, object>(d, state)); }

            public override void Send(SendOrPostCallback d, object state)
            {
                if (Thread.CurrentThread.ManagedThreadId == mainThread) { d(state); return; }
                using (ManualResetEventSlim done = new ManualResetEventSlim())
                {
                    Post(s => { try { d(s); } finally { done.Set(); } }, state);
                    done.Wait();
                }
            }

            public override SynchronizationContext CreateCopy() { return this; }

            public void pump()
            {
                for (int n = queue.Count; n > 0 && queue.TryDequeue(out KeyValuePair<SendOrPostCallback, object> work); n--)
                {
                    try { work.Key(work.Value); }
                    catch (Exception e) { Debug.LogException(e); }
                }
            }
        }
    }
}
