// Stand-in for UnityEngine.Transform (the engine is not available here): the hierarchy and the local and world position, rotation and scale, with Unity's math, written from the game's calls; it notes when its pose changes, for Physics.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        internal Transform parentTransform;

        internal Transform()
        {
        }

        private static long changes;
        private Vector3 m_LocalPosition;
        private Quaternion m_LocalRotation = Quaternion.identity;
        private Vector3 m_LocalScale = Vector3.one;
        // When this transform's own position, rotation, scale or parent last changed, on one clock for all transforms.
        private long changed;

        public Vector3 localPosition
        {
            get { return m_LocalPosition; }
            set { m_LocalPosition = value; changed = ++changes; }
        }

        public Quaternion localRotation
        {
            get { return m_LocalRotation; }
            set { m_LocalRotation = value; changed = ++changes; }
        }

        public Vector3 localScale
        {
            get { return m_LocalScale; }
            set { m_LocalScale = value; changed = ++changes; }
        }

        // When the world pose of this transform last changed: the latest change of it or of a parent. Physics keeps a
        // collider's world box until this moves on.
        internal long PoseChanged
        {
            get
            {
                long latest = 0;
                for (Transform t = this; t != null; t = t.parentTransform)
                    latest = Math.Max(latest, t.changed);
                return latest;
            }
        }

        // Setting the parent keeps the world position, rotation and scale, as Unity's parent setter does.
        public Transform parent
        {
            get { return parentTransform; }
            set
            {
                if (value == parentTransform)
                    return;
                for (Transform t = value; t != null; t = t.parentTransform)
                {
                    if (t == this)
                        return;
                }
                Vector3 worldPosition = position, worldScale = lossyScale;
                Quaternion worldRotation = rotation;
                bool wasActive = go.activeInHierarchy;
                SetParentRaw(value);
                position = worldPosition;
                rotation = worldRotation;
                localScale = value == null ? worldScale : Divide(worldScale, value.lossyScale);
                if (value != null && value.go.isAsset)
                    go.MarkAsset();
                go.Changed(wasActive);
            }
        }

        internal void SetParentRaw(Transform value)
        {
            if (parentTransform != null)
                parentTransform.children.Remove(this);
            parentTransform = value;
            changed = ++changes;
            if (value != null)
                value.children.Add(this);
        }

        public Vector3 position
        {
            get { return parentTransform == null ? localPosition : parentTransform.TransformPoint(localPosition); }
            set { localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return parentTransform == null ? localRotation : parentTransform.rotation * localRotation; }
            set { localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
        }

        public Vector3 localEulerAngles
        {
            get { return localRotation.eulerAngles; }
            set { localRotation = Quaternion.Euler(value); }
        }

        public Vector3 lossyScale
        {
            get { return parentTransform == null ? localScale : Vector3.Scale(parentTransform.lossyScale, localScale); }
        }

        public Vector3 right { get { return rotation * Vector3.right; } }
        public Vector3 up { get { return rotation * Vector3.up; } }
        public Vector3 forward { get { return rotation * Vector3.forward; } }

        public Vector3 TransformPoint(Vector3 point)
        {
            Vector3 p = localRotation * Vector3.Scale(localScale, point) + localPosition;
            return parentTransform == null ? p : parentTransform.TransformPoint(p);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 p = parentTransform == null ? point : parentTransform.InverseTransformPoint(point);
            return Divide(Quaternion.Inverse(localRotation) * (p - localPosition), localScale);
        }

        public Vector3 InverseTransformDirection(Vector3 direction)
        {
            return Quaternion.Inverse(rotation) * direction;
        }

        private static Vector3 Divide(Vector3 a, Vector3 b)
        {
            return new Vector3(b.x == 0f ? 0f : a.x / b.x, b.y == 0f ? 0f : a.y / b.y, b.z == 0f ? 0f : a.z / b.z);
        }

        public void LookAt(Vector3 worldPosition)
        {
            Vector3 direction = worldPosition - position;
            if (direction != Vector3.zero)
                rotation = Quaternion.LookRotation(direction, Vector3.up);
        }

        public void Translate(float x, float y, float z)
        {
            position += rotation * new Vector3(x, y, z);
        }

        public void Rotate(Vector3 eulerAngles)
        {
            localRotation = localRotation * Quaternion.Euler(eulerAngles);
        }

        public int childCount { get { return children.Count; } }

        public Transform GetChild(int index)
        {
            // An index out of range throws the list's ArgumentOutOfRangeException in this stub,
            // unlike Unity, which throws a UnityException for a child out of bounds.
            return children[index];
        }

        // A path of child names separated by '/'; inactive children count.
        public Transform Find(string name)
        {
            Transform t = this;
            foreach (string part in name.Split('/'))
            {
                t = t.children.Find(c => c.name == part);
                if (t == null)
                    return null;
            }
            return t;
        }

        public Transform FindChild(string name)
        {
            return Find(name);
        }

        public IEnumerator GetEnumerator()
        {
            return children.ToArray().GetEnumerator();
        }

        internal override void DestroyNow()
        {
            Debug.LogError("Destroying the Transform component is not permitted. Destroy the GameObject instead.");
        }
    }
}
