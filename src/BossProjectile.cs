/*
 * Drives a boss bullet that travels at a fixed velocity, costs the player one damage on first
 * touch and then disappears. The public factories choose between the normal and snipe sprite and
 * whether to vanish at the defense line, then share the private Create and Initialize, which size
 * the bullet to an 18-pixel square and fit the collider to the sprite. Update moves it and checks,
 * in order, the defense line, the play-area sides and the screen edges. While the game is over,
 * Update returns early, so live bullets stay frozen in place.
 */
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
[RequireComponent(typeof(BoxCollider2D))]
[RequireComponent(typeof(Rigidbody2D))]
public class BossProjectile : MonoBehaviour
{
    private const float SizePixels = 18f;
    /// <summary>
    /// The off-screen margin is the larger of this many pixels in world units and
    /// deleteMarginWorld.
    /// </summary>
    private const float ExtraDestroyMarginPixels = 80f;

    private static Sprite whiteSquareSprite;
    [SerializeField] private Sprite bossBulletSprite;
    [SerializeField] private Sprite bossSnipeBulletSprite;
    [SerializeField] private float bossBulletVisualScale = 1f;
    [SerializeField] private float bossSnipeBulletVisualScale = 1f;
    [SerializeField] private float deleteMarginWorld = 0.5f;

    private Camera mainCamera;
    private SpriteRenderer spriteRenderer;
    private BoxCollider2D boxCollider;
    private Vector2 velocity;
    /// <summary>
    /// True only through the second Create overload; snipe and plain shots keep flying past the
    /// line.
    /// </summary>
    private bool destroyAtDefenseLine;
    private bool isDead;

    public static BossProjectile Create(Camera cameraToUse, Vector3 startPosition, Vector2 projectileVelocity, Color color)
    {
        return Create(cameraToUse, startPosition, projectileVelocity, color, false, false);
    }

    public static BossProjectile Create(Camera cameraToUse, Vector3 startPosition, Vector2 projectileVelocity, Color color, bool destroyWhenPastDefenseLine)
    {
        return Create(cameraToUse, startPosition, projectileVelocity, color, destroyWhenPastDefenseLine, false);
    }

    public static BossProjectile CreateSnipe(Camera cameraToUse, Vector3 startPosition, Vector2 projectileVelocity, Color color)
    {
        return Create(cameraToUse, startPosition, projectileVelocity, color, false, true);
    }

    private static BossProjectile Create(Camera cameraToUse, Vector3 startPosition, Vector2 projectileVelocity, Color color, bool destroyWhenPastDefenseLine, bool useSnipeSprite)
    {
        GameObject projectileObject = new GameObject("BossProjectile");

        SpriteRenderer spriteRenderer = projectileObject.AddComponent<SpriteRenderer>();
        spriteRenderer.sortingOrder = 2;

        BoxCollider2D boxCollider = projectileObject.AddComponent<BoxCollider2D>();
        boxCollider.isTrigger = true;

        Rigidbody2D rb = projectileObject.AddComponent<Rigidbody2D>();
        rb.bodyType = RigidbodyType2D.Kinematic;
        rb.gravityScale = 0f;

        BossProjectile projectile = projectileObject.AddComponent<BossProjectile>();
        // The colour is used only when no sprite can be found.
        projectile.Initialize(cameraToUse, spriteRenderer, boxCollider, startPosition, projectileVelocity, destroyWhenPastDefenseLine, useSnipeSprite, color);

        return projectile;
    }

    private void Initialize(Camera cameraToUse, SpriteRenderer renderer, BoxCollider2D collider, Vector3 startPosition, Vector2 projectileVelocity, bool destroyWhenPastDefenseLine, bool useSnipeSprite, Color fallbackColor)
    {
        mainCamera = cameraToUse;
        spriteRenderer = renderer;
        boxCollider = collider;
        velocity = projectileVelocity;
        destroyAtDefenseLine = destroyWhenPastDefenseLine;

        ApplyProjectileSprite(useSnipeSprite, fallbackColor);

        float worldUnitsPerPixel = GetWorldUnitsPerPixel();
        // Example: scale 1.5 with 0.01 units per pixel gives an 18 × 0.01 × 1.5 = 0.27-unit
        // square.
        float visualScale = useSnipeSprite ? bossSnipeBulletVisualScale : bossBulletVisualScale;
        float size = SizePixels * worldUnitsPerPixel * Mathf.Max(0.1f, visualScale);

        transform.localScale = GetScaleForDesiredWorldSize(size, size);
        transform.position = startPosition;
        SyncColliderToSprite();
    }

