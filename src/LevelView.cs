/*
 * Scrolls the level map vertically. Update eases this transform toward TargetPoint, which jumps to
 * the selected level's height when LevelManager's selection changes and shifts with pointer drags,
 * clamped to MinY–MaxY. A release with no drag movement is handled as a tap on the nearest
 * SelectOnClick.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class LevelView : MonoBehaviour
{
    public float TargetPoint;
    public float Factor = 0.2f;
    public float MinY;
    public float MaxY = 1;

    public GameObject LevelsParent;

    private LevelInfo lastSeenLevel;

    // Use this for initialization
    void Start()
    {
        TargetPoint = transform.position.y;
    }

    // Update is called once per frame
    void Update()
    {
        LevelManager lm = LevelManager._instance;
        if (lm.SelectedLevel != null)
        {
            if (lastSeenLevel == null || lastSeenLevel != lm.SelectedLevel)
            {
                lastSeenLevel = lm.SelectedLevel;
                TargetPoint = Mathf.Clamp(lastSeenLevel.transform.position.y, MinY, MaxY);
            }
        }
        float distance = TargetPoint - transform.position.y;

        distance *= Factor;

        // Moves a Factor share of the gap per 1/30 s: gap 2, Factor 0.2, deltaTime 1/30 gives a
        // 0.4 step.
        float frameDistance = distance * Time.deltaTime * 30;

        transform.Translate(0, frameDistance, 0);

        tempY = transform.position.y;
    }

    public float tempY;

    private bool pointerMoved;

    public void PointerDown(BaseEventData data)
    {
        // Cleared on press; DragView sets it, so releasing after a drag is not handled as a tap.
        pointerMoved = false;
    }

    public void PointerUp(BaseEventData data)
    {
        if (!pointerMoved)
        {
            SelectOnClick[] sels = FindObjectsOfType<SelectOnClick>();
            SelectOnClick touched = null;
            float closestZ = float.MaxValue;
            foreach (var sel in sels)
            {
                float z;
                if (sel.TryTouch(data, out z))
                {
                    // Among all objects that accept the touch, the one with the smallest z wins.
                    if (z < closestZ)
                    {
                        touched = sel;
                        closestZ = z;
                    }
                }
            }
            if (touched != null)
            {
                touched.DoTouch();
                // Marks the event used so other handlers can skip it.
                data.Use();
            }
        }
    }

    public void DragView(BaseEventData data)
    {
        if (data is PointerEventData)
        {
            PointerEventData ped = (PointerEventData)data;
            float delta = ped.delta.y;
            if (!Mathf.Approximately(delta, 0))
            {
                pointerMoved = true;
                // The target moves against the drag, 0.025 units per unit of vertical pointer
                // delta.
                TargetPoint = Mathf.Clamp(TargetPoint - delta * 0.025f, MinY, MaxY);
            }
        }
    }
}
