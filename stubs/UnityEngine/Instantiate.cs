// Stand-in for Unity's Instantiate (Unity engine): copies a GameObject hierarchy with its components' serialized fields, remapping inner references.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Cloner
    {
        private const int MaxDepth = 10;

        // Without a parent the copy is a root at the original's world position; under a parent it keeps the original's local values.
        internal static Object Clone(Object original, Transform parent)
        {
            if (original == null)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                return original.CloneAsset();
            }
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<KeyValuePair<Component, Component>>();
            var created = new List<GameObject>();
            GameObject root = CopyTree(source, null, map, pairs, created);
            root.name = source.name + "(Clone)";
            foreach (var pair in pairs)
            {
                CopyFields(pair.Key, pair.Value, pair.Key.GetType(), map, 0);
            }

            Transform rt = root.transform;
            if (parent == null)
            {
                rt.localPosition = source.transform.position;
                rt.localRotation = source.transform.rotation;
            }
            else
            {
                Attach(rt, parent);
            }

            var scene = parent != null ? parent.gameObject.scene : SceneManagement.SceneManager.GetActiveScene();
            foreach (var go in created)
            {
                go.isAsset = false;
                go.scene = scene;
                EngineLoop.Register(go);
                foreach (var c in go.components)
                {
                    if (c is MonoBehaviour b)
                    {
                        EngineLoop.Register(b);
                    }
                }
            }
            Lifecycle.Refresh(root);
            return (Object)map[original];
        }

        private static void Attach(Transform child, Transform parent)
        {
            if (parent != null)
            {
                child.parentTransform = parent;
                parent.children.Add(child);
            }
        }

        private static GameObject CopyTree(GameObject src, Transform parent, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs, List<GameObject> created)
        {
            var dst = new GameObject(src.name, true);
            created.Add(dst);
            dst.SetActiveSilently(src.activeSelf);
            map[src] = dst;
            var st = (RectTransform)src.transform;
            var dt = (RectTransform)dst.transform;
            map[st] = dt;
            dt.localPosition = st.localPosition;
            dt.localRotation = st.localRotation;
            dt.localScale = st.localScale;
            dt.sizeDelta = st.sizeDelta;
            dt.pivot = st.pivot;
            Attach(dt, parent);
            foreach (var c in src.components)
            {
                if (c is Transform || c.destroyed)
                {
                    continue;
                }
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.gameObject = dst;
                dst.components.Add(copy);
                if (c is Behaviour behaviour)
                {
                    ((Behaviour)copy).SetEnabledSilently(behaviour.enabled);
                }
                map[c] = copy;
                pairs.Add(new KeyValuePair<Component, Component>(c, copy));
            }
            foreach (var child in st.children)
            {
                CopyTree(child.gameObject, dt, map, pairs, created);
            }
            return dst;
        }

        private static bool IsEngineBase(Type t)
        {
            return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(Transform);
        }

        // Unity's rule: public or [SerializeField], not [NonSerialized], const or readonly; engine components keep all their state.
        internal static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (var t = type; t != null && t != typeof(object) && !IsEngineBase(t); t = t.BaseType)
            {
                bool engine = t.Assembly == typeof(Object).Assembly && typeof(Component).IsAssignableFrom(t);
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsLiteral || f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false))
                    {
                        continue;
                    }
                    if (engine || f.IsPublic || f.IsDefined(typeof(SerializeField), false))
                    {
                        yield return f;
                    }
                }
            }
        }

        private static void CopyFields(object src, object dst, Type type, Dictionary<object, object> map, int depth)
        {
            foreach (var f in SerializedFields(type))
            {
                if (TryCopy(f.GetValue(src), f.FieldType, map, depth, out object copy))
                {
                    f.SetValue(dst, copy);
                }
            }
        }

        // A deserialized script holds no null strings, arrays, lists or serializable classes; an added component gets the same.
        internal static void FillDefaults(object target, Type type, int depth)
        {
            foreach (var f in SerializedFields(type))
            {
                if (f.DeclaringType.Assembly == typeof(Object).Assembly || typeof(Object).IsAssignableFrom(f.FieldType))
                {
                    continue;
                }
                object value = f.GetValue(target);
                if (value == null && TryCopy(null, f.FieldType, new Dictionary<object, object>(), depth, out object created))
                {
                    f.SetValue(target, created);
                    value = created;
                }
                if (value != null && !f.FieldType.IsValueType && IsSerializableClass(f.FieldType) && depth < MaxDepth)
                {
                    FillDefaults(value, f.FieldType, depth + 1);
                }
            }
        }

        internal static bool IsSerializableClass(Type t)
        {
            return (t.IsClass || t.IsValueType) && !t.IsAbstract && t.IsDefined(typeof(SerializableAttribute), false)
                && t.Assembly != typeof(object).Assembly && !typeof(Delegate).IsAssignableFrom(t);
        }

        private static bool TryCopy(object value, Type type, Dictionary<object, object> map, int depth, out object copy)
        {
            copy = value;
            if (typeof(Object).IsAssignableFrom(type))
            {
                if (value != null && map.TryGetValue(value, out object mapped))
                {
                    copy = mapped;
                }
                return true;
            }
            if (type == typeof(string))
            {
                copy = value ?? "";
                return true;
            }
            if (type.IsPrimitive || type.IsEnum)
            {
                return true;
            }
            // Element types go through the same rules, so an array of arrays, or a list holding
            // arrays or lists, is copied here, whereas Unity does not serialize such nested
            // containers.
            if (type.IsArray && type.GetArrayRank() == 1)
            {
                Type element = type.GetElementType();
                var src = value as Array;
                var array = Array.CreateInstance(element, src?.Length ?? 0);
                for (int i = 0; i < array.Length; i++)
                {
                    if (TryCopy(src.GetValue(i), element, map, depth + 1, out object item))
                    {
                        array.SetValue(item, i);
                    }
                }
                copy = array;
                return true;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                Type element = type.GetGenericArguments()[0];
                var list = (IList)Activator.CreateInstance(type);
                if (value is IList src)
                {
                    foreach (var e in src)
                    {
                        bool ok = TryCopy(e, element, map, depth + 1, out object item);
                        list.Add(ok ? item : (element.IsValueType ? Activator.CreateInstance(element) : null));
                    }
                }
                copy = list;
                return true;
            }
            if (type.Assembly == typeof(Object).Assembly && type.IsValueType)
            {
                return true;
            }
            if (!IsSerializableClass(type) || depth >= MaxDepth)
            {
                return false;
            }
            object target = NewInstance(type);
            if (value != null)
            {
                CopyFields(value, target, type, map, depth + 1);
            }
            copy = target;
            return true;
        }

        internal static object NewInstance(Type type)
        {
            if (type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                return Activator.CreateInstance(type, true);
            }
            return System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
        }
    }
}
