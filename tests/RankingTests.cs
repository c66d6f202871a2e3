/*
 * Checks RankingManager's per-ShipType tables through the exact text it renders: five
 * name-and-score rows per normal table, five score, wave and kill rows per endless table. Some
 * tests write legacy PlayerPrefs keys directly to check the one-time move into STANDARD and the
 * reset.
 */
using UnityEngine;
using Xunit;

/// <summary>
/// Job 12: RankingManager's top-five tables in PlayerPrefs.
/// </summary>
public class RankingTests
{
    public RankingTests()
    {
        // xUnit builds a new instance for every fact, so this runs before each test; the expected
        // texts assume every table starts empty, with unset rows shown as --- 0.
        HostDriver.UsePrefsFile();
    }

    [Fact]
    public void NormalTableKeepsTopFiveSortedWithSanitisedNames()
    {
        // The expected results show RegisterScore returning true only when the score takes first
        // place: 500 on an empty table, then 900 over 500, but not 300.
        Assert.True(RankingManager.RegisterScore("ab!", 500, ShipType.PIERCE));
        Assert.False(RankingManager.RegisterScore("zed", 300, ShipType.PIERCE));
        Assert.True(RankingManager.RegisterScore(null, 900, ShipType.PIERCE));
        RankingManager.RegisterScore("q", 100, ShipType.PIERCE);
        RankingManager.RegisterScore("long name", 200, ShipType.PIERCE);

        // Names are expected uppercased, cut to three characters, with dashes for other characters
        // and padding: ab! becomes AB-, q becomes Q--, long name becomes LON, null becomes ---.
        Assert.Equal(
            "PIERCE RANKING\n1 --- 900\n2 AB- 500\n3 ZED 300\n4 LON 200\n5 Q-- 100\n",
            RankingManager.CreateRankingText(ShipType.PIERCE));
        Assert.Equal("STANDARD RANKING\n1 --- 0\n2 --- 0\n3 --- 0\n4 --- 0\n5 --- 0\n", RankingManager.CreateRankingText(ShipType.STANDARD));
    }

    [Fact]
    public void FullTableNeedsToBeatFifthPlace()
    {
        foreach (int score in new[] { 500, 400, 300, 200, 100 })
        {
            Assert.True(RankingManager.IsRankIn(score, ShipType.SPREAD));
            RankingManager.RegisterScore("AAA", score, ShipType.SPREAD);
        }

        // A tie with fifth place does not rank in: 100 equals the last row, so only 101 and above
        // qualify.
        Assert.False(RankingManager.IsRankIn(100, ShipType.SPREAD));
        Assert.True(RankingManager.IsRankIn(101, ShipType.SPREAD));

        RankingManager.RegisterScore("NEW", 150, ShipType.SPREAD);
        string text = RankingManager.CreateRankingText(ShipType.SPREAD);
        Assert.Contains("5 NEW 150", text);
        Assert.DoesNotContain(" 100", text);
    }

    [Fact]
    public void EndlessTableBreaksTiesByWaveThenKills()
    {
        RankingManager.RegisterEndlessScore(1000, 5, 10, ShipType.STANDARD);
        Assert.True(RankingManager.RegisterEndlessScore(1000, 7, 3, ShipType.STANDARD));
        RankingManager.RegisterEndlessScore(1000, 7, 9, ShipType.STANDARD);
        RankingManager.RegisterEndlessScore(-50, 2, 1, ShipType.STANDARD);

        // Equal scores order by wave, then kills; the negative score is shown as 0 and still sits
        // above the empty fifth row on wave 2 against 0.
        Assert.Equal(
            "ENDLESS RANKING - STANDARD\n" +
            "1. SCORE 1000 / WAVE 7 / KILL 9\n" +
            "2. SCORE 1000 / WAVE 7 / KILL 3\n" +
            "3. SCORE 1000 / WAVE 5 / KILL 10\n" +
            "4. SCORE 0 / WAVE 2 / KILL 1\n" +
            "5. SCORE 0 / WAVE 0 / KILL 0\n",
            RankingManager.CreateEndlessRankingText(ShipType.STANDARD));
    }

    [Fact]
    public void LegacyTableMovesIntoStandardOnceAndResetClearsAll()
    {
        PlayerPrefs.SetString("HyakkiRankingName_0", "old");
        PlayerPrefs.SetInt("HyakkiRankingScore_0", 700);
        PlayerPrefs.SetInt("HyakkiRankingScore_3", 900);

        // Legacy rows are sorted on the way in, so 900 from slot 3 leads, and names pass the same
        // sanitising.
        Assert.Equal("STANDARD RANKING\n1 --- 900\n2 OLD 700\n3 --- 0\n4 --- 0\n5 --- 0\n", RankingManager.CreateRankingText(ShipType.STANDARD));

        // The legacy keys are read once: a change to them afterwards is not copied again.
        PlayerPrefs.SetInt("HyakkiRankingScore_1", 5000);
        Assert.DoesNotContain("5000", RankingManager.CreateRankingText(ShipType.STANDARD));

        RankingManager.RegisterEndlessScore(10, 1, 1, ShipType.SPREAD);
        RankingManager.ResetRankings();
        // Reset also deletes the legacy keys and empties the endless tables.
        Assert.False(PlayerPrefs.HasKey("HyakkiRankingScore_1"));
        Assert.Equal("STANDARD RANKING\n1 --- 0\n2 --- 0\n3 --- 0\n4 --- 0\n5 --- 0\n", RankingManager.CreateRankingText(ShipType.STANDARD));
        Assert.StartsWith("ENDLESS RANKING - SPREAD\n1. SCORE 0 / WAVE 0 / KILL 0", RankingManager.CreateEndlessRankingText(ShipType.SPREAD));
    }

    [Fact]
    public void LegacyTableDoesNotOverwriteStandardScores()
    {
        PlayerPrefs.SetInt("HyakkiRanking_STANDARD_Score_0", 42);
        PlayerPrefs.SetString("HyakkiRanking_STANDARD_Name_0", "CUR");
        PlayerPrefs.SetInt("HyakkiRankingScore_0", 700);

        // STANDARD already has a row, so the legacy 700 is not merged in.
        Assert.StartsWith("STANDARD RANKING\n1 CUR 42\n2 --- 0", RankingManager.CreateRankingText(ShipType.STANDARD));
    }
}
