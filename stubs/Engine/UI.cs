// Stand-in for the game engine's UI (not the engine itself): canvases, images and text keep what
// the game sets; nothing is drawn. Adding any of them gives the object a RectTransform.
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine
{
    public enum RenderMode
    {
        ScreenSpaceOverlay,
        ScreenSpaceCamera,
        WorldSpace
    }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode;
        public int sortingOrder;
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class Graphic : MonoBehaviour
    {
        public virtual Color color { get; set; } = Color.white;
        public bool raycastTarget = true;

        public RectTransform rectTransform => (RectTransform)transform;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        public bool preserveAspect;
    }

    public sealed class Shadow : MonoBehaviour
    {
        public Color effectColor = new Color(0f, 0f, 0f, 0.5f);
        public Vector2 effectDistance = new Vector2(1f, -1f);
    }

    /// <summary>
    /// Only stores its settings here, whereas Unity's CanvasScaler sets the canvas's scale factor
    /// from them.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public sealed class CanvasScaler : MonoBehaviour
    {
        public enum ScaleMode
        {
            ConstantPixelSize,
            ScaleWithScreenSize,
            ConstantPhysicalSize
        }

        public ScaleMode uiScaleMode;
        public Vector2 referenceResolution = new Vector2(800f, 600f);
        public float matchWidthOrHeight;
    }

    /// <summary>
    /// Empty here, so pointer events are never raycast onto graphics as Unity's GraphicRaycaster
    /// does.
    /// </summary>
    [RequireComponent(typeof(Canvas))]
    public sealed class GraphicRaycaster : MonoBehaviour
    {
    }
}

namespace TMPro
{
    using UnityEngine;

    public enum TextAlignmentOptions
    {
        TopLeft,
        TopRight,
        Left,
        Center,
        BottomLeft
    }

    public enum TextWrappingModes
    {
        NoWrap,
        Normal
    }

    public enum TextOverflowModes
    {
        Overflow,
        Ellipsis
    }

    public enum AtlasPopulationMode
    {
        Static,
        Dynamic
    }

    public sealed class TMP_FontAsset : Object
    {
        public AtlasPopulationMode atlasPopulationMode;
        public List<TMP_FontAsset> fallbackFontAssetTable;

        /// <summary>
        /// Only fonts made from OS fonts, and the stand-in offers none.
        /// </summary>
        public static TMP_FontAsset CreateFontAsset(Font font) => font == null ? null : new TMP_FontAsset { name = font.name };

        /// <summary>
        /// No glyphs can be rasterised without a font file, so every character stays missing.
        /// </summary>
        public bool TryAddCharacters(string characters, out string missingCharacters, bool includeFontFeatures)
        {
            missingCharacters = characters;
            return false;
        }

        /// <summary>
        /// Always false here, whereas TextMeshPro answers true for characters the asset holds.
        /// </summary>
        public bool HasCharacter(char character, bool searchFallbacks, bool tryAddCharacter) => false;
    }

    public class TextMeshProUGUI : Graphic
    {
        public string text = "";
        public TMP_FontAsset font;
        public float fontSize = 36f;
        public TextAlignmentOptions alignment = TextAlignmentOptions.TopLeft;
        public bool richText = true;
        public TextWrappingModes textWrappingMode = TextWrappingModes.Normal;
        public TextOverflowModes overflowMode = TextOverflowModes.Overflow;
        public float lineSpacing;
    }
}
