/*
 * Builds a horizontal wall along the bottom of the play area, reports its top edge to the
 * GameManager as the defense line, and tints it by a defense rate set from outside. Create adds
 * the SpriteRenderer first, so Initialize can resolve the sprite before computing a scale from its
 * size. SetDefenseRate and FlashDamage share currentWallColor and flashTimer. A flash shows white,
 * and rate changes made during it are only stored until Update restores the stored color when the
 * timer runs out.
 */
using UnityEngine;

public class DefenseWall : MonoBehaviour
{
    /// <summary>
    /// Share of the play-area width covered; a 10-unit-wide area gives a 9-unit wall.
    /// </summary>
    private const float WidthRate = 0.9f;
    /// <summary>
    /// Height and bottom gap are in screen pixels, converted through the camera's world units per
    /// pixel.
    /// </summary>
    private const float HeightPixels = 20f;
    private const float BottomMarginPixels = 1f;

    private static Sprite whiteSquareSprite;

    [SerializeField] private Sprite defenseWallSprite;
    [SerializeField] private float defenseWallVisualScale = 1f;

    [Header("Defense Wall Damage Colors")]
    [SerializeField] private Color safeWallColor = Color.white;
    [SerializeField] private Color warningWallColor = new Color(1f, 0.9f, 0.45f);
    [SerializeField] private Color dangerWallColor = new Color(1f, 0.35f, 0.25f);
    [SerializeField] private float wallFlashDuration = 0.1f;

    private SpriteRenderer spriteRenderer;
    private Color currentWallColor = Color.white;
    /// <summary>
    /// Positive while a flash shows; during that time color changes wait for Update.
    /// </summary>
    private float flashTimer;

    public static DefenseWall Create(Camera cameraToUse, GameManager gameManager)
    {
        GameObject wallObject = new GameObject("DefenseWall");
        SpriteRenderer spriteRenderer = wallObject.AddComponent<SpriteRenderer>();
        spriteRenderer.sortingOrder = -1;

        DefenseWall defenseWall = wallObject.AddComponent<DefenseWall>();
        defenseWall.Initialize(cameraToUse, gameManager, spriteRenderer);

        return defenseWall;
    }

    private void Initialize(Camera cameraToUse, GameManager gameManager, SpriteRenderer renderer)
    {
        spriteRenderer = renderer;
        ApplyDefenseWallSprite();

        float worldUnitsPerPixel = GetWorldUnitsPerPixel(cameraToUse);
        Bounds playArea = PlayAreaUtility.GetWorldBounds(cameraToUse);

        float width = playArea.size.x * WidthRate;
        float height = HeightPixels * worldUnitsPerPixel;
        float visualScale = Mathf.Max(0.1f, defenseWallVisualScale);
        transform.localScale = GetScaleForDesiredWorldSize(width * visualScale, height * visualScale);

        float bottomMargin = BottomMarginPixels * worldUnitsPerPixel;
        // With 0.01 units per pixel the wall is 0.2 high and its center sits 0.01 + 0.1 = 0.11
        // above the play-area bottom. Placement uses the unscaled height, while the visual scale
        // changes only the drawn size.
        float y = playArea.min.y + bottomMargin + (height * 0.5f);
        transform.position = new Vector3(playArea.center.x, y, 0f);

        if (gameManager != null)
        {
            // Read after scale and position are set, so the reported line is the top of the wall
            // as drawn.
            gameManager.SetDefenseLineY(spriteRenderer.bounds.max.y);
        }
    }

    private void Update()
    {
        if (flashTimer <= 0f)
        {
            return;
        }

        flashTimer -= Time.deltaTime;

        if (flashTimer <= 0f)
        {
            ApplyWallColor(currentWallColor);
        }
    }

    public void SetDefenseRate(float rate)
    {
        float clampedRate = Mathf.Clamp01(rate);

        // The rate is clamped to 0..1 and checked from low to high. A rate of 0 gives a fixed dark
        // color, 0.2 gives danger, 0.45 warning and 0.8 safe, and 1.5 counts as 1.
        if (clampedRate <= 0f)
        {
            currentWallColor = new Color(0.25f, 0.08f, 0.06f, 1f);
        }
        else if (clampedRate <= 0.3f)
        {
            currentWallColor = dangerWallColor;
        }
        else if (clampedRate <= 0.6f)
        {
            currentWallColor = warningWallColor;
        }
        else
        {
            currentWallColor = safeWallColor;
        }

        if (flashTimer <= 0f)
        {
            ApplyWallColor(currentWallColor);
        }
    }

    public void FlashDamage()
    {
        if (spriteRenderer == null || wallFlashDuration <= 0f)
        {
            return;
        }

        // Each call restarts the full duration, so repeated hits extend the flash instead of
        // stacking.
        flashTimer = wallFlashDuration;
        ApplyWallColor(Color.white);
    }

    private void ApplyWallColor(Color color)
    {
        if (spriteRenderer != null)
        {
            spriteRenderer.color = color;
        }
    }

    private void ApplyDefenseWallSprite()
    {
        // A sprite assigned in the inspector is kept. Otherwise the named Resources sprite is
        // tried, and if that also fails the shared white square is used.
        defenseWallSprite = LoadSpriteIfMissing(defenseWallSprite, "woll");

        if (spriteRenderer == null)
        {
            return;
        }

        spriteRenderer.sprite = defenseWallSprite != null
            ? defenseWallSprite
            : GetWhiteSquareSprite();

        ApplyWallColor(currentWallColor);
    }

    private static float GetWorldUnitsPerPixel(Camera cameraToUse)
    {
        if (cameraToUse != null && cameraToUse.orthographic && Screen.height > 0)
        {
            return (cameraToUse.orthographicSize * 2f) / Screen.height;
        }

        return 1f;
    }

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

        Debug.LogWarning("DefenseWall: Sprite not found. Searched Resources/" + spriteName + ". Falling back to generated square sprite.");
        return null;
    }

    private Vector3 GetScaleForDesiredWorldSize(float desiredWidth, float desiredHeight)
    {
        if (spriteRenderer == null || spriteRenderer.sprite == null)
        {
            return new Vector3(desiredWidth, desiredHeight, 1f);
        }

        Vector2 spriteSize = spriteRenderer.sprite.bounds.size;
        // The desired size is divided by the sprite's world size, floored at 0.0001 against
        // division by zero. Example: a 2 by 0.5 sprite meant to be 9 by 0.2 gets a scale of 4.5 by
        // 0.4.
        float scaleX = desiredWidth / Mathf.Max(0.0001f, spriteSize.x);
        float scaleY = desiredHeight / Mathf.Max(0.0001f, spriteSize.y);

        return new Vector3(scaleX, scaleY, 1f);
    }

    private static Sprite GetWhiteSquareSprite()
    {
        if (whiteSquareSprite == null)
        {
            // A 1x1 white texture at 1 pixel per unit gives a one-unit square that the wall color
            // tints directly.
            Texture2D texture = new Texture2D(1, 1);
            texture.name = "DefenseWallWhiteSquareTexture";
            texture.SetPixel(0, 0, Color.white);
            texture.Apply();

            whiteSquareSprite = Sprite.Create(
                texture,
                new Rect(0f, 0f, 1f, 1f),
                new Vector2(0.5f, 0.5f),
                1f
            );
            whiteSquareSprite.name = "DefenseWallWhiteSquareSprite";
        }

        return whiteSquareSprite;
    }
}
