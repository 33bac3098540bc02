// Stand-in for UnityEngine.GameObject (Unity engine): a real hierarchy node holding components, with activation and lifecycle calls.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        private readonly RectTransform rectTransform;
        private bool active = true;
        internal bool isAsset;
        internal SceneManagement.Scene scene;

        public GameObject() : this("New Game Object", false)
        {
        }

        public GameObject(string name) : this(name, false)
        {
        }

        internal GameObject(string name, bool asset)
        {
            this.name = name;
            isAsset = asset;
            // Every object gets a RectTransform here, while a new GameObject in Unity gets a plain
            // Transform, so a cast or check for RectTransform always succeeds in this stub.
            rectTransform = new RectTransform();
            rectTransform.gameObject = this;
            components.Add(rectTransform);
            if (!asset)
            {
                scene = SceneManagement.SceneManager.GetActiveScene();
                EngineLoop.Register(this);
            }
        }

        public Transform transform
        {
            get { return rectTransform; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public bool activeSelf
        {
            get { return active; }
        }

        public bool activeInHierarchy
        {
            get
            {
                // A destroyed object reads as inactive here; in Unity, reading a property of a
                // destroyed GameObject throws MissingReferenceException.
                if (!active || destroyed)
                {
                    return false;
                }
                var parent = rectTransform.parent;
                return parent == null || parent.gameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            if (active == value)
            {
                return;
            }
            active = value;
            Lifecycle.Refresh(this);
        }

        internal void SetActiveSilently(bool value)
        {
            active = value;
        }

        // Moves this object and its children to a scene (the kept-on-load scene for DontDestroyOnLoad).
        internal void SetScene(SceneManagement.Scene target)
        {
            scene = target;
            foreach (Transform child in rectTransform)
            {
                child.gameObject.SetScene(target);
            }
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                return rectTransform;
            }
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (var t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                {
                    if (t != null && GetComponent(t) == null)
                    {
                        AddComponent(t);
                    }
                }
            }
            var component = (Component)Activator.CreateInstance(componentType, true);
            component.gameObject = this;
            components.Add(component);
            Cloner.FillDefaults(component, componentType, 0);
            if (component is MonoBehaviour behaviour && !isAsset)
            {
                EngineLoop.Register(behaviour);
                Lifecycle.Refresh(behaviour);
            }
            return component;
        }

        public T GetComponent<T>()
        {
            foreach (var c in components)
            {
                if (c is T t && !c.destroyed)
                {
                    return t;
                }
            }
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            foreach (var c in components)
            {
                if (type.IsInstanceOfType(c) && !c.destroyed)
                {
                    return c;
                }
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            CollectOwn(list);
            return list.ToArray();
        }

        private void CollectOwn<T>(List<T> list)
        {
            foreach (var c in components)
            {
                if (c is T t && !c.destroyed)
                {
                    list.Add(t);
                }
            }
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                return default(T);
            }
            var own = GetComponent<T>();
            if (own != null)
            {
                return own;
            }
            foreach (Transform child in rectTransform)
            {
                var found = child.gameObject.GetComponentInChildren<T>(includeInactive);
                if (found != null)
                {
                    return found;
                }
            }
            return default(T);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            CollectInChildren(list, includeInactive);
            return list.ToArray();
        }

        private void CollectInChildren<T>(List<T> list, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                return;
            }
            CollectOwn(list);
            foreach (Transform child in rectTransform)
            {
                child.gameObject.CollectInChildren(list, includeInactive);
            }
        }

        public T GetComponentInParent<T>()
        {
            for (var t = rectTransform as Transform; t != null; t = t.parent)
            {
                if (!t.gameObject.activeInHierarchy)
                {
                    continue;
                }
                var found = t.gameObject.GetComponent<T>();
                if (found != null)
                {
                    return found;
                }
            }
            return default(T);
        }

        // Finds an active live object by name, or by a '/' path from a root.
        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            string path = name.TrimStart('/');
            int slash = path.IndexOf('/');
            string first = slash < 0 ? path : path.Substring(0, slash);
            foreach (var go in EngineLoop.LiveObjects())
            {
                if (!go.activeInHierarchy || go.name != first)
                {
                    continue;
                }
                if (name.StartsWith("/") && go.transform.parent != null)
                {
                    continue;
                }
                if (slash < 0)
                {
                    return go;
                }
                var target = go.transform.Find(path.Substring(slash + 1));
                if (target != null && target.gameObject.activeInHierarchy)
                {
                    return target.gameObject;
                }
            }
            return null;
        }
    }
}
