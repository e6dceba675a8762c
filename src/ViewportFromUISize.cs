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
        var rect = referenceUI.rect;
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
