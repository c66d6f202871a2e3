/*
 * Keeps five-slot high score tables per ship type in PlayerPrefs: one of names and scores, and an
 * endless table ranked by score, then wave, then kill count. Queries and registrations load a
 * table from its slot keys and sort it. Registration then appends the new entry, re-sorts, trims
 * to five and writes every slot back, deleting unused ones. Loading the name-and-score table first
 * runs a one-time copy of an older, ship-independent table into the STANDARD table, guarded by a
 * flag key. Slot keys join a prefix, the ship enum's name and the slot index, so all calls for one
 * ship share the same keys.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class RankingManager
{
    /// <summary>
    /// These two prefixes name the older ship-independent slots and are followed directly by the
    /// slot index; only the migration reads them, and ResetRankings deletes them.
    /// </summary>
    private const string RankingNameKeyPrefix = "HyakkiRankingName_";
    private const string RankingScoreKeyPrefix = "HyakkiRankingScore_";
    private const string ShipRankingKeyPrefix = "HyakkiRanking_";
    private const string EndlessRankingKeyPrefix = "HyakkiEndlessRanking_";
    /// <summary>
    /// Holds 1 once the migration has run; any other value, or no key at all, makes the next
    /// LoadEntries run it again.
    /// </summary>
    private const string RankingMigrationKey = "HyakkiRankingMigratedByShip";
    /// <summary>
    /// Size of every table: slots run from 0 to 4, and registration trims to this many entries.
    /// </summary>
    private const int RankingCount = 5;

    /// <summary>
    /// On construction the name passes through SanitizeName and a negative score becomes 0, so a
    /// new entry holds a three-character name and a non-negative score.
    /// </summary>
    public class RankingEntry
    {
        public string Name;
        public int Score;

        public RankingEntry(string name, int score)
        {
            Name = SanitizeName(name);
            Score = Mathf.Max(0, score);
        }
    }

    /// <summary>
    /// Negative score, wave and kill values are raised to 0; the ship type is kept as given.
    /// </summary>
    public class EndlessRankingEntry
    {
        public int Score;
        public int ReachedWave;
        public int KillCount;
        public ShipType ShipType;

        public EndlessRankingEntry(int score, int reachedWave, int killCount, ShipType shipType)
        {
            Score = Mathf.Max(0, score);
            ReachedWave = Mathf.Max(0, reachedWave);
            KillCount = Mathf.Max(0, killCount);
            ShipType = shipType;
        }
    }

    /// <summary>
    /// Overloads without a ship type read and write the STANDARD table.
    /// </summary>
    public static bool IsRankIn(int score)
    {
        return IsRankIn(score, ShipType.STANDARD);
    }

    /// <summary>
    /// A free slot always ranks in; otherwise the score must strictly beat fifth place, so 1200
    /// against a fifth place of 1200 returns false.
    /// </summary>
    public static bool IsRankIn(int score, ShipType shipType)
    {
        List<RankingEntry> entries = LoadEntries(shipType);

        if (entries.Count < RankingCount)
        {
            return true;
        }

        return score > entries[entries.Count - 1].Score;
    }

    public static bool RegisterScore(string name, int score)
    {
        return RegisterScore(name, score, ShipType.STANDARD);
    }

    public static bool RegisterScore(string name, int score, ShipType shipType)
    {
        // Sanitizing here lets the check below compare against the exact name the entry stores.
        string safeName = SanitizeName(name);
        List<RankingEntry> entries = LoadEntries(shipType);

        entries.Add(new RankingEntry(safeName, score));

        // Sorts highest first; List.Sort is not stable, so entries with equal scores may come out
        // in either order.
        entries.Sort((a, b) => b.Score.CompareTo(a.Score));

        // True only when the entry now in first place has this score and sanitized name; any lower
        // placing returns false.
        bool registered = entries.Count > 0 && entries[0].Score == score && entries[0].Name == safeName;

        // Drops the lowest entries beyond five, which can include the one just added.
        while (entries.Count > RankingCount)
        {
            entries.RemoveAt(entries.Count - 1);
        }

        SaveEntries(shipType, entries);

        return registered;
    }

    /// <summary>
    /// A tie with fifth place ranks in as the table sorts it: by the higher wave, then by the
    /// higher kill count.
    /// </summary>
    public static bool IsEndlessRankIn(int score, int reachedWave, int killCount, ShipType shipType)
    {
        List<EndlessRankingEntry> entries = LoadEndlessEntries(shipType);

        if (entries.Count < RankingCount)
        {
            return true;
        }

        EndlessRankingEntry last = entries[entries.Count - 1];
        // Example with fifth place at score 5000, wave 12, kill 80: 5000/12/81 ranks in,
        // 5000/12/80 does not, and 4999 does not at any wave.
        return score > last.Score || (score == last.Score && (reachedWave > last.ReachedWave || (reachedWave == last.ReachedWave && killCount > last.KillCount)));
    }

    public static bool RegisterEndlessScore(int score, int reachedWave, int killCount, ShipType shipType)
    {
        List<EndlessRankingEntry> entries = LoadEndlessEntries(shipType);
        entries.Add(new EndlessRankingEntry(score, reachedWave, killCount, shipType));
        SortEndlessEntries(entries);

        // The new entry's constructor clamped its fields to 0, so the arguments are clamped the
        // same way before being compared with first place; a score of -5 is stored and compared as
        // 0.
        bool registered = entries.Count > 0 && entries[0].Score == Mathf.Max(0, score) && entries[0].ReachedWave == Mathf.Max(0, reachedWave) && entries[0].KillCount == Mathf.Max(0, killCount);

        while (entries.Count > RankingCount)
        {
            entries.RemoveAt(entries.Count - 1);
        }

        SaveEndlessEntries(shipType, entries);

        return registered;
    }

    /// <summary>
    /// Deletes both tables for every ship in ShipSelectionMenu.ShipOptions, plus the legacy slots
    /// and the migration flag; keys of a ship type missing from that array stay in place.
    /// </summary>
    public static void ResetRankings()
    {
        ShipType[] shipOptions = ShipSelectionMenu.ShipOptions;
        for (int shipIndex = 0; shipIndex < shipOptions.Length; shipIndex++)
        {
            ShipType shipType = shipOptions[shipIndex];
            for (int i = 0; i < RankingCount; i++)
            {
                PlayerPrefs.DeleteKey(GetNameKey(shipType, i));
                PlayerPrefs.DeleteKey(GetScoreKey(shipType, i));
                PlayerPrefs.DeleteKey(GetEndlessScoreKey(shipType, i));
                PlayerPrefs.DeleteKey(GetEndlessWaveKey(shipType, i));
                PlayerPrefs.DeleteKey(GetEndlessKillKey(shipType, i));
                PlayerPrefs.DeleteKey(GetEndlessShipKey(shipType, i));
            }
        }

        for (int i = 0; i < RankingCount; i++)
        {
            PlayerPrefs.DeleteKey(RankingNameKeyPrefix + i.ToString());
            PlayerPrefs.DeleteKey(RankingScoreKeyPrefix + i.ToString());
        }

        // With the flag gone, the next LoadEntries runs the migration again, finds no legacy slots
        // and only sets the flag.
        PlayerPrefs.DeleteKey(RankingMigrationKey);
        PlayerPrefs.Save();
    }

    public static string CreateRankingText()
    {
        return CreateRankingText(ShipType.STANDARD);
    }

    /// <summary>
    /// Always gives a header plus five lines; an empty slot prints its rank, three dashes and 0,
    /// for example "3 --- 0".
    /// </summary>
    public static string CreateRankingText(ShipType shipType)
    {
        List<RankingEntry> entries = LoadEntries(shipType);

        string rankingText = GetShipDisplayName(shipType) + " RANKING" + "\n";

        for (int i = 0; i < RankingCount; i++)
        {
            if (i < entries.Count)
            {
                rankingText += string.Format("{0} {1} {2}\n", i + 1, entries[i].Name, entries[i].Score);
            }
            else
            {
                rankingText += string.Format("{0} --- 0\n", i + 1);
            }
        }

        return rankingText;
    }

    /// <summary>
    /// Empty slots print zero for all three values, so an unfilled table still shows five rows.
    /// </summary>
    public static string CreateEndlessRankingText(ShipType shipType)
    {
        List<EndlessRankingEntry> entries = LoadEndlessEntries(shipType);
        string rankingText = "ENDLESS RANKING - " + GetShipDisplayName(shipType) + "\n";

        for (int i = 0; i < RankingCount; i++)
        {
            if (i < entries.Count)
            {
                EndlessRankingEntry entry = entries[i];
                rankingText += string.Format("{0}. SCORE {1} / WAVE {2} / KILL {3}\n", i + 1, entry.Score, entry.ReachedWave, entry.KillCount);
            }
            else
            {
                rankingText += string.Format("{0}. SCORE 0 / WAVE 0 / KILL 0\n", i + 1);
            }
        }

        return rankingText;
    }

    private static List<RankingEntry> LoadEntries(ShipType shipType)
    {
        // Must run before the per-ship keys are read, so legacy scores show up in the STANDARD
        // table on the first load.
        MigrateLegacyRankingIfNeeded();

        List<RankingEntry> entries = new List<RankingEntry>();

        for (int i = 0; i < RankingCount; i++)
        {
            string scoreKey = GetScoreKey(shipType, i);

            // A slot counts as present by its score key alone; a missing name key falls back to
            // "---", and gaps between slots are skipped.
            if (!PlayerPrefs.HasKey(scoreKey))
            {
                continue;
            }

            string name = PlayerPrefs.GetString(GetNameKey(shipType, i), "---");
            int score = PlayerPrefs.GetInt(scoreKey, 0);

            entries.Add(new RankingEntry(name, score));
        }

        // Re-sorting gives callers rank order even when the stored slots are not in order.
        entries.Sort((a, b) => b.Score.CompareTo(a.Score));

        return entries;
    }

    /// <summary>
    /// The slot index follows list order, so the list must be sorted first for slot 0 to hold first
    /// place.
    /// </summary>
    private static void SaveEntries(ShipType shipType, List<RankingEntry> entries)
    {
        for (int i = 0; i < RankingCount; i++)
        {
            if (i < entries.Count)
            {
                PlayerPrefs.SetString(GetNameKey(shipType, i), entries[i].Name);
                PlayerPrefs.SetInt(GetScoreKey(shipType, i), entries[i].Score);
            }
            else
            {
                PlayerPrefs.DeleteKey(GetNameKey(shipType, i));
                PlayerPrefs.DeleteKey(GetScoreKey(shipType, i));
            }
        }

        PlayerPrefs.Save();
    }

    private static List<EndlessRankingEntry> LoadEndlessEntries(ShipType shipType)
    {
        List<EndlessRankingEntry> entries = new List<EndlessRankingEntry>();

        for (int i = 0; i < RankingCount; i++)
        {
            string scoreKey = GetEndlessScoreKey(shipType, i);

            if (!PlayerPrefs.HasKey(scoreKey))
            {
                continue;
            }

            int score = PlayerPrefs.GetInt(scoreKey, 0);
            int reachedWave = PlayerPrefs.GetInt(GetEndlessWaveKey(shipType, i), 0);
            int killCount = PlayerPrefs.GetInt(GetEndlessKillKey(shipType, i), 0);
            // An entry with no ship key defaults to this table's ship name, and a value that does
            // not parse falls back to the table's ship type.
            ShipType entryShipType = ParseShipType(PlayerPrefs.GetString(GetEndlessShipKey(shipType, i), GetShipKey(shipType)), shipType);

            entries.Add(new EndlessRankingEntry(score, reachedWave, killCount, entryShipType));
        }

        SortEndlessEntries(entries);

        return entries;
    }

    private static void SaveEndlessEntries(ShipType shipType, List<EndlessRankingEntry> entries)
    {
        for (int i = 0; i < RankingCount; i++)
        {
            if (i < entries.Count)
            {
                PlayerPrefs.SetInt(GetEndlessScoreKey(shipType, i), entries[i].Score);
                PlayerPrefs.SetInt(GetEndlessWaveKey(shipType, i), entries[i].ReachedWave);
                PlayerPrefs.SetInt(GetEndlessKillKey(shipType, i), entries[i].KillCount);
                // The ship is stored by enum name, which ParseShipType reads back.
                PlayerPrefs.SetString(GetEndlessShipKey(shipType, i), GetShipKey(entries[i].ShipType));
            }
            else
            {
                PlayerPrefs.DeleteKey(GetEndlessScoreKey(shipType, i));
                PlayerPrefs.DeleteKey(GetEndlessWaveKey(shipType, i));
                PlayerPrefs.DeleteKey(GetEndlessKillKey(shipType, i));
                PlayerPrefs.DeleteKey(GetEndlessShipKey(shipType, i));
            }
        }

        PlayerPrefs.Save();
    }

    /// <summary>
    /// Descending order: higher score first, then higher wave, then higher kill count; entries
    /// equal in all three may appear in either order.
    /// </summary>
    private static void SortEndlessEntries(List<EndlessRankingEntry> entries)
    {
        entries.Sort((a, b) =>
        {
            int scoreComparison = b.Score.CompareTo(a.Score);
            if (scoreComparison != 0)
            {
                return scoreComparison;
            }

            int waveComparison = b.ReachedWave.CompareTo(a.ReachedWave);
            if (waveComparison != 0)
            {
                return waveComparison;
            }

            return b.KillCount.CompareTo(a.KillCount);
        });
    }

    private static void MigrateLegacyRankingIfNeeded()
    {
        if (PlayerPrefs.GetInt(RankingMigrationKey, 0) == 1)
        {
            return;
        }

        // Legacy slots are collected from the ship-independent keys, skipping any slot with no
        // score key.
        bool hasLegacyEntries = false;
        List<RankingEntry> legacyEntries = new List<RankingEntry>();

        for (int i = 0; i < RankingCount; i++)
        {
            string scoreKey = RankingScoreKeyPrefix + i.ToString();

            if (!PlayerPrefs.HasKey(scoreKey))
            {
                continue;
            }

            hasLegacyEntries = true;

            string name = PlayerPrefs.GetString(RankingNameKeyPrefix + i.ToString(), "---");
            int score = PlayerPrefs.GetInt(scoreKey, 0);

            legacyEntries.Add(new RankingEntry(name, score));
        }

        // Copies legacy data only when the STANDARD table has no slots yet, so existing per-ship
        // scores are not overwritten; the legacy keys themselves stay in place.
        if (hasLegacyEntries && !HasShipRankingEntries(ShipType.STANDARD))
        {
            legacyEntries.Sort((a, b) => b.Score.CompareTo(a.Score));
            SaveEntries(ShipType.STANDARD, legacyEntries);
        }

        // The flag is set whether or not anything was copied, so the scan runs once until the flag
        // is deleted.
        PlayerPrefs.SetInt(RankingMigrationKey, 1);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// True if any of the five score keys exists for this ship.
    /// </summary>
    private static bool HasShipRankingEntries(ShipType shipType)
    {
        for (int i = 0; i < RankingCount; i++)
        {
            if (PlayerPrefs.HasKey(GetScoreKey(shipType, i)))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Example: ship PIERCE and slot 2 give "HyakkiRanking_PIERCE_Name_2".
    /// </summary>
    private static string GetNameKey(ShipType shipType, int index)
    {
        return ShipRankingKeyPrefix + GetShipKey(shipType) + "_Name_" + index.ToString();
    }

    private static string GetScoreKey(ShipType shipType, int index)
    {
        return ShipRankingKeyPrefix + GetShipKey(shipType) + "_Score_" + index.ToString();
    }

    private static string GetEndlessScoreKey(ShipType shipType, int index)
    {
        return EndlessRankingKeyPrefix + GetShipKey(shipType) + "_Score_" + index.ToString();
    }

    private static string GetEndlessWaveKey(ShipType shipType, int index)
    {
        return EndlessRankingKeyPrefix + GetShipKey(shipType) + "_Wave_" + index.ToString();
    }

    private static string GetEndlessKillKey(ShipType shipType, int index)
    {
        return EndlessRankingKeyPrefix + GetShipKey(shipType) + "_Kill_" + index.ToString();
    }

    private static string GetEndlessShipKey(ShipType shipType, int index)
    {
        return EndlessRankingKeyPrefix + GetShipKey(shipType) + "_Ship_" + index.ToString();
    }

    /// <summary>
    /// Uses the enum member's name, so renaming a ShipType member changes every key built from it
    /// and leaves slots saved under the old name unread.
    /// </summary>
    private static string GetShipKey(ShipType shipType)
    {
        return shipType.ToString();
    }

    /// <summary>
    /// Falls back to the enum name if no ship data comes back.
    /// </summary>
    private static string GetShipDisplayName(ShipType shipType)
    {
        ShipData shipData = ShipData.Get(shipType);
        return shipData != null ? shipData.DisplayName : shipType.ToString();
    }

    /// <summary>
    /// Enum.TryParse accepts numeric text as well as member names; any other text returns the
    /// fallback.
    /// </summary>
    private static ShipType ParseShipType(string value, ShipType fallback)
    {
        ShipType parsedShipType;
        if (Enum.TryParse(value, out parsedShipType))
        {
            return parsedShipType;
        }

        return fallback;
    }

    /// <summary>
    /// Uppercases with the invariant culture, keeps only ASCII A–Z and 0–9, stops at three kept
    /// characters and pads with '-' to exactly three. Examples: "ab-c9" gives "ABC", "z!" gives
    /// "Z--", and null or "" gives "---".
    /// </summary>
    private static string SanitizeName(string name)
    {
        if (string.IsNullOrEmpty(name))
        {
            return "---";
        }

        string upperName = name.ToUpperInvariant();
        string safeName = "";

        for (int i = 0; i < upperName.Length; i++)
        {
            char c = upperName[i];

            bool isAlphabet = c >= 'A' && c <= 'Z';
            bool isNumber = c >= '0' && c <= '9';

            if (isAlphabet || isNumber)
            {
                safeName += c.ToString();
            }

            // Checked after every character, so the loop ends as soon as the third kept character
            // is added.
            if (safeName.Length >= 3)
            {
                break;
            }
        }

        while (safeName.Length < 3)
        {
            safeName += "-";
        }

        return safeName;
    }
}
