// Stand-in for the engine (UnityEngine): 2D physics components that hold values (nothing is simulated), for running the game's scripts off the engine.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        public bool isTrigger;
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;
    }

    public class PolygonCollider2D : Collider2D
    {
        private List<Vector2[]> paths = new List<Vector2[]>();

        // Growing adds empty paths; shrinking drops the last ones; existing paths are kept.
        public int pathCount
        {
            get { return paths.Count; }
            set
            {
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException("value");
                }
                while (paths.Count > value)
                {
                    paths.RemoveAt(paths.Count - 1);
                }
                while (paths.Count < value)
                {
                    paths.Add(new Vector2[0]);
                }
            }
        }

        public Vector2[] GetPath(int index)
        {
            if (index < 0 || index >= paths.Count)
            {
                throw new ArgumentOutOfRangeException("index", "Path " + index + " does not exist.");
            }
            return (Vector2[])paths[index].Clone();
        }

        // Setting a path past the end grows pathCount to include it.
        public void SetPath(int index, Vector2[] points)
        {
            if (index < 0)
            {
                throw new ArgumentOutOfRangeException("index");
            }
            if (points == null)
            {
                throw new ArgumentNullException("points");
            }
            if (index >= paths.Count)
            {
                pathCount = index + 1;
            }
            paths[index] = (Vector2[])points.Clone();
        }
    }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public float angularVelocity;
        public float mass = 1f;
        public float drag;
        public float angularDrag = 0.05f;
        public float gravityScale = 1f;
        public bool isKinematic;
    }

    // What the host hands to OnCollisionEnter2D/Exit2D.
    public class Collision2D
    {
        public Collider2D collider { get; set; }
        public Collider2D otherCollider { get; set; }
        public Rigidbody2D rigidbody { get; set; }
        public Vector2 relativeVelocity { get; set; }
    }
}
