/*
 * Resolves and caches the TextMeshPro fonts used by the UI, and sets canvas scaling against a
 * 1280x720 design size. Both apply methods draw on GetJapaneseFallbackFont, either directly or
 * through GetUIFont. That method tries, in order, an asset set through SetJapaneseFontAsset, two
 * Resources paths, and a font built at runtime from installed OS fonts, and it caches the first
 * font it finds. GetUIFont loads the primary Resources font and adds the Japanese font to its
 * fallback table, so Japanese text still renders through it. Every candidate font goes through
 * EnsureJapaneseGlyphs, which fills dynamic atlases with a fixed character set and logs whatever
 * is still missing.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;

public static class HyakkiUIUtility
{
    /// <summary>
    /// Matches PlayAreaUtility's reference screen size, so UI and play-area layout share one design
    /// resolution.
    /// </summary>
    private static readonly Vector2 ReferenceResolution = new Vector2(1280f, 720f);
    private const string PrimaryFontResourcePath = "Fonts/PressStart2P-Regular SDF";
    private const string MisakiJapaneseFontResourcePath = "Fonts/misaki_gothic";
    private const string LegacyJapaneseFontResourcePath = "Fonts/HyakkiJapanese SDF";
    /// <summary>
    /// These characters are pushed into dynamic atlases, and each candidate font's coverage is
    /// checked against them; editing this text changes what gets reported as missing.
    /// </summary>
    private const string RequiredJapaneseCharacters = "BRAVILIA百鬼撃激山田太郎佐藤ハナコ鈴木ゆうこ無料効果音で遊ぼう！効果音ラボ";
    /// <summary>
    /// These names are passed together to Font.CreateDynamicFontFromOSFont, which uses whichever of
    /// these families is installed.
    /// </summary>
    private static readonly string[] JapaneseOsFontNames = new string[]
    {
        "Yu Gothic",
        "Meiryo",
        "MS Gothic",
        "Yu Mincho"
    };
    /// <summary>
    /// Holds GetUIFont's result. Null means not yet resolved, so a lookup that found nothing is
    /// tried again on the next call.
    /// </summary>
    private static TMP_FontAsset cachedUiFont;
    /// <summary>
    /// Also stays null when every source fails, which makes the whole search, including the OS font
    /// build, run again on each later call.
    /// </summary>
    private static TMP_FontAsset cachedJapaneseFallbackFont;
    /// <summary>
    /// Set only by SetJapaneseFontAsset, and it takes priority over every Resources and OS source.
    /// </summary>
    private static TMP_FontAsset inspectorJapaneseFallbackFont;
    /// <summary>
    /// Each of these flags limits one log message to its first occurrence for the life of these
    /// static fields.
    /// </summary>
    private static bool hasWarnedMissingJapaneseFont;
    private static bool hasWarnedPrimaryMissingJapaneseGlyphs;
    private static bool hasLoggedJapaneseFontReady;

    public static void ConfigureCanvasScaler(CanvasScaler canvasScaler)
    {
        if (canvasScaler == null)
        {
            return;
        }

        canvasScaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        canvasScaler.referenceResolution = ReferenceResolution;
        // A value of 0.5 blends the width and height scale factors in log space. On a 2560x720
        // screen the width alone gives 2 and the height alone gives 1, and the blend gives about
        // 1.41.
        canvasScaler.matchWidthOrHeight = 0.5f;
    }

    /// <summary>
    /// A null argument is ignored and the caches are left as they are.
    /// </summary>
    public static void SetJapaneseFontAsset(TMP_FontAsset fontAsset)
    {
        if (fontAsset == null)
        {
            return;
        }

        inspectorJapaneseFallbackFont = fontAsset;
        // Clearing both caches makes the next apply call rebuild them and add this asset to the
        // primary font's fallback table. TextMeshPro objects that already received a font keep it.
        cachedUiFont = null;
        cachedJapaneseFallbackFont = null;
        Debug.Log("HyakkiUIUtility: Japanese TMP font set from Inspector: " + fontAsset.name);
    }

    /// <summary>
    /// If no font resolves, the text keeps whatever font it already has.
    /// </summary>
    public static void ApplyFont(TextMeshProUGUI text)
    {
        if (text == null)
        {
            return;
        }

        TMP_FontAsset font = GetUIFont();
        if (font != null)
        {
            text.font = font;
        }
    }

    /// <summary>
    /// Skips the primary font on purpose. GetUIFont is only a second try, and it returns non-null
    /// here only when the primary Resources font loads.
    /// </summary>
    public static void ApplyJapaneseFont(TextMeshProUGUI text)
    {
        if (text == null)
        {
            return;
        }

        TMP_FontAsset font = GetJapaneseFallbackFont();
        if (font == null)
        {
            font = GetUIFont();
        }

        if (font != null)
        {
            text.font = font;
        }
    }

    private static TMP_FontAsset GetUIFont()
    {
        if (cachedUiFont != null)
        {
            return cachedUiFont;
        }

        TMP_FontAsset primaryFont = Resources.Load<TMP_FontAsset>(PrimaryFontResourcePath);
        // Resolved before the branch because it is needed either way: as the primary font's
        // fallback, or as the UI font itself when the primary font is absent.
        TMP_FontAsset japaneseFont = GetJapaneseFallbackFont();

        if (primaryFont != null)
        {
            // Adding the fallback before the glyph check matters, because that check also searches
            // fallbacks. The primary font counts as covered when its Japanese fallback supplies
            // the glyphs.
            AddFallbackFont(primaryFont, japaneseFont);
            // Passing false means a gap in the primary font is warned about only once, because the
            // fallback is expected to cover Japanese text.
            EnsureJapaneseGlyphs(primaryFont, "primary TMP font", false);
            cachedUiFont = primaryFont;
            Debug.Log("HyakkiUIUtility: Loaded primary TMP font '" + primaryFont.name + "' from Resources/" + PrimaryFontResourcePath + ".");
        }
        else
        {
            // Without the primary font, the Japanese font, which may be null, becomes the UI font.
            cachedUiFont = japaneseFont;
        }

        return cachedUiFont;
    }

    /// <summary>
    /// Tries each source in priority order and stops at the first non-null font. A missing glyph
    /// only logs a warning and never rejects a source.
    /// </summary>
    private static TMP_FontAsset GetJapaneseFallbackFont()
    {
        if (cachedJapaneseFallbackFont != null)
        {
            return cachedJapaneseFallbackFont;
        }

        if (inspectorJapaneseFallbackFont != null)
        {
            cachedJapaneseFallbackFont = inspectorJapaneseFallbackFont;
            EnsureJapaneseGlyphs(cachedJapaneseFallbackFont, "Inspector Japanese TMP font", true);
            return cachedJapaneseFallbackFont;
        }

        // Each Resources.Load result is written straight to the cache, so a null result simply
        // lets the next source overwrite it.
        cachedJapaneseFallbackFont = Resources.Load<TMP_FontAsset>(MisakiJapaneseFontResourcePath);
        if (cachedJapaneseFallbackFont != null)
        {
            EnsureJapaneseGlyphs(cachedJapaneseFallbackFont, "misaki_gothic Japanese TMP font", true);
            Debug.Log("HyakkiUIUtility: Loaded Japanese TMP font '" + cachedJapaneseFallbackFont.name + "' from Resources/" + MisakiJapaneseFontResourcePath + ".");
            return cachedJapaneseFallbackFont;
        }

        cachedJapaneseFallbackFont = Resources.Load<TMP_FontAsset>(LegacyJapaneseFontResourcePath);
        if (cachedJapaneseFallbackFont != null)
        {
            EnsureJapaneseGlyphs(cachedJapaneseFallbackFont, "Resources Japanese TMP font", true);
            Debug.Log("HyakkiUIUtility: Loaded Japanese TMP font '" + cachedJapaneseFallbackFont.name + "' from Resources/" + LegacyJapaneseFontResourcePath + ".");
            return cachedJapaneseFallbackFont;
        }

        cachedJapaneseFallbackFont = CreateRuntimeJapaneseFont();
        if (cachedJapaneseFallbackFont != null)
        {
            EnsureJapaneseGlyphs(cachedJapaneseFallbackFont, "runtime Japanese TMP font", true);
            return cachedJapaneseFallbackFont;
        }

        // Only the first failure warns. The null return leaves the cache empty, so later calls
        // search again without logging.
        if (!hasWarnedMissingJapaneseFont)
        {
            hasWarnedMissingJapaneseFont = true;
            Debug.LogWarning("HyakkiUIUtility: Japanese TMP font is missing. Searched paths: Resources/" + MisakiJapaneseFontResourcePath + ", Resources/" + LegacyJapaneseFontResourcePath + ". Create a Japanese TMP Font Asset and assign it to GameManager > Japanese Font Asset, or place it at Assets/Resources/Fonts/misaki_gothic.asset.");
        }

        return null;
    }

    private static TMP_FontAsset CreateRuntimeJapaneseFont()
    {
        // 32 is the point size requested for the OS font.
        Font osFont = Font.CreateDynamicFontFromOSFont(JapaneseOsFontNames, 32);
        if (osFont == null)
        {
            return null;
        }

        TMP_FontAsset fontAsset = TMP_FontAsset.CreateFontAsset(osFont);
        if (fontAsset == null)
        {
            return null;
        }

        fontAsset.name = "Runtime Japanese TMP Font";
        // Dynamic mode is what allows TryAddCharacters, and later text rendering, to generate
        // glyphs on demand. Without it, EnsureJapaneseGlyphs can only report what is missing.
        fontAsset.atlasPopulationMode = AtlasPopulationMode.Dynamic;
        Debug.Log("HyakkiUIUtility: Created runtime Japanese TMP font from OS font '" + osFont.name + "'.");
        return fontAsset;
    }

    /// <summary>
    /// When shouldWarnMissing is true (the Japanese candidates), gaps warn every time this runs and
    /// a single "ready" message is logged once overall. When it is false (the primary font), gaps
    /// warn once and no ready message is logged.
    /// </summary>
    private static void EnsureJapaneseGlyphs(TMP_FontAsset fontAsset, string label, bool shouldWarnMissing)
    {
        if (fontAsset == null)
        {
            return;
        }

        // Atlas population runs first, so the coverage check below sees the glyphs that were just
        // generated.
        TryAddCharacters(fontAsset, RequiredJapaneseCharacters);

        // Passing true here makes HasCharacter also search fallback tables.
        List<char> missingCharacters = GetMissingCharacters(fontAsset, RequiredJapaneseCharacters, true);
        if (missingCharacters.Count == 0)
        {
            if (!hasLoggedJapaneseFontReady && shouldWarnMissing)
            {
                hasLoggedJapaneseFontReady = true;
                Debug.Log("HyakkiUIUtility: " + label + " supports required Japanese credit characters: " + fontAsset.name);
            }

            return;
        }

        string missingText = new string(missingCharacters.ToArray());
        if (shouldWarnMissing)
        {
            Debug.LogWarning("HyakkiUIUtility: " + label + " is missing Japanese glyphs: " + missingText + ". Font: " + fontAsset.name);
        }
        else if (!hasWarnedPrimaryMissingJapaneseGlyphs)
        {
            hasWarnedPrimaryMissingJapaneseGlyphs = true;
            Debug.LogWarning("HyakkiUIUtility: Primary font '" + fontAsset.name + "' does not include Japanese glyphs: " + missingText + ". Japanese text will use the Japanese fallback font.");
        }
    }

    private static void TryAddCharacters(TMP_FontAsset fontAsset, string characters)
    {
        if (fontAsset == null || string.IsNullOrEmpty(characters))
        {
            return;
        }

        // Static atlases cannot generate glyphs, so they are left unchanged.
        if (fontAsset.atlasPopulationMode != AtlasPopulationMode.Dynamic)
        {
            return;
        }

        string remainingCharacters;
        // Characters that cannot be added are dropped here, and the later coverage check reports
        // them instead.
        fontAsset.TryAddCharacters(characters, out remainingCharacters, false);
    }

    /// <summary>
    /// Returns each uncovered non-whitespace character once, in the order first seen. For example,
    /// "aab" checked against a font without 'a' gives ['a']. Null or empty input gives an empty
    /// list.
    /// </summary>
    private static List<char> GetMissingCharacters(TMP_FontAsset fontAsset, string characters, bool searchFallbacks)
    {
        List<char> missingCharacters = new List<char>();
        if (fontAsset == null || string.IsNullOrEmpty(characters))
        {
            return missingCharacters;
        }

        for (int i = 0; i < characters.Length; i++)
        {
            char character = characters[i];
            if (char.IsWhiteSpace(character))
            {
                continue;
            }

            // The final false makes HasCharacter a pure lookup that adds no glyphs.
            if (!fontAsset.HasCharacter(character, searchFallbacks, false) && !missingCharacters.Contains(character))
            {
                missingCharacters.Add(character);
            }
        }

        return missingCharacters;
    }

    /// <summary>
    /// Modifies the primary asset's own fallback table. Repeated calls add no duplicates, and a
    /// font is never added as its own fallback.
    /// </summary>
    private static void AddFallbackFont(TMP_FontAsset primaryFont, TMP_FontAsset fallbackFont)
    {
        if (primaryFont == null || fallbackFont == null || primaryFont == fallbackFont)
        {
            return;
        }

        if (primaryFont.fallbackFontAssetTable == null)
        {
            primaryFont.fallbackFontAssetTable = new List<TMP_FontAsset>();
        }

        if (!primaryFont.fallbackFontAssetTable.Contains(fallbackFont))
        {
            primaryFont.fallbackFontAssetTable.Add(fallbackFont);
        }
    }
}
