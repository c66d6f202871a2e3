/*
 * Creates a translucent dark rectangle that fills the play area's world bounds behind the
 * gameplay. A shared 1x1 white sprite is scaled by the bounds size, so the rectangle matches them
 * exactly.
 */
using UnityEngine;

public class PlayAreaView : MonoBehaviour
{
    private static Sprite whiteSquareSprite;

    public static PlayAreaView Create(Camera cameraToUse)
    {
        GameObject viewObject = new GameObject("PlayAreaView");
        SpriteRenderer renderer = viewObject.AddComponent<SpriteRenderer>();
        renderer.sprite = GetWhiteSquareSprite();
        renderer.color = new Color(0.05f, 0.07f, 0.1f, 0.55f);
        // A sorting order of -20 draws it beneath renderers left at the default order on the same
        // sorting layer.
        renderer.sortingOrder = -20;

        PlayAreaView view = viewObject.AddComponent<PlayAreaView>();
        view.Initialize(cameraToUse, renderer);
        return view;
    }

    private void Initialize(Camera cameraToUse, SpriteRenderer renderer)
    {
        // The size is computed once, at creation, so later screen-size changes are not reflected.
        Bounds bounds = PlayAreaUtility.GetWorldBounds(cameraToUse);
        transform.position = new Vector3(bounds.center.x, bounds.center.y, 0f);
        transform.localScale = new Vector3(bounds.size.x, bounds.size.y, 1f);
    }

    private static Sprite GetWhiteSquareSprite()
    {
        if (whiteSquareSprite == null)
        {
            Texture2D texture = new Texture2D(1, 1);
            texture.name = "PlayAreaWhiteSquareTexture";
            texture.SetPixel(0, 0, Color.white);
            texture.Apply();

            // With one pixel per unit the sprite is exactly one world unit square, so localScale
            // equals the world size directly.
            whiteSquareSprite = Sprite.Create(texture, new Rect(0f, 0f, 1f, 1f), new Vector2(0.5f, 0.5f), 1f);
            whiteSquareSprite.name = "PlayAreaWhiteSquareSprite";
        }

        return whiteSquareSprite;
    }
}
