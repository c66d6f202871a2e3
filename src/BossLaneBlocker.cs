/*
 * Spawns a stationary, translucent red bar over one normal lane that stays for a given number of
 * seconds and costs the player one damage on first contact. Create assembles the sprite, trigger
 * collider and kinematic body, then Initialize sizes the bar to 42 screen pixels wide and 62% of
 * the play-area height and centres it vertically in the play area at the lane's X. Update counts
 * the timer down and destroys the bar at zero, or as soon as the game is over.
 */
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
[RequireComponent(typeof(BoxCollider2D))]
[RequireComponent(typeof(Rigidbody2D))]
public class BossLaneBlocker : MonoBehaviour
{
    private const float WidthPixels = 42f;
    private const float HeightRateInPlayArea = 0.62f;
    /// <summary>
    /// One 1×1 white sprite at one pixel per unit, shared by all blockers and tinted per renderer,
    /// so localScale equals the bar's world size.
    /// </summary>
    private static Sprite whiteSquareSprite;

    private Camera mainCamera;
    private float lifeTimer;
    private bool hasDamagedPlayer;

    public static BossLaneBlocker Create(Camera cameraToUse, int normalLaneNumber, float duration)
    {
        GameObject blockerObject = new GameObject("BossLaneBlocker");

        SpriteRenderer spriteRenderer = blockerObject.AddComponent<SpriteRenderer>();
        spriteRenderer.sprite = GetWhiteSquareSprite();
        spriteRenderer.color = new Color(0.9f, 0.05f, 0.15f, 0.65f);
        spriteRenderer.sortingOrder = 1;

        BoxCollider2D boxCollider = blockerObject.AddComponent<BoxCollider2D>();
        boxCollider.isTrigger = true;

        Rigidbody2D rb = blockerObject.AddComponent<Rigidbody2D>();
        rb.bodyType = RigidbodyType2D.Kinematic;
        rb.gravityScale = 0f;

        // The required components already exist at this point, so RequireComponent adds no
        // duplicates.
        BossLaneBlocker blocker = blockerObject.AddComponent<BossLaneBlocker>();
        blocker.Initialize(cameraToUse, normalLaneNumber, duration);

        return blocker;
    }

    private void Initialize(Camera cameraToUse, int normalLaneNumber, float duration)
    {
        mainCamera = cameraToUse;
        lifeTimer = duration;

        Bounds playAreaBounds = PlayAreaUtility.GetWorldBounds(mainCamera);

        // With orthographicSize 5 and a 1080-pixel screen, one pixel is 10/1080 ≈ 0.0093 units, so
        // the bar is about 0.39 units wide.
        float worldUnitsPerPixel = GetWorldUnitsPerPixel();
        float width = WidthPixels * worldUnitsPerPixel;
        float height = playAreaBounds.size.y * HeightRateInPlayArea;

        transform.localScale = new Vector3(
            width,
            height,
            1f);

        float baseViewportX = LaneUtility.GetNormalLaneXByNumber(normalLaneNumber);

        // The new object sits at z 0, so this is the camera's distance to that plane, which
        // ViewportToWorldPoint needs as its depth.
        float worldZ = Mathf.Abs(transform.position.z - mainCamera.transform.position.z);

        Vector3 worldPos = mainCamera.ViewportToWorldPoint(new Vector3(
            baseViewportX,
            0.5f,
            worldZ));

        transform.position = new Vector3(
            worldPos.x,
            playAreaBounds.center.y,
            0f);
    }

    private void Update()
    {
        if (GameManager.Instance != null && GameManager.Instance.IsGameOver)
        {
            Destroy(gameObject);
            return;
        }

        lifeTimer -= Time.deltaTime;

        if (lifeTimer <= 0f)
        {
            Destroy(gameObject);
        }
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (hasDamagedPlayer)
        {
            return;
        }

        PlayerController player = other.GetComponent<PlayerController>();

        if (player == null)
        {
            return;
        }

        // Set even when the game is already over, so this blocker can damage the player at most
        // once in its life.
        hasDamagedPlayer = true;

        if (GameManager.Instance != null && !GameManager.Instance.IsGameOver)
        {
            GameManager.Instance.TakeDamage(1);
        }
    }

    private float GetWorldUnitsPerPixel()
    {
        // Orthographic view height (twice orthographicSize) over screen pixel height; a
        // perspective camera or a zero screen height falls back to 1.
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
            Texture2D texture = new Texture2D(1, 1);
            texture.name = "BossLaneBlockerWhiteSquareTexture";
            texture.SetPixel(0, 0, Color.white);
            texture.Apply();

            whiteSquareSprite = Sprite.Create(
                texture,
                new Rect(0f, 0f, 1f, 1f),
                new Vector2(0.5f, 0.5f),
                1f);

            whiteSquareSprite.name = "BossLaneBlockerWhiteSquareSprite";
        }

        return whiteSquareSprite;
    }
}
