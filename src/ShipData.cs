/*
 * Holds one ship type's fixed stats and menu text; Get builds the matching instance from
 * hard-coded values on every call.
 */
using UnityEngine;

public class ShipData
{
    public ShipType Type;
    public string DisplayName;
    public string Role;
    public string Description;
    public float MoveSpeed;
    public int HP;
    public float ShotInterval;
    public float Damage;
    public int ProjectileCount;
    public bool CanPierce;
    public float BoostShotInterval;
    public int BoostProjectileCount;

    public ShipData(
        ShipType type,
        string displayName,
        string role,
        string description,
        float moveSpeed,
        int hp,
        float shotInterval,
        float damage,
        int projectileCount,
        bool canPierce,
        float boostShotInterval,
        int boostProjectileCount)
    {
        Type = type;
        DisplayName = displayName;
        Role = role;
        Description = description;
        MoveSpeed = moveSpeed;
        HP = hp;
        ShotInterval = shotInterval;
        Damage = damage;
        ProjectileCount = projectileCount;
        CanPierce = canPierce;
        BoostShotInterval = boostShotInterval;
        BoostProjectileCount = boostProjectileCount;
    }

    /// <summary>
    /// Returns a new object on each call, so changing a returned instance's fields affects no other
    /// caller. STANDARD, and any value other than PIERCE or SPREAD, gets the STANDARD stats.
    /// </summary>
    public static ShipData Get(ShipType shipType)
    {
        switch (shipType)
        {
            // PIERCE has the slowest move speed at 0.90 and fires one projectile of 3.2 damage
            // with CanPierce set; boosted, it still fires a single projectile.
            case ShipType.PIERCE:
                return new ShipData(
                    ShipType.PIERCE,
                    "PIERCE",
                    "Piercing / Boss Focus",
                    "High-power piercing shot.\nStrong against enemy columns and fast enemies.",
                    0.90f,
                    3,
                    0.45f,
                    3.2f,
                    1,
                    true,
                    0.30f,
                    1);

            // SPREAD fires three projectiles of 0.9 damage, seven with the boost values, at the
            // same 0.28 interval both ways.
            case ShipType.SPREAD:
                return new ShipData(
                    ShipType.SPREAD,
                    "SPREAD",
                    "Wide Shot / Mob Clear",
                    "Fires in multiple directions.\nGood at attacking groups across several lanes.",
                    1.10f,
                    3,
                    0.28f,
                    0.9f,
                    3,
                    false,
                    0.28f,
                    7);

            // All three ships share an HP of 3. The descriptions contain line breaks that
            // ShipSelectionMenu passes straight into its text.
            default:
                return new ShipData(
                    ShipType.STANDARD,
                    "STANDARD",
                    "Balanced / Beginner Friendly",
                    "Stable rapid fire.\nEasy to use in every stage.",
                    1.00f,
                    3,
                    0.16f,
                    1.5f,
                    1,
                    false,
                    0.14f,
                    3);
        }
    }
}
