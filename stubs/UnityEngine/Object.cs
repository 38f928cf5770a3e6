// Stand-in of Unity's engine, not the engine: Object and GameObject, with Unity's null rules for
// destroyed objects. The lifecycle itself runs in Engine.cs.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

    public class Object
    {
        static int lastInstanceId;
        internal int instanceId = --lastInstanceId;
        internal bool destroyed;
        string objectName = "";

        public virtual string name { get { return objectName; } set { objectName = value; } }

        public int GetInstanceID() { return instanceId; }

        internal static bool IsNull(Object obj) { return ReferenceEquals(obj, null) || obj.destroyed; }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = IsNull(a), bNull = IsNull(b);
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static implicit operator bool(Object obj) { return !IsNull(obj); }

        public override bool Equals(object other)
        {
            if (other == null) return IsNull(this);
            return other is Object && this == (Object)other;
        }

        public override int GetHashCode() { return instanceId; }

        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        internal Object CloneShallow()
        {
            var clone = (Object)MemberwiseClone();
            clone.instanceId = --lastInstanceId;
            for (var type = GetType(); type != null; type = type.BaseType)
            {
                foreach (var field in type.GetFields(System.Reflection.BindingFlags.DeclaredOnly | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
                {
                    if (typeof(Events.UnityEventBase).IsAssignableFrom(field.FieldType) && field.GetValue(this) != null && !field.FieldType.IsAbstract) field.SetValue(clone, System.Activator.CreateInstance(field.FieldType));
                }
            }
            return clone;
        }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }

        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            Engine.ScheduleDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (IsNull(obj)) return;
            Engine.DestroyNow(obj);
        }

        /// <summary>
        /// This stub ignores the flag. Unity refuses to destroy an asset, and logs an error, unless
        /// the flag is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) { DestroyImmediate(obj); }

        public static void DontDestroyOnLoad(Object target)
        {
            if (IsNull(target)) return;
            var go = target as GameObject ?? (target is Component ? ((Component)target).gameObject : null);
            // This stub keeps the root of any object passed in. Unity's DontDestroyOnLoad works
            // only on a root GameObject and only warns for a child.
            if (go != null) go.transform.root.gameObject.keep = true;
        }

        public static Object Instantiate(Object original) { return Engine.Clone(original, null); }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            var clone = Engine.Clone(original, null);
            var go = clone as GameObject ?? (clone is Component ? ((Component)clone).gameObject : null);
            if (go != null)
            {
                go.transform.position = position;
                go.transform.rotation = rotation;
            }
            return clone;
        }

        public static T Instantiate<T>(T original) where T : Object { return (T)Engine.Clone(original, null); }

        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }

        public static Object FindObjectOfType(Type type) { return FindObjectsOfType(type).FirstOrDefault(); }

        public static T[] FindObjectsOfType<T>() where T : Object { return FindObjectsOfType(typeof(T)).Cast<T>().ToArray(); }

        public static Object[] FindObjectsOfType(Type type)
        {
            var found = new List<Object>();
            foreach (var go in Engine.LiveObjects())
            {
                if (!go.activeInHierarchy) continue;
                if (type.IsAssignableFrom(typeof(GameObject))) found.Add(go);
                found.AddRange(go.components.Where(c => type.IsInstanceOfType(c) && !(c is Behaviour && !((Behaviour)c).enabled)));
            }
            return found.ToArray();
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeFlag = true;
        // DontDestroyOnLoad: the root is kept when another scene loads.
        internal bool keep;
        // Unwritten scene content: asking it for an engine or plug-in component adds a blank one.
        internal bool placeholder;
        // Scene content the host's table writes out in full: it keeps Unity's strict rules.
        internal bool written;
        // A prefab or loaded asset: in no scene, and its components don't run.
        internal bool asset;
        // A blank root that GameObject.Find gave for a name that was absent.
        internal bool foundBlank;
        internal Transform ownTransform;

        public string tag = "Untagged";
        public int layer;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            ownTransform = (Transform)Engine.AddComponent(this, typeof(Transform));
            Engine.Register(this);
        }

        public Transform transform { get { return ownTransform; } }

        public GameObject gameObject { get { return this; } }

        public bool activeSelf { get { return activeFlag; } }

        public bool activeInHierarchy
        {
            get
            {
                if (destroyed || asset) return false;
                for (var t = ownTransform; t != null; t = t.parent)
                {
                    if (!t.gameObject.activeFlag) return false;
                }
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (activeFlag == value) return;
            bool was = activeInHierarchy;
            activeFlag = value;
            if (was != activeInHierarchy) Engine.ActivationChanged(this, !was);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type componentType) { return Engine.AddComponent(this, componentType); }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

        public Component GetComponent(Type type)
        {
            foreach (var c in components)
            {
                if (type.IsInstanceOfType(c) && !c.destroyed) return c;
            }
            // This stub adds a blank component to a placeholder object that lacks the type, when
            // Engine.IsBlankable accepts that type. Unity's GetComponent returns null for a
            // missing component.
            if (placeholder && !destroyed && Engine.IsBlankable(type)) return AddComponent(type);
            return null;
        }

        public T[] GetComponents<T>() { return components.Where(c => c is T).Cast<T>().ToArray(); }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            return GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        }

        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return Engine.Subtree(this, includeInactive).SelectMany(g => g.components).OfType<T>().ToArray();
        }

        public T GetComponentInParent<T>()
        {
            // This stub searches every parent whether or not it is active. Unity's
            // GetComponentInParent returns components only from active GameObjects.
            for (var t = ownTransform; t != null; t = t.parent)
            {
                var found = t.gameObject.components.OfType<T>().FirstOrDefault();
                if (found != null) return found;
            }
            return default(T);
        }

        public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            if (!Engine.SendMessage(this, methodName, value) && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }

        public static GameObject Find(string name) { return Engine.Find(name); }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            // This stub accepts any tag string and returns only matches. Unity throws when the tag
            // is not defined in its tag manager.
            return Engine.LiveObjects().Where(g => g.activeInHierarchy && g.tag == tag).ToArray();
        }
    }
}
