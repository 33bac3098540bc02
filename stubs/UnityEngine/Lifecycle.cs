// Stand-in for Unity's script messages (Unity engine): finds Awake/OnEnable/Start/... by reflection and keeps each behaviour's state in step with its object.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Lifecycle
    {
        private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private static readonly Dictionary<(Type, string, int), MethodInfo> cache = new Dictionary<(Type, string, int), MethodInfo>();

        private static MethodInfo Find(Type type, string name, int argCount)
        {
            var key = (type, name, argCount);
            if (cache.TryGetValue(key, out var found))
            {
                return found;
            }
            for (var t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (var m in t.GetMethods(Flags))
                {
                    if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length == argCount)
                    {
                        found = m;
                        break;
                    }
                }
            }
            cache[key] = found;
            return found;
        }

        // Calls the message if the behaviour's type has it; an exception is logged, as Unity does.
        internal static object Call(MonoBehaviour b, string name)
        {
            return Invoke(b, Find(b.GetType(), name, 0), null);
        }

        internal static object Call(MonoBehaviour b, string name, object arg)
        {
            return Invoke(b, Find(b.GetType(), name, 1), new[] { arg });
        }

        private static object Invoke(MonoBehaviour b, MethodInfo method, object[] args)
        {
            if (method == null)
            {
                return null;
            }
            try
            {
                return method.Invoke(b, BindingFlags.DoNotWrapExceptions, null, args, null);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return null;
            }
        }

        // Brings every behaviour under the object in line with its active state.
        internal static void Refresh(GameObject go)
        {
            if (go.isAsset || go.destroyed)
            {
                return;
            }
            foreach (var c in go.components.ToArray())
            {
                if (c is MonoBehaviour b)
                {
                    Refresh(b);
                }
            }
            foreach (var child in go.transform.children.ToArray())
            {
                Refresh(child.gameObject);
            }
        }

        // Awake once when first active, then OnEnable/OnDisable as the object and the component turn on and off.
        internal static void Refresh(MonoBehaviour b)
        {
            if (b.destroyed || b.owner == null || b.owner.isAsset)
            {
                return;
            }
            if (b.owner.activeInHierarchy)
            {
                if (!b.awoken)
                {
                    b.awoken = true;
                    Call(b, "Awake");
                    if (b.destroyed || !b.owner.activeInHierarchy)
                    {
                        return;
                    }
                }
                if (b.enabled && !b.onEnableCalled)
                {
                    b.onEnableCalled = true;
                    Call(b, "OnEnable");
                }
                else if (!b.enabled && b.onEnableCalled)
                {
                    b.onEnableCalled = false;
                    Call(b, "OnDisable");
                }
            }
            else
            {
                if (b.onEnableCalled)
                {
                    b.onEnableCalled = false;
                    Call(b, "OnDisable");
                }
                EngineLoop.StopCoroutines(c => c.owner == b);
            }
        }
    }
}
