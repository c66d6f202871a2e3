/*
 * Drives the player ship. Each frame it reads left and right arrow input, moves the ship sideways,
 * clamps it inside the play area, updates boost visuals, and fires on a timer whose interval and
 * bullet pattern come from the ShipData for the selected ship type. Start caches the camera and
 * renderer, sets up a trigger circle hitbox on a kinematic body, records the resting look of the
 * LeftOption and RightOption children, applies ship sprites and scale, and then places the ship at
 * the bottom centre; later steps depend on this order. SetBoostActive turns boost on or off and
 * creates or removes extras for each type: option deployment for STANDARD, SPREAD and PIERCE, and
 * for PIERCE also a tinted option look, four connecting beams and a laser as tall as the screen.
 * Distances given in pixels are turned into world units through the orthographic camera size, and
 * touching an Enemy trigger calls its DamagePlayerAndDestroy.
 */
using UnityEngine;
using UnityEngine.InputSystem;

[RequireComponent(typeof(SpriteRenderer))]
[RequireComponent(typeof(CircleCollider2D))]
[RequireComponent(typeof(Rigidbody2D))]
public class PlayerController : MonoBehaviour
{
    /// <summary>
    /// Default hitbox radius and offset. Start writes them over the serialized values when
    /// applyOfficialHitboxDefaultsOnStart is set, and UpgradeStaleHitboxDefaultsIfNeeded uses them
    /// to replace two specific radius and offset pairs.
    /// </summary>
    private const float DefaultPlayerHitboxRadius = 0.4f;
    private static readonly Vector2 DefaultPlayerHitboxOffset = new Vector2(0f, -0.1f);

    /// <summary>
    /// Speed in screen pixels per second. Update multiplies it by the ship's MoveSpeed and by
    /// GetWorldUnitsPerPixel, so with orthographic size 5, a 1000 pixel tall screen and MoveSpeed
    /// 1, the ship moves 320 × 0.01 = 3.2 units per second.
    /// </summary>
    [SerializeField] private float moveSpeed = 320f;
    /// <summary>
    /// Gap in pixels between the ship's lower edge and the bottom of the play area, applied once by
    /// PlaceAtBottomCenter.
    /// </summary>
    [SerializeField] private float bottomMargin = 24f;
    /// <summary>
    /// When true, Start overwrites the inspector radius and offset with the default constants and
    /// forces overrideHitboxFromCode on.
    /// </summary>
    [SerializeField] private bool applyOfficialHitboxDefaultsOnStart = true;
    [SerializeField] private bool overrideHitboxFromCode = true;
    [SerializeField] private float playerHitboxRadius = 0.4f;
    [SerializeField] private Vector2 playerHitboxOffset = new Vector2(0f, -0.1f);
    [SerializeField] private bool showHitboxGizmo = true;
    [SerializeField] private float normalShotInterval = 0.2f;
    [SerializeField] private float boostShotInterval = 0.1f;
    /// <summary>
    /// Size factor for bullets fired while boosting, including every option bullet.
    /// </summary>
    [SerializeField] private float boostBulletSizeMultiplier = 1.35f;
    [SerializeField] private float boostGlowSizePixels = 74f;
    /// <summary>
    /// Seconds an option takes to slide between its resting and deployed local positions, in either
    /// direction. It is clamped to at least 0.01 when used.
    /// </summary>
    [SerializeField] private float standardOptionDeployTime = 0.25f;
    /// <summary>
    /// Local offsets from the player that options slide to on deploy. Because the options are
    /// children, they move with the ship.
    /// </summary>
    [SerializeField] private Vector3 leftOptionDeployedLocalPosition = new Vector3(-0.6f, 0f, 0f);
    [SerializeField] private Vector3 rightOptionDeployedLocalPosition = new Vector3(0.6f, 0f, 0f);
    /// <summary>
    /// Extra damage factor for every bullet fired while a STANDARD ship boosts, floored at zero.
    /// Option bullets get it on top of optionDamageMultiplier.
    /// </summary>
    [SerializeField] private float standardBoostDamageMultiplier = 0.75f;
    [SerializeField] private float optionDamageMultiplier = 0.75f;
    [SerializeField] private float standardBulletVisualScale = 1.3f;
    [SerializeField] private float pierceBulletVisualScale = 1.5f;
    [SerializeField] private float spreadBulletVisualScale = 1.3f;
    [SerializeField] private float pierceLaserVisualScale = 1f;
    /// <summary>
    /// Half-angle in degrees of the three-shot spread fan when not boosting. The boosted centre fan
    /// uses half of this value.
    /// </summary>
    [SerializeField] private float normalSpreadAngle = 7f;
    [SerializeField] private float boostSpreadAngle = 16f;
    [SerializeField] private float spreadPlayerVisualScale = 1.25f;
    [SerializeField] private float spreadOptionVisualScale = 1.15f;
    [SerializeField] private float spreadBoostDamageMultiplier = 1f;
    [SerializeField] private Sprite standardPlayerSprite;
    [SerializeField] private Sprite standardOptionSprite;
    [SerializeField] private Sprite piercePlayerSprite;
    [SerializeField] private Sprite pierceOptionSprite;
    [SerializeField] private Sprite spreadPlayerSprite;
    [SerializeField] private Sprite spreadOptionSprite;
    [SerializeField] private Sprite standardBulletSprite;
    [SerializeField] private Sprite pierceBulletSprite;
    [SerializeField] private Sprite spreadBulletSprite;
    [SerializeField] private Sprite pierceLaserSprite;
    /// <summary>
    /// Degrees added to the computed facing angle in RotatePierceOptionTowardNose.
    /// </summary>
    [SerializeField] private float pierceOptionAngleOffset;
    [SerializeField] private Color pierceOptionColor = new Color(1f, 0.45f, 0.12f, 1f);
    [SerializeField] private Color pierceEnergyLineColor = new Color(1f, 0.9f, 0f, 0.95f);
    [SerializeField] private float pierceBeamWidth = 0.05f;
    [SerializeField] private float pierceLaserWidth = 0.3f;
    /// <summary>
    /// Passed to the PierceBoostLaser component when the laser is created, together with the
    /// interval below.
    /// </summary>
    [SerializeField] private float pierceLaserDamage = 2.5f;
    [SerializeField] private float pierceLaserDamageInterval = 0.2f;

