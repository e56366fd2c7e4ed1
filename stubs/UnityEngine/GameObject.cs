// Stand-in for UnityEngine.GameObject (the engine is not available here): components, activation with the engine messages, tags and lookups, written from the game's calls.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool selfActive = true, isAsset, keepOnLoad;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            isAsset = EngineHost.CreatingAssets;
            transform = (Transform)Attach(new Transform());
            EngineHost.objects.Add(this);
        }

        public Transform transform { get; private set; }
        public GameObject gameObject { get { return this; } }
        public int layer { get; set; }
        /// <summary>
        /// Any string is accepted here, while Unity raises an error for a tag that is not defined
        /// in the project.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public bool activeSelf { get { return selfActive; } }
        public bool activeInHierarchy
        {
            get { return selfActive && (transform.parentTransform == null || transform.parentTransform.gameObject.activeInHierarchy); }
        }

        public Renderer renderer { get { return GetComponent<Renderer>(); } }
        public Camera camera { get { return GetComponent<Camera>(); } }
        public Collider collider { get { return GetComponent<Collider>(); } }

        public void SetActive(bool value)
        {
            if (selfActive == value)
                return;
            bool was = activeInHierarchy;
            selfActive = value;
            Changed(was);
        }

        internal void Changed(bool wasActive)
        {
            if (isAsset || destroyed)
                return;
            bool now = activeInHierarchy;
            if (now && !wasActive)
                Activate();
            else if (wasActive && !now)
                Deactivate();
        }

        // Awake (once) and OnEnable per script, then down the hierarchy, while it stays active.
        internal void Activate()
        {
            foreach (Component c in components.ToArray())
            {
                var mb = c as MonoBehaviour;
                if (mb == null || mb.destroyed || !activeInHierarchy)
                    continue;
                mb.Awaken();
                if (mb.isEnabled && !mb.destroyed && activeInHierarchy)
                    mb.Enable();
            }
            foreach (Transform child in transform.children.ToArray())
            {
                if (child.gameObject.selfActive && activeInHierarchy)
                    child.gameObject.Activate();
            }
        }

        internal void Deactivate()
        {
            foreach (Component c in components.ToArray())
            {
                var mb = c as MonoBehaviour;
                if (mb != null)
                {
                    mb.Disable();
                    mb.StopAllCoroutines();
                }
            }
            foreach (Transform child in transform.children.ToArray())
                child.gameObject.Deactivate();
        }

        internal override void DestroyNow()
        {
            if (destroyed)
                return;
            if (!isAsset && activeInHierarchy)
                Deactivate();
            SendDestroy();
            transform.SetParentRaw(null);
            MarkDestroyed();
        }

        private void SendDestroy()
        {
            foreach (Component c in components.ToArray())
            {
                var mb = c as MonoBehaviour;
                if (mb != null && mb.awoken && !mb.destroyed)
                    mb.Call("OnDestroy");
            }
            foreach (Transform child in transform.children.ToArray())
                child.gameObject.SendDestroy();
        }

        internal void MarkDestroyed()
        {
            destroyed = true;
            foreach (Component c in components)
                c.destroyed = true;
            foreach (Transform child in transform.children)
                child.gameObject.MarkDestroyed();
        }

        internal void MarkAsset()
        {
            isAsset = true;
            foreach (Transform child in transform.children)
                child.gameObject.MarkAsset();
        }

        internal Component Attach(Component c)
        {
            c.go = this;
            components.Add(c);
            var mb = c as MonoBehaviour;
            if (mb != null && !isAsset)
                EngineHost.behaviours.Add(mb);
            return c;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            foreach (object required in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (FieldInfo f in required.GetType().GetFields())
                {
                    var needed = f.GetValue(required) as Type;
                    if (needed != null && !needed.IsAbstract && GetComponent(needed) == null)
                        AddComponent(needed);
                }
            }
            Component c = Attach((Component)Activator.CreateInstance(componentType, true));
            var mb = c as MonoBehaviour;
            if (mb != null && !isAsset && activeInHierarchy)
            {
                mb.Awaken();
                if (mb.isEnabled && !mb.destroyed && activeInHierarchy)
                    mb.Enable();
            }
            return c;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
            {
                if (type.IsInstanceOfType(c))
                    return c;
            }
            return null;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
            {
                if (c is T)
                    return (T)(object)c;
            }
            return default(T);
        }

        public T[] GetComponents<T>()
        {
            var found = new List<T>();
            GetComponents(found);
            return found.ToArray();
        }

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            foreach (Component c in components)
            {
                if (c is T)
                    results.Add((T)(object)c);
            }
        }

        public T GetComponentInChildren<T>()
        {
            T[] found = GetComponentsInChildren<T>();
            return found.Length > 0 ? found[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(found, includeInactive);
            return found.ToArray();
        }

        private void Collect<T>(List<T> found, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy)
                return;
            foreach (Component c in components)
            {
                if (c is T)
                    found.Add((T)(object)c);
            }
            foreach (Transform child in transform.children)
                child.gameObject.Collect(found, includeInactive);
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parentTransform)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null && t.gameObject.activeInHierarchy)
                    return found;
            }
            return default(T);
        }

        public void SendMessage(string methodName, SendMessageOptions options)
        {
            SendMessage(methodName, null, options);
        }

        public void SendMessage(string methodName, object value, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            if (!Send(methodName, value, false) && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        public void BroadcastMessage(string methodName, SendMessageOptions options)
        {
            if (!Send(methodName, null, true) && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
        }

        // Messages reach every script, enabled or not, of active objects only.
        private bool Send(string methodName, object value, bool down)
        {
            if (!activeInHierarchy)
                return false;
            bool received = false;
            foreach (Component c in components.ToArray())
            {
                var mb = c as MonoBehaviour;
                if (mb != null && !mb.destroyed)
                    received |= mb.Call(methodName, value);
            }
            if (down)
            {
                foreach (Transform child in transform.children.ToArray())
                    received |= child.gameObject.Send(methodName, value, true);
            }
            return received;
        }

        public static GameObject Find(string name)
        {
            // Compares the whole name only; Unity also accepts a path such as parent/child.
            return Where(go => go.name == name);
        }

        public static GameObject FindWithTag(string tag)
        {
            // An undefined tag just finds nothing here, while Unity throws for a tag that is not
            // defined in the project; the same holds for FindGameObjectsWithTag.
            return Where(go => go.tag == tag);
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            return FindWithTag(tag);
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            return EngineHost.objects.FindAll(go => InScene(go) && go.tag == tag).ToArray();
        }

        private static GameObject Where(Predicate<GameObject> match)
        {
            return EngineHost.objects.Find(go => InScene(go) && match(go));
        }

        private static bool InScene(GameObject go)
        {
            return !go.destroyed && !go.isAsset && go.activeInHierarchy;
        }
    }
}
