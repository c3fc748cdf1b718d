// Stand-in for part of the Unity engine: GameObject, the holder of components in the scene hierarchy.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeFlag = true;
        internal bool dontDestroyOnLoad;
        internal string sceneName;
        private RectTransform rectTransform;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, null)
        {
        }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            sceneName = SceneManagement.SceneManager.ActiveSceneName;
            // Every object carries a RectTransform here, so UI code may cast its transform.
            rectTransform = new RectTransform();
            rectTransform.owner = this;
            this.components.Add(rectTransform);
            EngineLoop.Register(this);
            if (components != null)
            {
                foreach (Type t in components)
                {
                    AddComponent(t);
                }
            }
        }

        public Transform transform
        {
            get { return rectTransform; }
        }

        public SceneManagement.Scene scene
        {
            get { return new SceneManagement.Scene(dontDestroyOnLoad ? "DontDestroyOnLoad" : sceneName); }
        }

        public bool activeSelf
        {
            get { return activeFlag; }
        }

        public bool activeInHierarchy
        {
            get
            {
                // Once an object is marked destroyed it reads as inactive here. In Unity, reading
                // a property of a destroyed GameObject throws MissingReferenceException instead.
                if (!activeFlag || isDestroyed)
                {
                    return false;
                }
                Transform p = rectTransform.parentTransform;
                return ReferenceEquals(p, null) || p.gameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            // Calling SetActive on an object marked destroyed silently does nothing here, whereas
            // Unity throws MissingReferenceException.
            if (activeFlag == value || isDestroyed)
            {
                return;
            }
            bool before = activeInHierarchy;
            activeFlag = value;
            bool after = activeInHierarchy;
            if (before != after)
            {
                EngineLoop.OnHierarchyActiveChanged(this, after);
            }
        }

        // ---- components ----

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
                foreach (Type needed in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                {
                    if (needed != null && GetComponent(needed) == null)
                    {
                        AddComponent(needed);
                    }
                }
            }
            Component c = (Component)Activator.CreateInstance(componentType, true);
            c.owner = this;
            SerializedDefaults.Fill(c);
            components.Add(c);
            EngineLoop.OnComponentAdded(c);
            return c;
        }

        // Used by Instantiate: adds a component without running its lifecycle yet.
        internal Component AddComponentSilently(Type componentType)
        {
            Component c = (Component)Activator.CreateInstance(componentType, true);
            c.owner = this;
            components.Add(c);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
            {
                if (c is T t && !c.isDestroyed)
                {
                    return t;
                }
            }
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
            {
                if (type.IsInstanceOfType(c) && !c.isDestroyed)
                {
                    return c;
                }
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            List<T> list = new List<T>();
            CollectOwn(list);
            return list.ToArray();
        }

        private void CollectOwn<T>(List<T> list)
        {
            foreach (Component c in components)
            {
                if (c is T t && !c.isDestroyed)
                {
                    list.Add(t);
                }
            }
        }

        private void CollectChildren<T>(List<T> list, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                return;
            }
            CollectOwn(list);
            foreach (Transform child in rectTransform.children)
            {
                child.gameObject.CollectChildren(list, includeInactive);
            }
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            List<T> list = new List<T>();
            CollectChildren(list, includeInactive);
            return list.Count > 0 ? list[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> list = new List<T>();
            CollectChildren(list, includeInactive);
            return list.ToArray();
        }

        public T GetComponentInParent<T>()
        {
            T[] all = GetComponentsInParent<T>();
            return all.Length > 0 ? all[0] : default(T);
        }

        public T[] GetComponentsInParent<T>()
        {
            List<T> list = new List<T>();
            Transform t = rectTransform;
            while (!ReferenceEquals(t, null))
            {
                if (t.gameObject.activeInHierarchy)
                {
                    t.gameObject.CollectOwn(list);
                }
                t = t.parentTransform;
            }
            return list.ToArray();
        }

        // ---- find ----

        public static GameObject Find(string name)
        {
            foreach (GameObject go in EngineLoop.LiveGameObjects())
            {
                if (go.activeInHierarchy && MatchesPath(go, name))
                {
                    return go;
                }
            }
            return null;
        }

        private static bool MatchesPath(GameObject go, string path)
        {
            string[] parts = path.Split('/');
            Transform t = go.transform;
            for (int i = parts.Length - 1; i >= 0; i--)
            {
                if (parts[i].Length == 0 && i == 0)
                {
                    return ReferenceEquals(t, null);
                }
                if (ReferenceEquals(t, null) || t.gameObject.name != parts[i])
                {
                    return false;
                }
                t = t.parentTransform;
            }
            return true;
        }
    }
}
