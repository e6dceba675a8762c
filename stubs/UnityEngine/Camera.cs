// Stand-in for the engine (UnityEngine): camera and canvas components, for running the game's scripts off the engine.
using System;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public float orthographicSize = 5f;
        public bool orthographic = true;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;
        public Color backgroundColor = Color.black;

        private bool aspectSet;
        private float aspectValue;
        private bool pixelRectSet;
        private Rect pixelRectValue;

        // The first enabled camera on an active object tagged "MainCamera".
        public static Camera main
        {
            get
            {
                GameObject[] tagged = GameObject.FindGameObjectsWithTag("MainCamera");
                if (tagged == null)
                {
                    return null;
                }
                foreach (GameObject go in tagged)
                {
                    if (go == null || !go.activeInHierarchy)
                    {
                        continue;
                    }
                    Camera cam = go.GetComponent<Camera>();
                    if (cam != null && cam.enabled)
                    {
                        return cam;
                    }
                }
                return null;
            }
        }

        // The whole screen until set.
        public Rect pixelRect
        {
            get { return pixelRectSet ? pixelRectValue : new Rect(0f, 0f, Screen.width, Screen.height); }
            set { pixelRectValue = value; pixelRectSet = true; }
        }

        public int pixelWidth { get { return (int)pixelRect.width; } }
        public int pixelHeight { get { return (int)pixelRect.height; } }

        // Pixel width over height until set.
        public float aspect
        {
            get
            {
                if (aspectSet)
                {
                    return aspectValue;
                }
                int h = pixelHeight;
                return h > 0 ? pixelWidth / (float)h : 1f;
            }
            set { aspectValue = value; aspectSet = true; }
        }

        public void ResetAspect() { aspectSet = false; }

        // Pixels per world unit at the given distance in front of the camera.
        private float PixelsPerUnit(float distance)
        {
            float h = pixelRect.height;
            if (orthographic)
            {
                return h / (2f * orthographicSize);
            }
            float half = distance * (float)Math.Tan(fieldOfView * Math.PI / 360.0);
            return half != 0f ? h / (2f * half) : 0f;
        }

        // The camera looks along +Z, unrotated; z of the result is the distance in front of it.
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 cam = transform.position;
            Rect r = pixelRect;
            float depth = position.z - cam.z;
            float scale = PixelsPerUnit(depth);
            return new Vector3(
                r.x + r.width / 2f + (position.x - cam.x) * scale,
                r.y + r.height / 2f + (position.y - cam.y) * scale,
                depth);
        }

        // Inverse of WorldToScreenPoint: position.z is the distance in front of the camera.
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Vector3 cam = transform.position;
            Rect r = pixelRect;
            float scale = PixelsPerUnit(position.z);
            if (scale == 0f)
            {
                return new Vector3(cam.x, cam.y, cam.z + position.z);
            }
            return new Vector3(
                cam.x + (position.x - r.x - r.width / 2f) / scale,
                cam.y + (position.y - r.y - r.height / 2f) / scale,
                cam.z + position.z);
        }
    }

    public class Canvas : Behaviour
    {
        public float scaleFactor = 1f;
    }
}
