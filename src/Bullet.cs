/*
 * Spawns and drives a straight-moving projectile built entirely in code. Each shorter Create
 * overload fills in defaults and passes them down: scale and damage 1, upward direction, one
 * pierce hit, white tint, unit shape and no sprite. The full overload assembles the GameObject and
 * then calls Initialize once. Sizes and speeds are in screen pixels, converted to world units
 * through the camera. Update moves the bullet each frame and destroys it outside the culling box,
 * while trigger contacts deal damage and spend pierce hits.
 */
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
public class Bullet : MonoBehaviour
{
    /// <summary>
    /// Pixels per second; with 0.01 world units per pixel, 520 moves 5.2 world units per second.
    /// </summary>
    [SerializeField] private float moveSpeed = 520f;
    [SerializeField] private float size = 24f;
    [SerializeField] private float damage = 1.5f;
    /// <summary>
    /// Added beyond the play area and camera view before culling; negative values count as zero.
    /// </summary>
    [SerializeField] private float deleteMarginWorld;

    private Vector2 moveDirection = Vector2.up;

    // 貫通ヒット数
    private int remainingPierceHits = 1;

    /// <summary>
    /// One generated sprite shared by every bullet created without its own.
    /// </summary>
    private static Sprite whiteSquareSprite;
    private Camera mainCamera;

    public static Bullet Create(Vector3 position, Camera cameraToUse)
    {
        return Create(position, cameraToUse, 1f, 1f);
    }

    public static Bullet Create(Vector3 position, Camera cameraToUse, float sizeMultiplier)
    {
        return Create(position, cameraToUse, sizeMultiplier, 1f);
    }

    public static Bullet Create(Vector3 position, Camera cameraToUse, float sizeMultiplier, float damageMultiplier)
    {
        return Create(position, cameraToUse, sizeMultiplier, damageMultiplier, Vector2.up, 1);
    }

    public static Bullet Create(
        Vector3 position,
        Camera cameraToUse,
        float sizeMultiplier,
        float damageMultiplier,
        Vector2 direction,
        int pierceHits)
    {
        return Create(
            position,
            cameraToUse,
            sizeMultiplier,
            damageMultiplier,
            direction,
            pierceHits,
            Color.white,
            Vector2.one,
            null);
    }

    public static Bullet Create(
        Vector3 position,
        Camera cameraToUse,
        float sizeMultiplier,
        float damageMultiplier,
        Vector2 direction,
        int pierceHits,
        Color bulletColor,
        Vector2 shapeMultiplier)
    {
        return Create(
            position,
            cameraToUse,
            sizeMultiplier,
            damageMultiplier,
            direction,
            pierceHits,
            bulletColor,
            shapeMultiplier,
            null);
    }

    public static Bullet Create(
        Vector3 position,
        Camera cameraToUse,
        float sizeMultiplier,
        float damageMultiplier,
        Vector2 direction,
        int pierceHits,
        Color bulletColor,
        Vector2 shapeMultiplier,
        Sprite bulletSprite)
    {
        GameObject bulletObject = new GameObject("Bullet");
        bulletObject.transform.position = position;

        SpriteRenderer spriteRenderer = bulletObject.AddComponent<SpriteRenderer>();

        spriteRenderer.sprite =
            bulletSprite != null ? bulletSprite : GetWhiteSquareSprite();

        spriteRenderer.color = bulletColor;
        spriteRenderer.sortingOrder = 1;

        // Added after the sprite is assigned, so Unity sizes the box to the sprite; the localScale
        // set in Initialize scales it along with the image.
        BoxCollider2D boxCollider2D = bulletObject.AddComponent<BoxCollider2D>();
        boxCollider2D.isTrigger = true;

        // Movement is applied through the transform in Update, not by forces; the body only
        // carries the trigger collider into contacts.
        Rigidbody2D rigidbody2D = bulletObject.AddComponent<Rigidbody2D>();
        rigidbody2D.bodyType = RigidbodyType2D.Kinematic;
        rigidbody2D.gravityScale = 0f;
        rigidbody2D.collisionDetectionMode = CollisionDetectionMode2D.Continuous;

        Bullet bullet = bulletObject.AddComponent<Bullet>();

        bullet.Initialize(
            cameraToUse,
            sizeMultiplier,
            damageMultiplier,
            direction,
            pierceHits,
            shapeMultiplier
        );

        return bullet;
    }

    /// <summary>
    /// Must run only once per bullet, because damage is multiplied in place and a second call would
    /// compound it. A negative damage multiplier gives zero damage, and pierce counts below 1
    /// become 1. Size or shape multipliers below 0.1 become 0.1.
    /// </summary>
    private void Initialize(
        Camera cameraToUse,
        float sizeMultiplier,
        float damageMultiplier,
        Vector2 direction,
        int pierceHits,
        Vector2 shapeMultiplier)
    {
        mainCamera = cameraToUse;

        damage *= Mathf.Max(0f, damageMultiplier);

        // 方向が 0 の時は上方向
        if (direction.sqrMagnitude > 0.001f)
        {
            moveDirection = direction.normalized;
        }
        else
        {
            moveDirection = Vector2.up;
        }

        remainingPierceHits = Mathf.Max(1, pierceHits);

        float multiplier = Mathf.Max(0.1f, sizeMultiplier);
        Vector2 bulletShapeMultiplier = new Vector2(
            Mathf.Max(0.1f, shapeMultiplier.x),
            Mathf.Max(0.1f, shapeMultiplier.y));
        // Example: size 24, multiplier 1 and 0.01 units per pixel give 0.24. The fallback sprite
        // is one unit wide, so the bullet spans 0.24 units before the per-axis shape factor.
        float scale = size * multiplier * GetWorldUnitsPerPixel();

        transform.localScale = new Vector3(
            scale * bulletShapeMultiplier.x,
            scale * bulletShapeMultiplier.y,
            1f);
    }