    private void ApplyProjectileSprite(bool useSnipeSprite, Color fallbackColor)
    {
        // Both slots are filled on every projectile, so either missing sprite logs a warning even
        // when the other one is in use.
        bossBulletSprite = LoadSpriteIfMissing(bossBulletSprite, "BOOS_BLLT");
        bossSnipeBulletSprite = LoadSpriteIfMissing(bossSnipeBulletSprite, "BOOS_BLLTSP");

        Sprite projectileSprite = useSnipeSprite ? bossSnipeBulletSprite : bossBulletSprite;

        if (spriteRenderer == null)
        {
            return;
        }

        spriteRenderer.sprite = projectileSprite != null ? projectileSprite : GetWhiteSquareSprite();
        spriteRenderer.color = projectileSprite != null ? Color.white : fallbackColor;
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

    private void Update()
    {
        if (isDead || (GameManager.Instance != null && GameManager.Instance.IsGameOver))
        {
            return;
        }

        transform.position += (Vector3)(velocity * Time.deltaTime);

        // Destroy takes effect after the frame's updates, so all three checks still run in the
        // frame that first triggers one.
        DestroyIfPastDefenseLine();
        DestroyIfOutsidePlayAreaSide();
        DestroyIfOutsideScreen();
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (isDead)
        {
            return;
        }

        // Searching parents lets a child collider of the player count as a hit.
        PlayerController player = other.GetComponentInParent<PlayerController>();

        if (player == null)
        {
            return;
        }

        // Set before Destroy takes effect, so a second overlap in the same frame deals no more
        // damage.
        isDead = true;

        if (GameManager.Instance != null && !GameManager.Instance.IsGameOver)
        {
            GameManager.Instance.TakeDamage(1);
        }

        Destroy(gameObject);
    }

    private void DestroyIfOutsideScreen()
    {
        // Without a camera or renderer the bullet cannot be placed on screen and is destroyed at
        // once.
        if (mainCamera == null || spriteRenderer == null)
        {
            Destroy(gameObject);
            return;
        }

        // With orthographicSize 5 on a 1000-pixel screen, 80 px is 0.8 units, which beats the
        // default 0.5.
        float margin = Mathf.Max(deleteMarginWorld, ExtraDestroyMarginPixels * GetWorldUnitsPerPixel());
        Bounds projectileBounds = spriteRenderer.bounds;

        // The bottom-left and top-right viewport corners at the bullet's depth give the visible
        // world rectangle.
        Vector3 viewportMin = mainCamera.ViewportToWorldPoint(new Vector3(
            0f,
            0f,
            Mathf.Abs(transform.position.z - mainCamera.transform.position.z)));
        Vector3 viewportMax = mainCamera.ViewportToWorldPoint(new Vector3(
            1f,
            1f,
            Mathf.Abs(transform.position.z - mainCamera.transform.position.z)));

        if (projectileBounds.max.x < viewportMin.x - margin ||
            projectileBounds.min.x > viewportMax.x + margin ||
            projectileBounds.max.y < viewportMin.y - margin ||
            projectileBounds.min.y > viewportMax.y + margin)
        {
            Destroy(gameObject);
        }
    }

    private void DestroyIfOutsidePlayAreaSide()
    {
        if (mainCamera == null || spriteRenderer == null)
        {
            return;
        }

        float margin = Mathf.Max(0f, deleteMarginWorld);
        Bounds playAreaBounds = PlayAreaUtility.GetWorldBounds(mainCamera);
        Bounds projectileBounds = spriteRenderer.bounds;

        // Only left and right are checked here; a bullet below or above the play area is left to
        // the other checks.
        if (projectileBounds.max.x < playAreaBounds.min.x - margin || projectileBounds.min.x > playAreaBounds.max.x + margin)
        {
            Destroy(gameObject);
        }
    }

    private void DestroyIfPastDefenseLine()
    {
        // Skipped unless destroyAtDefenseLine was requested.
        if (!destroyAtDefenseLine || spriteRenderer == null || GameManager.Instance == null)
        {
            return;
        }

        if (spriteRenderer.bounds.min.y <= GameManager.Instance.DefenseLineY)
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Orthographic view height over screen pixels; 1 for a perspective camera or a zero-height
    /// screen.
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
    /// A set sprite wins; otherwise one Resources path is tried, and a miss logs a warning and
    /// returns null for the white-square fallback.
    /// </summary>
    private Sprite LoadSpriteIfMissing(Sprite currentSprite, string spriteName)
    {
        if (currentSprite != null)
        {
            return currentSprite;
        }

        Sprite loadedSprite = Resources.Load<Sprite>(spriteName);

        if (loadedSprite != null)
        {
            return loadedSprite;
        }

        Debug.LogWarning("BossProjectile: Sprite not found. Searched Resources/" + spriteName + ". Falling back to generated square sprite.");
        return null;
    }

    /// <summary>
    /// Scale is desired size over sprite size, floored at 0.0001 against division by zero; with no
    /// sprite the desired size is used as is.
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
    /// Built once on first use and shared by all bullets lacking a sprite, then tinted with the
    /// fallback colour.
    /// </summary>
    private static Sprite GetWhiteSquareSprite()
    {
        if (whiteSquareSprite == null)
        {
            Texture2D texture = new Texture2D(1, 1);
            texture.name = "BossProjectileWhiteSquareTexture";
            texture.SetPixel(0, 0, Color.white);
            texture.Apply();

            whiteSquareSprite = Sprite.Create(
                texture,
                new Rect(0f, 0f, 1f, 1f),
                new Vector2(0.5f, 0.5f),
                1f);

            whiteSquareSprite.name = "BossProjectileWhiteSquareSprite";
        }

        return whiteSquareSprite;
    }
}
