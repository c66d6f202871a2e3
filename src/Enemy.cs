/*
 * Builds and runs one falling enemy: a static factory creates a root object with a trigger
 * collider and kinematic body, plus a child sprite object, then Initialize fills the per-type
 * stats, sprite, colour, size and spawn position. Each frame the enemy moves straight down at a
 * speed scaled to screen pixels, unless it is a stationary tank. It leaves play by one of three
 * routes: HP reaching zero through TakeDamage and Die, touching the player, or its bottom edge
 * reaching the defense line. All three set isDead first, so an enemy is scored or causes damage at
 * most once.
 */
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
[RequireComponent(typeof(BoxCollider2D))]
[RequireComponent(typeof(Rigidbody2D))]
public class Enemy : MonoBehaviour
{
    [SerializeField]
    private float baseMoveSpeed = 100f;

    [SerializeField]
    private float baseSize = 32f;

    [SerializeField]
    private Sprite basicEnemySprite;

    [SerializeField]
    private Sprite speedEnemySprite;

    [SerializeField]
    private Sprite durabilityEnemySprite;

    [SerializeField]
    private Sprite divisionEnemySprite;

    [SerializeField]
    private Sprite divisionSubEnemySprite;

    [SerializeField]
    private float basicEnemyVisualScale = 2f;

    [SerializeField]
    private float speedEnemyVisualScale = 3f;

    [SerializeField]
    private float durabilityEnemyVisualScale = 2f;

    [SerializeField]
    private float divisionEnemyVisualScale = 3f;

    [SerializeField]
    private float divisionChildEnemyVisualScale = 1f;

    /// <summary>
    /// Shared by all enemies and built on first use; it is the fallback look when a type's sprite
    /// cannot be loaded.
    /// </summary>
    private static Sprite whiteSquareSprite;
    private Camera mainCamera;
    private SpriteRenderer spriteRenderer;
    private BoxCollider2D boxCollider;
    private EnemyType enemyType;
    private float maxHp;
    private float currentHp;
    private int scoreValue;
    private int defenseDamage;
    private int boostGain;
    private float speedMultiplier;
    private float sizeMultiplier;
    private Color normalColor;
    private bool usesCustomSprite;
    private bool isDead;
    private bool hasDamagedPlayer;
    private bool isBossMinion;
    private bool isStationary;
    /// <summary>
    /// Seconds left of the hit flash; above zero, UpdateEnemyColor shows the flash colour instead
    /// of the HP shade.
    /// </summary>
    private float hitFlashTimer;

    public EnemyType Type => enemyType;
    public int BoostGain => boostGain;

    public static Enemy Create(Camera cameraToUse, float spawnViewportX, EnemyType type)
    {
        // A viewport Y of 0.95 places ordinary spawns just inside the top edge of the camera view.
        return Create(cameraToUse, spawnViewportX, 0.95f, type);
    }

    public static Enemy Create(Camera cameraToUse, float spawnViewportX, float spawnViewportY, EnemyType type)
    {
        GameObject enemyObject = new GameObject("Enemy_" + type);
        SpriteRenderer enemyVisualRenderer = CreateVisualRenderer(enemyObject.transform);

        BoxCollider2D boxCollider = enemyObject.AddComponent<BoxCollider2D>();
        // A trigger collider plus a kinematic, gravity-free body lets OnTriggerEnter2D fire while
        // Update moves the object by its transform rather than by physics.
        boxCollider.isTrigger = true;

        Rigidbody2D rigidbody2d = enemyObject.AddComponent<Rigidbody2D>();
        rigidbody2d.bodyType = RigidbodyType2D.Kinematic;
        rigidbody2d.gravityScale = 0f;

        Enemy enemy = enemyObject.AddComponent<Enemy>();
        // The Enemy is added last, so Initialize can find the collider already on the root.
        enemy.Initialize(cameraToUse, spawnViewportX, spawnViewportY, enemyVisualRenderer, type);

        return enemy;
    }

    private static SpriteRenderer CreateVisualRenderer(Transform parent)
    {
        GameObject enemyVisualObject = new GameObject("EnemyVisual");
        // Parenting with worldPositionStays false puts the visual at the root's origin, so the
        // root's scale and position carry over to it.
        enemyVisualObject.transform.SetParent(parent, false);

        SpriteRenderer renderer = enemyVisualObject.AddComponent<SpriteRenderer>();
        renderer.sprite = GetWhiteSquareSprite();
        renderer.color = Color.white;
        return renderer;
    }

