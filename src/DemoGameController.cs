using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// The level's ball controller. A drag on the play area throws the ball; every throw is one undo
/// step.
/// </summary>
public class DemoGameController : MonoBehaviour
{
    /// <summary>
    /// The ball's body. When left empty, the Rigidbody2D on this object is used.
    /// </summary>
    public Rigidbody2D Ball;

    /// <summary>
    /// Throw speed per screen pixel of drag: at 0.05 a 200 pixel drag throws at 10 units per
    /// second.
    /// </summary>
    public float ThrowFactor = 0.05f;

    /// <summary>
    /// A release closer than this many pixels to the press is a tap, not a throw.
    /// </summary>
    public float MinDragPixels = 10f;

    private bool pressed;
    private Vector2 pressPosition;

    private Rigidbody2D Body
    {
        get
        {
            if (Ball == null)
            {
                Ball = GetComponent<Rigidbody2D>();
            }
            return Ball;
        }
    }

    public void PointerDown(BaseEventData data)
    {
        PointerEventData pointer = data as PointerEventData;
        if (pointer == null)
        {
            return;
        }
        pressed = true;
        pressPosition = pointer.position;
    }

    public void PointerUp(BaseEventData data)
    {
        PointerEventData pointer = data as PointerEventData;
        if (!pressed || pointer == null)
        {
            return;
        }
        pressed = false;

        // The throw follows the drag: release minus press, scaled to a velocity.
        Vector2 drag = pointer.position - pressPosition;
        if (drag.magnitude < MinDragPixels)
        {
            return;
        }
        if (Throw(drag * ThrowFactor))
        {
            data.Use();
        }
    }

    /// <summary>
    /// Opens an undo group, records where the ball is, counts the throw and sets the ball moving.
    /// Nothing happens while a menu is open or once the end star is reached.
    /// </summary>
    public bool Throw(Vector2 velocity)
    {
        GameController controller = GameController._instance;
        Rigidbody2D body = Body;
        if (body == null || controller == null || controller.IsPaused || controller.HasEndStar)
        {
            return false;
        }

        controller.RecordGroupBegin();
        controller.RecordBeforePositionChange(body.gameObject);
        GameController.GlobalData.IncrementStatistic("Throws", 1);

        body.angularVelocity = 0f;
        body.velocity = velocity;
        return true;
    }

    public void StopBall()
    {
        Rigidbody2D body = Body;
        if (body != null)
        {
            body.velocity = Vector2.zero;
            body.angularVelocity = 0f;
        }
    }

    void AfterUndo()
    {
        // The undo put the ball back where the throw started; it rests there.
        pressed = false;
        StopBall();
    }
}