    private Camera mainCamera;
    private SpriteRenderer spriteRenderer;
    private CircleCollider2D playerCollider;
    /// <summary>
    /// Collects frame time between shots. Time left over after a shot carries into the next one.
    /// </summary>
    private float shotTimer;
    private bool isBoostActive;
    private Transform leftOptionTransform;
    private Transform rightOptionTransform;
    /// <summary>
    /// Player scale recorded in Start. SPREAD scaling multiplies it, and
    /// GetCurrentVisualScaleMultiplier compares against it.
    /// </summary>
    private Vector3 playerBaseVisualScale;
    /// <summary>
    /// Resting local position, rotation, scale, sprite and color of each option, recorded in
    /// InitializeOptions. StoreCurrentOptionLook refreshes the sprite and color once ship sprites
    /// are applied.
    /// </summary>
    private Vector3 leftOptionStoredLocalPosition;
    private Vector3 rightOptionStoredLocalPosition;
    private Vector3 leftOptionBaseVisualScale;
    private Vector3 rightOptionBaseVisualScale;
    private Quaternion leftOptionStoredLocalRotation;
    private Quaternion rightOptionStoredLocalRotation;
    /// <summary>
    /// Endpoints of the current option slide. The start is wherever the option was when the slide
    /// began, so reversing mid-slide continues from its current spot.
    /// </summary>
    private Vector3 leftOptionMoveStartLocalPosition;
    private Vector3 rightOptionMoveStartLocalPosition;
    private Vector3 leftOptionMoveTargetLocalPosition;
    private Vector3 rightOptionMoveTargetLocalPosition;
    private float optionMoveTimer;
    /// <summary>
    /// isOptionMoving is set while a slide runs, and isDeployingOptions records its direction.
    /// areOptionsDeployed only becomes true when a deploy slide finishes during a STANDARD or
    /// SPREAD boost, and it gates option bullets.
    /// </summary>
    private bool isOptionMoving;
    private bool areOptionsDeployed;
    private bool isDeployingOptions;
    /// <summary>
    /// Four line renderers used only during a PIERCE boost: two run from the options to the nose
    /// and two from the tail to the options.
    /// </summary>
    private LineRenderer leftPierceBeam;
    private LineRenderer rightPierceBeam;
    private LineRenderer leftPierceCoreBeam;
    private LineRenderer rightPierceCoreBeam;
    private SpriteRenderer leftOptionRenderer;
    private SpriteRenderer rightOptionRenderer;
    private Sprite leftOptionStoredSprite;
    private Sprite rightOptionStoredSprite;
    private Color leftOptionStoredColor = Color.white;
    private Color rightOptionStoredColor = Color.white;
    private GameObject pierceLaserObject;
    private SpriteRenderer pierceLaserRenderer;
    private BoxCollider2D pierceLaserCollider;
    private GameObject boostGlow;
    /// <summary>
    /// Stats for the selected ship, set in Start and read by the movement and firing code.
    /// </summary>
    private ShipData shipData;

    private void Start()
    {
        // The camera is resolved first because GetWorldUnitsPerPixel and the play-area bounds need
        // it. A null camera is handled further down.
        mainCamera = Camera.main;
        spriteRenderer = GetComponent<SpriteRenderer>();
        // Recorded before any ship scaling, so SPREAD scaling multiplies the prefab scale instead
        // of compounding.
        playerBaseVisualScale = transform.localScale;
        // Without a GameManager, the STANDARD stats are used.
        shipData = GameManager.Instance != null
            ? ShipData.Get(GameManager.Instance.SelectedShip)
            : ShipData.Get(ShipType.STANDARD);
        // Box colliders on the object are switched off so that only the circle acts as the hitbox.
        DisableOldBoxColliders();
        playerCollider = GetComponent<CircleCollider2D>();
        if (playerCollider == null)
        {
            playerCollider = gameObject.AddComponent<CircleCollider2D>();
        }

        // A trigger collider makes contacts arrive in OnTriggerEnter2D instead of producing
        // physical collisions.
        playerCollider.isTrigger = true;
        // Order matters here: the defaults are applied first, then the two specific leftover pairs
        // are replaced, and then the result is written to the collider at scale 1.
        ApplyOfficialHitboxDefaultsOnStartIfNeeded();
        UpgradeStaleHitboxDefaultsIfNeeded();
        ApplyPlayerHitboxFromCode(1f);
        Debug.Log("Player Hitbox Radius = " + playerCollider.radius);
        Debug.Log("Player Hitbox Offset = " + playerCollider.offset);

        // Kinematic with zero gravity, so the body never moves on its own and its position is set
        // only by this script.
        Rigidbody2D rb = GetComponent<Rigidbody2D>();
        rb.bodyType = RigidbodyType2D.Kinematic;
        rb.gravityScale = 0f;

        // The hitbox setup above stays in place, but the component disables itself and skips
        // option setup, sprites and placement, so Update never runs without a camera.
        if (mainCamera == null)
        {
            Debug.LogError("PlayerController: MainCamera タグの付いた Camera が必要です。");
            enabled = false;
            return;
        }

        // Options must be recorded before ApplySelectedShipSprites, which writes their sprites and
        // scale and then stores their look again.
        InitializeOptions();
        ApplySelectedShipSprites();
        PlaceAtBottomCenter();
    }

    private void Update()
    {
        // No movement, boost visuals or shooting happen in the menu, game over, result or
        // stage-clear states. Without a GameManager, the ship always runs.
        if (GameManager.Instance != null && (GameManager.Instance.IsMainMenu || GameManager.Instance.IsGameOver || GameManager.Instance.IsResult || GameManager.Instance.IsStageClear))
        {
            return;
        }

        float inputX = ReadHorizontalInput();
        float movePerSecond = moveSpeed * shipData.MoveSpeed * GetWorldUnitsPerPixel();
        // Example: with inputX −1, a speed of 3.2 units per second and a 0.02 second frame, the
        // ship moves 0.064 units left.
        transform.position += Vector3.right * inputX * movePerSecond * Time.deltaTime;

        // Clamping comes after moving so the ship never renders outside the bounds. Boost visuals
        // update after clamping so they follow the final position.
        ClampInsideScreen();
        UpdateBoostVisuals();
        ShootAutomatically();
    }

    private void OnDestroy()
    {
        // Removes the boost objects that are not children of the player, such as the glow and the
        // laser, so they do not stay in the scene.
        DestroyBoostVisuals();
    }

