using UnityEngine;

/// <summary>
/// The level map's ball: follows the selected waypoint and can jump straight to one.
/// </summary>
public class Follow2DY : Follow2D
{
    public void SetTargetImmediate(GameObject target)
    {
        Target = target;
        if (target == null)
        {
            return;
        }

        Vector3 position = target.transform.position;
        transform.position = new Vector3(position.x, position.y, transform.position.z);
    }
}
