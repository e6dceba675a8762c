/*
 * Tracks an attack cooldown: Update counts the timer up to recoveryTime, CanAttack also requires
 * positive force, and AttackSuccess restarts the timer.
 */
using UnityEngine;

public class ThreatInfo : MonoBehaviour {
    public float attackForce;
    public float recoveryTime;

    public float timeSinceAttack = 0f;

    public bool CanAttack {
        get {
            return timeSinceAttack >= recoveryTime && attackForce > 0;
        }
    }

    public void AttackSuccess () {
        timeSinceAttack = 0f;
    }

    void Start () {
        
    }
    
    void Update () {
        // Counting stops once recovery is reached, so the timer stays near recoveryTime.
        if (timeSinceAttack < recoveryTime) {
            timeSinceAttack += Time.deltaTime;
        }
    }
}
