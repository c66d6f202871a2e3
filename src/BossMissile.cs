/*
 * Drives a destructible boss missile that flies in a straight line from its spawn point toward a
 * target viewport X, timed so its bottom edge reaches the defense line after five seconds. Every
 * public factory ends in the private Create, which builds the object and calls Initialize to pick
 * the sprite, size it from screen pixels, match the collider and compute a fixed velocity. Each
 * frame Update moves it, removes it quietly past the play-area sides, and makes it deal defense
 * damage on reaching the defense line. Three points of damage shoot it down instead;
 * DestroyMissile's isDead guard lets only one of these outcomes happen.
 */
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
[RequireComponent(typeof(BoxCollider2D))]
[RequireComponent(typeof(Rigidbody2D))]
public class BossMissile : MonoBehaviour
{
    private const float MaxHp = 3f;
    private const int DefaultDefenseDamage = 15;
    /// <summary>
    /// Seconds from spawn until the missile's bottom edge meets the defense line; both velocity
    /// components are divided by it.
    /// </summary>
    private const float ImpactTime = 5f;
    private const float WidthPixels = 18f;
    private const float HeightPixels = 42f;

    private static Sprite whiteSquareSprite;
    [SerializeField] private Sprite missileSprite;
    /// <summary>
    /// Multiplies the 18×42-pixel size; values under 0.1 are raised to 0.1.
    /// </summary>
    [SerializeField] private float missileVisualScale = 1f;
    [SerializeField] private float deleteMarginWorld = 0.5f;

    private Camera mainCamera;
    private SpriteRenderer spriteRenderer;
    private BoxCollider2D boxCollider;
    private float currentHp;
    private Vector2 moveVelocity;
    private int defenseDamage;
    private bool isDead;

    public static BossMissile Create(Camera cameraToUse, int specialLane)
    {
        return Create(cameraToUse, specialLane, DefaultDefenseDamage);
    }

    public static BossMissile Create(Camera cameraToUse, int specialLane, int defenseDamage)
    {
        float specialLaneX = LaneUtility.GetSpecialLaneX(specialLane);
        // Spawns near the top of the view (96% of viewport height) above the special lane, at a
        // depth equal to the camera's absolute z.
        float worldZ = Mathf.Abs(cameraToUse.transform.position.z);
        Vector3 spawnPos = cameraToUse.ViewportToWorldPoint(new Vector3(
            specialLaneX,
            0.96f,
            worldZ));

        return Create(cameraToUse, spawnPos, specialLaneX, defenseDamage);
    }

    public static BossMissile CreateFromBoss(Camera cameraToUse, Vector3 bossLaunchPosition, int specialLane, int defenseDamage)
    {
        float specialLaneX = LaneUtility.GetSpecialLaneX(specialLane);

        return Create(cameraToUse, bossLaunchPosition, specialLaneX, defenseDamage);
    }

    /// <summary>
    /// Aims at an arbitrary viewport X instead of a lane's X.
    /// </summary>
    public static BossMissile CreateFromBossToViewportX(Camera cameraToUse, Vector3 bossLaunchPosition, float targetViewportX, int defenseDamage)
    {
        return Create(cameraToUse, bossLaunchPosition, targetViewportX, defenseDamage);
    }

    private static BossMissile Create(Camera cameraToUse, Vector3 spawnWorldPosition, float targetViewportX, int defenseDamage)
    {
        GameObject missileObject = new GameObject("BossMissile");

        SpriteRenderer spriteRenderer = missileObject.AddComponent<SpriteRenderer>();
        spriteRenderer.sortingOrder = 1;

        BoxCollider2D boxCollider = missileObject.AddComponent<BoxCollider2D>();
        boxCollider.isTrigger = true;

        Rigidbody2D rb = missileObject.AddComponent<Rigidbody2D>();
        rb.bodyType = RigidbodyType2D.Kinematic;
        rb.gravityScale = 0f;

        BossMissile missile = missileObject.AddComponent<BossMissile>();
        missile.Initialize(cameraToUse, spriteRenderer, boxCollider, spawnWorldPosition, targetViewportX, defenseDamage);

        return missile;
    }

