using UnityEngine;

public class ViewportFromUISize : MonoBehaviour
{
    public Camera referenceCam;
    public RectTransform referenceUI;
    Rect current;
    Camera cam;

    void Start()
    {
        cam = GetComponent<Camera>();
    }

    void Update()
    {
        // rect is relative to the panel's pivot. Its corners in world space are screen pixels on
        // an overlay canvas, with the canvas scale applied.
        var local = referenceUI.rect;
        Vector3 min = referenceUI.TransformPoint(new Vector3(local.x, local.y, 0f));
        Vector3 max = referenceUI.TransformPoint(new Vector3(local.x + local.width, local.y + local.height, 0f));
        var rect = new Rect(min.x, min.y, max.x - min.x, max.y - min.y);
        // Reassigns pixelRect only when some component differs beyond Mathf.Approximately
        // tolerance, so an unchanged panel triggers no camera update.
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
