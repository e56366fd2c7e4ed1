// Stand-in for UnityEngine.Object (the engine is not available here): names, fake null after destruction, deferred Destroy and Instantiate, written from the game's calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        private string objectName = "";
        internal bool destroyed;

        public virtual string name
        {
            get { return objectName; }
            set { objectName = value; }
        }

        public override string ToString()
        {
            return this ? name + " (" + GetType().FullName + ")" : "null";
        }

        private static bool Dead(Object o)
        {
            return (object)o == null || o.destroyed;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool deadA = Dead(a), deadB = Dead(b);
            return deadA || deadB ? deadA && deadB : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static implicit operator bool(Object o)
        {
            return !Dead(o);
        }

        public static void Destroy(Object obj)
        {
            Destroy(obj, 0f);
        }

        public static void Destroy(Object obj, float t)
        {
            if (!Dead(obj))
                EngineHost.pendingDestroys.Add((obj, Time.now + t));
        }

        public static void DestroyImmediate(Object obj)
        {
            if (!Dead(obj))
                obj.DestroyNow();
        }

        internal virtual void DestroyNow()
        {
            destroyed = true;
        }

        public static void DontDestroyOnLoad(Object target)
        {
            Component c = target as Component;
            GameObject go = c != null ? c.gameObject : target as GameObject;
            // Any object is kept here; Unity applies this only to root objects and warns for
            // others.
            if (go != null)
                go.keepOnLoad = true;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            T[] all = FindObjectsOfType<T>();
            return all.Length > 0 ? all[0] : null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return (T[])FindObjectsOfType(typeof(T));
        }

        public static Object[] FindObjectsOfType(Type type)
        {
            return EngineHost.Find(type, false);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return Clone(original, true, position, rotation);
        }

        public static Object Instantiate(Object original)
        {
            return Clone(original, false, Vector3.zero, Quaternion.identity);
        }

        // Unity copies through serialization: a new instance (its constructor runs), then the serialized fields of the
        // original (public, not [NonSerialized], of a serializable type) copied deep, with references into the copied
        // hierarchy pointing at the copies. Engine types copy all their state.
        private static Object Clone(Object original, bool placed, Vector3 position, Quaternion rotation)
        {
            if (Dead(original))
                throw new ArgumentException("The Object you want to instantiate is null.");
            Component comp = original as Component;
            GameObject source = comp != null ? comp.gameObject : original as GameObject;
            if (source == null)
            {
                Object copy = (Object)New(original.GetType());
                CopyFields(original, copy, original.GetType(), new Dictionary<Object, Object>(), 0);
                copy.name = original.name + "(Clone)";
                // Only the copy is notified here, and the same holds for the copied hierarchy
                // below; Unity also calls OnBeforeSerialize on the original before copying.
                var deserialized = copy as ISerializationCallbackReceiver;
                if (deserialized != null)
                    deserialized.OnAfterDeserialize();
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            GameObject root = CloneTree(source, map);
            root.name = source.name + "(Clone)";
            root.transform.localPosition = placed ? position : source.transform.position;
            root.transform.localRotation = placed ? rotation : source.transform.rotation;
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (pair.Key is Transform || pair.Key is GameObject)
                    continue;
                CopyFields(pair.Key, pair.Value, pair.Key.GetType(), map, 0);
                Behaviour b = pair.Key as Behaviour;
                if (b != null)
                    ((Behaviour)pair.Value).isEnabled = b.isEnabled;
                var receiver = pair.Value as ISerializationCallbackReceiver;
                if (receiver != null)
                    receiver.OnAfterDeserialize();
            }
            if (root.activeInHierarchy)
                root.Activate();
            return map[original];
        }

        private static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name);
            go.layer = source.layer;
            go.tag = source.tag;
            go.selfActive = source.selfActive;
            map[source] = go;
            map[source.transform] = go.transform;
            go.transform.localPosition = source.transform.localPosition;
            go.transform.localRotation = source.transform.localRotation;
            go.transform.localScale = source.transform.localScale;
            foreach (Component c in source.components)
            {
                if (!(c is Transform))
                    map[c] = go.Attach((Component)New(c.GetType()));
            }
            foreach (Transform child in source.transform.children)
            {
                GameObject copy = CloneTree(child.gameObject, map);
                copy.transform.SetParentRaw(go.transform);
            }
            return go;
        }

        private static object New(Type type)
        {
            return type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(type, true) : RuntimeHelpers.GetUninitializedObject(type);
        }

        private static bool IsEngine(Type t)
        {
            return t.Namespace == "UnityEngine";
        }

        private static void CopyFields(object from, object to, Type type, Dictionary<Object, Object> map, int depth)
        {
            for (Type t = type; t != null && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                bool engine = IsEngine(t);
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Private fields marked SerializeField are skipped here, while Unity copies
                    // them like public ones.
                    if (engine || (f.IsPublic && !f.IsDefined(typeof(NonSerializedAttribute), false) && !f.IsInitOnly && Serializable(f.FieldType)))
                        f.SetValue(to, CopyValue(f.GetValue(from), map, depth, engine));
                }
            }
        }

        private static bool Serializable(Type t)
        {
            if (t.IsArray)
                return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                return Serializable(t.GetGenericArguments()[0]);
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || IsEngine(t) || Deep(t);
        }

        private static bool Deep(Type t)
        {
            return t.IsDefined(typeof(SerializableAttribute), false) && !t.IsPrimitive && !t.IsEnum && !t.IsAbstract && !t.IsGenericType && !IsEngine(t)
                && !typeof(Delegate).IsAssignableFrom(t) && (t.Namespace == null || !t.Namespace.StartsWith("System"));
        }

        private static object CopyValue(object v, Dictionary<Object, Object> map, int depth, bool engine)
        {
            Object o = v as Object;
            if (o != null)
            {
                Object mapped;
                return map.TryGetValue(o, out mapped) ? mapped : o;
            }
            // A null stays null here, while Unity's serializer gives a field of a serializable
            // class a new instance.
            if (v == null || v is string || v.GetType().IsPrimitive || v.GetType().IsEnum)
                return v;
            Type t = v.GetType();
            if (t.IsArray)
            {
                var a = (Array)v;
                Array copy = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++)
                    copy.SetValue(CopyValue(a.GetValue(i), map, depth, engine), i);
                return copy;
            }
            if ((engine && v is IList) || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)))
            {
                var list = (IList)Activator.CreateInstance(t);
                foreach (object item in (IList)v)
                    list.Add(CopyValue(item, map, depth, engine));
                return list;
            }
            if (engine && v is IDictionary)
            {
                var dict = (IDictionary)Activator.CreateInstance(t);
                foreach (DictionaryEntry e in (IDictionary)v)
                    dict[e.Key] = CopyValue(e.Value, map, depth, engine);
                return dict;
            }
            if (!engine && depth < 7 && Deep(t))
            {
                object copy = t.IsValueType ? RuntimeHelpers.GetObjectValue(v) : New(t);
                CopyFields(v, copy, t, map, depth + 1);
                var receiver = copy as ISerializationCallbackReceiver;
                if (receiver != null)
                    receiver.OnAfterDeserialize();
                return copy;
            }
            return v;
        }
    }
}