    private void OnValidate()
    {
        // Runs in the editor whenever values change. The radius floor here matches the one used
        // when the collider is written.
        playerHitboxRadius = Mathf.Max(0.01f, playerHitboxRadius);
        DisableOldBoxColliders();
        UpgradeStaleHitboxDefaultsIfNeeded();
        CircleCollider2D circleCollider = GetComponent<CircleCollider2D>();
        if (circleCollider != null)
        {
            playerCollider = circleCollider;
            circleCollider.isTrigger = true;
            // Outside play mode this multiplier is 1.
            ApplyPlayerHitboxFromCode(GetCurrentVisualScaleMultiplier());
        }
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        // Colliders without an Enemy component are ignored.
        Enemy enemy = other.GetComponent<Enemy>();
        if (enemy != null)
        {
            enemy.DamagePlayerAndDestroy();
        }
    }

    private void ShootAutomatically()
    {
        if (GameManager.Instance != null && (GameManager.Instance.IsMainMenu || GameManager.Instance.IsGameOver || GameManager.Instance.IsResult || GameManager.Instance.IsStageClear))
        {
            return;
        }

        // Subtracting the interval, rather than resetting to zero, keeps the remainder: with a 0.2
        // second interval and the timer at 0.21, one shot fires and 0.01 carries over. At most one
        // shot fires per frame.
        shotTimer += Time.deltaTime;
        float shotInterval = isBoostActive ? shipData.BoostShotInterval : shipData.ShotInterval;
        // SPREAD keeps its normal interval while boosting; its boost adds option fans in
        // FireSpreadPattern instead.
        if (isBoostActive && shipData.Type == ShipType.SPREAD)
        {
            shotInterval = shipData.ShotInterval;
        }

        if (shotTimer >= shotInterval)
        {
            shotTimer -= shotInterval;
            FireBullet();
        }
    }

    public void SetBoostActive(bool active)
    {
        // Repeated calls with the same value do nothing, so boost visuals are created and
        // destroyed once per change.
        if (isBoostActive == active)
        {
            return;
        }

        isBoostActive = active;
        if (isBoostActive)
        {
            CreateBoostVisuals();
        }
        else
        {
            DestroyBoostVisuals();
        }
    }

    private void FireBullet()
    {
        // During a PIERCE boost no bullets are fired and the shot sound is skipped; the laser made
        // in CreatePierceLaser is the attack.
        if (isBoostActive && shipData.Type == ShipType.PIERCE)
        {
            return;
        }

        AudioManager.Instance.PlayShotSe(shipData.Type);
        if (shipData.Type == ShipType.SPREAD)
        {
            FireSpreadPattern(isBoostActive);
            return;
        }

        // A STANDARD boost is forced to a single centre shot. Its extra firepower comes from the
        // two option bullets fired afterwards.
        int projectileCount = isBoostActive ? shipData.BoostProjectileCount : shipData.ProjectileCount;
        if (isBoostActive && shipData.Type == ShipType.STANDARD)
        {
            projectileCount = 1;
        }

        FirePlayerPattern(projectileCount, isBoostActive);
        if (isBoostActive && shipData.Type == ShipType.STANDARD)
        {
            FireStandardOptionBullets();
        }
    }

    private void FireBulletAt(float x, float y, bool useBoostSize)
    {
        // Uses the boost size or 1, and fires straight up.
        float sizeMultiplier = useBoostSize ? boostBulletSizeMultiplier : 1f;
        FireBulletAt(x, y, sizeMultiplier, Vector2.up);
    }

    private void FireBulletAt(float x, float y, float sizeMultiplier, Vector2 direction)
    {
        FireBulletAt(x, y, sizeMultiplier, direction, 1f);
    }

    private void FireBulletAt(float x, float y, float sizeMultiplier, Vector2 direction, float damageScale)
    {
        // Bullets spawn at the player's z.
        Vector3 bulletPosition = new Vector3(x, y, transform.position.z);
        FireBulletAt(bulletPosition, sizeMultiplier, direction, damageScale);
    }

    private void FireBulletAt(Vector3 bulletPosition, float sizeMultiplier, Vector2 direction, float damageScale)
    {
        // Pierce count is 1 for ships that cannot pierce. Ships that can pierce get 3 normally and
        // 999 while boosting.
        int pierceTargetCount = shipData.CanPierce ? (isBoostActive ? 999 : 3) : 1;
        float bulletDamageScale = damageScale;
        if (isBoostActive && shipData.Type == ShipType.STANDARD)
        {
            bulletDamageScale *= Mathf.Max(0f, standardBoostDamageMultiplier);
        }

        // Damage is the ship value divided by 1.5, times the scale. For example, ship Damage 3
        // with the STANDARD boost factor 0.75 gives 3 / 1.5 × 0.75 = 1.5.
        float bulletDamage = shipData.Damage / 1.5f * bulletDamageScale;
        Bullet.Create(bulletPosition, mainCamera, sizeMultiplier * GetCurrentBulletVisualScale(), bulletDamage, direction, pierceTargetCount, Color.white, Vector2.one, GetCurrentBulletSprite());
    }

    private void FireStandardOptionBullets()
    {
        // Nothing fires until the deploy slide has finished, because areOptionsDeployed only turns
        // true at its end.
        if (!areOptionsDeployed || leftOptionTransform == null || rightOptionTransform == null)
        {
            return;
        }

        FireOptionBulletAt(leftOptionTransform.position);
        FireOptionBulletAt(rightOptionTransform.position);
    }

    private void FireOptionBulletAt(Vector3 optionWorldPosition)
    {
        // With Damage 3 and both multipliers at 0.75, this gives 3 / 1.5 × 0.75 × 0.75 = 1.125.
        // Option bullets never pierce and always use the boost size.
        float bulletDamage = shipData.Damage / 1.5f * optionDamageMultiplier * Mathf.Max(0f, standardBoostDamageMultiplier);
        Bullet.Create(optionWorldPosition, mainCamera, boostBulletSizeMultiplier * GetCurrentBulletVisualScale(), bulletDamage, Vector2.up, 1, Color.white, Vector2.one, GetCurrentBulletSprite());
    }

    private Sprite GetCurrentBulletSprite()
    {
        // Ship types other than PIERCE and SPREAD use the standard bullet sprite. The result is
        // null if no sprite was found.
        switch (shipData.Type)
        {
            case ShipType.PIERCE:
                return pierceBulletSprite;
            case ShipType.SPREAD:
                return spreadBulletSprite;
            default:
                return standardBulletSprite;
        }
    }

