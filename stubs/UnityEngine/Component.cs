// Stand-in for UnityEngine.Component (the engine is not available here): a part of a GameObject, with Unity's lookups and shortcuts, written from the game's calls.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject go;

        /// <summary>
        /// This returns go even after the component has been destroyed, unlike Unity, which throws
        /// a MissingReferenceException when a destroyed component is asked for its gameObject.
        /// </summary>
        public GameObject gameObject { get { return go; } }
        public Transform transform { get { return go.transform; } }

        public string tag
        {
            get { return go.tag; }
            set { go.tag = value; }
        }

        public override string name
        {
            get { return go.name; }
            set { go.name = value; }
        }

        public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
        public Renderer renderer { get { return GetComponent<Renderer>(); } }
        public Collider collider { get { return GetComponent<Collider>(); } }
        public Animation animation { get { return GetComponent<Animation>(); } }
        public Camera camera { get { return GetComponent<Camera>(); } }
        public HingeJoint hingeJoint { get { return GetComponent<HingeJoint>(); } }

        public T GetComponent<T>()
        {
            return go.GetComponent<T>();
        }

        public T[] GetComponents<T>()
        {
            return go.GetComponents<T>();
        }

        public void GetComponents<T>(List<T> results)
        {
            go.GetComponents(results);
        }

        public T GetComponentInChildren<T>()
        {
            return go.GetComponentInChildren<T>();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return go.GetComponentsInChildren<T>(includeInactive);
        }

        public T GetComponentInParent<T>()
        {
            return go.GetComponentInParent<T>();
        }

        public void SendMessage(string methodName, SendMessageOptions options)
        {
            go.SendMessage(methodName, options);
        }

        public void BroadcastMessage(string methodName, SendMessageOptions options)
        {
            go.BroadcastMessage(methodName, options);
        }

        internal override void DestroyNow()
        {
            go.components.Remove(this);
            destroyed = true;
        }
    }
}
