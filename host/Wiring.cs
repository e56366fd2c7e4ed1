// What Unity's scene and prefab files give the game's objects, done in code: serialized fields filled as Unity's
// deserializer fills them, and the references that a scene's author would have dragged into the inspector.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

static class Wiring
{
    // How many objects a scene's author put in an empty list of components of that field.
    public static Func<FieldInfo, int> ListSize;

    const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

    // Unity never leaves a serialized field of a [Serializable] class, a List or an array null: it makes them empty.
    public static T Serialized<T>(T target, int depth = 0)
    {
        if (target == null || depth > 6)
            return target;
        for (Type type = target.GetType(); type != null && type.Namespace != "UnityEngine"; type = type.BaseType)
        {
            foreach (FieldInfo field in type.GetFields(Fields | BindingFlags.DeclaredOnly))
            {
                if (!IsSerialized(field) || field.FieldType.IsValueType || field.FieldType == typeof(string))
                    continue;
                object value = field.GetValue(target);
                Type t = field.FieldType;
                if (value == null)
                {
                    if (t.IsArray)
                        value = Array.CreateInstance(t.GetElementType(), 0);
                    else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                        value = Activator.CreateInstance(t);
                    else if (IsPlainSerializable(t))
                        value = Activator.CreateInstance(t, true);
                    if (value != null)
                        field.SetValue(target, value);
                }
                if (value != null && IsPlainSerializable(value.GetType()))
                    Serialized(value, depth + 1);
            }
        }
        return target;
    }

    // The references a scene's author would have set: every unset public reference field of the component (and of the
    // serializable objects it holds) of a GameObject or component type gets a new child object named after the field
    // (with that component, and what dress adds), wired the same way; a field whose type is one of the shared objects
    // gets that object instead, and a prefab field a new asset.
    public static void Children(Component component, int depth, Dictionary<Type, Component> shared, Func<FieldInfo, bool> isPrefab = null,
        Action<FieldInfo, GameObject> dress = null)
    {
        Serialized(component);
        Fill(component, component, depth, shared, isPrefab, dress, 0);
    }

    static void Fill(object holder, Component owner, int depth, Dictionary<Type, Component> shared, Func<FieldInfo, bool> isPrefab,
        Action<FieldInfo, GameObject> dress, int nesting)
    {
        for (Type type = holder.GetType(); type != null && type.Namespace != "UnityEngine"; type = type.BaseType)
        {
            foreach (FieldInfo field in type.GetFields(Fields | BindingFlags.DeclaredOnly))
            {
                Type t = field.FieldType;
                if (!IsSerialized(field))
                    continue;
                object current = field.GetValue(holder);
                if (current != null && IsPlainSerializable(current.GetType()) && nesting < 3)
                    Fill(current, owner, depth, shared, isPrefab, dress, nesting + 1);
                var list = current as IList;
                Type element = t.IsArray ? t.GetElementType() : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;
                if (list != null && list.Count == 0 && depth > 0 && element != null && typeof(Component).IsAssignableFrom(element) && !element.IsAbstract
                    && element != typeof(Transform) && ListSize != null)
                {
                    if (t.IsArray)
                        field.SetValue(holder, list = Array.CreateInstance(element, ListSize(field)));
                    for (int i = 0; i < ListSize(field); i++)
                    {
                        var item = new GameObject(field.Name + i);
                        item.transform.parent = owner.transform;
                        Component entry = item.AddComponent(element);
                        if (t.IsArray)
                            list[i] = entry;
                        else
                            list.Add(entry);
                        if (dress != null)
                            dress(field, item);
                        Children(entry, Math.Max(depth - 1, 1), shared, isPrefab, dress);
                    }
                }
                if (!typeof(Object).IsAssignableFrom(t) || (Object)current != null)
                    continue;
                // A material field gets a material of its own, as the author would have picked one.
                if (t == typeof(Material) && depth > 0)
                {
                    field.SetValue(holder, new Material((Shader)null) { name = field.Name, mainTexture = new Texture2D(4, 4) });
                    continue;
                }
                Component existing;
                if (shared != null && shared.TryGetValue(t, out existing) && existing != owner)
                {
                    field.SetValue(holder, existing);
                    continue;
                }
                if (depth <= 0 || t.IsAbstract || !(t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t)))
                    continue;
                bool prefab = isPrefab != null && isPrefab(field);
                bool creatingAssets = EngineHost.CreatingAssets;
                EngineHost.CreatingAssets |= prefab;
                var child = new GameObject(field.Name);
                if (!prefab)
                    child.transform.parent = owner.transform;
                Component added = t == typeof(GameObject) ? null : t == typeof(Transform) ? child.transform : child.AddComponent(t);
                field.SetValue(holder, added != null ? (object)added : child);
                if (dress != null)
                    dress(field, child);
                if (added != null && !(added is Transform))
                    Children(added, depth - 1, shared, isPrefab, dress);
                EngineHost.CreatingAssets = creatingAssets;
            }
        }
    }

    static bool IsSerialized(FieldInfo field)
    {
        return !field.IsInitOnly && !field.IsNotSerialized && field.IsPublic;
    }

    static bool IsPlainSerializable(Type t)
    {
        return t.IsClass && !t.IsAbstract && !typeof(Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t)
            && t.IsDefined(typeof(SerializableAttribute), false) && !t.IsGenericType && !typeof(IEnumerable).IsAssignableFrom(t)
            && t.GetConstructor(Fields, null, Type.EmptyTypes, null) != null;
    }
}