    private float GetCurrentBulletVisualScale()
    {
        // Each scale is floored at 0.1, so a zero or negative inspector value cannot hide or flip
        // bullets.
        switch (shipData.Type)
        {
            case ShipType.PIERCE:
                return Mathf.Max(0.1f, pierceBulletVisualScale);
            case ShipType.SPREAD:
                return Mathf.Max(0.1f, spreadBulletVisualScale);
            default:
                return Mathf.Max(0.1f, standardBulletVisualScale);
        }
    }

    private void FireSpreadPattern(bool boost)
    {
        // Shots start at the top edge of the player sprite.
        float bulletY = spriteRenderer.bounds.max.y;
        float sizeMultiplier = boost ? boostBulletSizeMultiplier : 1f;
        float damageScale = boost ? spreadBoostDamageMultiplier : 1f;
        // Unboosted, the fan is three bullets at −7°, 0° and 7° with the default values.
        if (!boost)
        {
            FireSpreadShotsFrom(new Vector3(transform.position.x, bulletY, transform.position.z), new float[] { -normalSpreadAngle, 0f, normalSpreadAngle }, sizeMultiplier, damageScale);
            return;
        }

        // Boosted, the centre fan narrows to −3.5°, 0° and 3.5°. Once the options are deployed,
        // each adds two outer bullets: −16° and −9.6° on the left, 9.6° and 16° on the right, for
        // seven bullets in all.
        FireSpreadShotsFrom(new Vector3(transform.position.x, bulletY, transform.position.z), new float[] { -normalSpreadAngle * 0.5f, 0f, normalSpreadAngle * 0.5f }, sizeMultiplier, damageScale);
        if (!areOptionsDeployed || leftOptionTransform == null || rightOptionTransform == null)
        {
            return;
        }

        FireSpreadShotsFrom(leftOptionTransform.position, new float[] { -boostSpreadAngle, -boostSpreadAngle * 0.6f }, sizeMultiplier, damageScale);
        FireSpreadShotsFrom(rightOptionTransform.position, new float[] { boostSpreadAngle * 0.6f, boostSpreadAngle }, sizeMultiplier, damageScale);
    }

    private void FireSpreadShotsFrom(Vector3 origin, float[] angles, float sizeMultiplier, float damageScale)
    {
        for (int i = 0; i < angles.Length; i++)
        {
            FireBulletAt(origin, sizeMultiplier, GetDirectionFromUpAngle(angles[i]), damageScale);
        }
    }

    private void FirePlayerPattern(int projectileCount, bool useBoostSize)
    {
        float bulletY = spriteRenderer.bounds.max.y;
        float sizeMultiplier = useBoostSize ? boostBulletSizeMultiplier : 1f;

        // Zero or negative counts also fire one straight shot.
        if (projectileCount <= 1)
        {
            FireBulletAt(transform.position.x, bulletY, sizeMultiplier, Vector2.up);
            return;
        }

        const float spreadStep = 0.18f;
        // Directions are spaced 0.18 apart in x around the centre index before normalizing. For 3
        // shots the centre is 1, giving x offsets −0.18, 0 and 0.18, about ±10° from straight up.
        // All bullets share one origin.
        float center = (projectileCount - 1) * 0.5f;
        for (int i = 0; i < projectileCount; i++)
        {
            Vector2 direction = new Vector2((i - center) * spreadStep, 1f).normalized;
            FireBulletAt(transform.position.x, bulletY, sizeMultiplier, direction);
        }
    }

    private Vector2 GetDirectionFromUpAngle(float angleDegrees)
    {
        // The angle is measured from straight up, with positive values to the right: 0° gives (0,
        // 1) and 90° gives (1, 0).
        float angleRadians = angleDegrees * Mathf.Deg2Rad;
        return new Vector2(Mathf.Sin(angleRadians), Mathf.Cos(angleRadians)).normalized;
    }

    private void CreateBoostVisuals()
    {
        // The player renderer is required because the glow copies its sprite and sorting order.
        if (spriteRenderer == null)
        {
            return;
        }

        if (shipData.Type == ShipType.STANDARD)
        {
            StartOptionMove(true);
        }
        else if (shipData.Type == ShipType.SPREAD)
        {
            StartOptionMove(true);
        }
        else if (shipData.Type == ShipType.PIERCE)
        {
            // The PIERCE look is applied before the slide starts, so the options show the PIERCE
            // sprite and tint while they move.
            ApplyPierceOptionLook(true);
            StartOptionMove(true);
            CreatePierceBeams();
            CreatePierceLaser();
        }

        // The glow is created for every ship type. UpdateBoostVisuals runs once here so the new
        // objects are placed before the first frame renders.
        boostGlow = CreateBoostGlow();
        UpdateBoostVisuals();
    }

    private GameObject CreateBoostGlow()
    {
        // The glow is a root object, not a child. UpdateBoostVisuals copies the player position
        // into it each frame, and DestroyBoostVisuals removes it.
        GameObject glowObject = new GameObject("BoostGlow");
        SpriteRenderer renderer = glowObject.AddComponent<SpriteRenderer>();
        renderer.sprite = spriteRenderer.sprite;
        renderer.color = new Color(0.2f, 0.75f, 1f, 0.28f);
        // One below the player's sorting order, so it draws behind the ship.
        renderer.sortingOrder = spriteRenderer.sortingOrder - 1;

        // The pixel size is converted to world units and used as the scale: 74 pixels at 0.01
        // units per pixel gives a scale of 0.74.
        float targetSize = boostGlowSizePixels * GetWorldUnitsPerPixel();
        glowObject.transform.localScale = new Vector3(targetSize, targetSize, 1f);
        return glowObject;
    }

    private void UpdateBoostVisuals()
    {
        if (boostGlow != null)
        {
            boostGlow.transform.position = transform.position;
        }

        // Each call returns early when its feature is inactive, so this runs every frame whether
        // or not boost is on.
        UpdateOptionMove();
        UpdatePierceBeams();
        UpdatePierceLaser();
    }

