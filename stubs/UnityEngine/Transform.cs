// Stand-in for the engine (UnityEngine): transform hierarchy with local and world position, rotation and scale, for running the game's scripts off the engine.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform parentT;
        internal readonly List<Transform> children = new List<Transform>();

        protected Transform()
        {
        }

        public Transform parent => parentT;

        public Transform root => ReferenceEquals(parentT, null) ? this : parentT.root;

        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

        // A direct child by name, active or not.
        public Transform Find(string childName)
        {
            // Only a single name is compared against direct children here, while Unity's Find also
            // takes a path such as "a/b" to search deeper.
            foreach (Transform c in children)
            {
                if (c.gameObject.name == childName)
                {
                    return c;
                }
            }
            return null;
        }

        public void SetParent(Transform p, bool worldPositionStays = true)
        {
            if (p != null)
            {
                for (Transform a = p; !ReferenceEquals(a, null); a = a.parentT)
                {
                    if (ReferenceEquals(a, this))
                    {
                        Debug.LogError("SetParent: a transform can't be its own ancestor.");
                        return;
                    }
                }
            }
            else
            {
                p = null;
            }
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            Attach(p);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                Vector3 ps = ReferenceEquals(p, null) ? Vector3.one : p.lossyScale;
                localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            EngineHost.Refresh(gameObject);
        }

        internal void Attach(Transform p)
        {
            if (!ReferenceEquals(parentT, null))
            {
                parentT.children.Remove(this);
            }
            parentT = p;
            if (!ReferenceEquals(p, null))
            {
                p.children.Add(this);
            }
        }

        private static float Div(float a, float b) => b == 0f ? 0f : a / b;

        public Vector3 localPosition { get; set; }

        public Quaternion localRotation { get; set; } = Quaternion.identity;

        public Vector3 localScale { get; set; } = Vector3.one;

        /// <summary>
        /// Read-only here, while Unity's localEulerAngles can also be set.
        /// </summary>
        public Vector3 localEulerAngles => localRotation.eulerAngles;

        private bool IsRoot => ReferenceEquals(parentT, null);

        public Vector3 position
        {
            get => IsRoot ? localPosition : parentT.TransformPoint(localPosition);
            set => localPosition = IsRoot ? value : parentT.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => IsRoot ? localRotation : parentT.rotation * localRotation;
            set => localRotation = IsRoot ? value : Quaternion.Inverse(parentT.rotation) * value;
        }

        // Product of the scales up the hierarchy (rotation skew ignored).
        public Vector3 lossyScale => IsRoot ? localScale : Vector3.Scale(parentT.lossyScale, localScale);

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 local = localPosition + localRotation * Vector3.Scale(localScale, p);
            return IsRoot ? local : parentT.TransformPoint(local);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 v = Quaternion.Inverse(localRotation) * ((IsRoot ? p : parentT.InverseTransformPoint(p)) - localPosition);
            return new Vector3(Div(v.x, localScale.x), Div(v.y, localScale.y), Div(v.z, localScale.z));
        }

        // Moves along the object's own axes.
        public void Translate(float x, float y, float z) => position += rotation * new Vector3(x, y, z);

        // Euler degrees around the object's own axes.
        public void Rotate(float xAngle, float yAngle, float zAngle) => localRotation *= Quaternion.Euler(xAngle, yAngle, zAngle);

        public void LookAt(Transform target, Vector3 worldUp)
        {
            if (!ReferenceEquals(target, null))
            {
                LookAt(target.position, worldUp);
            }
        }

        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            Vector3 dir = worldPosition - position;
            if (dir.sqrMagnitude > 0f)
            {
                rotation = Quaternion.LookRotation(dir, worldUp);
            }
        }
    }

    // Anchors and pivot are taken as centred: anchoredPosition is the local x and y.
    public sealed class RectTransform : Transform
    {
        public Vector2 anchoredPosition
        {
            get => new Vector2(localPosition.x, localPosition.y);
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }

        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

        public Rect rect => new Rect(-sizeDelta.x / 2f, -sizeDelta.y / 2f, sizeDelta.x, sizeDelta.y);
    }
}