    public static Enemy CreateBossMinion(Camera cameraToUse, float spawnViewportX, float spawnViewportY, EnemyType type)
    {
        // Passing -1 keeps the defense damage that comes with the enemy type.
        return CreateBossMinion(cameraToUse, spawnViewportX, spawnViewportY, type, -1);
    }

    public static Enemy CreateBossMinion(Camera cameraToUse, float spawnViewportX, float spawnViewportY, EnemyType type, int defenseDamageOverride)
    {
        Enemy enemy = Create(cameraToUse, spawnViewportX, spawnViewportY, type);
        enemy.ApplyBossMinionData(defenseDamageOverride);
        return enemy;
    }

    public static Enemy CreateStationaryTank(Camera cameraToUse, float spawnViewportX, float spawnViewportY)
    {
        Enemy enemy = Create(cameraToUse, spawnViewportX, spawnViewportY, EnemyType.Tank);
        // A stationary tank skips movement and the defense-line check in Update, so only damage or
        // player contact removes it.
        enemy.isStationary = true;
        enemy.gameObject.name = "Stage2DefenseTank";
        enemy.normalColor = new Color(0.25f, 0.55f, 1f, 1f);
        // Initialize has already coloured the enemy, so the colour is applied again after
        // normalColor is replaced.
        enemy.UpdateEnemyColor();
        return enemy;
    }

    private void Initialize(
        Camera cameraToUse,
        float spawnViewportX,
        float spawnViewportY,
        SpriteRenderer renderer,
        EnemyType type)
    {
        mainCamera = cameraToUse;
        spriteRenderer = renderer;
        boxCollider = GetComponent<BoxCollider2D>();
        enemyType = type;

        ApplyEnemyTypeData(type);
        ApplyEnemySprite(type);
        // HP is filled only after ApplyEnemyTypeData has set maxHp for this type.
        currentHp = maxHp;
        UpdateEnemyColor();

        float worldUnitsPerPixel = GetWorldUnitsPerPixel();
        // Example: an orthographic size of 5 on a 1000-pixel-tall screen gives 0.01 units per
        // pixel, so a basic enemy is 32 × 1.2 × 0.01 = 0.384 world units across.
        float finalSize = baseSize * sizeMultiplier * worldUnitsPerPixel;
        transform.localScale = new Vector3(finalSize, finalSize, 1f);
        // The extra visual scale sits on the child renderer only, so the sprite can be drawn
        // larger than the root's collider while the hitbox keeps the root's size.
        ApplyEnemyVisualScale(type);

        float worldZ = Mathf.Abs(transform.position.z - mainCamera.transform.position.z);
        Vector3 worldPosition = mainCamera.ViewportToWorldPoint(new Vector3(spawnViewportX, spawnViewportY, worldZ));
        transform.position = new Vector3(worldPosition.x, worldPosition.y, transform.position.z);
    }

    private void Update()
    {
        if (isStationary)
        {
            UpdateHitFeedback();
            return;
        }

        float worldUnitsPerPixel = GetWorldUnitsPerPixel();
        // Speed is given in screen pixels per second; a basic enemy at 0.01 units per pixel falls
        // 100 × 0.75 × 0.01 = 0.75 units per second.
        float moveSpeed = baseMoveSpeed * speedMultiplier * worldUnitsPerPixel;
        transform.position += Vector3.down * moveSpeed * Time.deltaTime;

        CheckDefenseLine();
        UpdateHitFeedback();
    }

    public void TakeDamage(float damage)
    {
        // Calls are ignored once the enemy is dead, when damage is zero or negative, and after
        // game over.
        if (isDead || damage <= 0f || (GameManager.Instance != null && GameManager.Instance.IsGameOver))
        {
            return;
        }

        currentHp -= damage;
        // Starts a flash of 0.08 seconds, which UpdateHitFeedback counts down.
        hitFlashTimer = 0.08f;
        UpdateEnemyColor();

        if (currentHp <= 0f)
        {
            Die();
        }
    }