    private void InitializeOptions()
    {
        // transform.Find looks for direct children with these exact names. A missing child leaves
        // its fields null, and both the option slide and the option shots need both children
        // present.
        leftOptionTransform = transform.Find("LeftOption");
        rightOptionTransform = transform.Find("RightOption");

        if (leftOptionTransform != null)
        {
            leftOptionStoredLocalPosition = leftOptionTransform.localPosition;
            leftOptionStoredLocalRotation = leftOptionTransform.localRotation;
            leftOptionBaseVisualScale = leftOptionTransform.localScale;
            leftOptionRenderer = leftOptionTransform.GetComponent<SpriteRenderer>();
            if (leftOptionRenderer != null)
            {
                leftOptionStoredSprite = leftOptionRenderer.sprite;
                leftOptionStoredColor = leftOptionRenderer.color;
            }
        }

        if (rightOptionTransform != null)
        {
            rightOptionStoredLocalPosition = rightOptionTransform.localPosition;
            rightOptionStoredLocalRotation = rightOptionTransform.localRotation;
            rightOptionBaseVisualScale = rightOptionTransform.localScale;
            rightOptionRenderer = rightOptionTransform.GetComponent<SpriteRenderer>();
            if (rightOptionRenderer != null)
            {
                rightOptionStoredSprite = rightOptionRenderer.sprite;
                rightOptionStoredColor = rightOptionRenderer.color;
            }
        }
    }

    private void ApplySelectedShipSprites()
    {
        // Sprites assigned in the inspector are kept; empty ones are filled from Resources by
        // name.
        standardPlayerSprite = LoadSpriteIfMissing(standardPlayerSprite, "STANDARD");
        standardOptionSprite = LoadSpriteIfMissing(standardOptionSprite, "OPTION_STANDARD");
        piercePlayerSprite = LoadSpriteIfMissing(piercePlayerSprite, "PIERCE");
        // Two resource names are tried for the PIERCE option sprite, and the first match wins.
        pierceOptionSprite = LoadSpriteIfMissing(pierceOptionSprite, "OPTION_PIERCE", "OPTION_SPIERCE");
        spreadPlayerSprite = LoadSpriteIfMissing(spreadPlayerSprite, "SPREAD");
        spreadOptionSprite = LoadSpriteIfMissing(spreadOptionSprite, "OPTION_SPREAD");
        standardBulletSprite = LoadSpriteIfMissing(standardBulletSprite, "STANDARAD_BLLT");
        pierceBulletSprite = LoadSpriteIfMissing(pierceBulletSprite, "PIERCE_BLLT");
        spreadBulletSprite = LoadSpriteIfMissing(spreadBulletSprite, "SPREAD_BLLT");
        pierceLaserSprite = LoadSpriteIfMissing(pierceLaserSprite, "Pierce LaserBLLT");

        // Types other than these three keep the sprites the renderers already have.
        switch (shipData.Type)
        {
            case ShipType.STANDARD:
                ApplyShipSprites(standardPlayerSprite, standardOptionSprite);
                break;
            case ShipType.PIERCE:
                ApplyShipSprites(piercePlayerSprite, pierceOptionSprite);
                break;
            case ShipType.SPREAD:
                ApplyShipSprites(spreadPlayerSprite, spreadOptionSprite);
                break;
        }
    }

    private Sprite LoadSpriteIfMissing(Sprite currentSprite, params string[] resourceNames)
    {
        if (currentSprite != null)
        {
            return currentSprite;
        }

        // Names are tried in order and the first sprite found is returned. If none loads, a
        // warning lists every name searched and null is returned.
        for (int i = 0; i < resourceNames.Length; i++)
        {
            Sprite loadedSprite = Resources.Load<Sprite>(resourceNames[i]);
            if (loadedSprite != null)
            {
                return loadedSprite;
            }
        }

        Debug.LogWarning("PlayerController: Sprite not found. Searched Resources paths: " + string.Join(", ", resourceNames));
        return null;
    }

    private void ApplyShipSprites(Sprite playerSprite, Sprite optionSprite)
    {
        // A missing player sprite leaves the current one in place.
        if (playerSprite != null)
        {
            spriteRenderer.sprite = playerSprite;
        }

        ApplyOptionSprite(leftOptionRenderer, optionSprite);
        ApplyOptionSprite(rightOptionRenderer, optionSprite);
        ApplySelectedShipVisualScale();
        // Storing the look after the swap makes the end of a PIERCE boost return to this ship's
        // option sprite and white color, not the prefab's original.
        StoreCurrentOptionLook();
    }

    private void ApplySelectedShipVisualScale()
    {
        if (shipData.Type == ShipType.SPREAD)
        {
            float playerScaleMultiplier = Mathf.Max(0.1f, spreadPlayerVisualScale);
            // Options are children and inherit the player's scale, so their own factor is divided
            // by the player's: 1.15 / 1.25 = 0.92, for a net 1.25 × 0.92 = 1.15 times their base
            // size.
            float optionScaleMultiplier = Mathf.Max(0.1f, spreadOptionVisualScale) / playerScaleMultiplier;
            transform.localScale = playerBaseVisualScale * playerScaleMultiplier;
            // The collider's radius is in local space, so it grows along with the transform scale
            // set above.
            ApplyPlayerHitboxFromCode(playerScaleMultiplier);
            ApplyOptionVisualScale(leftOptionTransform, leftOptionBaseVisualScale, optionScaleMultiplier);
            ApplyOptionVisualScale(rightOptionTransform, rightOptionBaseVisualScale, optionScaleMultiplier);
        }
        else
        {
            transform.localScale = playerBaseVisualScale;
            ApplyPlayerHitboxFromCode(1f);
            ApplyOptionVisualScale(leftOptionTransform, leftOptionBaseVisualScale, 1f);
            ApplyOptionVisualScale(rightOptionTransform, rightOptionBaseVisualScale, 1f);
        }
    }

    private void ApplyPlayerHitboxFromCode(float visualScaleMultiplier)
    {
        // With the override off, the collider keeps its inspector values. Otherwise the radius (at
        // least 0.01) and the offset are copied from the serialized fields.
        if (!overrideHitboxFromCode || playerCollider == null)
        {
            return;
        }

        playerCollider.radius = Mathf.Max(0.01f, playerHitboxRadius);
        playerCollider.offset = playerHitboxOffset;
    }

    private void ApplyOfficialHitboxDefaultsOnStartIfNeeded()
    {
        if (!applyOfficialHitboxDefaultsOnStart)
        {
            return;
        }

        // Turning the override on here makes sure ApplyPlayerHitboxFromCode writes these values
        // during Start.
        overrideHitboxFromCode = true;
        playerHitboxRadius = DefaultPlayerHitboxRadius;
        playerHitboxOffset = DefaultPlayerHitboxOffset;
    }

