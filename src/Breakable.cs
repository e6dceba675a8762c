using UnityEngine;

public class Breakable : MonoBehaviour
{
	/// <summary>
	/// Amount of force required before the object breaks.
	/// </summary>
	public float breakForce = 10;

	/// <summary>
	/// Momentum approximation: mass times impact speed, e.g. mass 1 at speed 12 gives 12, which
	/// breaks at the default 10.
	/// </summary>
	void OnCollisionEnter2D(Collision2D collision)
	{
		// Static scenery has no rigidbody, so then the mass is this object's own.
		Rigidbody2D body = collision.rigidbody != null ? collision.rigidbody : GetComponent<Rigidbody2D>();
		float force = body.mass * collision.relativeVelocity.magnitude;
		if (force >= breakForce)
		{
			Debug.Log("TODO: activate broken pieces");
			gameObject.SetActive(false);
		}
	}
}