    private void Update()
    {
        // Recomputed every frame, so a change in screen height or orthographic size changes the
        // speed at once.
        float speedPerSecond = moveSpeed * GetWorldUnitsPerPixel();

        Vector3 movement = moveDirection * speedPerSecond * Time.deltaTime;
        transform.position += movement;

        DeleteWhenOutsideScreen();
    }

    private void DeleteWhenOutsideScreen()
    {
        // No camera means no bounds can be computed, so the bullet is removed at once.
        if (mainCamera == null)
        {
            Destroy(gameObject);
            return;
        }

        Bounds playArea = PlayAreaUtility.GetWorldBounds(mainCamera);
        Bounds cameraBounds = GetCameraWorldBounds();

        // Horizontal limits come from the play area and vertical limits from the whole camera
        // view, each widened by the margin.
        float deleteMargin = Mathf.Max(0f, deleteMarginWorld);
        float deleteMinX = playArea.min.x - deleteMargin;
        float deleteMaxX = playArea.max.x + deleteMargin;
        float deleteMaxY = cameraBounds.max.y + deleteMargin;
        float deleteMinY = cameraBounds.min.y - deleteMargin;

        Vector3 pos = transform.position;

        if (pos.x < deleteMinX || pos.x > deleteMaxX ||
            pos.y > deleteMaxY || pos.y < deleteMinY)
        {
            Destroy(gameObject);
        }
    }

    private Bounds GetCameraWorldBounds()
    {
        // Viewport corners are projected at the bullet's own depth, so the box matches what is
        // visible there for orthographic and perspective cameras alike.
        float zDistance = Mathf.Abs(transform.position.z - mainCamera.transform.position.z);

        Vector3 bottomLeft = mainCamera.ViewportToWorldPoint(new Vector3(0f, 0f, zDistance));
        Vector3 topRight = mainCamera.ViewportToWorldPoint(new Vector3(1f, 1f, zDistance));
        Vector3 center = (bottomLeft + topRight) * 0.5f;
        Vector3 size = new Vector3(
            Mathf.Abs(topRight.x - bottomLeft.x),
            Mathf.Abs(topRight.y - bottomLeft.y),
            0f);

        return new Bounds(center, size);
    }

    /// <summary>
    /// Checks run in order Enemy, BossMissile, Boss, and each returns, so one trigger contact deals
    /// damage once and uses one pierce hit. A spent bullet deals no more damage.
    /// </summary>
    private void OnTriggerEnter2D(Collider2D other)
    {
        if (remainingPierceHits <= 0)
        {
            return;
        }

        Enemy enemy = other.GetComponent<Enemy>();

        if (enemy != null)
        {
            enemy.TakeDamage(damage);
            ConsumePierceHit();
            return;
        }

        BossMissile bossMissile = other.GetComponent<BossMissile>();

        if (bossMissile != null)
        {
            bossMissile.TakeDamage(damage);
            ConsumePierceHit();
            return;
        }

        // Searched up through parents, so a collider on any child of a Boss counts. The Enemy and
        // BossMissile checks only look at the collider's own object.
        Boss boss = other.GetComponentInParent<Boss>();

        if (boss != null)
        {
            boss.TakeDamage(damage);
            ConsumePierceHit();
        }
    }

    private void ConsumePierceHit()
    {
        remainingPierceHits--;

        // Destroy takes effect at end of frame; further triggers in the same step are ignored
        // because no pierce hits remain.
        if (remainingPierceHits <= 0)
        {
            Destroy(gameObject);
        }
    }

    private float GetWorldUnitsPerPixel()
    {
        // Example: orthographicSize 5 on a 1000-pixel-high screen gives 10 / 1000 = 0.01 units per
        // pixel. Without an orthographic camera or a screen height, the result is 1 and pixel
        // values act as world units.
        if (mainCamera != null && mainCamera.orthographic && Screen.height > 0)
        {
            return (mainCamera.orthographicSize * 2f) / Screen.height;
        }

        return 1f;
    }

    private static Sprite GetWhiteSquareSprite()
    {
        if (whiteSquareSprite == null)
        {
            // A 1x1 white texture at 1 pixel per unit makes a one-unit square with a centered
            // pivot, so localScale equals world size and the tint shows unaltered.
            Texture2D texture = new Texture2D(1, 1);
            texture.name = "BulletWhiteSquareTexture";
            texture.SetPixel(0, 0, Color.white);
            texture.Apply();

            whiteSquareSprite = Sprite.Create(
                texture,
                new Rect(0f, 0f, 1f, 1f),
                new Vector2(0.5f, 0.5f),
                1f
            );
            whiteSquareSprite.name = "BulletWhiteSquareSprite";
        }

        return whiteSquareSprite;
    }
}