    public void Die()
    {
        if (isDead)
        {
            return;
        }

        // Set before any reporting, so a second hit in the same frame cannot score or split the
        // enemy again.
        isDead = true;

        if (GameManager.Instance != null)
        {
            // Boss minions give no score and refresh the combo timer instead; every kill still
            // counts and grants boost.
            if (isBossMinion)
            {
                GameManager.Instance.RefreshComboTimer();
            }
            else
            {
                GameManager.Instance.AddDefeatScore(scoreValue);
            }
            GameManager.Instance.RegisterEnemyKill();
            GameManager.Instance.AddBoostFromEnemy(boostGain);
        }
        // Children are created while this object still exists, because their lane and height come
        // from its position.
        SpawnSplitChildrenIfNeeded();
        if (GameManager.Instance != null)
        {
            AudioManager.Instance.PlayEnemyExplosionSe(enemyType);
        }
        CreateExplosionEffect();
        Destroy(gameObject);
    }

    private void CreateExplosionEffect()
    {
        // Centres the explosion on the drawn sprite, which can differ from the root position.
        ExplosionEffect.Create(spriteRenderer != null ? spriteRenderer.bounds.center : transform.position);
    }

    private void ApplyBossMinionData(int defenseDamageOverride)
    {
        isBossMinion = true;
        // A minion gives no score and a fixed boost of 5, replacing the values of its type.
        scoreValue = 0;
        boostGain = 5;
        // Any value from zero up replaces the type's defense damage; negative values keep it.
        if (defenseDamageOverride >= 0)
        {
            defenseDamage = defenseDamageOverride;
        }
        normalColor = new Color(0.7f, 0.25f, 0.9f, 1f);
        gameObject.name = "BossMinion_" + enemyType;
        UpdateEnemyColor();
    }

    private void ApplyEnemySprite(EnemyType type)
    {
        LoadEnemySpritesIfNeeded();

        Sprite sprite = GetEnemySprite(type);
        if (spriteRenderer != null)
        {
            spriteRenderer.sprite = sprite != null ? sprite : GetWhiteSquareSprite();
            // The custom flag decides later colouring: loaded art is only shaded toward grey,
            // while the fallback square is tinted with normalColor.
            usesCustomSprite = sprite != null;
        }
    }

    private void ApplyEnemyVisualScale(EnemyType type)
    {
        if (spriteRenderer == null)
        {
            return;
        }

        // GetEnemyVisualScale never returns less than 0.1, so the child cannot collapse to zero
        // size.
        spriteRenderer.transform.localScale = Vector3.one * GetEnemyVisualScale(type);
    }

    private void LoadEnemySpritesIfNeeded()
    {
        // Sprites already set on the component are kept; only empty slots are looked up in
        // Resources.
        basicEnemySprite = LoadSpriteIfMissing(basicEnemySprite, "basic");
        speedEnemySprite = LoadSpriteIfMissing(speedEnemySprite, "speed2");
        // The tank sprite is searched under two names, and the first one found is used.
        durabilityEnemySprite = LoadSpriteIfMissing(durabilityEnemySprite, "Durability", "Durability(1)");
        divisionEnemySprite = LoadSpriteIfMissing(divisionEnemySprite, "division");
        divisionSubEnemySprite = LoadSpriteIfMissing(divisionSubEnemySprite, "division_sbu");
    }

    private Sprite GetEnemySprite(EnemyType type)
    {
        switch (type)
        {
            case EnemyType.Fast:
                return speedEnemySprite;

            case EnemyType.Tank:
                return durabilityEnemySprite;

            case EnemyType.Split:
                return divisionEnemySprite;

            case EnemyType.SplitChild:
                return divisionSubEnemySprite;

            // Basic and any type not listed share the basic sprite.
            default:
                return basicEnemySprite;
        }
    }

    private float GetEnemyVisualScale(EnemyType type)
    {
        switch (type)
        {
            case EnemyType.Fast:
                return Mathf.Max(0.1f, speedEnemyVisualScale);

            case EnemyType.Tank:
                return Mathf.Max(0.1f, durabilityEnemyVisualScale);

            case EnemyType.Split:
                return Mathf.Max(0.1f, divisionEnemyVisualScale);

            case EnemyType.SplitChild:
                return Mathf.Max(0.1f, divisionChildEnemyVisualScale);

            default:
                return Mathf.Max(0.1f, basicEnemyVisualScale);
        }
    }