    private void UpgradeStaleHitboxDefaultsIfNeeded()
    {
        if (!overrideHitboxFromCode)
        {
            return;
        }

        // Only two exact combinations are replaced with the defaults: radius 0.1 with zero offset,
        // and radius 0.3 with offset (0, −0.2). This also runs from OnValidate, so entering either
        // pair in the inspector snaps back to the defaults.
        bool isStalePrototypeRadius = Mathf.Approximately(playerHitboxRadius, 0.1f) &&
                                      IsNearly(playerHitboxOffset, Vector2.zero);
        bool isPreviousFatHitboxRadius = Mathf.Approximately(playerHitboxRadius, 0.3f) &&
                                         IsNearly(playerHitboxOffset, new Vector2(0f, -0.2f));
        if (!isStalePrototypeRadius && !isPreviousFatHitboxRadius)
        {
            return;
        }

        playerHitboxRadius = DefaultPlayerHitboxRadius;
        playerHitboxOffset = DefaultPlayerHitboxOffset;
    }

    private bool IsNearly(Vector2 a, Vector2 b)
    {
        // Compares each component with Mathf.Approximately, which tolerates tiny float
        // differences.
        return Mathf.Approximately(a.x, b.x) && Mathf.Approximately(a.y, b.y);
    }

    private float GetCurrentVisualScaleMultiplier()
    {
        // Returns 1 in edit mode and when the base x scale is zero, which avoids dividing by zero.
        // Otherwise, a SPREAD ship at 1.25 times base returns 1.25, and Abs ignores a mirrored
        // negative scale.
        if (!Application.isPlaying || playerBaseVisualScale.x == 0f)
        {
            return 1f;
        }

        return Mathf.Abs(transform.localScale.x / playerBaseVisualScale.x);
    }

    private void DisableOldBoxColliders()
    {
        // The colliders are disabled rather than removed, so they stay on the object.
        BoxCollider2D[] oldBoxColliders = GetComponents<BoxCollider2D>();
        for (int i = 0; i < oldBoxColliders.Length; i++)
        {
            oldBoxColliders[i].enabled = false;
        }
    }

    private void ApplyOptionVisualScale(Transform optionTransform, Vector3 baseScale, float scaleMultiplier)
    {
        if (optionTransform == null)
        {
            return;
        }

        // Scale is set from the stored base each time, so repeated calls do not compound. The
        // multiplier is floored at 0.1.
        optionTransform.localScale = baseScale * Mathf.Max(0.1f, scaleMultiplier);
    }

    private void ApplyOptionSprite(SpriteRenderer optionRenderer, Sprite optionSprite)
    {
        // The color is reset to white only when a sprite is actually applied.
        if (optionRenderer != null && optionSprite != null)
        {
            optionRenderer.sprite = optionSprite;
            optionRenderer.color = Color.white;
        }
    }

    private void StoreCurrentOptionLook()
    {
        if (leftOptionRenderer != null)
        {
            leftOptionStoredSprite = leftOptionRenderer.sprite;
            leftOptionStoredColor = leftOptionRenderer.color;
        }

        if (rightOptionRenderer != null)
        {
            rightOptionStoredSprite = rightOptionRenderer.sprite;
            rightOptionStoredColor = rightOptionRenderer.color;
        }
    }

    private void StartOptionMove(bool deploy)
    {
        // Both options must exist; otherwise no slide begins and areOptionsDeployed is unchanged.
        if (leftOptionTransform == null || rightOptionTransform == null)
        {
            return;
        }

        // Retracting clears the deployed flag at once so option shots stop immediately, while
        // deploying waits for the slide to end.
        if (!deploy)
        {
            areOptionsDeployed = false;
        }

        isDeployingOptions = deploy;
        leftOptionMoveStartLocalPosition = leftOptionTransform.localPosition;
        rightOptionMoveStartLocalPosition = rightOptionTransform.localPosition;
        leftOptionMoveTargetLocalPosition = deploy ? leftOptionDeployedLocalPosition : leftOptionStoredLocalPosition;
        rightOptionMoveTargetLocalPosition = deploy ? rightOptionDeployedLocalPosition : rightOptionStoredLocalPosition;

        // Restarting the timer means a reversal mid-slide takes the full move time from the
        // current position.
        optionMoveTimer = 0f;
        isOptionMoving = true;
    }

    private void UpdateOptionMove()
    {
        if (!isOptionMoving || leftOptionTransform == null || rightOptionTransform == null)
        {
            return;
        }

        optionMoveTimer += Time.deltaTime;
        float moveTime = Mathf.Max(0.01f, standardOptionDeployTime);
        // With a 0.25 second move time, 0.1 seconds in gives progress 0.4, so each option sits 40%
        // of the way to its target.
        float progress = Mathf.Clamp01(optionMoveTimer / moveTime);

        leftOptionTransform.localPosition = Vector3.Lerp(leftOptionMoveStartLocalPosition, leftOptionMoveTargetLocalPosition, progress);
        rightOptionTransform.localPosition = Vector3.Lerp(rightOptionMoveStartLocalPosition, rightOptionMoveTargetLocalPosition, progress);

        if (progress >= 1f)
        {
            isOptionMoving = false;
            // Only a finished deploy during an active STANDARD or SPREAD boost counts as deployed.
            // PIERCE options slide out but never enable option bullets, and a boost that ended
            // mid-slide leaves the flag false.
            areOptionsDeployed = isDeployingOptions && isBoostActive && (shipData.Type == ShipType.STANDARD || shipData.Type == ShipType.SPREAD);
        }
    }

    private void ApplyPierceOptionLook(bool active)
    {
        ApplyPierceOptionLookToRenderer(leftOptionRenderer, leftOptionStoredSprite, leftOptionStoredColor, active);
        ApplyPierceOptionLookToRenderer(rightOptionRenderer, rightOptionStoredSprite, rightOptionStoredColor, active);
    }

    private void ApplyPierceOptionLookToRenderer(SpriteRenderer optionRenderer, Sprite storedSprite, Color storedColor, bool active)
    {
        if (optionRenderer == null)
        {
            return;
        }

        // When active, the PIERCE option sprite is used if one exists (otherwise the stored sprite
        // stays) and the PIERCE tint is always applied. When inactive, the stored sprite and color
        // are restored.
        optionRenderer.sprite = active && pierceOptionSprite != null ? pierceOptionSprite : storedSprite;
        optionRenderer.color = active ? pierceOptionColor : storedColor;
    }

    private void ResetPierceOptionRotations()
    {
        // Undoes the nose-facing rotation applied each frame during a PIERCE boost.
        if (leftOptionTransform != null)
        {
            leftOptionTransform.localRotation = leftOptionStoredLocalRotation;
        }

        if (rightOptionTransform != null)
        {
            rightOptionTransform.localRotation = rightOptionStoredLocalRotation;
        }
    }

