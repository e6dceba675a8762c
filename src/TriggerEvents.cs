using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;

/// <summary>
/// Forwards this object's 2D trigger enter and exit messages to listeners configured in the
/// Inspector.
/// </summary>
public class TriggerEvents : MonoBehaviour {
    /// <summary>
    /// UnityEvent with a generic argument must be subclassed and marked serializable to appear in
    /// the Inspector.
    /// </summary>
    [Serializable]
    public class ColliderEvent2D : UnityEvent<Collider2D> {
    }

    [SerializeField]
    [FormerlySerializedAs("onTriggerEnter2D")]
    private ColliderEvent2D _triggerEnter2D = new ColliderEvent2D();

    [FormerlySerializedAs("onTriggerExit2D")]
    [SerializeField]
    private ColliderEvent2D _triggerExit2D = new ColliderEvent2D();

    /// <summary>
    /// OnTriggerEnter2D is sent when another object enters a trigger collider attached to this
    /// object (2D physics only).
    /// </summary>
    /// <description>
    /// OnTriggerEnter2D is called when a Collider2D other enters the trigger (2D physics 
    /// only).
    /// </description>
    public ColliderEvent2D onTriggerEnter2D {
        get {
            return _triggerEnter2D;
        }
        set {
            _triggerEnter2D = value;
        }
    }

    /// <summary>
    /// OnTriggerExit2D is sent when another object leaves a trigger collider attached to
    /// this object (2D physics only).
    /// </summary>
    /// <description>
    /// OnTriggerExit2D is called when the Collider2D other has stopped touching the trigger
    /// (2D physics only).
    /// </description>
    public ColliderEvent2D onTriggerExit2D {
        get {
            return _triggerExit2D;
        }
        set {
            _triggerExit2D = value;
        }
    }

    /// <summary>
    /// OnTriggerEnter2D is sent when another object enters a trigger collider attached to this
    /// object (2D physics only).
    /// </summary>
    /// <description>
    /// OnTriggerEnter2D is called when a Collider2D other enters the trigger (2D physics 
    /// only).
    /// </description>
    /// <param name="other">The other Collider2D involved in this collision.</param>
    private void OnTriggerEnter2D(Collider2D other) {
        // The public setter can assign null, so the event is checked before invoking.
        if (onTriggerEnter2D != null) {
            onTriggerEnter2D.Invoke(other);
        }
    }

    /// <summary>
    /// OnTriggerExit2D is sent when another object leaves a trigger collider attached to
    /// this object (2D physics only).
    /// </summary>
    /// <description>
    /// OnTriggerExit2D is called when the Collider2D other has stopped touching the trigger
    /// (2D physics only).
    /// </description>
    /// <param name="other">The other Collider2D involved in this collision.</param>
    private void OnTriggerExit2D(Collider2D other) {
        // Same null check as on enter, since the setter can replace the event with null.
        if (onTriggerExit2D != null) {
            onTriggerExit2D.Invoke(other);
        }
    }
}
