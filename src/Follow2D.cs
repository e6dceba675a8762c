using UnityEngine;

/// <summary>
/// Eases this object toward Target in x and y, keeping its own z.
/// </summary>
public class Follow2D : MonoBehaviour
{
    public GameObject Target;
    public float Factor = 0.2f;

    void Update()
    {
        if (Target == null)
        {
            return;
        }

        // Moves Factor of the remaining gap per 1/30 s, scaled by deltaTime, as LevelView does;
        // the step never passes the target.
        float step = Mathf.Min(1f, Factor * Time.deltaTime * 30);
        Vector3 position = transform.position;
        Vector3 target = Target.transform.position;
        transform.position = new Vector3(
            position.x + (target.x - position.x) * step,
            position.y + (target.y - position.y) * step,
            position.z);
    }
}
