/*
 * Each frame, turns the inspector margins into a pixel viewport inset from the reference camera's
 * pixel size and gives it to the camera on this same object. The margins are in canvas units, so
 * they are first multiplied by the canvas scale factor. Start caches that camera, and Update
 * relies on it.
 */
using UnityEngine;

public class ViewportMargin : MonoBehaviour
{
    [System.Serializable]
    public struct Edges
    {
        public float Left;
        public float Top;
        public float Right;
        public float Bottom;
    }

    public Camera referenceCam;
    public Canvas referenceCanvas;
    public Edges edges;

    Rect current;
    Camera cam;
    
    void Start()
    {
        cam = GetComponent<Camera>();
    }

    void Update()
    {
        // Edges is a struct, so scaling this copy leaves the serialized margins untouched and does
        // not compound frame after frame.
        var _edge = edges;
        _edge.Left *= referenceCanvas.scaleFactor;
        _edge.Top *= referenceCanvas.scaleFactor;
        _edge.Right *= referenceCanvas.scaleFactor;
        _edge.Bottom *= referenceCanvas.scaleFactor;

        // The rect starts at the bottom-left margin (pixel y counts from the bottom); its size is the
        // reference camera's minus both margins, e.g. width 1920 - 30 - 30 = 1860.
        var rect = new Rect(
            _edge.Left,
            _edge.Bottom,
            referenceCam.pixelWidth - _edge.Left - _edge.Right,
            referenceCam.pixelHeight - _edge.Top - _edge.Bottom
            );

        // The camera is written only when some side moves beyond float tolerance, not every frame.
        if (!Mathf.Approximately(current.x, rect.x) ||
            !Mathf.Approximately(current.y, rect.y) ||
            !Mathf.Approximately(current.width, rect.width) ||
            !Mathf.Approximately(current.height, rect.height))
        {
            current = rect;
            cam.pixelRect = current;
        }
    }
}
