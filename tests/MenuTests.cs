/*
 * Drives the game through the host with timed waits and key presses, then reads back the screen
 * text, where the selected menu item carries a "> " cursor. Covers the splash fade, title input,
 * ship select, the pause menu, options that survive a restart, and quitting.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// Jobs 1, 2, 7, 8 and 9: splash and title, ship select, pause, options and quit, played through
/// the host with keys.
/// </summary>
public class MenuTests
{
    /// <summary>
    /// Long enough for the splash and the title's fade-in. The first test shows a key is still
    /// ignored at 3.3 s and taken by 4.3 s.
    /// </summary>
    private const string Title = "wait 4.5";

    [Fact]
    public void SplashFadesTheLogoThenTheTitleFadesInBeforeTakingInput()
    {
        using HostDriver game = new HostDriver();
        game.Run("wait 0.3");
        // Alpha is read at 0.3 s, while the logo is still fading in, and is only checked after a
        // further second, when it must have reached 1.
        float fadingIn = Object.FindFirstObjectByType<CanvasGroup>().alpha;
        game.Run("wait 1");
        Assert.InRange(fadingIn, 0.1f, 0.9f);
        Assert.Equal(1f, Object.FindFirstObjectByType<CanvasGroup>().alpha);
        Assert.Equal("== screen ==\n", game.Screen());

        // At 3.3 s the title lines are showing, yet the down press leaves the cursor on START. One
        // second later the same key moves it to OPTIONS.
        game.Run("wait 2", "press down");
        string title = game.Screen();
        foreach (string line in new[] { "HYAKKI DEMO", "> START", "  OPTIONS", "  QUIT GAME", "Ver 1.0.0", "© 2026 Sample Studio" })
        {
            Assert.Contains(line, title);
        }

        game.Run("wait 1", "press down");
        Assert.Contains("> OPTIONS", game.Screen());
    }

    [Fact]
    public void StartOpensShipSelectAndEscapeOrBackReturnsToTheTitle()
    {
        using HostDriver game = new HostDriver();
        game.Run(Title, "press enter");
        string select = game.Screen();
        foreach (string line in new[] { "SHIP SELECT", "> STANDARD", "  PIERCE", "  SPREAD", "  BACK", "Balanced", "Stable rapid fire.", "NORMAL ATTACK" })
        {
            Assert.Contains(line, select);
        }

        game.Run("press down");
        Assert.Contains("> PIERCE", game.Screen());
        Assert.Contains("High-power piercing shot.", game.Screen());

        game.Run("press escape");
        Assert.Contains("> START", game.Screen());

        game.Run("press enter", "press up");
        Assert.Contains("> BACK", game.Screen());
        Assert.Contains("Return to Main Menu.", game.Screen());
        game.Run("press enter");
        Assert.Contains("HYAKKI DEMO", game.Screen());
    }

    [Fact]
    public void EscapePausesTimeAndThePauseMenuSettingsAndReturnToTitleWork()
    {
        using HostDriver game = new HostDriver();
        game.Run(Title, "press enter", "press enter", "wait 2", "press escape");
        Assert.Contains("> RESUME", game.Screen());
        Assert.Contains("  MAIN MENU", game.Screen());
        float[] before = EnemyHeights();
        game.Run("wait 2");
        Assert.Equal(before, EnemyHeights());

        game.Run("press down", "press enter", "press right");
        Assert.Contains("> BGM Volume 040", game.Screen());
        game.Run("press escape", "press down", "press enter");
        Assert.Contains("Return to Title?", game.Screen());
        // The second choice of the confirm prompt declines it and goes back to the pause menu,
        // with the cursor still on MAIN MENU.
        game.Run("press down", "press enter");
        Assert.Contains("> MAIN MENU", game.Screen());

        game.Run("press up", "press up", "press enter", "wait 1");
        Assert.DoesNotContain("PAUSE", game.Screen());
        Assert.NotEqual(before, EnemyHeights());

        // Up from RESUME wraps to MAIN MENU. The first enter opens the prompt and the second
        // accepts it.
        game.Run("press escape", "press up", "press enter", "press enter", "wait 1.5");
        Assert.Contains("> START", game.Screen());
    }

    [Fact]
    public void OptionsChangeVolumesAndScreenModeAndKeepThemForTheNextStart()
    {
        using HostDriver game = new HostDriver();
        game.Run(Title, "press down", "press enter");
        Assert.Contains("> BGM VOLUME  035", game.Screen());
        Assert.Contains("SCREEN MODE WINDOW", game.Screen());

        // Volumes move in steps of 5: BGM goes from 35 to 40, and two left presses bring SE to 75,
        // so SE starts at 85. Enter on the last row switches WINDOW to FULLSCREEN.
        game.Run("press right", "press down", "press left", "press left", "press down", "press enter");
        string changed = game.Screen();
        Assert.Contains("BGM VOLUME  040", changed);
        Assert.Contains("SE VOLUME   075", changed);
        Assert.Contains("> SCREEN MODE FULLSCREEN", changed);
        game.Run("press backspace");
        Assert.Contains("> OPTIONS", game.Screen());

        game.Restart();
        game.Run(Title, "press down", "press enter");
        Assert.Contains("BGM VOLUME  040", game.Screen());
        Assert.Contains("SE VOLUME   075", game.Screen());
        Assert.Contains("SCREEN MODE FULLSCREEN", game.Screen());
        Assert.True(Screen.fullScreen);
    }

    [Fact]
    public void QuitGameEndsTheProgram()
    {
        using HostDriver game = new HostDriver();
        Assert.Contains("== the game has quit ==", game.Run(Title, "press down", "press down", "press enter"));
        Assert.True(game.Session.HasEnded);
    }

    private static float[] EnemyHeights()
    {
        // The caller compares two of these arrays element by element, so both calls must list the
        // enemies in the same order.
        return Object.FindObjectsByType<Enemy>(FindObjectsSortMode.None).Select(enemy => enemy.transform.position.y).ToArray();
    }
}
