/*
 * A part that holds its start local position, or after ChangeMode(false) flies free on an added
 * Rigidbody2D. ChangeMode(true) removes the body, disables the collider and starts a return.
 * Update then steps position and rotation back until both are home, re-enables the collider and
 * reports to the parent EntityController.
 */
using UnityEngine;

public class MobPart : MonoBehaviour {

	private Vector3 startPosition, startRotation;

	private bool returning;

    public bool stickInPlace;

	public float maxSpeed, maxRotateSpeed;

	// Use this for initialization
	void Start () {
		startPosition = transform.localPosition;
		startRotation = transform.localRotation.eulerAngles;
        // Parts start stuck whatever the inspector value.
        stickInPlace = true;
	}
	
	// Update is called once per frame
	void Update () {
		if (stickInPlace)
		{
			if (returning)
			{
				bool stillReturning = false;
				// Both steps run each frame; returning ends only when neither needed more.
				stillReturning |= ReturnPosition();
				stillReturning |= ReturnRotation();
				returning = stillReturning;

				if (!returning) {
					GetComponentInParent<EntityController>().OnMobPartReturned(this);
					var coll = GetComponent<Collider2D>();
					if(coll != null) {
						coll.enabled = true;
					}
				}
			}
			else
			{
				// While stuck and not returning, the part is pinned to its start position each
				// frame.
				transform.localPosition = startPosition;
			}
		}
	}

	private bool ReturnPosition()
	{
		var direction = startPosition - transform.localPosition;
		var dirVector = direction.normalized;
		var distance = direction.magnitude;
		var time = distance / maxSpeed;
        // Snaps home when this frame's travel covers the rest: distance 0.1 at maxSpeed 10 needs
        // 0.01 s, under a 0.016 s frame.
        if (time <= Time.deltaTime)
        {
			transform.localPosition = startPosition;
            return false;
        }
        else
        {
            transform.localPosition += (dirVector * maxSpeed * Time.deltaTime);
			return true;
        }
	}

	private bool ReturnRotation()
	{
		Vector3 currentEulerRotation = transform.localRotation.eulerAngles;
		var direction = startRotation - currentEulerRotation;
		// Seconds needed per axis; clamping them to deltaTime and multiplying back limits each
		// axis to maxRotateSpeed*deltaTime degrees this frame.
		var dirVector = direction / maxRotateSpeed;
        
		bool changedDir = false;
		if (Mathf.Abs(dirVector.x) > Time.deltaTime) {
			dirVector.x = Mathf.Sign(dirVector.x) * Time.deltaTime;
			changedDir = true;
		}
		if (Mathf.Abs(dirVector.y) > Time.deltaTime) {
			dirVector.y = Mathf.Sign(dirVector.y) * Time.deltaTime;
			changedDir = true;
		}
		if (Mathf.Abs(dirVector.z) > Time.deltaTime) {
			dirVector.z = Mathf.Sign(dirVector.z) * Time.deltaTime;
			changedDir = true;
		}

		// When no axis was clamped, the rest fits in this frame, so it snaps to the start rotation
		// and reports done.
		transform.localRotation = changedDir ?
			Quaternion.Euler(transform.localRotation.eulerAngles + dirVector * maxRotateSpeed) : 
			Quaternion.Euler(startRotation);

		return changedDir;
	}

	public void ChangeMode(bool stick, Vector2 velocity = default(Vector2))
	{
        // Asking for the current mode does nothing.
        if (this.stickInPlace == stick)
        {
            return;
        }

        this.stickInPlace = stick;
        if (stickInPlace)
        {
            // return
            Debug.Log("Returning!");
            this.returning = true;
			Destroy(GetComponent<Rigidbody2D>());
			var coll = GetComponent<Collider2D>();
			if(coll != null) {
				coll.enabled = false;
			}
        }
        else
        {
            // fling
            Rigidbody2D body = gameObject.AddComponent<Rigidbody2D>();
            body.mass = 1;
            body.gravityScale = 1;
            body.velocity = velocity;
            body.drag = 0.1f;
            body.angularDrag = 0.1f;
        }
	}
}