    private void Initialize(Camera cameraToUse, SpriteRenderer renderer, BoxCollider2D collider, Vector3 spawnWorldPosition, float targetViewportX, int missileDefenseDamage)
    {
        mainCamera = cameraToUse;
        spriteRenderer = renderer;
        boxCollider = collider;
        currentHp = MaxHp;
        defenseDamage = missileDefenseDamage;

        // The sprite must be set before scaling, since GetScaleForDesiredWorldSize divides by the
        // chosen sprite's size.
        ApplyMissileSprite();

        float worldUnitsPerPixel = GetWorldUnitsPerPixel();
        float visualScale = Mathf.Max(0.1f, missileVisualScale);

        transform.localScale = GetScaleForDesiredWorldSize(
            WidthPixels * worldUnitsPerPixel * visualScale,
            HeightPixels * worldUnitsPerPixel * visualScale);
        transform.position = new Vector3(
            spawnWorldPosition.x,
            spawnWorldPosition.y,
            0f);
        // The collider gets the sprite's local bounds, so the transform scale sizes both alike.
        SyncColliderToSprite();

        float worldZ = Mathf.Abs(transform.position.z - mainCamera.transform.position.z);
        Vector3 targetWorldPos = mainCamera.ViewportToWorldPoint(new Vector3(
            targetViewportX,
            0f,
            worldZ));

        // Without a GameManager the target line is taken as one unit below the spawn point.
        float defenseLineY = GameManager.Instance != null
            ? GameManager.Instance.DefenseLineY
            : transform.position.y - 1f;

        // The 0.1 floor keeps a missile spawned at or below the line moving down. Example: bottom
        // edge at y 4, line at -3, target x 2 from x -1 gives speeds of 7/5 = 1.4 down and 3/5 =
        // 0.6 across.
        float remainingDistanceToDefenseLine = Mathf.Max(0.1f, spriteRenderer.bounds.min.y - defenseLineY);
        float downwardSpeed = remainingDistanceToDefenseLine / ImpactTime;
        float horizontalSpeed = (targetWorldPos.x - transform.position.x) / ImpactTime;
        moveVelocity = new Vector2(horizontalSpeed, -downwardSpeed);
    }

    private void Update()
    {
        if (isDead)
        {
            return;
        }

        // Position is set directly each frame; the kinematic body does not move it.
        transform.position += (Vector3)(moveVelocity * Time.deltaTime);

        // Side removal runs first, so a missile both outside and at the line in one frame is
        // removed without defense damage.
        DestroyIfOutsidePlayAreaSide();
        CheckDefenseLine();
    }

    /// <summary>
    /// Ignored for non-positive damage, after death and after game over. At 3 HP a hit of 1 leaves
    /// 2 and dims the colour to 0.83 brightness; the third such hit destroys it with no defense
    /// damage.
    /// </summary>
    public void TakeDamage(float damage)
    {
        if (isDead || damage <= 0f)
        {
            return;
        }

        if (GameManager.Instance != null && GameManager.Instance.IsGameOver)
        {
            return;
        }

        currentHp -= damage;
        UpdateColor();

        if (currentHp <= 0f)
        {
            if (GameManager.Instance != null)
            {
                GameManager.Instance.RefreshComboTimer();
            }

            AudioManager.Instance.PlayEnemyExplosionSe(EnemyType.Tank);
            CreateExplosionEffect();
            DestroyMissile(false);
        }
    }

    /// <summary>
    /// Removes the missile with no defense damage, effect or sound.
    /// </summary>
    public void RemoveWithoutDamage()
    {
        DestroyMissile(false);
    }

    private void CheckDefenseLine()
    {
        if (GameManager.Instance == null)
        {
            return;
        }

        // Fires once the sprite's bottom edge touches or passes the line.
        if (spriteRenderer.bounds.min.y <= GameManager.Instance.DefenseLineY)
        {
            DestroyMissile(true);
        }
    }

    private void DestroyIfOutsidePlayAreaSide()
    {
        if (mainCamera == null || spriteRenderer == null)
        {
            return;
        }

        Bounds playAreaBounds = PlayAreaUtility.GetWorldBounds(mainCamera);
        Bounds missileBounds = spriteRenderer.bounds;
        float margin = Mathf.Max(0f, deleteMarginWorld);

        if (missileBounds.max.x < playAreaBounds.min.x - margin || missileBounds.min.x > playAreaBounds.max.x + margin)
        {
            DestroyMissile(false);
        }
    }

    /// <summary>
    /// isDead makes every later call a no-op, so defense damage and Destroy each happen once.
    /// </summary>
    private void DestroyMissile(bool damageDefense)
    {
        if (isDead)
        {
            return;
        }

        isDead = true;

        if (damageDefense && GameManager.Instance != null && !GameManager.Instance.IsGameOver)
        {
            GameManager.Instance.TakeDefenseDamage(defenseDamage);
        }

        Destroy(gameObject);
    }

