/*
 * Checks endless mode in two ways. One test plays a whole run through the host, reading the screen
 * as waves, a boss wave and a cooldown wave follow each other. The rest call EndlessModeData
 * directly and draw many random waves to test formation picks, the boss-wave rule and which enemy
 * types each wave number allows.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// Job 11: endless mode's waves, boss waves and cooldown waves, and the EndlessModeData rules they
/// rest on.
/// </summary>
public class EndlessTests
{
    [Fact]
    public void EndlessWavesFollowAsEnemiesAreClearedWithABossThenACooldownWave()
    {
        using HostDriver game = new HostDriver();
        game.StartRun(StageId.Endless, ShipType.SPREAD);
        Assert.Contains("ENDLESS\nWAVE 1\n", game.Screen());

        for (int wave = 2; wave <= 5; wave++)
        {
            game.ClearWavesUntil($"ENDLESS\nWAVE {wave}\n");
        }

        // Wave 6 is a boss wave, so the loop waits for its warning rather than a plain WAVE 6
        // banner.
        game.ClearWavesUntil("WARNING");
        Assert.Contains("ENDLESS\nWAVE 6\nBOSS", game.Screen());
        Assert.True(game.WaitFor("BOSS HP", 1.5f));
        // The boss is hurt directly rather than by the ship's fire. After BOSS CLEAR the cooldown
        // banner comes before WAVE 7, so the cooldown uses up no wave number.
        Object.FindFirstObjectByType<Boss>().TakeDamage(1000f);
        Assert.True(game.WaitFor("BOSS CLEAR", 3f));
        Assert.True(game.WaitFor("ENDLESS\nCOOLTIME", 1.5f));

        game.ClearWavesUntil("ENDLESS\nWAVE 7\n");
    }

    [Fact]
    public void EveryPickDiffersFromThePreviousFormation()
    {
        int previous = -1;
        HashSet<string> seen = new HashSet<string>();
        for (int i = 0; i < 200; i++)
        {
            // Each pick is fed back as the previous formation, so the no-repeat rule is tested
            // over 200 draws. Requiring more than two names rules out a picker that only swaps
            // between two formations.
            EndlessWaveInfo wave = EndlessModeData.CreateWave(3, false, previous);
            int id = EndlessModeData.GetFormationIdByName(wave.FormationName);
            Assert.NotEqual(previous, id);
            Assert.InRange(id, 0, int.MaxValue);
            seen.Add(wave.FormationName);
            previous = id;
        }

        Assert.True(seen.Count > 2);
        Assert.Equal(-1, EndlessModeData.GetFormationIdByName("NoSuchFormation"));
    }

    [Fact]
    public void EverySixthWaveIsABossWave()
    {
        // Range(0, 20) covers waves 0 to 19, so wave 0 must not count as a boss wave even though
        // it is a multiple of six.
        Assert.Equal(new[] { 6, 12, 18 }, Enumerable.Range(0, 20).Where(EndlessModeData.IsBossWave));
    }

    [Fact]
    public void TypesGrowHarderWithTheWaveAndCooldownWavesAreLighter()
    {
        Dictionary<string, int> fullSize = new Dictionary<string, int>();
        HashSet<EnemyType> early = new HashSet<EnemyType>();
        HashSet<EnemyType> late = new HashSet<EnemyType>();
        for (int i = 0; i < 300; i++)
        {
            EndlessWaveInfo normal = EndlessModeData.CreateWave(i % 5 + 1, false, -1);
            fullSize[normal.FormationName] = normal.WaveData.Enemies.Length;
            early.UnionWith(normal.WaveData.Enemies.Select(enemy => enemy.EnemyType));
            late.UnionWith(EndlessModeData.CreateWave(13, false, -1).WaveData.Enemies.Select(enemy => enemy.EnemyType));
        }

        Assert.Equal(new[] { EnemyType.Basic, EnemyType.Fast }, early.OrderBy(type => type));
        Assert.Equal(new[] { EnemyType.Basic, EnemyType.Fast, EnemyType.Tank, EnemyType.Split }, late.OrderBy(type => type));
        Assert.All(late.Concat(early), type => Assert.True(type <= EnemyType.Split));

        for (int i = 0; i < 50; i++)
        {
            EndlessWaveInfo cooldown = EndlessModeData.CreateWave(13, true, -1);
            // The lookup needs every cooldown formation to have come up among the 300 normal
            // draws. It compares a wave 13 cooldown with a full wave of the same formation drawn
            // at waves 1 to 5.
            Assert.True(cooldown.WaveData.Enemies.Length < fullSize[cooldown.FormationName]);
            Assert.All(cooldown.WaveData.Enemies, enemy => Assert.Equal(EnemyType.Basic, enemy.EnemyType));
            Assert.All(cooldown.WaveData.Enemies, enemy => Assert.InRange(enemy.LaneNumber, 1, 9));
        }
    }
}
