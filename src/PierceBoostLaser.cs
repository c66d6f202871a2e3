/*
 * Trigger laser that damages anything staying inside it, at a fixed rate per target.
 * OnTriggerStay2D checks a cooldown keyed by instance ID, damages an enemy, boss missile or boss,
 * and records the next allowed hit only when damage actually landed. Leaving the trigger clears
 * the cooldown, so a target that re-enters is hit immediately.
 */
using System.Collections.Generic;
using UnityEngine;

public class PierceBoostLaser : MonoBehaviour
{
    private float damage = 4f;
    private float damageInterval = 0.1f;
    /// <summary>
    /// Next allowed hit time per target: a boss's colliders share the boss's entry, so each target
    /// is ticked independently however many colliders it has.
    /// </summary>
    private readonly Dictionary<int, float> nextDamageTimes = new Dictionary<int, float>();

    public void Initialize(float laserDamage, float interval)
    {
        damage = laserDamage;
        // The 0.01 s floor stops a zero or negative interval from letting every physics step deal
        // damage.
        damageInterval = Mathf.Max(0.01f, interval);
    }

    private void OnTriggerStay2D(Collider2D other)
    {
        if (GameManager.Instance != null && GameManager.Instance.IsGameOver)
        {
            return;
        }

        int targetID = GetTargetID(other);
        float nextDamageTime;
        if (nextDamageTimes.TryGetValue(targetID, out nextDamageTime) && Time.time < nextDamageTime)
        {
            return;
        }

        // Colliders that are none of the damageable types get no entry, so they are tested again
        // on every step.
        if (ApplyDamage(other))
        {
            nextDamageTimes[targetID] = Time.time + damageInterval;
        }
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        // For a boss with several colliders, leaving through any one of them clears the shared
        // entry even while the others still overlap.
        nextDamageTimes.Remove(GetTargetID(other));
    }

    private static int GetTargetID(Collider2D other)
    {
        Boss boss = other.GetComponentInParent<Boss>();
        return boss != null ? boss.GetInstanceID() : other.GetInstanceID();
    }

    private bool ApplyDamage(Collider2D other)
    {
        // The checks run in order, so a collider carrying Enemy or BossMissile is handled as that
        // type even when it sits under a Boss.
        Enemy enemy = other.GetComponent<Enemy>();
        if (enemy != null)
        {
            enemy.TakeDamage(damage);
            return true;
        }

        BossMissile bossMissile = other.GetComponent<BossMissile>();
        if (bossMissile != null)
        {
            bossMissile.TakeDamage(damage);
            return true;
        }

        Boss boss = other.GetComponentInParent<Boss>();
        if (boss != null)
        {
            boss.TakeDamage(damage);
            return true;
        }

        return false;
    }
}