    private void UpdateColor()
    {
        if (spriteRenderer == null)
        {
            return;
        }

        // Brightness scales from 1 at full HP to 0.5 at zero; a loaded sprite is greyed, while the
        // fallback square keeps its tint ratios.
        float hpRate = Mathf.Clamp01(currentHp / MaxHp);
        float brightness = Mathf.Lerp(0.5f, 1f, hpRate);

        if (missileSprite != null)
        {
            spriteRenderer.color = new Color(brightness, brightness, brightness, 1f);
            return;
        }

        spriteRenderer.color = new Color(
            0.2f * brightness,
            0.85f * brightness,
            1f * brightness,
            1f);
    }

    private void ApplyMissileSprite()
    {
        missileSprite = LoadSpriteIfMissing(missileSprite, "misa", "MISA");

        if (spriteRenderer == null)
        {
            return;
        }

        spriteRenderer.sprite = missileSprite != null ? missileSprite : GetWhiteSquareSprite();
        spriteRenderer.color = missileSprite != null ? Color.white : new Color(0.2f, 0.85f, 1f, 1f);
    }

    private void SyncColliderToSprite()
    {
        if (boxCollider == null || spriteRenderer == null || spriteRenderer.sprite == null)
        {
            return;
        }

        boxCollider.offset = spriteRenderer.sprite.bounds.center;
        boxCollider.size = spriteRenderer.sprite.bounds.size;
    }

    private void CreateExplosionEffect()
    {
        Vector3 effectPosition = spriteRenderer != null ? spriteRenderer.bounds.center : transform.position;
        ExplosionEffect.Create(effectPosition);
    }

    /// <summary>
    /// A sprite already set wins; otherwise each Resources path is tried in order and the first hit
    /// returned. When none is found it logs a warning and returns null, which ApplyMissileSprite
    /// turns into the white square.
    /// </summary>
    private Sprite LoadSpriteIfMissing(Sprite currentSprite, params string[] spriteNames)
    {
        if (currentSprite != null)
        {
            return currentSprite;
        }

        for (int i = 0; i < spriteNames.Length; i++)
        {
            Sprite loadedSprite = Resources.Load<Sprite>(spriteNames[i]);

            if (loadedSprite != null)
            {
                return loadedSprite;
            }
        }

        Debug.LogWarning("BossMissile: Sprite not found. Searched Resources paths: " + string.Join(", ", spriteNames) + ". Falling back to generated square sprite.");
        return null;
    }

    /// <summary>
    /// Scale is desired size over sprite size, with a 0.0001 floor against division by zero; with
    /// no sprite the desired size itself is used.
    /// </summary>
    private Vector3 GetScaleForDesiredWorldSize(float desiredWidth, float desiredHeight)
    {
        if (spriteRenderer == null || spriteRenderer.sprite == null)
        {
            return new Vector3(desiredWidth, desiredHeight, 1f);
        }

        Vector2 spriteSize = spriteRenderer.sprite.bounds.size;
        float scaleX = desiredWidth / Mathf.Max(0.0001f, spriteSize.x);
        float scaleY = desiredHeight / Mathf.Max(0.0001f, spriteSize.y);

        return new Vector3(scaleX, scaleY, 1f);
    }

    /// <summary>
    /// Visible orthographic height over screen pixel height; 1 for a perspective camera or a
    /// zero-height screen.
    /// </summary>
    private float GetWorldUnitsPerPixel()
    {
        if (mainCamera != null && mainCamera.orthographic && Screen.height > 0)
        {
            return (mainCamera.orthographicSize * 2f) / Screen.height;
        }

        return 1f;
    }

    /// <summary>
    /// Built lazily once and shared by every missile that has no sprite of its own.
    /// </summary>
    private static Sprite GetWhiteSquareSprite()
    {
        if (whiteSquareSprite == null)
        {
            Texture2D texture = new Texture2D(1, 1);
            texture.name = "BossMissileWhiteSquareTexture";
            texture.SetPixel(0, 0, Color.white);
            texture.Apply();

            whiteSquareSprite = Sprite.Create(
                texture,
                new Rect(0f, 0f, 1f, 1f),
                new Vector2(0.5f, 0.5f),
                1f);

            whiteSquareSprite.name = "BossMissileWhiteSquareSprite";
        }

        return whiteSquareSprite;
    }
}
