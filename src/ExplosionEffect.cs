/*
 * Plays a short explosion at a position: Create makes an object with a sprite renderer, Initialize
 * loads up to three frames, and Update shows each for frameDuration seconds before destroying the
 * object. With default values the effect lasts about 3 × 0.06 = 0.18 seconds. If none of the
 * frames can be loaded, the object destroys itself at once.
 */
using UnityEngine;

public class ExplosionEffect : MonoBehaviour
{
    [SerializeField]
    private Sprite explosionFrame1;

    [SerializeField]
    private Sprite explosionFrame2;

    [SerializeField]
    private Sprite explosionFrame3;

    [SerializeField]
    private float frameDuration = 0.06f;

    [SerializeField]
    private float explosionVisualScale = 1f;

    private SpriteRenderer spriteRenderer;
    private Sprite[] frames;
    private int currentFrame;
    private float frameTimer;

    public static ExplosionEffect Create(Vector3 position)
    {
        GameObject effectObject = new GameObject("ExplosionEffect");
        effectObject.transform.position = position;

        SpriteRenderer renderer = effectObject.AddComponent<SpriteRenderer>();
        // Sorting order 4 draws the explosion above renderers left at the default order 0 in the
        // same sorting layer.
        renderer.sortingOrder = 4;

        ExplosionEffect effect = effectObject.AddComponent<ExplosionEffect>();
        effect.Initialize(renderer);

        return effect;
    }

    private void Initialize(SpriteRenderer renderer)
    {
        spriteRenderer = renderer;
        LoadExplosionSpritesIfNeeded();

        frames = new Sprite[]
        {
            explosionFrame1,
            explosionFrame2,
            explosionFrame3
        };

        currentFrame = 0;
        // Durations are kept at 0.01 seconds or more, so a zero or negative setting still moves
        // one frame per step.
        frameTimer = Mathf.Max(0.01f, frameDuration);
        transform.localScale = Vector3.one * Mathf.Max(0.1f, explosionVisualScale);

        if (frames[0] == null && frames[1] == null && frames[2] == null)
        {
            // Destroy takes effect at the end of the frame; the return keeps a frame from being
            // shown meanwhile.
            Destroy(gameObject);
            return;
        }

        ShowCurrentFrame();
    }

    private void Update()
    {
        frameTimer -= Time.deltaTime;
        if (frameTimer > 0f)
        {
            return;
        }

        currentFrame++;
        // Passing the last frame ends the effect, so each frame is shown once.
        if (currentFrame >= frames.Length)
        {
            Destroy(gameObject);
            return;
        }

        frameTimer = Mathf.Max(0.01f, frameDuration);
        ShowCurrentFrame();
    }

    private void ShowCurrentFrame()
    {
        if (spriteRenderer == null)
        {
            return;
        }

        Sprite frame = frames[currentFrame];
        if (frame == null)
        {
            // A missing frame leaves the renderer showing the previous frame, or nothing if it is
            // the first, for that frame's duration.
            return;
        }

        spriteRenderer.sprite = frame;
        spriteRenderer.color = Color.white;
    }

    private void LoadExplosionSpritesIfNeeded()
    {
        explosionFrame1 = LoadSpriteIfMissing(explosionFrame1, "bom1");
        explosionFrame2 = LoadSpriteIfMissing(explosionFrame2, "bom2");
        explosionFrame3 = LoadSpriteIfMissing(explosionFrame3, "bom3");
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

        Debug.LogWarning("ExplosionEffect: Sprite not found. Searched Resources/" + spriteName + ". Explosion will use the generated fallback sprite.");
        // Null leaves that frame empty; Initialize destroys the effect only if all three are
        // empty.
        return null;
    }
}
