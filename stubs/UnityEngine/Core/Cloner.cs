// Stand-in for Unity's Instantiate: clones a hierarchy and copies fields as Unity serializes them (public or
// [SerializeField] fields of serializable types); references that point inside the clone are remapped to it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    static class Cloner
    {
        const BindingFlags Fields = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        static readonly Assembly engine = typeof(Object).Assembly;
        static readonly MethodInfo memberwise = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        internal static Object Clone(Object original, Transform parent, Vector3? position, Quaternion? rotation)
        {
            if (original == null)
                throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
                return CloneAsset(original);
            Dictionary<object, object> map = new Dictionary<object, object>();
            List<Component> pairs = new List<Component>();
            GameObject root = null;
            Host.Build(() =>
            {
                root = CloneObject(source, map, pairs);
                for (int i = 0; i < pairs.Count; i += 2)
                    CopyFields(pairs[i], pairs[i + 1], map);
                if (parent != null)
                    root.transform.SetParent(parent, false);
                if (position.HasValue)
                {
                    root.transform.position = position.Value;
                    root.transform.rotation = rotation.Value;
                }
                for (int i = 1; i < pairs.Count; i += 2)
                {
                    if (!(pairs[i] is Transform))
                    {
                        pairs[i].OnAdded();
                        Host.Added(pairs[i]);
                    }
                }
            });
            // A networked object remembers the prefab it comes from, for a client start to spawn its copy.
            Networking.NetworkIdentity ni = root.GetComponent<Networking.NetworkIdentity>();
            if (ni != null)
                ni.prefab = source.isAsset ? source : source.GetComponent<Networking.NetworkIdentity>()?.prefab;
            return (Object)map[original];
        }

        static Object CloneAsset(Object original)
        {
            // Any non-GameObject asset is copied shallowly here, so its arrays, lists and nested
            // serializable objects stay shared with the original. Unity's Instantiate copies an
            // asset through serialization, so the copy gets its own.
            Object copy = (Object)memberwise.Invoke(original, null);
            copy.instanceId = Object.NextId();
            copy.name = original.name + "(Clone)";
            return copy;
        }

        static GameObject CloneObject(GameObject src, Dictionary<object, object> map, List<Component> pairs)
        {
            GameObject g = new GameObject(map.Count == 0 ? src.name + "(Clone)" : src.name);
            g.tag = src.tag;
            g.layer = src.layer;
            g.isStatic = src.isStatic;
            g.SetActive(src.activeSelf);
            map[src] = g;
            foreach (Component c in src.components)
            {
                Component copy;
                if (c is Transform)
                    copy = c.GetType() == typeof(Transform) ? g.transform : g.AddComponent(c.GetType());
                else
                {
                    copy = (Component)Activator.CreateInstance(c.GetType(), true);
                    g.AddCloned(copy);
                }
                map[c] = copy;
                pairs.Add(c);
                pairs.Add(copy);
            }
            foreach (Transform child in src.transform.children)
                CloneObject(child.gameObject, map, pairs).transform.SetParent(g.transform, false);
            return g;
        }

        static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            for (Type t = src.GetType(); t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                bool engineType = t.Assembly == engine;
                foreach (FieldInfo f in t.GetFields(Fields))
                {
                    if (f.IsNotSerialized || f.IsInitOnly || f.IsLiteral)
                        continue;
                    if (!engineType && (!(f.IsPublic || f.IsDefined(typeof(SerializeField), false)) || !Serializable(f.FieldType)))
                        continue;
                    // A null string, array, list or serializable-class field stays null in the
                    // copy here. Unity's serializer does not keep such nulls, so its clone holds
                    // an empty string, an empty array or list, or a new instance instead.
                    f.SetValue(dst, Copy(f.GetValue(src), map));
                }
            }
        }

        // A script's serialized fields are never null in Unity: strings are empty, arrays and lists empty,
        // serializable classes (curves, gradients, events, the game's own) made new.
        internal static void FillDefaults(object target, int depth = 0)
        {
            if (depth > 7)
                return;
            for (Type t = target.GetType(); t != null && t.Assembly != engine && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(Fields))
                {
                    if (f.IsNotSerialized || f.IsInitOnly || f.IsLiteral || f.GetValue(target) != null)
                        continue;
                    if (!(f.IsPublic || f.IsDefined(typeof(SerializeField), false)) || !Serializable(f.FieldType))
                        continue;
                    Type ft = f.FieldType;
                    if (ft == typeof(string))
                        f.SetValue(target, "");
                    else if (ft.IsArray)
                        f.SetValue(target, Array.CreateInstance(ft.GetElementType(), 0));
                    else if (!ft.IsValueType && !typeof(Object).IsAssignableFrom(ft))
                    {
                        object v = Activator.CreateInstance(ft, true);
                        if (!(v is IList))
                            FillDefaults(v, depth + 1);
                        f.SetValue(target, v);
                    }
                }
            }
        }

        // Unity's rule for a script field: primitives, enums, strings, engine objects and structs, curves and
        // events, the game's [Serializable] types, and one-level arrays or lists of these.
        static bool Serializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
                return true;
            if (t.IsArray)
                return t.GetArrayRank() == 1 && Element(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                return Element(t.GetGenericArguments()[0]);
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract)
                return false;
            if (t.Assembly == engine)
                return t.IsValueType || t.IsDefined(typeof(SerializableAttribute), true);
            return t.IsDefined(typeof(SerializableAttribute), false) && !t.Assembly.GetName().Name.StartsWith("System");
        }

        static bool Element(Type t)
        {
            return !t.IsArray && !(t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) && Serializable(t);
        }

        static readonly Dictionary<Type, bool> plain = new Dictionary<Type, bool>();

        // A value copied as it is: primitives, enums, strings and structs holding only such values.
        static bool Plain(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string))
                return true;
            if (!t.IsValueType)
                return false;
            if (!plain.TryGetValue(t, out bool p))
            {
                plain[t] = false;
                p = Array.TrueForAll(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic), f => Plain(f.FieldType));
                plain[t] = p;
            }
            return p;
        }

        static object Copy(object value, Dictionary<object, object> map)
        {
            if (value == null)
                return null;
            Type t = value.GetType();
            if (value is Object || value is Delegate)
            {
                if (value is Delegate d)
                    return d.Target != null && map.TryGetValue(d.Target, out object target) ? Delegate.CreateDelegate(t, target, d.Method) : d;
                return map.TryGetValue(value, out object mapped) ? mapped : value;
            }
            if (Plain(t))
                return value;
            if (value is Array a)
            {
                if (Plain(t.GetElementType()))
                    return a.Clone();
                Array copy = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++)
                    copy.SetValue(Copy(a.GetValue(i), map), i);
                return copy;
            }
            if (value is IList list && t.IsGenericType)
            {
                IList copy = (IList)Activator.CreateInstance(t);
                foreach (object item in list)
                    copy.Add(Copy(item, map));
                return copy;
            }
            // A nested serializable object starts as a memberwise copy, so its non-serialized
            // fields keep the original's values. Unity rebuilds such an object from its serialized
            // fields alone, so those values are not carried over.
            object clone = memberwise.Invoke(value, null);
            CopyFields(value, clone, map);
            return clone;
        }
    }
}