    private void CreatePierceBeams()
    {
        // Existing beams are destroyed first, so calling this again replaces them instead of
        // adding duplicates.
        DestroyPierceBeams();

        if (leftOptionTransform == null || rightOptionTransform == null)
        {
            return;
        }

        // All four beams share the energy line color. The converge beams link the options to the
        // nose, and the core beams link the tail to the options.
        leftPierceBeam = CreatePierceBeam("LeftPierceConvergeBeam", pierceEnergyLineColor);
        rightPierceBeam = CreatePierceBeam("RightPierceConvergeBeam", pierceEnergyLineColor);
        leftPierceCoreBeam = CreatePierceBeam("LeftPierceCoreBeam", pierceEnergyLineColor);
        rightPierceCoreBeam = CreatePierceBeam("RightPierceCoreBeam", pierceEnergyLineColor);
        UpdatePierceBeams();
    }

    private LineRenderer CreatePierceBeam(string objectName, Color beamColor)
    {
        GameObject beamObject = new GameObject(objectName);
        // Parented to the player so the beams are destroyed with it. Positions are in world space,
        // so the parent's transform does not shift the drawn line.
        beamObject.transform.SetParent(transform, false);

        LineRenderer beam = beamObject.AddComponent<LineRenderer>();
        beam.positionCount = 2;
        beam.useWorldSpace = true;
        beam.startWidth = pierceBeamWidth;
        beam.endWidth = pierceBeamWidth;
        beam.startColor = beamColor;
        beam.endColor = beamColor;
        beam.sortingOrder = 2;
        // Each beam gets its own material instance, which DestroyPierceBeam destroys along with
        // the object.
        beam.material = new Material(Shader.Find("Sprites/Default"));
        return beam;
    }

    private void UpdatePierceBeams()
    {
        // Runs every frame from UpdateBoostVisuals but does nothing unless a PIERCE boost is on.
        if (!isBoostActive || shipData.Type != ShipType.PIERCE)
        {
            return;
        }

        Vector3 laserOrigin = GetPierceLaserOrigin();
        Vector3 rearCenter = GetPierceRearCorePosition();
        // The two UpdatePierceBeam overloads differ only in which end is a Transform. Core beams
        // run from the tail point to an option; converge beams run from an option to the nose.
        UpdatePierceBeam(leftPierceCoreBeam, rearCenter, leftOptionTransform);
        UpdatePierceBeam(rightPierceCoreBeam, rearCenter, rightOptionTransform);
        UpdatePierceBeam(leftPierceBeam, leftOptionTransform, laserOrigin);
        UpdatePierceBeam(rightPierceBeam, rightOptionTransform, laserOrigin);
        // Each option is turned every frame to face the nose point.
        RotatePierceOptionTowardNose(leftOptionTransform, laserOrigin);
        RotatePierceOptionTowardNose(rightOptionTransform, laserOrigin);
    }

    private void UpdatePierceBeam(LineRenderer beam, Vector3 startPosition, Transform endTransform)
    {
        if (beam == null || endTransform == null)
        {
            return;
        }

        beam.SetPosition(0, startPosition);
        beam.SetPosition(1, endTransform.position);
    }

    private void UpdatePierceBeam(LineRenderer beam, Transform optionTransform, Vector3 centerPosition)
    {
        if (beam == null || optionTransform == null)
        {
            return;
        }

        beam.SetPosition(0, optionTransform.position);
        beam.SetPosition(1, centerPosition);
    }

    private void RotatePierceOptionTowardNose(Transform optionTransform, Vector3 nosePosition)
    {
        if (optionTransform == null)
        {
            return;
        }

        Vector2 direction = nosePosition - optionTransform.position;
        // Skipped when the option is within 0.01 units of the nose, where the direction is
        // undefined.
        if (direction.sqrMagnitude <= 0.0001f)
        {
            return;
        }

        // Atan2 measures from the +x axis, so 90 is subtracted to make the option's up axis face
        // the target. A nose straight above gives 90 − 90 = 0, plus the offset. This sets world
        // rotation, so it replaces any inherited rotation.
        float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg - 90f + pierceOptionAngleOffset;
        optionTransform.rotation = Quaternion.Euler(0f, 0f, angle);
    }

    private void CreatePierceLaser()
    {
        DestroyPierceLaser();

        // A root object; UpdatePierceLaser moves it to follow the player each frame.
        pierceLaserObject = new GameObject("PierceBoostLaser");
        pierceLaserRenderer = pierceLaserObject.AddComponent<SpriteRenderer>();
        // If no laser sprite loaded, a 1×1 white square tinted translucent orange is used instead.
        pierceLaserRenderer.sprite = pierceLaserSprite != null ? pierceLaserSprite : GetWhiteSquareSprite();
        pierceLaserRenderer.color = pierceLaserSprite != null ? Color.white : new Color(1f, 0.38f, 0.05f, 0.72f);
        pierceLaserRenderer.sortingOrder = 1;

        pierceLaserCollider = pierceLaserObject.AddComponent<BoxCollider2D>();
        pierceLaserCollider.isTrigger = true;

        // A kinematic body with zero gravity, so the laser only moves where UpdatePierceLaser puts
        // it.
        Rigidbody2D rb = pierceLaserObject.AddComponent<Rigidbody2D>();
        rb.bodyType = RigidbodyType2D.Kinematic;
        rb.gravityScale = 0f;

        // Damage and interval are handed to PierceBoostLaser. UpdatePierceLaser then runs once so
        // the laser is sized before its first frame.
        pierceLaserObject.AddComponent<PierceBoostLaser>().Initialize(pierceLaserDamage, pierceLaserDamageInterval);
        UpdatePierceLaser();
        AudioManager.Instance.PlayBoostPierceLaserSe();
    }

    private void UpdatePierceLaser()
    {
        if (pierceLaserObject == null || mainCamera == null || spriteRenderer == null)
        {
            return;
        }

        // The laser spans from the ship's nose to the top of the play area: with the nose at y −3
        // and the top at y 5, the height is 8 and the centre sits at y 1.
        Vector3 origin = GetPierceLaserOrigin();
        float topY = PlayAreaUtility.GetWorldTopY(mainCamera);
        // Floored at 0.1, so a nose at or above the top still gives a positive height.
        float height = Mathf.Max(0.1f, topY - origin.y);
        float centerY = origin.y + height * 0.5f;

        pierceLaserObject.transform.position = new Vector3(origin.x, centerY, transform.position.z);
        float width = pierceLaserWidth * Mathf.Max(0.1f, pierceLaserVisualScale);
        // Width and height go into the scale. With the white square sprite (1 pixel at 1 pixel per
        // unit) this equals the world size.
        pierceLaserObject.transform.localScale = new Vector3(width, height, 1f);

        if (pierceLaserCollider != null)
        {
            // The collider stays one local unit in size, so the transform scale stretches it to
            // the laser's width and height.
            pierceLaserCollider.size = Vector2.one;
        }
    }