    private Sprite LoadSpriteIfMissing(Sprite currentSprite, params string[] spriteNames)
    {
        if (currentSprite != null)
        {
            return currentSprite;
        }

        for (int i = 0; i < spriteNames.Length; i++)
        {
            // Names are tried in the order given and the search stops at the first match.
            Sprite loadedSprite = Resources.Load<Sprite>(spriteNames[i]);
            if (loadedSprite != null)
            {
                return loadedSprite;
            }
        }

        Debug.LogWarning("Enemy: Sprite not found. Searched Resources paths: " + string.Join(", ", spriteNames) + ". Falling back to generated square sprite.");
        // Null tells ApplyEnemySprite to use the white square and mark the enemy as not custom.
        return null;
    }

    private void CheckDefenseLine()
    {
        if (mainCamera == null)
        {
            // With no camera, the per-pixel scale and the viewport lane maths would have no
            // reference, so the enemy removes itself.
            Destroy(gameObject);
            return;
        }

        if (GameManager.Instance == null)
        {
            return;
        }

        // The bottom edge of the collider is used, so an enemy counts as arriving as soon as its
        // lower side touches the line, not its centre.
        float enemyBottomY = boxCollider != null ? boxCollider.bounds.min.y : transform.position.y;
        if (enemyBottomY <= GameManager.Instance.DefenseLineY)
        {
            DamageDefenseAndDestroy();
        }
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        // Only colliders on an object that has a PlayerController end the enemy; other triggers
        // are ignored.
        if (other.GetComponent<PlayerController>() == null)
        {
            return;
        }

        DamagePlayerAndDestroy();
    }

    public void DamagePlayerAndDestroy()
    {
        if (isDead || hasDamagedPlayer)
        {
            return;
        }

        // Setting isDead also stops Die from running later, so contact with the player gives no
        // score and no explosion.
        isDead = true;
        hasDamagedPlayer = true;

        if (GameManager.Instance != null && !GameManager.Instance.IsGameOver)
        {
            GameManager.Instance.TakeDamage(1);
        }

        Destroy(gameObject);
    }

    private void DamageDefenseAndDestroy()
    {
        if (isDead)
        {
            return;
        }

        isDead = true;

        if (GameManager.Instance != null && !GameManager.Instance.IsGameOver)
        {
            // The loss is this enemy's defenseDamage, for example 10 for a tank or 3 for a split
            // child.
            GameManager.Instance.TakeDefenseDamage(defenseDamage);
        }

        Destroy(gameObject);
    }

    private void UpdateHitFeedback()
    {
        if (hitFlashTimer <= 0f)
        {
            return;
        }

        hitFlashTimer -= Time.deltaTime;
        if (hitFlashTimer <= 0f)
        {
            // When the flash runs out, the HP-based colour comes back.
            UpdateEnemyColor();
        }
    }

    private void UpdateEnemyColor()
    {
        if (spriteRenderer == null)
        {
            return;
        }

        if (hitFlashTimer > 0f)
        {
            // Loaded art flashes at full white brightness; the fallback square flashes a light
            // red.
            spriteRenderer.color = usesCustomSprite ? Color.white : new Color(1f, 0.75f, 0.75f, 1f);
            return;
        }

        float hpRatio = maxHp > 0f ? currentHp / maxHp : 0f;
        // Mathf.Lerp clamps its factor, so overkill HP below zero stays at 0.45. Example: a tank
        // with 6 of 15 HP gives a ratio of 0.4 and a brightness of 0.45 + 0.55 × 0.4 = 0.67.
        float brightness = Mathf.Lerp(0.45f, 1f, hpRatio);
        Color baseColor = usesCustomSprite ? Color.white : normalColor;
        spriteRenderer.color = baseColor * brightness;
        // Multiplying a Color also scales its alpha, so alpha is set back to 1 to keep damaged
        // enemies opaque.
        spriteRenderer.color = new Color(spriteRenderer.color.r, spriteRenderer.color.g, spriteRenderer.color.b, 1f);
    }

