/*
 * A bumper: when the player hits its facing side, it replaces the player's velocity with a fixed
 * launch vector and plays the bounce animation and sound if those components exist.
 */
using UnityEngine;

public class Bouncy : MonoBehaviour
{
    int playerLayer;
    /// <summary>
    /// Angle offset, in degrees, of the direction the bumper faces.
    /// </summary>
    public float angleOffset;

    /// <summary>
    /// Force when hitting the bumper.
    /// </summary>
    public Vector2 bounceForce = new Vector2(0.0f, 2000.0f);

    void Start()
    {
        playerLayer = LayerMask.NameToLayer("Player");
    }

    void OnCollisionEnter2D(Collision2D collision)
    {
        if (collision.collider.gameObject.layer != playerLayer)
            return;

        Rigidbody2D playerRigidbody = collision.rigidbody;

        // The facing angle is angleOffset plus the local Z rotation. For example, offset 90 with
        // rotation 0 gives facing (0, 1), so normalized is (0, -1).
        float offsetRadians = angleOffset * Mathf.Deg2Rad;
        float rotationRadians = transform.localRotation.eulerAngles.z * Mathf.Deg2Rad;
        float cos = Mathf.Cos(offsetRadians + rotationRadians);
        float sin = Mathf.Sin(offsetRadians + rotationRadians);
        Vector2 normalized = -new Vector2(cos, sin);
        // 'hit' is only true if ball velocity is going into the wall
        var dot = Vector2.Dot(collision.relativeVelocity, normalized);
        var hit = dot < 0;

        if (hit)
        {
            playerRigidbody.angularVelocity = 0;
            // This sets a velocity, not a force: bounceForce divided by mass, so the default (0,
            // 2000) on mass 2 gives (0, 1000). The vector is not rotated with the bumper, and spin
            // is cleared first.
            playerRigidbody.velocity = bounceForce / playerRigidbody.mass;
            var animator = GetComponent<Animator>();
            if (animator != null)
                animator.SetTrigger("Bounce");
            var audio = GetComponent<AudioSource>();
            if (audio != null)
                audio.Play();
        }
    }

    void OnDrawGizmos()
    {
        float offsetRadians = angleOffset * Mathf.Deg2Rad;
        float rotationRadians = transform.localRotation.eulerAngles.z * Mathf.Deg2Rad;
        float cos = Mathf.Cos(offsetRadians + rotationRadians);
        float sin = Mathf.Sin(offsetRadians + rotationRadians);
        Vector2 normalized = new Vector2(cos, sin);

        // Green draws the facing direction at length 0.5; blue draws bounceForce scaled by 0.002,
        // so the default is 4 units long. The previous gizmo color is restored afterwards.
        var oldColor = Gizmos.color;
        Gizmos.color = Color.green;
        Gizmos.DrawLine(transform.position, transform.position + 0.5f * (Vector3)normalized);
        Gizmos.color = Color.blue;
        Gizmos.DrawLine(transform.position, transform.position + 0.002f * (Vector3)bounceForce);
        Gizmos.color = oldColor;
    }
}
