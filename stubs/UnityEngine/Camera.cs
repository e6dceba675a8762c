// Stand-in for the engine (UnityEngine): camera and canvas components, for running the game's scripts off the engine.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public float orthographicSize = 5f;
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

        // Orthographic: the camera looks along +Z, unrotated; z of the result is the distance in front of it.
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 cam = transform.position;
            Rect r = pixelRect;
            float depth = position.z - cam.z;
            float scale = r.height / (2f * orthographicSize);
            return new Vector3(
                r.x + r.width / 2f + (position.x - cam.x) * scale,
                r.y + r.height / 2f + (position.y - cam.y) * scale,
                depth);
        }
    }

    public class Canvas : Behaviour
    {
        public float scaleFactor = 1f;
    }
}
