// Stand-in for the Unity engine's object model: objects, components, the lifecycle messages,
// coroutines, prefabs and Instantiate, scenes built by the host, Resources and the frame loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        string objectName;

        public virtual string name { get => objectName; set => objectName = value; }

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = x is null || x.destroyed;
            bool yNull = y is null || y.destroyed;
            if (xNull || yNull) return xNull && yNull;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) => !(x == y);
        public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;
        public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);
        /// <summary>
        /// Gives the bare name, whereas Unity's ToString appends the object's type in parentheses.
        /// </summary>
        public override string ToString() => name;

        public static void Destroy(Object obj) => Engine.QueueDestroy(obj);
        public static void DontDestroyOnLoad(Object obj)
        {
            GameObject go = obj as GameObject ?? (obj as Component)?.gameObject;
            // A child object is kept by marking its root here, whereas Unity applies
            // DontDestroyOnLoad only to root objects and leaves a child alone with a warning.
            if (go != null) go.transform.root.gameObject.keepOnLoad = true;
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Engine.Clone(original, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Engine.Clone(original, parent);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            // The clone is already woken, with Awake and OnEnable run, before the position and
            // rotation are set, whereas in Unity Awake already sees the given position and
            // rotation.
            T clone = (T)Engine.Clone(original, null);
            Transform t = (clone as GameObject)?.transform ?? (clone as Component)?.transform;
            if (t != null)
            {
                t.position = position;
                t.rotation = rotation;
            }
            return clone;
        }

        /// <summary>
        /// Inactive objects and disabled components are searched too, whereas Unity's
        /// FindObjectOfType skips components on inactive objects.
        /// </summary>
        public static T FindObjectOfType<T>() where T : Object => Engine.AllObjects.SelectMany(g => g.components).OfType<T>().FirstOrDefault();
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = "";
            Engine.SendMessage(so, "Awake");
            Engine.SendMessage(so, "OnEnable");
            return so;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool keepOnLoad;
        internal bool isPrefab;
        bool active = true;

        public Transform transform { get; private set; }
        public string tag = "Untagged";

        public GameObject() : this("New Game Object") { }

        public GameObject(string name, params Type[] types)
        {
            this.name = name;
            // Every object gets a RectTransform here, so GetComponent<RectTransform>() always
            // finds one, whereas Unity gives objects outside a UI a plain Transform.
            transform = new RectTransform();
            Attach(transform);
            Engine.objects.Add(this);
            foreach (Type t in types) AddComponent(t);
        }

        public bool activeSelf => active;
        public bool activeInHierarchy => !destroyed && active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        internal bool InScene => !destroyed && !transform.root.gameObject.isPrefab;
        public GameObject gameObject => this;

        public void SetActive(bool value)
        {
            if (active == value) return;
            bool was = activeInHierarchy;
            if (!value) Engine.Deactivate(this, was);
            active = value;
            if (value && activeInHierarchy) Engine.Activate(this);
        }

        internal void SetActiveQuiet(bool value) => active = value;

        void Attach(Component c)
        {
            c.gameObject = this;
            components.Add(c);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (type == typeof(RectTransform) || type == typeof(Transform)) return transform;
            Component c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            if (c is Behaviour b && InScene && activeInHierarchy) Engine.Wake(b);
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault(c => c is Object o && o);
        public Component GetComponent(Type type) => components.FirstOrDefault(c => c && type.IsInstanceOfType(c));
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
        public T GetComponentInChildren<T>() => transform.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
            Engine.Hierarchy(this).Where(g => includeInactive || g.activeInHierarchy).SelectMany(g => g.GetComponents<T>()).ToArray();

        /// <summary>
        /// Compares the whole name only and takes no slash-separated path, whereas Unity's Find
        /// also accepts a path through the hierarchy.
        /// </summary>
        public static GameObject Find(string name) => Engine.AllObjects.FirstOrDefault(g => g.name == name && g.activeInHierarchy);
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => gameObject.GetComponent(type);
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>() => transform.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        bool isEnabled = true;
        internal bool awoken, started, onEnabledSent;

        public bool enabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                if (!awoken || !gameObject.activeInHierarchy || !gameObject.InScene) return;
                if (value) Engine.EnableBehaviour(this);
                else Engine.DisableBehaviour(this);
            }
        }

        public bool isActiveAndEnabled => isEnabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine c = new Coroutine(this, routine);
            coroutines.Add(c);
            // Starts and steps the routine even when the object is inactive, whereas Unity refuses
            // to start a coroutine on an inactive object and logs an error.
            c.Step();
            return c;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null) routine.done = true;
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine c in coroutines) if (c.Root == routine) c.done = true;
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in coroutines) c.done = true;
            coroutines.Clear();
        }
    }

    public class YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }

    public class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }

    public sealed class Coroutine : YieldInstruction
    {
        readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        float waitUntil;
        object waitingOn;

        internal IEnumerator Root { get; }

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            Root = routine;
            stack.Push(routine);
        }

        // Runs the routine until its next yield; nested enumerators run at once, as Unity's do.
        internal void Step()
        {
            if (done) return;
            if (Time.time < waitUntil) return;
            if (waitingOn is Coroutine inner && !inner.done) return;
            if (waitingOn is CustomYieldInstruction cyi && cyi.keepWaiting) return;
            waitingOn = null;

            while (stack.Count > 0)
            {
                IEnumerator top = stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogError($"Coroutine on {owner.name} failed: {e}");
                    done = true;
                    return;
                }

                if (!more)
                {
                    stack.Pop();
                    continue;
                }

                object y = top.Current;
                if (y is WaitForSeconds w)
                {
                    waitUntil = Time.time + w.seconds;
                    return;
                }
                if (y is CustomYieldInstruction c)
                {
                    if (c.keepWaiting)
                    {
                        waitingOn = c;
                        return;
                    }
                    continue;
                }
                if (y is Coroutine co)
                {
                    if (!co.done)
                    {
                        waitingOn = co;
                        return;
                    }
                    continue;
                }
                if (y is IEnumerator nested)
                {
                    stack.Push(nested);
                    continue;
                }
                return;
            }
            done = true;
        }
    }

    /// <summary>
    /// The frame loop and the host's hooks (scene builders, prefabs, settings).
    /// </summary>
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Behaviour> pendingStart = new List<Behaviour>();
        static readonly List<Object> destroyQueue = new List<Object>();
        static readonly Dictionary<int, Action> sceneBuilders = new Dictionary<int, Action>();
        static readonly Dictionary<(Type, string), MethodInfo> messageCache = new Dictionary<(Type, string), MethodInfo>();
        static int pendingScene = -1;

        public static event Action PreUpdate;
        public static bool Quit { get; internal set; }
        public static int ActiveScene { get; private set; } = -1;

        public static IEnumerable<GameObject> AllObjects => objects.Where(g => g.InScene).ToList();

        public static void RegisterScene(int buildIndex, Action build) => sceneBuilders[buildIndex] = build;

        /// <summary>
        /// Creates a prefab root: it and its children are assets, never woken or updated, kept over
        /// scene loads; Instantiate makes live copies.
        /// </summary>
        public static GameObject Prefab(string name)
        {
            GameObject go = new GameObject(name);
            go.isPrefab = true;
            return go;
        }

        public static void RunFor(float seconds)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            double last = 0;
            while (!Quit && clock.Elapsed.TotalSeconds < seconds)
            {
                System.Threading.Thread.Sleep(15);
                double now = clock.Elapsed.TotalSeconds;
                Frame((float)(now - last));
                last = now;
            }
        }

        public static void Frame(float deltaTime)
        {
            Time.Advance(deltaTime);
            Input.BeginFrame();
            PreUpdate?.Invoke();

            if (Input.GetMouseButtonDown(0) && Physics.Raycast(Camera.main?.ScreenPointToRay(Input.mousePosition) ?? default, out RaycastHit hit))
            {
                foreach (MonoBehaviour m in hit.collider.gameObject.components.OfType<MonoBehaviour>().ToList())
                {
                    if (m.isActiveAndEnabled) SendMessage(m, "OnMouseDown");
                }
            }

            foreach (Behaviour b in pendingStart.ToList())
            {
                if (b && b.isActiveAndEnabled && !b.started)
                {
                    b.started = true;
                    pendingStart.Remove(b);
                    SendMessage(b, "Start");
                }
            }

            List<MonoBehaviour> live = objects.Where(g => g.InScene && g.activeInHierarchy)
                .SelectMany(g => g.components).OfType<MonoBehaviour>().ToList();
            foreach (MonoBehaviour m in live)
            {
                if (m && m.started && m.isActiveAndEnabled) SendMessage(m, "Update");
            }
            foreach (MonoBehaviour m in live)
            {
                if (!m || !m.gameObject.activeInHierarchy) continue;
                foreach (Coroutine c in m.coroutines.ToList()) c.Step();
                m.coroutines.RemoveAll(c => c.done);
            }
            foreach (MonoBehaviour m in live)
            {
                if (m && m.started && m.isActiveAndEnabled) SendMessage(m, "LateUpdate");
            }

            FlushDestroyed();

            if (pendingScene >= 0)
            {
                int index = pendingScene;
                pendingScene = -1;
                LoadNow(index);
            }
        }

        /// <summary>
        /// Destroys every object, persistent ones too, so an in-process test starts clean.
        /// </summary>
        public static void Reset()
        {
            foreach (GameObject g in objects.ToList()) DestroyNow(g);
            objects.Clear();
            pendingStart.Clear();
            destroyQueue.Clear();
            pendingScene = -1;
            ActiveScene = -1;
            Quit = false;
            PreUpdate = null;
        }

        internal static void RequestScene(int index) => pendingScene = index;

        static void LoadNow(int index)
        {
            foreach (GameObject g in objects.Where(g => g.transform.parent == null && !g.keepOnLoad && !g.isPrefab).ToList())
                DestroyNow(g);
            ActiveScene = index;
            if (sceneBuilders.TryGetValue(index, out Action build)) build();
            else Debug.LogError($"No scene registered for build index {index}");
            // What the new scene destroyed while waking is gone before its first Start.
            FlushDestroyed();
        }

        internal static void SendMessage(object target, string method)
        {
            Type type = target.GetType();
            if (!messageCache.TryGetValue((type, method), out MethodInfo info))
            {
                for (Type t = type; t != null && info == null; t = t.BaseType)
                    info = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                messageCache[(type, method)] = info;
            }
            if (info == null) return;
            try
            {
                // Any parameterless message that returns an IEnumerator becomes a coroutine here,
                // Awake and Update included, whereas Unity runs Start that way but not Awake or
                // Update.
                object result = info.Invoke(target, null);
                // A Start declared as IEnumerator runs as a coroutine, as in Unity.
                if (result is IEnumerator routine && target is MonoBehaviour m) m.StartCoroutine(routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError($"{method} of {(target as Object)?.name} ({type.Name}) failed: {e.InnerException}");
            }
        }

        internal static void Wake(Behaviour b)
        {
            if (!b.awoken)
            {
                b.awoken = true;
                SendMessage(b, "Awake");
                if (!b) return;
            }
            if (b.enabled && b.gameObject.activeInHierarchy) EnableBehaviour(b);
        }

        internal static void EnableBehaviour(Behaviour b)
        {
            if (b.onEnabledSent) return;
            b.onEnabledSent = true;
            if (!b.started && !pendingStart.Contains(b)) pendingStart.Add(b);
            SendMessage(b, "OnEnable");
        }

        internal static void DisableBehaviour(Behaviour b)
        {
            if (!b.onEnabledSent) return;
            b.onEnabledSent = false;
            SendMessage(b, "OnDisable");
        }

        internal static IEnumerable<GameObject> Hierarchy(GameObject root)
        {
            yield return root;
            foreach (Transform child in root.transform.children.ToList())
                foreach (GameObject g in Hierarchy(child.gameObject)) yield return g;
        }

        internal static void Activate(GameObject root)
        {
            if (!root.InScene) return;
            foreach (GameObject g in Hierarchy(root).Where(g => g.activeInHierarchy).ToList())
                foreach (Behaviour b in g.components.OfType<Behaviour>().ToList()) Wake(b);
        }

        internal static void Deactivate(GameObject root, bool wasActive)
        {
            if (!wasActive || !root.InScene) return;
            foreach (GameObject g in Hierarchy(root).Where(g => g.activeInHierarchy).ToList())
            {
                foreach (Behaviour b in g.components.OfType<Behaviour>().ToList())
                {
                    if (b is MonoBehaviour m) m.StopAllCoroutines();
                    DisableBehaviour(b);
                }
            }
        }

        internal static void QueueDestroy(Object obj)
        {
            if (obj is null || obj.destroyed) return;
            // A ScriptableObject is marked destroyed at once and gets neither OnDisable nor
            // OnDestroy, whereas Unity defers its destruction to the end of the frame and sends
            // both messages.
            if (obj is ScriptableObject) obj.destroyed = true;
            else if (!destroyQueue.Contains(obj)) destroyQueue.Add(obj);
        }

        static void FlushDestroyed()
        {
            foreach (Object o in destroyQueue.ToList()) DestroyNow(o);
            destroyQueue.Clear();
        }

        static void DestroyNow(Object obj)
        {
            if (obj is null || obj.destroyed) return;
            if (obj is Component c)
            {
                if (c is Behaviour b) DestroyBehaviour(b);
                c.destroyed = true;
                c.gameObject.components.Remove(c);
                return;
            }
            GameObject root = (GameObject)obj;
            List<GameObject> all = Hierarchy(root).ToList();
            foreach (GameObject g in all)
                foreach (Behaviour b in g.components.OfType<Behaviour>().ToList()) DestroyBehaviour(b);
            root.transform.SetParent(null);
            foreach (GameObject g in all)
            {
                g.destroyed = true;
                foreach (Component comp in g.components) comp.destroyed = true;
                objects.Remove(g);
            }
        }

        static void DestroyBehaviour(Behaviour b)
        {
            if (b.destroyed) return;
            if (b is MonoBehaviour m) m.StopAllCoroutines();
            DisableBehaviour(b);
            if (b.awoken) SendMessage(b, "OnDestroy");
            pendingStart.Remove(b);
        }

        #region Instantiate
        internal static Object Clone(Object original, Transform parent)
        {
            if (original is ScriptableObject so)
            {
                ScriptableObject copy = (ScriptableObject)RuntimeHelpers.GetUninitializedObject(so.GetType());
                CopyFields(so, copy, new Dictionary<object, object>());
                return copy;
            }

            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            Dictionary<object, object> map = new Dictionary<object, object>();
            GameObject clone = CloneHierarchy(source, map);
            foreach (var pair in map.ToList())
            {
                if (pair.Key is Component from && !(from is Transform)) CopyFields(from, pair.Value, map);
            }
            if (parent != null) clone.transform.SetParent(parent, false);
            if (clone.activeInHierarchy) Activate(clone);
            return original is GameObject ? clone : (Object)map[original];
        }

        static GameObject CloneHierarchy(GameObject source, Dictionary<object, object> map)
        {
            // Every copy keeps its source's name, whereas Unity adds "(Clone)" to the name of the
            // instantiated root.
            GameObject copy = new GameObject(source.name);
            map[source] = copy;
            map[source.transform] = copy.transform;
            copy.tag = source.tag;
            copy.SetActiveQuiet(source.activeSelf);
            copy.transform.CopyFrom(source.transform);
            foreach (Component c in source.components)
            {
                if (c is Transform) continue;
                Component nc = (Component)Activator.CreateInstance(c.GetType(), true);
                nc.gameObject = copy;
                copy.components.Add(nc);
                map[c] = nc;
            }
            foreach (Transform child in source.transform.children)
            {
                GameObject cc = CloneHierarchy(child.gameObject, map);
                cc.transform.SetParent(copy.transform, false);
            }
            return copy;
        }

        static readonly FieldInfo[] NoFields = new FieldInfo[0];

        static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            // Copies every instance field of the types between the object's own type and
            // Component, private and non-serialized ones included, whereas Unity's Instantiate
            // copies only serialized fields and leaves the rest as the new object's constructor
            // and field initializers set them.
            for (Type t = from.GetType(); t != null && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.Name == "<gameObject>k__BackingField") continue;
                    f.SetValue(to, CloneValue(f.GetValue(from), map));
                }
            }
            if (from is Object o) ((Object)to).name = o.name;
        }

        // Unity copies serialized data by value and remaps references into the copied hierarchy.
        static object CloneValue(object value, Dictionary<object, object> map)
        {
            if (value == null) return null;
            if (map.TryGetValue(value, out object mapped)) return mapped;
            // A listener on a part of the prefab calls the same part of the copy.
            if (value is Delegate d && d.Target != null && map.TryGetValue(d.Target, out object target))
                return Delegate.CreateDelegate(d.GetType(), target, d.Method);
            Type t = value.GetType();
            if (value is Object || t.IsPrimitive || t.IsEnum || value is string || value is Delegate || t.IsValueType) return value;
            if (value is Array a)
            {
                Array na = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) na.SetValue(CloneValue(a.GetValue(i), map), i);
                return na;
            }
            if (value is IList list && t.IsGenericType)
            {
                IList nl = (IList)Activator.CreateInstance(t);
                foreach (object item in list) nl.Add(CloneValue(item, map));
                return nl;
            }
            if (t.IsSerializable && !(value is IDictionary))
            {
                object copy = RuntimeHelpers.GetUninitializedObject(t);
                map[value] = copy;
                CopyFields(value, copy, map);
                return copy;
            }
            return value;
        }
        #endregion
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        public static void Register(string path, Object asset)
        {
            assets[path] = asset;
            if (asset is GameObject go) go.isPrefab = true;
        }

        public static Object Load(string path) => assets.TryGetValue(path, out Object o) ? o : null;
        public static T Load<T>(string path) where T : Object => Load(path) as T;

        /// <summary>
        /// Only assets whose path starts with the given path and a slash match, so a path naming
        /// one asset returns nothing, whereas Unity's LoadAll returns that asset.
        /// </summary>
        public static T[] LoadAll<T>(string path) where T : Object =>
            assets.Where(a => a.Key.StartsWith(path + "/")).Select(a => a.Value).OfType<T>().ToArray();
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public int buildIndex;
    }

    public static class SceneManager
    {
        public static void LoadScene(int sceneBuildIndex) => Engine.RequestScene(sceneBuildIndex);
        public static Scene GetActiveScene() => new Scene { buildIndex = Engine.ActiveScene };
    }
}
