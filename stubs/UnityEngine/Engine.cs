// Stand-in of Unity's player loop, not the engine: it runs the scripts frame by frame for the host
// (host/), builds scenes from the host's scene table, fills the serialized fields of the components a
// scene places, and gives blank placeholders for scene content that is not written.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public static class Engine
    {
        /// <summary>Game time that one frame adds.</summary>
        public const float FrameStep = 1f / 60f;

        /// <summary>The scene table: builds each scene's root objects with the classes on them.</summary>
        public static readonly Dictionary<string, Action> Scenes = new Dictionary<string, Action>();

        /// <summary>Prefab paths (for Resources.Load) that carry classes of the game.</summary>
        public static readonly Dictionary<string, Action<GameObject>> Prefabs = new Dictionary<string, Action<GameObject>>();

        public static string PersistentDataPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "unity-persistent");

        public static bool QuitRequested;

        [ThreadStatic] internal static GameObject constructingOwner;

        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<InvokeTimer> invokes = new List<InvokeTimer>();
        static readonly List<KeyValuePair<Object, float>> pendingDestroys = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
        static readonly Dictionary<string, GameObject> prefabAssets = new Dictionary<string, GameObject>();
        static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();
        static List<Component> building;
        static string pendingLevel;
        internal static readonly List<string> guiDrawn = new List<string>();
        static readonly List<string> guiShown = new List<string>();
        internal static string guiClick;

        class InvokeTimer
        {
            public MonoBehaviour owner;
            public string method;
            public float at;
            public float repeat;
        }

        // ---- what the host calls ----

        public static void LoadFirstScene(string name)
        {
            pendingLevel = name;
            LoadPendingLevel();
        }

        /// <summary>Runs one frame: Start, Update, invokes, coroutines, animators, LateUpdate, OnGUI, end of frame.</summary>
        public static void Frame()
        {
            Input.BeginFrame(pressed);
            pressed.Clear();
            WWW.AwaitInFlight();
            // Unity's deltaTime follows the real length of each frame; here every frame adds
            // exactly FrameStep of game time, however long it took to run.
            Time.Advance(FrameStep);

            RunStarts();
            foreach (var b in Behaviours()) if (Runs(b) && b.started) Call(b, "Update");
            RunInvokes();
            RunCoroutines(false);
            foreach (var a in Animators()) if (Runs(a)) a.Advance();
            foreach (var b in Behaviours()) if (Runs(b) && b.started) Call(b, "LateUpdate");
            guiDrawn.Clear();
            // Unity calls OnGUI more than once a frame, once per GUI event such as layout and
            // repaint; here it is called once, and only GUI drawn in that call is kept for Show
            // and Click.
            foreach (var b in Behaviours()) if (Runs(b) && b.started) Call(b, "OnGUI");
            guiClick = null;
            guiShown.Clear();
            guiShown.AddRange(guiDrawn);
            RunCoroutines(true);

            DestroyPending();
            LoadPendingLevel();
            Input.EndFrame();
        }

        /// <summary>Runs frames until the given game time has passed.</summary>
        public static void Wait(float seconds)
        {
            float end = Time.time + seconds;
            while (Time.time < end - FrameStep / 2 && !QuitRequested) Frame();
        }

        public static void Press(KeyCode key) { pressed.Add(key); }

        /// <summary>A finger goes down at one point, is dragged to another and comes up: a frame each.</summary>
        public static void Swipe(Vector2 from, Vector2 to)
        {
            Input.Finger(from, true, false);
            Frame();
            Input.Finger(to, false, false);
            Frame();
            Input.Finger(to, false, true);
            Frame();
            Input.Finger(to, false, false);
        }

        /// <summary>Taps the active object by name: pointer handlers (a uGUI Button, an EventTrigger), then NGUI's OnPress/OnClick messages;
        /// an object with only a 2D collider gets the mouse button pressed at its place for the next frame.</summary>
        public static bool Click(string name)
        {
            var go = objects.FirstOrDefault(g => g.name == name && g.activeInHierarchy);
            if (go == null && guiShown.Contains("button \"" + name + "\""))
            {
                guiClick = name;
                return true;
            }
            if (go == null)
            {
                Debug.LogWarning("click: no active object named " + name);
                return false;
            }
            var data = new PointerEventData(null);
            if (go.components.Any(c => c is UI.Selectable)) data.selectedObject = go;
            bool handled = false;
            foreach (var c in go.components.ToList())
            {
                if (c is Behaviour && !((Behaviour)c).enabled) continue;
                try
                {
                    if (c is IPointerDownHandler) { ((IPointerDownHandler)c).OnPointerDown(data); handled = true; }
                    if (c is IPointerUpHandler) { ((IPointerUpHandler)c).OnPointerUp(data); handled = true; }
                    if (c is IPointerClickHandler) { ((IPointerClickHandler)c).OnPointerClick(data); handled = true; }
                }
                catch (Exception e)
                {
                    // Unity logs an exception of an event handler and goes on.
                    Debug.LogException(e);
                }
            }
            if (!handled && go.components.Any(c => c is Collider2D && ((Collider2D)c).enabled))
            {
                Input.Finger(Camera.main.WorldToScreenPoint(go.transform.position), false, false);
                Press(KeyCode.Mouse0);
                handled = true;
            }
            SendMessage(go, "OnPress", true);
            SendMessage(go, "OnPress", false);
            handled |= SendMessage(go, "OnClick", null);
            return handled;
        }

        /// <summary>What Unity or a device sends by object name, as UnitySendMessage does.</summary>
        public static bool Send(string objectName, string method, string arg)
        {
            var go = objects.FirstOrDefault(g => g.name == objectName && !g.asset);
            if (go == null)
            {
                Debug.LogError("SendMessage: object " + objectName + " not found!");
                return false;
            }
            return SendMessage(go, method, arg);
        }

        /// <summary>For the scene table: the object is written out in full, so asking it for an absent child or component gives null, as in Unity.</summary>
        public static void Written(GameObject go)
        {
            go.written = true;
            go.placeholder = false;
        }

        public static bool HasObject(string name) { return objects.Any(g => g.name == name && !g.asset); }

        /// <summary>The active objects with their texts and images, as the player would read them.</summary>
        public static string Show()
        {
            var text = new StringBuilder();
            text.AppendLine("scene " + Application.loadedLevelName + ", t=" + Time.time.ToString("0.00") + "s");
            foreach (var root in Roots()) ShowTree(root, 1, text);
            foreach (var drawn in guiShown) text.AppendLine("  gui " + drawn);
            return text.ToString();
        }

        static void ShowTree(GameObject go, int depth, StringBuilder text)
        {
            if (!go.activeSelf) return;
            text.Append(new string(' ', depth * 2)).Append(go.name);
            var scripts = go.components.Where(c => !IsStandIn(c.GetType())).Select(c => c.GetType().Name).ToList();
            if (scripts.Count > 0) text.Append(" [").Append(string.Join(", ", scripts)).Append("]");
            foreach (var c in go.components)
            {
                var view = c.StandInView();
                if (view != null) text.Append("  ").Append(view);
            }
            text.AppendLine();
            foreach (var child in go.transform.children.ToList()) ShowTree(child.gameObject, depth + 1, text);
        }

        /// <summary>Clears every object, coroutine and clock, as a fresh start of the player.</summary>
        public static void Reset()
        {
            foreach (var root in Roots().ToList()) DestroyNow(root);
            objects.Clear();
            coroutines.Clear();
            invokes.Clear();
            pendingDestroys.Clear();
            prefabAssets.Clear();
            pressed.Clear();
            pendingLevel = null;
            guiDrawn.Clear();
            guiShown.Clear();
            guiClick = null;
            QuitRequested = false;
            Application.loadedLevelName = "";
            Input.EndFrame();
            Time.Reset();
            PlayerPrefs.Reload();
        }

        // ---- objects ----

        internal static void Register(GameObject go) { objects.Add(go); }

        internal static IEnumerable<GameObject> LiveObjects() { return objects.Where(g => !g.destroyed && !g.asset).ToList(); }

        static IEnumerable<GameObject> Roots() { return LiveObjects().Where(g => g.transform.parent == null); }

        internal static IEnumerable<GameObject> Subtree(GameObject go, bool includeInactive)
        {
            if (!includeInactive && !go.activeSelf) yield break;
            yield return go;
            foreach (var child in go.transform.children.ToList())
            {
                foreach (var g in Subtree(child.gameObject, includeInactive)) yield return g;
            }
        }

        internal static bool IsStandIn(Type type)
        {
            return type.Assembly == typeof(Engine).Assembly || type.Assembly.GetName().Name == "Plugins";
        }

        internal static bool IsBlankable(Type type)
        {
            return IsStandIn(type) && typeof(Component).IsAssignableFrom(type) && !type.IsAbstract
                && type != typeof(Component) && type != typeof(Behaviour) && type != typeof(MonoBehaviour) && type != typeof(Transform);
        }

        internal static Component AddComponent(GameObject go, Type type)
        {
            if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
            {
                Debug.LogError("AddComponent asking for invalid type " + type);
                return null;
            }
            if (typeof(Transform).IsAssignableFrom(type)) return ToRectTransform(go);
            foreach (RequireComponent required in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (!go.components.Any(required.m_Type0.IsInstanceOfType)) AddComponent(go, required.m_Type0);
            }
            var outer = constructingOwner;
            constructingOwner = go;
            Component c;
            try
            {
                c = (Component)Activator.CreateInstance(type, true);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return null;
            }
            finally
            {
                constructingOwner = outer;
            }
            c.owner = go;
            go.components.Add(c);
            if (go.asset) return c;
            if (building != null) building.Add(c);
            else if (go.activeInHierarchy) Awake(c);
            return c;
        }

        /// <summary>Gives a new object its Transform; a uGUI object gets a RectTransform in its place, keeping parent, children and position.</summary>
        static Transform ToRectTransform(GameObject go)
        {
            var old = go.ownTransform;
            if (old is RectTransform) return old;
            var outer = constructingOwner;
            constructingOwner = go;
            var made = old == null ? new Transform() : new RectTransform();
            constructingOwner = outer;
            made.owner = go;
            if (old == null)
            {
                go.components.Add(made);
                go.ownTransform = made;
                return made;
            }
            var rect = (RectTransform)made;
            rect.parentTransform = old.parentTransform;
            if (old.parentTransform != null) old.parentTransform.children[old.parentTransform.children.IndexOf(old)] = rect;
            rect.children.AddRange(old.children);
            foreach (var child in rect.children) child.parentTransform = rect;
            rect.localPosition = old.localPosition;
            rect.localRotation = old.localRotation;
            rect.localScale = old.localScale;
            go.components[go.components.IndexOf(old)] = rect;
            go.ownTransform = rect;
            return rect;
        }

        static void Awake(Component c)
        {
            if (c.awoken) return;
            c.awoken = true;
            Call(c, "Awake");
            if (c is Behaviour && ((Behaviour)c).enabled && !c.destroyed && c.owner.activeInHierarchy) Call(c, "OnEnable");
        }

        internal static void ActivationChanged(GameObject go, bool nowActive)
        {
            foreach (var g in Subtree(go, false).ToList())
            {
                foreach (var c in g.components.ToList())
                {
                    if (nowActive)
                    {
                        if (!c.awoken) Awake(c);
                        else if (c is Behaviour && ((Behaviour)c).enabled) Call(c, "OnEnable");
                    }
                    else
                    {
                        if (c.awoken && c is Behaviour && ((Behaviour)c).enabled) Call(c, "OnDisable");
                        if (c is MonoBehaviour) StopCoroutines((MonoBehaviour)c, r => true);
                    }
                }
            }
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            pendingDestroys.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        static void DestroyPending()
        {
            var due = pendingDestroys.Where(p => p.Value <= Time.time).ToList();
            pendingDestroys.RemoveAll(p => p.Value <= Time.time);
            foreach (var p in due) DestroyNow(p.Key);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            var go = obj as GameObject;
            if (go != null)
            {
                var tree = Subtree(go, true).ToList();
                foreach (var g in tree)
                {
                    bool active = g.activeInHierarchy;
                    foreach (var c in g.components.ToList())
                    {
                        if (active && c.awoken && c is Behaviour && ((Behaviour)c).enabled) Call(c, "OnDisable");
                    }
                }
                foreach (var g in tree)
                {
                    foreach (var c in g.components.ToList()) if (c.awoken) Call(c, "OnDestroy");
                }
                foreach (var g in tree)
                {
                    g.destroyed = true;
                    foreach (var c in g.components) c.destroyed = true;
                }
                if (go.transform.parentTransform != null) go.transform.parentTransform.children.Remove(go.transform);
                objects.RemoveAll(g => g.destroyed);
                coroutines.RemoveAll(r => r.owner.destroyed);
                invokes.RemoveAll(i => i.owner.destroyed);
                return;
            }
            var component = obj as Component;
            if (component != null)
            {
                if (component is Transform)
                {
                    Debug.LogError("Can't destroy Transform component of '" + component.name + "'.");
                    return;
                }
                if (component.awoken && component is Behaviour && ((Behaviour)component).enabled && component.owner.activeInHierarchy) Call(component, "OnDisable");
                if (component.awoken) Call(component, "OnDestroy");
                component.destroyed = true;
                component.owner.components.Remove(component);
                coroutines.RemoveAll(r => r.owner == (object)component);
                invokes.RemoveAll(i => i.owner == (object)component);
                return;
            }
            obj.destroyed = true;
        }

        // ---- finding and placeholders ----

        internal static GameObject Find(string path)
        {
            if (string.IsNullOrEmpty(path)) return null;
            var matches = objects.Where(g => !g.destroyed && !g.asset && PathMatches(g, path)).ToList();
            // Unity's GameObject.Find gives null when no object has that path; here a path matched
            // by no object at all gives a new blank root chain made along the path and marked
            // foundBlank. If only inactive objects match, the result is null, as in Unity.
            if (matches.Count > 0) return matches.Where(g => g.activeInHierarchy).OrderBy(g => g.transform.root.gameObject.foundBlank).FirstOrDefault();
            var blank = Placeholder(path.TrimStart('/'), null);
            blank.root.gameObject.foundBlank = true;
            return blank.gameObject;
        }

        static bool PathMatches(GameObject go, string path)
        {
            var parts = path.TrimStart('/').Split('/');
            var t = go.transform;
            for (int i = parts.Length - 1; i >= 0; i--)
            {
                if (t == null || t.name != parts[i]) return false;
                t = t.parent;
            }
            return !path.StartsWith("/") || t == null;
        }

        internal static Transform FindChild(Transform from, string path)
        {
            var t = from;
            foreach (var part in path.Split('/'))
            {
                var next = t.children.FirstOrDefault(c => c.name == part);
                if (next == null)
                {
                    if (!from.gameObject.placeholder) return null;
                    // Unity's Transform.Find gives null for a missing child. Here that happens
                    // only when the starting object is written; under a placeholder, the missing
                    // rest of the path is made as blank children and the last one is returned.
                    return Placeholder(path.Substring(path.IndexOf(part, StringComparison.Ordinal)), t);
                }
                t = next;
            }
            return t;
        }

        /// <summary>A blank active placeholder for unwritten scene content, made along the path asked.</summary>
        internal static Transform Placeholder(string path, Transform parent)
        {
            Transform t = parent;
            foreach (var part in path.Split('/'))
            {
                var siblings = t == null ? Roots().Select(g => g.transform) : t.children;
                var next = siblings.FirstOrDefault(c => c.name == part);
                if (next == null)
                {
                    var go = new GameObject(part);
                    go.placeholder = true;
                    if (t != null)
                    {
                        go.transform.SetParent(t, false);
                        go.asset = t.gameObject.asset;
                    }
                    next = go.transform;
                }
                t = next;
            }
            return t;
        }

        internal static GameObject LoadPrefab(string path)
        {
            GameObject prefab;
            // Unity's Resources.Load gives null for a path with no asset; here every path gives a
            // prefab asset, blank unless the Prefabs table builds it. The asset is cached, so
            // later loads of the same path give the same object.
            if (prefabAssets.TryGetValue(path, out prefab) && prefab != null) return prefab;
            prefab = new GameObject(System.IO.Path.GetFileName(path));
            prefab.asset = true;
            prefab.placeholder = true;
            Action<GameObject> build;
            if (Prefabs.TryGetValue(path, out build))
            {
                build(prefab);
                foreach (var c in prefab.components.ToList()) FillSerializedFields(c, new List<GameObject> { prefab });
            }
            prefabAssets[path] = prefab;
            return prefab;
        }

        // ---- scenes ----

        internal static void LoadLevel(string name) { pendingLevel = name; }

        static void LoadPendingLevel()
        {
            if (pendingLevel == null) return;
            var name = pendingLevel;
            pendingLevel = null;
            Action build;
            if (!Scenes.TryGetValue(name, out build))
            {
                Debug.LogError("Level '" + name + "' (-1) couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            foreach (var root in Roots().Where(g => !g.keep && !HoldsGameObjects(g)).ToList()) DestroyNow(root);
            Application.loadedLevelName = name;
            Debug.Log("[scene] " + name + " loaded");

            var placed = new List<Component>();
            var before = new HashSet<GameObject>(objects);
            building = placed;
            try
            {
                build();
            }
            finally
            {
                building = null;
            }
            var sceneObjects = objects.Where(g => !before.Contains(g)).ToList();
            foreach (var g in sceneObjects) g.placeholder = !g.written;
            foreach (var c in placed) FillSerializedFields(c, sceneObjects);
            foreach (var c in placed) if (!c.destroyed && c.owner.activeInHierarchy) Awake(c);
        }

        /// <summary>
        /// Where Unity's Find gives null, the game makes the object itself and keeps it with
        /// DontDestroyOnLoad (PersistentDataManager's SceneSharedData); here Find gave a blank, so a
        /// blank from Find that the game has put its own components under is kept at a load.
        /// </summary>
        static bool HoldsGameObjects(GameObject root)
        {
            return root.foundBlank && Subtree(root, true).Any(g => g.components.Any(c => !IsStandIn(c.GetType())));
        }

        /// <summary>
        /// As Unity's loader: a null object field gets a placeholder (or the scene's one instance of a
        /// class of the game), arrays and lists start empty, strings empty; plain values are kept.
        /// </summary>
        static void FillSerializedFields(Component c, List<GameObject> sceneObjects)
        {
            for (var type = c.GetType(); type != null && !IsStandIn(type); type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (field.IsInitOnly || field.IsNotSerialized) continue;
                    if (!field.IsPublic && !field.IsDefined(typeof(SerializeField), true)) continue;
                    if (field.GetValue(c) != null) continue;
                    var ft = field.FieldType;
                    object value = null;
                    if (ft == typeof(string)) value = "";
                    else if (ft.IsArray) value = Array.CreateInstance(ft.GetElementType(), 0);
                    else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) value = Activator.CreateInstance(ft);
                    else if (ft == typeof(GameObject)) value = Placeholder(field.Name, c.transform).gameObject;
                    else if (ft == typeof(Transform)) value = Placeholder(field.Name, c.transform);
                    else if (typeof(Component).IsAssignableFrom(ft))
                    {
                        if (IsBlankable(ft)) value = Placeholder(field.Name, c.transform).gameObject.GetComponent(ft);
                        else if (!IsStandIn(ft)) value = sceneObjects.SelectMany(g => g.components).FirstOrDefault(ft.IsInstanceOfType);
                    }
                    else if (typeof(Object).IsAssignableFrom(ft) && IsStandIn(ft) && !ft.IsAbstract)
                    {
                        var blank = (Object)Activator.CreateInstance(ft, true);
                        blank.name = field.Name;
                        value = blank;
                    }
                    if (value != null) field.SetValue(c, value);
                }
            }
        }

        // ---- instantiating ----

        internal static Object Clone(Object original, Transform parent)
        {
            var sourceObject = original as GameObject ?? (original is Component ? ((Component)original).gameObject : null);
            if (sourceObject == null) return original.CloneShallow();
            var map = new Dictionary<Object, Object>();
            var clones = new List<Component>();
            var root = CloneTree(sourceObject, parent, map, clones);
            root.name = sourceObject.name + "(Clone)";
            foreach (var c in clones) Remap(c, map);
            foreach (var c in clones) if (!c.destroyed && c.owner.activeInHierarchy) Awake(c);
            Object result;
            return map.TryGetValue(original, out result) ? result : root;
        }

        static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map, List<Component> clones)
        {
            var copy = new GameObject(source.name);
            if (source.transform is RectTransform) ((RectTransform)ToRectTransform(copy)).CopyRect((RectTransform)source.transform);
            copy.activeFlag = source.activeFlag;
            copy.tag = source.tag;
            copy.layer = source.layer;
            copy.placeholder = source.placeholder;
            copy.transform.parentTransform = parent;
            if (parent != null) parent.children.Add(copy.transform);
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localRotation = source.transform.localRotation;
            copy.transform.localScale = source.transform.localScale;
            map[source] = copy;
            map[source.transform] = copy.transform;
            foreach (var c in source.components)
            {
                if (c is Transform) continue;
                var clone = (Component)c.CloneShallow();
                clone.owner = copy;
                clone.awoken = false;
                clone.started = false;
                copy.components.Add(clone);
                map[c] = clone;
                clones.Add(clone);
            }
            foreach (var child in source.transform.children.ToList()) CloneTree(child.gameObject, copy.transform, map, clones);
            return copy;
        }

        static void Remap(Component c, Dictionary<Object, Object> map)
        {
            for (var type = c.GetType(); type != null && type != typeof(Component); type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (field.IsInitOnly) continue;
                    var value = field.GetValue(c);
                    Object mapped;
                    // Only fields holding an Object or an array of Objects are pointed at the
                    // matching clones here. Unity's Instantiate also remaps references held in
                    // serialized lists.
                    if (value is Object && map.TryGetValue((Object)value, out mapped)) field.SetValue(c, mapped);
                    else if (value is Array && typeof(Object).IsAssignableFrom(field.FieldType.GetElementType()))
                    {
                        var array = (Array)((Array)value).Clone();
                        for (int i = 0; i < array.Length; i++)
                        {
                            var item = array.GetValue(i) as Object;
                            if (item != null && map.TryGetValue(item, out mapped)) array.SetValue(mapped, i);
                        }
                        field.SetValue(c, array);
                    }
                }
            }
        }

        // ---- messages ----

        static List<MonoBehaviour> Behaviours()
        {
            return objects.Where(g => !g.destroyed && !g.asset).SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList();
        }

        static List<Animator> Animators()
        {
            return objects.Where(g => !g.destroyed && !g.asset).SelectMany(g => g.components.OfType<Animator>()).ToList();
        }

        static bool Runs(Behaviour b) { return !b.destroyed && b.enabled && b.awoken && b.owner.activeInHierarchy; }

        static void RunStarts()
        {
            while (true)
            {
                var waiting = Behaviours().Where(b => Runs(b) && !b.started).ToList();
                if (waiting.Count == 0) return;
                foreach (var b in waiting)
                {
                    if (b.started || !Runs(b)) continue;
                    b.started = true;
                    var routine = Call(b, "Start") as IEnumerator;
                    if (routine != null) StartCoroutine(b, routine);
                }
            }
        }

        static MethodInfo FindMethod(Type type, string name, int argCount)
        {
            var key = type.AssemblyQualifiedName + ":" + name + ":" + argCount;
            MethodInfo found;
            if (methods.TryGetValue(key, out found)) return found;
            for (var t = type; t != null && t != typeof(Component); t = t.BaseType)
            {
                var candidates = t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .Where(m => m.Name == name && !m.IsGenericMethodDefinition).ToList();
                found = candidates.FirstOrDefault(m => m.GetParameters().Length == argCount)
                    ?? candidates.FirstOrDefault(m => m.GetParameters().Length == 0);
                if (found != null) break;
            }
            methods[key] = found;
            return found;
        }

        /// <summary>Calls a message method by name, private ones too; an exception is logged, as Unity does.</summary>
        internal static object Call(Component target, string method, object arg = null, bool hasArg = false)
        {
            var m = FindMethod(target.GetType(), method, hasArg || arg != null ? 1 : 0);
            if (m == null) return null;
            try
            {
                var parameters = m.GetParameters();
                if (parameters.Length == 0) return m.Invoke(target, null);
                var value = arg;
                var pt = parameters[0].ParameterType;
                if (value is string && pt != typeof(string) && pt != typeof(object))
                {
                    value = pt.IsEnum ? Enum.Parse(pt, (string)value) : Convert.ChangeType(value, pt, System.Globalization.CultureInfo.InvariantCulture);
                }
                return m.Invoke(target, new[] { value });
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            return null;
        }

        internal static bool SendMessage(GameObject go, string method, object value)
        {
            if (go == null || !go.activeInHierarchy) return false;
            bool received = false;
            foreach (var c in go.components.OfType<MonoBehaviour>().ToList())
            {
                if (FindMethod(c.GetType(), method, 1) == null) continue;
                received = true;
                Call(c, method, value, true);
            }
            return received;
        }

        // ---- invokes ----

        internal static void AddInvoke(MonoBehaviour owner, string method, float time, float repeat)
        {
            invokes.Add(new InvokeTimer { owner = owner, method = method, at = Time.time + time, repeat = repeat });
        }

        static void RunInvokes()
        {
            foreach (var timer in invokes.ToList())
            {
                if (timer.at > Time.time || !invokes.Contains(timer)) continue;
                if (timer.repeat > 0) timer.at += timer.repeat;
                else invokes.Remove(timer);
                if (!timer.owner.destroyed && timer.owner.owner.activeInHierarchy) Call(timer.owner, timer.method);
            }
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) return null;
            if (!owner.owner.activeInHierarchy)
            {
                // Unity logs this same error and returns null for an inactive object, and also
                // starts nothing.
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = owner, routine = routine };
            coroutines.Add(c);
            Step(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which)
        {
            foreach (var c in coroutines.Where(c => c.owner == (object)owner && which(c)).ToList())
            {
                c.done = true;
                coroutines.Remove(c);
            }
        }

        static void Step(Coroutine c)
        {
            bool more;
            try
            {
                more = c.routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                more = false;
            }
            c.wait = null;
            c.resumeAt = -1;
            c.endOfFrame = false;
            c.frame = Time.frameCount;
            if (!more || c.done)
            {
                c.done = true;
                coroutines.Remove(c);
                return;
            }
            var current = c.routine.Current;
            if (current is WaitForSeconds) c.resumeAt = Time.time + ((WaitForSeconds)current).seconds;
            else if (current is WaitForEndOfFrame) c.endOfFrame = true;
            else if (current is IEnumerator && !(current is CustomYieldInstruction)) c.wait = StartCoroutine(c.owner, (IEnumerator)current);
            else c.wait = current;
        }

        static bool Ready(Coroutine c)
        {
            // A coroutine that was stepped in this frame waits at least until the next one, as in
            // Unity, so a yield of null or of an unknown value resumes one frame later.
            if (c.frame == Time.frameCount) return false;
            if (c.resumeAt >= 0) return Time.time >= c.resumeAt;
            var w = c.wait;
            if (w == null) return true;
            if (w is Coroutine) return ((Coroutine)w).done;
            if (w is WWW) return ((WWW)w).isDone;
            if (w is CustomYieldInstruction) return !((CustomYieldInstruction)w).keepWaiting;
            if (w is AsyncOperation) return ((AsyncOperation)w).isDone;
            return true;
        }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (var c in coroutines.ToList())
            {
                if (c.done || !coroutines.Contains(c)) continue;
                if (c.owner.destroyed || !c.owner.owner.activeInHierarchy)
                {
                    c.done = true;
                    coroutines.Remove(c);
                    continue;
                }
                if (c.endOfFrame != endOfFrame) continue;
                // The end-of-frame pass steps waiting coroutines without Ready, so a
                // WaitForEndOfFrame yielded earlier in this same frame resumes after OnGUI of this
                // frame, as in Unity.
                if (endOfFrame || Ready(c)) Step(c);
            }
        }
    }
}
