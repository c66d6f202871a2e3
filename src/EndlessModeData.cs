using UnityEngine;

/// <summary>
/// One generated endless wave and the name of the formation it was laid out from.
/// </summary>
public class EndlessWaveInfo
{
    public WaveData WaveData;
    public string FormationName;

    public EndlessWaveInfo(WaveData waveData, string formationName)
    {
        WaveData = waveData;
        FormationName = formationName;
    }
}

/// <summary>
/// Endless waves are laid out from a fixed table of named formations on lanes 1 to 9 and filled
/// with enemy types that grow harder as the wave number rises. Every sixth wave is a boss wave, as
/// each stage runs five waves and then its boss.
/// </summary>
public static class EndlessModeData
{
    private const int BossWaveInterval = 6;

    private static readonly string[] FormationNames =
    {
        "Line",
        "Columns",
        "Arrow",
        "Pincer",
        "Stack"
    };

    /// <summary>
    /// Lane and height of each slot, in the order of FormationNames. The types here are only
    /// placeholders; CreateWave chooses the real ones.
    /// </summary>
    private static readonly EnemySpawnData[][] FormationSlots =
    {
        new EnemySpawnData[]
        {
            new EnemySpawnData(EnemyType.Basic, 1, 0.92f),
            new EnemySpawnData(EnemyType.Basic, 2, 0.92f),
            new EnemySpawnData(EnemyType.Basic, 3, 0.92f),
            new EnemySpawnData(EnemyType.Basic, 4, 0.92f),
            new EnemySpawnData(EnemyType.Basic, 5, 0.92f)
        },
        new EnemySpawnData[]
        {
            new EnemySpawnData(EnemyType.Basic, 2, 0.94f),
            new EnemySpawnData(EnemyType.Basic, 4, 0.94f),
            new EnemySpawnData(EnemyType.Basic, 2, 0.84f),
            new EnemySpawnData(EnemyType.Basic, 4, 0.84f),
            new EnemySpawnData(EnemyType.Basic, 2, 0.74f),
            new EnemySpawnData(EnemyType.Basic, 4, 0.74f)
        },
        new EnemySpawnData[]
        {
            new EnemySpawnData(EnemyType.Basic, 3, 0.94f),
            new EnemySpawnData(EnemyType.Basic, 7, 0.86f),
            new EnemySpawnData(EnemyType.Basic, 8, 0.86f),
            new EnemySpawnData(EnemyType.Basic, 2, 0.78f),
            new EnemySpawnData(EnemyType.Basic, 4, 0.78f),
            new EnemySpawnData(EnemyType.Basic, 1, 0.70f),
            new EnemySpawnData(EnemyType.Basic, 5, 0.70f)
        },
        new EnemySpawnData[]
        {
            new EnemySpawnData(EnemyType.Basic, 1, 0.92f),
            new EnemySpawnData(EnemyType.Basic, 5, 0.92f),
            new EnemySpawnData(EnemyType.Basic, 6, 0.84f),
            new EnemySpawnData(EnemyType.Basic, 9, 0.84f),
            new EnemySpawnData(EnemyType.Basic, 1, 0.76f),
            new EnemySpawnData(EnemyType.Basic, 5, 0.76f)
        },
        new EnemySpawnData[]
        {
            new EnemySpawnData(EnemyType.Basic, 3, 0.94f),
            new EnemySpawnData(EnemyType.Basic, 3, 0.84f),
            new EnemySpawnData(EnemyType.Basic, 7, 0.80f),
            new EnemySpawnData(EnemyType.Basic, 8, 0.80f),
            new EnemySpawnData(EnemyType.Basic, 3, 0.74f),
            new EnemySpawnData(EnemyType.Basic, 2, 0.64f),
            new EnemySpawnData(EnemyType.Basic, 3, 0.64f),
            new EnemySpawnData(EnemyType.Basic, 4, 0.64f)
        }
    };

    /// <summary>
    /// Each boss cycle of six waves adds the next type: waves 1 to 6 draw Basic and Fast, 7 to 12
    /// add Tank, and from 13 on Split joins.
    /// </summary>
    private static readonly EnemyType[] EnemyTypesByDifficulty =
    {
        EnemyType.Basic,
        EnemyType.Fast,
        EnemyType.Tank,
        EnemyType.Split
    };

    public static bool IsBossWave(int waveNumber)
    {
        return waveNumber > 0 && waveNumber % BossWaveInterval == 0;
    }

    /// <summary>
    /// The formation's index in the table, or -1 for an unknown name.
    /// </summary>
    public static int GetFormationIdByName(string formationName)
    {
        return System.Array.IndexOf(FormationNames, formationName);
    }

    /// <summary>
    /// Picks a formation other than the previous one. A cooldown wave keeps only the first half of
    /// the formation's slots, all Basic.
    /// </summary>
    public static EndlessWaveInfo CreateWave(int waveNumber, bool isCooldown, int previousFormationId)
    {
        int formationId;
        if (previousFormationId >= 0 && previousFormationId < FormationSlots.Length)
        {
            // Drawing from one fewer and skipping past the previous id keeps every other
            // formation equally likely.
            formationId = Random.Range(0, FormationSlots.Length - 1);
            if (formationId >= previousFormationId)
            {
                formationId++;
            }
        }
        else
        {
            formationId = Random.Range(0, FormationSlots.Length);
        }

        EnemySpawnData[] slots = FormationSlots[formationId];
        int enemyCount = isCooldown ? Mathf.CeilToInt(slots.Length * 0.5f) : slots.Length;
        int typeCount = Mathf.Min(2 + (Mathf.Max(1, waveNumber) - 1) / BossWaveInterval, EnemyTypesByDifficulty.Length);
        EnemySpawnData[] enemies = new EnemySpawnData[enemyCount];

        for (int i = 0; i < enemyCount; i++)
        {
            EnemyType enemyType = isCooldown ? EnemyType.Basic : EnemyTypesByDifficulty[Random.Range(0, typeCount)];
            enemies[i] = new EnemySpawnData(enemyType, slots[i].LaneNumber, slots[i].ViewportY);
        }

        return new EndlessWaveInfo(new WaveData(enemies), FormationNames[formationId]);
    }
}
