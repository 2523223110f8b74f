// Stand-in for Unity's Object (engine not available here): fake null after Destroy, Instantiate as a deep clone, scene queries.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static int lastId;
        internal int id = ++lastId;
        internal bool destroyed;
        string objectName = "";

        public string name
        {
            get { Component c = this as Component; return c != null && c.go != null ? c.go.name : objectName; }
            set { Component c = this as Component; if (c != null && c.go != null) c.go.name = value; else objectName = value; }
        }

        public int GetInstanceID() { return id; }

        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        static bool IsNull(Object o) { return (object)o == null || o.destroyed; }

        public static bool operator ==(Object x, Object y)
        {
            if (IsNull(x) || IsNull(y)) return IsNull(x) && IsNull(y);
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) { return !(x == y); }

        public static implicit operator bool(Object o) { return !IsNull(o); }

        public static T Instantiate<T>(T original) where T : Object { return (T)Clone(original, null); }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return Clone(original, t => { t.position = position; t.rotation = rotation; });
        }

        public static void Destroy(Object obj)
        {
            if (IsNull(obj)) return;
            if (obj is Transform) { Debug.LogError("Destroying the transform component is not allowed."); return; }
            EnginePlayer.toDestroy.Add(obj);
        }

        public static void DestroyObject(Object obj) { Destroy(obj); }

        // Keeps the whole hierarchy of the object through Application.LoadLevel.
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target is Component ? ((Component)target).gameObject : null);
            if (go != null) go.transform.root.gameObject.keep = true;
        }

        public static Object FindObjectOfType(Type type)
        {
            foreach (Object o in EnginePlayer.SceneObjects(type)) return o;
            return null;
        }

        public static Object[] FindObjectsOfType(Type type) { return new List<Object>(EnginePlayer.SceneObjects(type)).ToArray(); }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            List<T> found = new List<T>();
            foreach (Object o in EnginePlayer.SceneObjects(typeof(T))) found.Add((T)o);
            return found.ToArray();
        }

        // A GameObject or Component is cloned with its whole hierarchy (references into it point at the clones);
        // the clone comes alive in the scene. Any other object (an asset) is copied field by field.
        static Object Clone(Object original, Action<Transform> place)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original is Component ? ((Component)original).gameObject : null);
            if (source == null)
            {
                // The asset copy is shallow, so arrays, lists and class objects in its fields stay
                // shared with the original, unlike Unity, whose Instantiate copies serialized data
                // so that the clone gets its own.
                Object copy = (Object)original.MemberwiseClone();
                copy.id = ++lastId;
                copy.name = original.name + "(Clone)";
                return copy;
            }
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            List<GameObject> sources = new List<GameObject>();
            Collect(source.transform, sources);
            foreach (GameObject s in sources)
            {
                GameObject c = new GameObject(s.name, s.transform.GetType());
                c.tag = s.tag;
                c.layer = s.layer;
                c.activeFlag = s.activeFlag;
                map[s] = c;
                map[s.transform] = c.transform;
                foreach (Component sc in s.components)
                {
                    if (sc is Transform) continue;
                    Component cc = (Component)Activator.CreateInstance(sc.GetType(), true);
                    cc.go = c;
                    c.components.Add(cc);
                    map[sc] = cc;
                }
            }
            foreach (GameObject s in sources)
            {
                Transform st = s.transform, ct = ((GameObject)map[s]).transform;
                if (st != source.transform) ct.Attach((Transform)map[st.parent]);
                ct.localPosition = st.localPosition;
                ct.localRotation = st.localRotation;
                ct.localScale = st.localScale;
                foreach (Component sc in s.components) Serializer.Copy(sc, (Component)map[sc], map);
            }
            GameObject root = (GameObject)map[source];
            root.name = source.name + "(Clone)";
            if (place != null) place(root.transform);
            EnginePlayer.RefreshTree(root.transform);
            return map[original];
        }

        static void Collect(Transform t, List<GameObject> into)
        {
            into.Add(t.gameObject);
            foreach (Transform c in t.children) Collect(c, into);
        }
    }

    public class ScriptableObject : Object { }

    // What Unity's serializer keeps when it copies a component: public or [SerializeField] fields of serializable types;
    // the stand-in's own components keep all their fields. References to cloned objects are pointed at the clones.
    static class Serializer
    {
        static Dictionary<Type, List<FieldInfo>> fieldCache = new Dictionary<Type, List<FieldInfo>>();

        internal static bool IsEngineType(Type t) { return t.Assembly == typeof(Object).Assembly; }

        static bool IsCore(Type t)
        {
            return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(Transform);
        }

        // The fields copied when a component (or a [Serializable] value) is cloned.
        internal static List<FieldInfo> Fields(Type type)
        {
            List<FieldInfo> fields;
            if (fieldCache.TryGetValue(type, out fields)) return fields;
            fields = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object) && !IsCore(t); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (IsEngineType(t) ? !f.IsDefined(typeof(NonSerializedAttribute), false) : IsSerialized(f)) fields.Add(f);
                }
            }
            fieldCache[type] = fields;
            return fields;
        }

        internal static bool IsSerialized(FieldInfo f)
        {
            return !f.IsStatic && !f.IsInitOnly && !f.IsLiteral && !f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeField), true))
                && IsSerializable(f.FieldType, true);
        }

        internal static bool IsSerializable(Type t, bool allowCollection)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (allowCollection && t.IsArray) return t.GetArrayRank() == 1 && IsSerializable(t.GetElementType(), false);
            if (allowCollection && IsList(t)) return IsSerializable(t.GetGenericArguments()[0], false);
            if (t.IsInterface || t.IsAbstract || t.IsArray || typeof(Delegate).IsAssignableFrom(t)) return false;
            if (t.Namespace != null && t.Namespace.StartsWith("UnityEngine")) return true;
            return t.IsDefined(typeof(SerializableAttribute), false) && !t.IsGenericType && !(t.Namespace ?? "").StartsWith("System");
        }

        internal static bool IsList(Type t) { return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>); }

        internal static void Copy(Component from, Component to, Dictionary<Object, Object> map)
        {
            Behaviour b = from as Behaviour;
            if (b != null) ((Behaviour)to).isEnabled = b.isEnabled;
            foreach (FieldInfo f in Fields(from.GetType())) f.SetValue(to, Value(f.GetValue(from), map, 0));
        }

        static object Value(object v, Dictionary<Object, Object> map, int depth)
        {
            // A null field of a [Serializable] class type is copied as null here, while Unity's
            // serializer fills such a field with a new instance on the clone.
            if (v == null || v is string || v.GetType().IsPrimitive || v.GetType().IsEnum) return v;
            Object o = v as Object;
            if ((object)o != null) { Object mapped; return map.TryGetValue(o, out mapped) ? mapped : o; }
            Type t = v.GetType();
            if (t.IsArray)
            {
                Array a = (Array)v, copy = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) copy.SetValue(Value(a.GetValue(i), map, depth + 1), i);
                return copy;
            }
            if (IsList(t))
            {
                IList list = (IList)Activator.CreateInstance(t);
                foreach (object e in (IList)v) list.Add(Value(e, map, depth + 1));
                return list;
            }
            if (IsEngineType(t) || (t.Namespace != null && t.Namespace.StartsWith("UnityEngine")) || depth > 7 || !IsSerializable(t, false)) return v;
            object clone = Activator.CreateInstance(t, true);
            foreach (FieldInfo f in Fields(t)) f.SetValue(clone, Value(f.GetValue(v), map, depth + 1));
            return clone;
        }
    }
}
