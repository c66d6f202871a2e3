/*
 * Fills the background with 35 small white squares in three size and speed tiers that drift
 * downward and reappear above the play area. Create attaches a StarField to a new GameObject and
 * initializes it with a camera. Each star then recomputes the play area from that camera every
 * frame, so the field follows camera changes. All stars share one lazily built sprite.
 */
using UnityEngine;

public class StarField : MonoBehaviour
{
    // 背景スクロールの演出。SpriteRendererベースの星粒で上から下へ流れ、下端を超えたら上へ戻る。
    // 装飾専用で、コライダー・物理挙動は持たない。生成位置には依存しない。
    // プレイエリア（PlayAreaUtility）の横幅範囲内に常にスポーンする。
    private const int SmallStarCount = 20;
    private const int MediumStarCount = 10;
    private const int LargeStarCount = 5;
    private const float SmallStarSpeed = 0.2f;
    private const float MediumStarSpeed = 0.5f;
    private const float LargeStarSpeed = 1f;
    /// <summary>
    /// A negative order draws the stars behind renderers in the same sorting layer with a higher
    /// order, such as the default 0.
    /// </summary>
    private const int StarSortingOrder = -10;
    /// <summary>
    /// How far beyond the play area's bottom and top edges a star wraps, in world units.
    /// </summary>
    private const float StarWrapMargin = 0.2f;

    private static Sprite whiteSquareSprite;

    private Camera mainCamera;
    private Bounds playAreaBounds;

    public static StarField Create(Camera cameraToUse)
    {
        // Unity's overloaded null check also treats a destroyed camera as null. In that case no
        // GameObject is created.
        if (cameraToUse == null)
        {
            return null;
        }

        GameObject fieldObject = new GameObject("StarField");
        StarField starField = fieldObject.AddComponent<StarField>();
        starField.Initialize(cameraToUse);
        return starField;
    }

    private void Initialize(Camera cameraToUse)
    {
        mainCamera = cameraToUse;
        // プレイエリアのワールド範囲を算出する
        playAreaBounds = PlayAreaUtility.GetWorldBounds(mainCamera);
        // Because the sprite is one world unit, size becomes world width. Small stars are 0.035
        // units wide at 0.2 units per second; large ones are 0.085 units wide at 1 unit per
        // second.
        CreateStars("StarSmall", SmallStarCount, SmallStarSpeed, 0.035f, new Color(1f, 1f, 1f, 0.55f));
        CreateStars("StarMedium", MediumStarCount, MediumStarSpeed, 0.055f, new Color(0.85f, 0.95f, 1f, 0.75f));
        CreateStars("StarLarge", LargeStarCount, LargeStarSpeed, 0.085f, new Color(1f, 0.95f, 0.75f, 0.95f));
    }

    private void CreateStars(string starName, int count, float speed, float size, Color color)
    {
        for (int i = 0; i < count; i++)
        {
            GameObject starObject = new GameObject(starName);
            // With the new parent at default scale, each star's localScale equals its world size.
            // ResetPosition later sets the world position.
            starObject.transform.SetParent(transform, false);
            SpriteRenderer spriteRenderer = starObject.AddComponent<SpriteRenderer>();
            spriteRenderer.sprite = GetWhiteSquareSprite();
            spriteRenderer.color = color;
            spriteRenderer.sortingOrder = StarSortingOrder;

            Star star = starObject.AddComponent<Star>();
            star.Initialize(mainCamera, spriteRenderer, speed, size, true);
        }
    }

    // 1×1の白ピクセルスプライトを共有する。テクスチャ等のアセットは追加しない。
    private static Sprite GetWhiteSquareSprite()
    {
        if (whiteSquareSprite == null)
        {
            Texture2D texture = new Texture2D(1, 1);
            texture.name = "StarWhiteSquareTexture";
            texture.SetPixel(0, 0, Color.white);
            texture.Apply();
            // A 1×1 pixel rect, a centred pivot and 1 pixel per unit make the sprite exactly one
            // world unit square around the transform.
            whiteSquareSprite = Sprite.Create(texture, new Rect(0f, 0f, 1f, 1f), new Vector2(0.5f, 0.5f), 1f);
            whiteSquareSprite.name = "StarWhiteSquareSprite";
        }

        return whiteSquareSprite;
    }

    private class Star : MonoBehaviour
    {
        private Camera mainCamera;
        private float speed;

        public void Initialize(Camera cameraToUse, SpriteRenderer renderer, float moveSpeed, float visualSize, bool randomizeY)
        {
            // SpriteRendererベースの装飾専用オブジェクト
            mainCamera = cameraToUse;
            speed = moveSpeed;
            transform.localScale = new Vector3(visualSize, visualSize, 1f);
            // Passing true at creation spreads the first stars over the whole height, so the
            // screen is filled from the start.
            ResetPosition(randomizeY);
        }

        private void Update()
        {
            // 下（-Y方向）へスクロールし、プレイエリアの下端を超えたら上端へ戻る
            transform.position += Vector3.down * speed * Time.deltaTime;

            Bounds currentBounds = PlayAreaUtility.GetWorldBounds(mainCamera);
            // Example with bounds from y -5 to 5: a star wraps once it falls below -5.2 and
            // reappears at 5.2. A small star at 0.2 units per second takes 52 seconds per pass.
            if (transform.position.y < currentBounds.min.y - StarWrapMargin)
            {
                ResetPosition(false);
            }
        }

        private void ResetPosition(bool randomizeY)
        {
            Bounds currentBounds = PlayAreaUtility.GetWorldBounds(mainCamera);
            // プレイエリアの横幅の中からランダムなx座標に生成
            float x = Random.Range(currentBounds.min.x, currentBounds.max.x);
            // 初回はプレイエリア内のランダムなy、再配置時はプレイエリア上端の少し上
            float y = randomizeY ? Random.Range(currentBounds.min.y, currentBounds.max.y) : currentBounds.max.y + StarWrapMargin;
            transform.position = new Vector3(x, y, 0f);
        }
    }
}
