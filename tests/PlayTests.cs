/*
 * Plays runs through the host and judges the game only by its screen text and the objects left in
 * the scene. Covers score and combo, ship and wall damage, split enemies, the stall timer, both
 * boosts, bosses and the stage result. Most tests skip the menus with StartRun and then act on the
 * game directly, by killing enemies, adding boost or hurting a boss, so each check waits only on
 * the rule it tests.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// Jobs 3 to 6 and 10: play, boost, boss and demo end, game over and the full stages, with every
/// hit coming from the stand-in's trigger contacts.
/// </summary>
public class PlayTests
{
    private const string Title = "wait 4.5";

    [Fact]
    public void TheShipsFireKillsEnemiesForScoreComboAndBoost()
    {
        using HostDriver game = new HostDriver();
        // Wave 1 opens with five Basic enemies. After six seconds the ship's fire has killed one,
        // which scores 110 (100 x 1.1 at combo 1) and adds 5 boost.
        game.Run(Title, "press enter", "press enter", "wait 0.5");
        Assert.Contains("WAVE 1 / 5", game.Screen());
        Assert.Equal(5, Enemies().Count(enemy => enemy.Type == EnemyType.Basic));

        game.Run("wait 6");
        string playing = game.Screen();
        Assert.Contains("SCORE\n110\nCOMBO\nx1\n", playing);
        Assert.Contains("BOOST 5 / 100", playing);
        Assert.Equal(4, Enemies().Length);
    }

    [Fact]
    public void KillsScoreAtTheComboRateAndAHitOnTheShipBreaksTheCombo()
    {
        using HostDriver game = new HostDriver();
        game.StartRun(StageId.TestStage);
        foreach (Enemy enemy in Enemies())
        {
            enemy.Die();
        }

        // Each kill raises the combo before its rate is taken: 100 x 1.1, x 1.2 ... x 1.5.
        Assert.Contains("SCORE\n650\nCOMBO\nx5\n", game.Screen());

        game.Run("wait 0.5");
        Enemy rammer = Enemy.Create(Camera.main, 0.5f, 0.5f, EnemyType.Tank);
        // A Tank moved onto the ship rams it. HP shows 2, the combo falls to 0, and the rammer is
        // destroyed, which Unity's overloaded == reports as equal to null.
        rammer.transform.position = Object.FindFirstObjectByType<PlayerController>().transform.position;
        game.Run("wait 0.1");
        Assert.Contains("HP: 2", game.Screen());
        Assert.Contains("COMBO\nx0", game.Screen());
        Assert.Contains("COMBO BREAK", game.Screen());
        Assert.True(rammer == null);
    }

    [Fact]
    public void ASplitEnemySplitsIntoTwoChildrenOnTheNormalLanesBelowIt()
    {
        using HostDriver game = new HostDriver();
        game.StartRun(StageId.TestStage);
        Enemy split = Enemy.Create(Camera.main, LaneUtility.GetSpecialLaneX(7), 0.5f, EnemyType.Split);
        Vector3 at = split.transform.position;
        split.Die();

        Enemy[] children = Enemies().Where(enemy => enemy.Type == EnemyType.SplitChild).ToArray();
        Assert.Equal(2, children.Length);
        float[] childLanes = children.Select(child => Camera.main.WorldToViewportPoint(child.transform.position).x).OrderBy(x => x).ToArray();
        Assert.Equal(LaneUtility.GetNormalLaneXByNumber(2), childLanes[0], 3);
        Assert.Equal(LaneUtility.GetNormalLaneXByNumber(3), childLanes[1], 3);
        Assert.All(children, child => Assert.Equal(at.y, child.transform.position.y, 3));
    }

    [Fact]
    public void EnemiesPastTheWallLowerDefenceAndAStalledWaveIsReplacedAfter15Seconds()
    {
        using HostDriver game = new HostDriver();
        game.StartRun(StageId.TestStage);
        // With the ship's controller off, nothing stops wave 1. Four wall hits take DEF from 100
        // to 80, so each costs 5.
        Object.FindFirstObjectByType<PlayerController>().enabled = false;

        // Four of wave 1's five reach the wall; the one in the ship's lane hits the ship.
        Assert.True(game.WaitFor("WAVE CLEAR", 14f));
        Assert.Contains("HP: 2\nDEF 80 / 100", game.Screen());
        Assert.True(game.WaitFor("WAVE 2 / 5", 2f));

        foreach (Enemy enemy in Enemies())
        {
            // With every enemy disabled, wave 2 is left to stall. It must still be showing 14 s
            // later and must have become wave 3 after another 1.1 s.
            enemy.enabled = false;
        }

        game.Run("wait 14");
        Assert.Contains("WAVE 2 / 5", game.Screen());
        game.Run("wait 1.1");
        Assert.Contains("WAVE 3 / 5", game.Screen());
    }

    [Fact]
    public void StandardBoostDeploysFiringPodsForFiveSecondsThenEmptiesTheGauge()
    {
        using HostDriver game = new HostDriver();
        game.StartRun(StageId.TestStage);
        // 95 is short of the full 100, so the first space press must not start the boost.
        GameManager.Instance.AddBoost(95);
        game.Run("press space");
        Assert.DoesNotContain("BOOST ACTIVE", game.Screen());

        GameManager.Instance.AddBoost(5);
        Assert.Contains("BOOST READY 100 / 100", game.Screen());
        game.Run("press space", "wait 1");
        Assert.Contains("BOOST ACTIVE 100 / 100", game.Screen());
        Transform ship = Object.FindFirstObjectByType<PlayerController>().transform;
        // While the boost is active the pods sit at local x -0.6 rather than the resting -0.3, and
        // a bullet appears 0.6 to the ship's right, fired from the other pod.
        Assert.Equal(-0.6f, ship.Find("LeftOption").localPosition.x, 3);
        Assert.Contains(Object.FindObjectsByType<Bullet>(FindObjectsSortMode.None), bullet => Mathf.Abs(bullet.transform.position.x - (ship.position.x + 0.6f)) < 0.01f);

        // Boost gained mid-boost does not lengthen it: five seconds after activation the gauge is
        // empty, and half a second later the pods are back at rest.
        GameManager.Instance.AddBoost(10);
        game.Run("wait 4");
        Assert.Contains("BOOST 0 / 100", game.Screen());
        game.Run("wait 0.5");
        Assert.Equal(-0.3f, ship.Find("LeftOption").localPosition.x, 3);
    }

    [Fact]
    public void PierceBoostFiresALaserThatTicksDamageInsteadOfBullets()
    {
        using HostDriver game = new HostDriver();
        game.StartRun(StageId.TestStage, ShipType.PIERCE);
        HostDriver.KillAllEnemies();
        GameManager.Instance.AddBoost(100);
        game.Run("press space", "wait 0.5");
        Assert.NotNull(Object.FindFirstObjectByType<PierceBoostLaser>());

        // At 1 s after activation no bullets exist. The tank survives 0.5 s in the laser and is
        // gone 1.2 s later, so the laser alone does the damage.
        Enemy tank = Enemy.CreateStationaryTank(Camera.main, 0.5f, 0.5f);
        game.Run("wait 0.5");
        Assert.Empty(Object.FindObjectsByType<Bullet>(FindObjectsSortMode.None));
        Assert.True(tank != null);
        game.Run("wait 1.2");
        Assert.True(tank == null);

        game.Run("wait 4");
        Assert.Null(Object.FindFirstObjectByType<PierceBoostLaser>());
    }

    [Fact]
    public void ThePierceLaserTicksABossOncePerIntervalHoweverManyCollidersItHas()
    {
        using HostDriver game = new HostDriver();
        game.StartRun(StageId.TestStage, ShipType.PIERCE, 6);
        Assert.True(game.WaitFor("BOSS HP", 1.5f));
        // A second trigger collider gives the laser two contacts with one boss. If ticks were
        // counted per collider, one second would cost about 25 HP (2 x 12.5), above the 15
        // allowed.
        GameObject part = new GameObject("BossPart");
        part.transform.SetParent(Object.FindFirstObjectByType<Boss>().transform, false);
        part.AddComponent<BoxCollider2D>().isTrigger = true;
        GameManager.Instance.AddBoost(100);
        game.Run("press space", "wait 1");
        int bossHp = BossHp(game, 200);

        // 2.5 damage each 0.2 s: five ticks in a second, one more at most for the tick at its edge.
        game.Run("wait 1");
        Assert.InRange(bossHp - BossHp(game, 200), 10, 15);
    }

    [Fact]
    public void ClearingTheDemoStageBringsTheStage1BossThenMissionCompleteAndTheTitle()
    {
        using HostDriver game = new HostDriver();
        game.Run(Title, "press enter", "press enter");
        game.ClearWavesUntil("WARNING");

        Assert.Contains("WAVE 5 / 5", game.Screen());
        Assert.True(game.WaitFor("BOSS HP", 1.5f));
        int bossHp = BossHp(game, 200);
        // The Stage 1 boss brings Basic minions. Eight seconds of the ship's fire must then lower
        // its 200 HP.
        Assert.Contains(Enemies(), enemy => enemy.name == "BossMinion_Basic");

        game.Run("wait 8");
        Assert.True(BossHp(game, 200) < bossHp);

        // 500 damage exceeds the 200 HP bar. MISSION COMPLETE must take more than 2 s to appear
        // but arrive within 3 s, and by then every enemy has been removed.
        Object.FindFirstObjectByType<Boss>().TakeDamage(500f);
        game.Run("wait 2");
        Assert.DoesNotContain("MISSION COMPLETE", game.Screen());
        Assert.True(game.WaitFor("MISSION COMPLETE", 1f));
        Assert.Empty(Enemies());

        game.Run("press enter", "wait 1.5");
        Assert.Contains("HYAKKI DEMO", game.Screen());
    }

    [Fact]
    public void LosingAllDefenceEndsInGameOverThenTheResultAndEnterGoesToTheTitle()
    {
        using HostDriver game = new HostDriver();
        game.Run(Title, "press enter", "press enter");
        // With no input the ship stays put, so enemies keep reaching the wall until DEF is 0. The
        // result screen follows the GAME OVER banner after a delay of at most 1.1 s.
        Assert.True(game.WaitFor("GAME OVER", 70f));
        Assert.Contains("DEF 0 / 100", game.Screen());
        Assert.DoesNotContain("RESULT", game.Screen());

        game.Run("wait 1.1");
        string result = game.Screen();
        Assert.Contains("RESULT\nGAME OVER\nSHIP\nSTANDARD\nFinal Score\n", result);

        game.Run("press enter", "wait 1.5");
        Assert.Contains("> START", game.Screen());
    }

    [Fact]
    public void AFullStageEndsInItsResultWithBonusesAndCarriesTheScoreIntoTheNextStage()
    {
        using HostDriver game = new HostDriver();
        game.StartRun(StageId.Stage1);
        Assert.Contains("STAGE 1", game.Screen());
        game.ClearWavesUntil("BOSS HP");

        HostDriver.KillAllEnemies();
        game.Run("wait 0.5");
        GameManager manager = GameManager.Instance;
        Object.FindFirstObjectByType<Boss>().TakeDamage(500f);
        Assert.True(game.WaitFor("STAGE 1 CLEAR", 3f));

        // The boss bonus is scaled by the result's combo rate and rounded, so a rate of 1.3 gives
        // 5000 x 1.3 = 6500. The stage total adds the base score, that boss score and the 10000
        // defence and 3000 HP bonuses. Each {x,7} right-aligns its figure in seven characters.
        float rate = manager.resultComboMultiplier;
        int bossScore = Mathf.RoundToInt(5000 * rate);
        string result = game.Screen();
        Assert.Contains($"BOSS BONUS      {5000,7}", result);
        Assert.Contains($"BOSS SCORE      {bossScore,7}", result);
        Assert.Contains($"DEFENSE BONUS   {10000,7}", result);
        Assert.Contains($"HP BONUS        {3000,7}", result);
        Assert.Contains($"STAGE TOTAL   {manager.resultBaseScore + bossScore + 13000,7}", result);
        Assert.Contains("ENTER : NEXT", result);
        // Stage 2 must open with this final score carried over, not reset to zero.
        int expected = manager.resultFinalScore;

        game.Run("press enter", "wait 0.2");
        Assert.Contains("STAGE 2", game.Screen());
        Assert.Contains($"SCORE\n{expected}\n", game.Screen());
        Assert.Equal(StageId.Stage2, GameManager.Instance.CurrentStage);
    }

    [Fact]
    public void TheStage2BossDeploysStationaryTanksSnipesTheShipAndFiresThreeWayShots()
    {
        using HostDriver game = new HostDriver();
        game.StartRun(StageId.Stage2, ShipType.STANDARD, 6);
        Assert.True(game.WaitFor("BOSS HP", 1.5f));
        BossHp(game, 240);
        // Three tanks named Stage2DefenseTank are deployed, and their height is kept to check
        // later that they never move.
        Enemy[] tanks = Enemies().Where(enemy => enemy.name == "Stage2DefenseTank").ToArray();
        Assert.Equal(3, tanks.Length);
        float height = tanks[0].transform.position.y;

        game.Run("wait 3");
        Assert.Contains("HP: 2", game.Screen());
        // With the middle x exactly halfway between the outer two, and the outer two more than 1
        // unit apart, the three shots form a symmetric spread.
        float[] shots = Object.FindObjectsByType<BossProjectile>(FindObjectsSortMode.None).Select(shot => shot.transform.position.x).OrderBy(x => x).ToArray();
        Assert.Equal(3, shots.Length);
        Assert.Equal(shots[1] * 2f, shots[0] + shots[2], 3);
        Assert.True(shots[2] - shots[0] > 1f);
        Assert.All(Enemies().Where(enemy => enemy.name == "Stage2DefenseTank"), tank => Assert.Equal(height, tank.transform.position.y));
    }

    /// <summary>
    /// The boss's HP as its bar shows it, checked against the bar's maximum.
    /// </summary>
    private static int BossHp(HostDriver game, int maxHp)
    {
        // If no bar is on screen the match fails and its groups are empty, so the maximum check
        // fails before int.Parse is reached.
        System.Text.RegularExpressions.Match bar = System.Text.RegularExpressions.Regex.Match(game.Screen(), @"BOSS HP (\d+) / (\d+)");
        Assert.Equal(maxHp.ToString(), bar.Groups[2].Value);
        return int.Parse(bar.Groups[1].Value);
    }

    private static Enemy[] Enemies() => Object.FindObjectsByType<Enemy>(FindObjectsSortMode.None);
}