    private Vector3 GetPierceLaserOrigin()
    {
        // Top centre of the player sprite's bounds. GetPierceRearCorePosition below uses the
        // bottom edge instead.
        return new Vector3(transform.position.x, spriteRenderer.bounds.max.y, transform.position.z);
    }

    private Vector3 GetPierceRearCorePosition()
    {
        return new Vector3(transform.position.x, spriteRenderer.bounds.min.y, transform.position.z);
    }

    private void DestroyPierceLaser()
    {
        if (pierceLaserObject != null)
        {
            // The fields are cleared here because Destroy takes effect later in the frame, and
            // this makes UpdatePierceLaser's null check stop using the object at once.
            Destroy(pierceLaserObject);
            pierceLaserObject = null;
            pierceLaserRenderer = null;
            pierceLaserCollider = null;
        }
    }

    /// <summary>
    /// Shared by all instances and built once, on first use.
    /// </summary>
    private static Sprite whiteSquareSprite;

    private Sprite GetWhiteSquareSprite()
    {
        if (whiteSquareSprite == null)
        {
            Texture2D texture = new Texture2D(1, 1);
            texture.name = "PlayerWhiteSquareTexture";
            texture.SetPixel(0, 0, Color.white);
            texture.Apply();

            // A 1×1 pixel rect at 1 pixel per unit with a centred pivot, so the sprite is one
            // world unit square.
            whiteSquareSprite = Sprite.Create(texture, new Rect(0f, 0f, 1f, 1f), new Vector2(0.5f, 0.5f), 1f);
            whiteSquareSprite.name = "PlayerWhiteSquareSprite";
        }

        return whiteSquareSprite;
    }

    private void DestroyPierceBeams()
    {
        DestroyPierceBeam(ref leftPierceBeam);
        DestroyPierceBeam(ref rightPierceBeam);
        DestroyPierceBeam(ref leftPierceCoreBeam);
        DestroyPierceBeam(ref rightPierceCoreBeam);
    }

    private void DestroyPierceBeam(ref LineRenderer beam)
    {
        // The field is passed by ref so the caller's field is set to null. The material created in
        // CreatePierceBeam is destroyed too.
        if (beam == null)
        {
            return;
        }

        Destroy(beam.material);
        Destroy(beam.gameObject);
        beam = null;
    }

    private void DestroyBoostVisuals()
    {
        // shipData can be null when this runs from OnDestroy on an object whose Start never ran.
        if (shipData != null)
        {
            if (shipData.Type == ShipType.STANDARD || shipData.Type == ShipType.PIERCE || shipData.Type == ShipType.SPREAD)
            {
                // Options slide back toward their stored positions; if either option is missing,
                // nothing happens.
                StartOptionMove(false);
            }
        }

        // For PIERCE, the laser and beams are removed and the options' sprite, color and rotation
        // are restored.
        if (shipData != null && shipData.Type == ShipType.PIERCE)
        {
            DestroyPierceLaser();
            DestroyPierceBeams();
            ApplyPierceOptionLook(false);
            ResetPierceOptionRotations();
        }

        if (boostGlow != null)
        {
            Destroy(boostGlow);
            boostGlow = null;
        }
    }

    private void OnDrawGizmosSelected()
    {
        if (!showHitboxGizmo)
        {
            return;
        }

        // Uses the live collider's values when there is one, and falls back to the serialized
        // fields otherwise.
        CircleCollider2D collider = playerCollider != null ? playerCollider : GetComponent<CircleCollider2D>();
        Vector2 offset = collider != null ? collider.offset : playerHitboxOffset;
        float radius = collider != null ? collider.radius : Mathf.Max(0.01f, playerHitboxRadius);
        Gizmos.color = new Color(0.2f, 1f, 1f, 0.9f);
        Matrix4x4 previousMatrix = Gizmos.matrix;
        // Drawing in the player's local space makes the offset and radius follow the transform the
        // same way the collider's do. The previous matrix is restored afterwards.
        Gizmos.matrix = transform.localToWorldMatrix;
        Gizmos.DrawWireSphere(offset, radius);
        Gizmos.matrix = previousMatrix;
    }

    private float ReadHorizontalInput()
    {
        // Returns −1, 0 or 1. Holding both arrows cancels to 0, and no keyboard also gives 0.
        float input = 0f;

        if (Keyboard.current != null)
        {
            if (Keyboard.current.leftArrowKey.isPressed)
            {
                input -= 1f;
            }

            if (Keyboard.current.rightArrowKey.isPressed)
            {
                input += 1f;
            }
        }

        return input;
    }

    private void PlaceAtBottomCenter()
    {
        Bounds bounds = PlayAreaUtility.GetWorldBounds(mainCamera);
        float halfHeight = spriteRenderer.bounds.extents.y;
        // With the play-area bottom at −5, a sprite half-height of 0.4 and a 24 pixel margin at
        // 0.01 units per pixel, the ship sits at y = −5 + 0.4 + 0.24 = −4.36, centred in x.
        transform.position = new Vector3(
            bounds.center.x,
            bounds.min.y + halfHeight + bottomMargin * GetWorldUnitsPerPixel(),
            transform.position.z
        );
    }

    private void ClampInsideScreen()
    {
        Bounds bounds = PlayAreaUtility.GetWorldBounds(mainCamera);
        float halfWidth = spriteRenderer.bounds.extents.x;
        Vector3 position = transform.position;

        // Only x is clamped, inset by the sprite's half-width so the whole sprite stays inside.
        // Vertical position is not changed here.
        position.x = Mathf.Clamp(position.x, bounds.min.x + halfWidth, bounds.max.x - halfWidth);
        transform.position = position;
    }

    private float GetWorldUnitsPerPixel()
    {
        // The orthographic view spans 2 × orthographicSize world units across Screen.height
        // pixels, so size 5 at 1000 pixels gives 0.01. A perspective camera or a zero screen
        // height gives 1.
        if (mainCamera.orthographic && Screen.height > 0)
        {
            return mainCamera.orthographicSize * 2f / Screen.height;
        }

        return 1f;
    }
}
