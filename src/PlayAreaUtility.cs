/*
 * Computes a centred, full-height play column from the current screen width, in pixels, viewport
 * coordinates and world space. The width is capped at 590 px and shrinks to leave at least 80 px
 * on each side, but never drops below 260 px. Inner edges inset by a margin form the span that
 * GetViewportXFromPlayAreaRate interpolates across. Every value is recomputed from Screen.width on
 * each call, so results follow resolution changes, and a non-positive width falls back to fixed
 * values.
 */
using UnityEngine;

public static class PlayAreaUtility
{
    public const float ReferenceScreenWidthPixels = 1280f;
    public const float ReferenceScreenHeightPixels = 720f;
    public const float FixedPlayAreaWidthPixels = 590f;
    private const float MinWidthPixels = 260f;
    private const float InnerMarginPixels = 50f;
    private const float MinimumSideMarginPixels = 80f;

    public static float PlayAreaLeftX
    {
        get { return GetLeftViewportX(); }
    }

    public static float PlayAreaRightX
    {
        get { return GetRightViewportX(); }
    }

    public static float PlayAreaTopY
    {
        get { return 1f; }
    }

    public static float PlayAreaBottomY
    {
        get { return 0f; }
    }

    public static float PlayAreaCenterX
    {
        get { return (PlayAreaLeftX + PlayAreaRightX) * 0.5f; }
    }

    public static float PlayAreaWidth
    {
        get { return GetPlayAreaWidthPixels(); }
    }

    public static float PlayAreaHeight
    {
        // Returned in pixels, unlike PlayAreaTopY and PlayAreaBottomY, which are viewport units.
        get { return Screen.height; }
    }

    /// <summary>
    /// At 1280 px the width is min(590, max(260, 1120)) = 590. At 600 px it is 440. At 300 px the
    /// 260 px floor applies even though the side margins fall below 80 px.
    /// </summary>
    public static float GetPlayAreaWidthPixels()
    {
        if (Screen.width <= 0)
        {
            return FixedPlayAreaWidthPixels;
        }

        float maxWidthWithFixedMargins = Mathf.Max(MinWidthPixels, Screen.width - MinimumSideMarginPixels * 2f);
        return Mathf.Min(FixedPlayAreaWidthPixels, maxWidthWithFixedMargins);
    }

    public static float GetReferenceSideUiWidthPixels()
    {
        // At the reference resolution, (1280 - 590) / 2 = 345 px per side, whatever the real
        // screen size.
        return Mathf.Max(0f, (ReferenceScreenWidthPixels - FixedPlayAreaWidthPixels) * 0.5f);
    }

    public static float GetLeftViewportX()
    {
        if (Screen.width <= 0)
        {
            return 0.25f;
        }

        // At 1280 px this gives 345 / 1280 ≈ 0.2695, and the right edge gives 935 / 1280 ≈ 0.7305.
        return (Screen.width - GetPlayAreaWidthPixels()) * 0.5f / Screen.width;
    }

    public static float GetRightViewportX()
    {
        if (Screen.width <= 0)
        {
            return 0.75f;
        }

        return (Screen.width + GetPlayAreaWidthPixels()) * 0.5f / Screen.width;
    }

    public static float GetInnerLeftViewportX()
    {
        return GetViewportXFromPlayAreaPixels(GetInnerMarginPixels());
    }

    public static float GetInnerRightViewportX()
    {
        return GetViewportXFromPlayAreaPixels(GetPlayAreaWidthPixels() - GetInnerMarginPixels());
    }

    /// <summary>
    /// The rate is clamped to 0..1. At 1280 px a rate of 0 gives (345 + 50) / 1280 ≈ 0.3086 and a
    /// rate of 1 gives (345 + 540) / 1280 ≈ 0.6914.
    /// </summary>
    public static float GetViewportXFromPlayAreaRate(float rate)
    {
        float clampedRate = Mathf.Clamp01(rate);
        return Mathf.Lerp(GetInnerLeftViewportX(), GetInnerRightViewportX(), clampedRate);
    }

    public static Bounds GetWorldBounds(Camera cameraToUse)
    {
        if (cameraToUse == null)
        {
            // With a null camera, every GetWorld* helper returns 0.
            return new Bounds(Vector3.zero, Vector3.zero);
        }

        // The camera's distance along Z is used as the depth. This gives the rectangle at z = 0
        // when the camera sits on the Z axis looking along it.
        float depth = Mathf.Abs(cameraToUse.transform.position.z);
        Vector3 min = cameraToUse.ViewportToWorldPoint(new Vector3(GetLeftViewportX(), 0f, depth));
        Vector3 max = cameraToUse.ViewportToWorldPoint(new Vector3(GetRightViewportX(), 1f, depth));

        Vector3 center = (min + max) * 0.5f;
        // The Z size is zero, so the bounds are a flat rectangle.
        Vector3 size = new Vector3(Mathf.Abs(max.x - min.x), Mathf.Abs(max.y - min.y), 0f);
        return new Bounds(center, size);
    }

    public static float GetWorldLeftX(Camera cameraToUse)
    {
        return GetWorldBounds(cameraToUse).min.x;
    }

    public static float GetWorldRightX(Camera cameraToUse)
    {
        return GetWorldBounds(cameraToUse).max.x;
    }

    public static float GetWorldTopY(Camera cameraToUse)
    {
        return GetWorldBounds(cameraToUse).max.y;
    }

    public static float GetWorldBottomY(Camera cameraToUse)
    {
        return GetWorldBounds(cameraToUse).min.y;
    }

    public static float GetWorldCenterX(Camera cameraToUse)
    {
        return GetWorldBounds(cameraToUse).center.x;
    }

    private static float GetViewportXFromPlayAreaPixels(float playAreaPixels)
    {
        if (Screen.width <= 0)
        {
            return 0.5f;
        }

        return ((Screen.width - GetPlayAreaWidthPixels()) * 0.5f + playAreaPixels) / Screen.width;
    }

    private static float GetInnerMarginPixels()
    {
        // The inset is the smaller of 50 px and 18% of the width. At 590 px it is 50, and at 260
        // px it is 46.8.
        return Mathf.Min(InnerMarginPixels, GetPlayAreaWidthPixels() * 0.18f);
    }
}
