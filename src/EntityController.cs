using UnityEngine;

/// <summary>
/// Parent of MobParts. A hit from the ball flings every part; after ReturnDelay seconds they glide
/// home, and the entity can be scattered again once all of them are back.
/// </summary>
public class EntityController : MonoBehaviour
{
    public float ReturnDelay = 3f;

    private MobPart[] parts = new MobPart[0];
    private int returnedCount;
    private bool scattered;
    private bool returnStarted;
    private float scatteredTime;

    void Update()
    {
        if (!scattered || returnStarted)
        {
            return;
        }

        // Scaled time, so the delay stops while the game is paused.
        scatteredTime += Time.deltaTime;
        if (scatteredTime >= ReturnDelay)
        {
            returnStarted = true;
            foreach (MobPart part in parts)
            {
                part.ChangeMode(true);
            }
        }
    }

    void OnCollisionEnter2D(Collision2D collision)
    {
        if (scattered || collision.collider.gameObject.layer != LayerMask.NameToLayer("Player"))
        {
            return;
        }

        parts = GetComponentsInChildren<MobPart>();
        if (parts.Length == 0)
        {
            return;
        }

        scattered = true;
        returnStarted = false;
        scatteredTime = 0f;
        returnedCount = 0;
        foreach (MobPart part in parts)
        {
            part.ChangeMode(false, collision.relativeVelocity);
        }
    }

    /// <summary>
    /// Each part reports once when it is fully home.
    /// </summary>
    public void OnMobPartReturned(MobPart part)
    {
        returnedCount++;
        if (returnedCount >= parts.Length)
        {
            scattered = false;
        }
    }
}