    private void SpawnSplitChildrenIfNeeded()
    {
        if (enemyType != EnemyType.Split || mainCamera == null)
        {
            return;
        }

        Vector3 viewportPosition = mainCamera.WorldToViewportPoint(transform.position);
        // The parent is snapped to the closest of special lanes 6 to 9.
        int parentLaneNumber = GetNearestSpecialLaneNumber(viewportPosition.x);

        // The two children go to normal lanes five and four below the parent's lane, at its
        // current height; special lane 7 gives normal lanes 2 and 3.
        Create(mainCamera, NormalLaneX(parentLaneNumber - 5), viewportPosition.y, EnemyType.SplitChild);
        Create(mainCamera, NormalLaneX(parentLaneNumber - 4), viewportPosition.y, EnemyType.SplitChild);
    }

    private int GetNearestSpecialLaneNumber(float viewportX)
    {
        // On equal distances the lower lane number wins, because only a strictly smaller distance
        // replaces the current choice.
        int nearestLaneNumber = 6;
        float nearestDistance = float.MaxValue;

        for (int laneNumber = 6; laneNumber <= 9; laneNumber++)
        {
            float distance = Mathf.Abs(viewportX - SpecialLaneX(laneNumber));
            if (distance < nearestDistance)
            {
                nearestDistance = distance;
                nearestLaneNumber = laneNumber;
            }
        }

        return nearestLaneNumber;
    }

    private float NormalLaneX(int lane)
    {
        return LaneUtility.GetNormalLaneXByNumber(lane);
    }

    public static float SpecialLaneX(int specialLane)
    {
        return LaneUtility.GetSpecialLaneX(specialLane);
    }

    private void ApplyEnemyTypeData(EnemyType type)
    {
        switch (type)
        {
            case EnemyType.Fast:
                maxHp = 3f;
                speedMultiplier = 1.15f;
                scoreValue = 150;
                defenseDamage = 7;
                boostGain = 5;
                sizeMultiplier = 1f;
                normalColor = Color.yellow;
                break;

            case EnemyType.Tank:
                maxHp = 15f;
                speedMultiplier = 0.6f;
                scoreValue = 200;
                defenseDamage = 10;
                boostGain = 8;
                sizeMultiplier = 1.5f;
                normalColor = Color.blue;
                break;

            case EnemyType.Split:
                maxHp = 8f;
                speedMultiplier = 0.75f;
                scoreValue = 250;
                defenseDamage = 8;
                boostGain = 6;
                sizeMultiplier = 1.3f;
                normalColor = Color.red;
                break;

            case EnemyType.SplitChild:
                maxHp = 3f;
                speedMultiplier = 0.9f;
                scoreValue = 0;
                defenseDamage = 3;
                boostGain = 2;
                sizeMultiplier = 0.9f;
                normalColor = new Color(1f, 0.55f, 0f, 1f);
                break;

            default:
                maxHp = 5f;
                speedMultiplier = 0.75f;
                scoreValue = 100;
                defenseDamage = 5;
                boostGain = 5;
                sizeMultiplier = 1.2f;
                normalColor = Color.white;
                break;
        }
    }

    private float GetWorldUnitsPerPixel()
    {
        if (mainCamera != null && mainCamera.orthographic && Screen.height > 0)
        {
            // The world height the camera sees divided by the screen height in pixels; perspective
            // cameras fall back to 1.
            return mainCamera.orthographicSize * 2f / Screen.height;
        }

        return 1f;
    }

    private static Sprite GetWhiteSquareSprite()
    {
        // Unity's null check also catches a sprite that has been destroyed, which is then rebuilt.
        if (whiteSquareSprite == null)
        {
            Texture2D whiteTexture = new Texture2D(1, 1);
            whiteTexture.name = "EnemyWhiteSquareTexture";
            whiteTexture.SetPixel(0, 0, Color.white);
            whiteTexture.Apply();

            // One pixel at one pixel per unit with a centred pivot makes a square one world unit
            // wide, so the fallback matches the root's scale exactly.
            whiteSquareSprite = Sprite.Create(
                whiteTexture,
                new Rect(0f, 0f, 1f, 1f),
                new Vector2(0.5f, 0.5f),
                1f);
            whiteSquareSprite.name = "EnemyWhiteSquareSprite";
        }

        return whiteSquareSprite;
    }
}
