/*
 * Supplies the fourth stage's five waves, which grow to 5, 9, 9, 10 and 14 entries, and wraps them
 * in a new StageData for StageId.Stage4 named "Stage4". Wave1 repeats stage 2's opening wave.
 * Wave3 is stage 5's third wave with one extra Fast entry at integer 9. Each call builds all
 * arrays anew.
 */
using UnityEngine;

public static class Stage4Data
{
    // 4面データを生成する。
    public static StageData Create()
    {
        WaveData wave1 = new WaveData(new EnemySpawnData[]
        {
            new EnemySpawnData(EnemyType.Basic, 2, 0.92f),
            new EnemySpawnData(EnemyType.Basic, 3, 0.92f),
            new EnemySpawnData(EnemyType.Basic, 4, 0.92f),
            new EnemySpawnData(EnemyType.Fast, 7, 0.82f),
            new EnemySpawnData(EnemyType.Fast, 8, 0.82f)
        });

        // The array keeps entries in the order written, not sorted by float: Basic 3 at 0.74 comes
        // before Fast 7 at 0.76. Three Tanks at integers 2, 3 and 4 with 0.60 close the wave.
        WaveData wave2 = new WaveData(new EnemySpawnData[]
        {
            new EnemySpawnData(EnemyType.Basic, 2, 0.94f),
            new EnemySpawnData(EnemyType.Basic, 3, 0.88f),
            new EnemySpawnData(EnemyType.Basic, 4, 0.82f),
            new EnemySpawnData(EnemyType.Basic, 3, 0.74f),
            new EnemySpawnData(EnemyType.Fast, 7, 0.76f),
            new EnemySpawnData(EnemyType.Fast, 8, 0.70f),
            new EnemySpawnData(EnemyType.Tank, 2, 0.60f),
            new EnemySpawnData(EnemyType.Tank, 3, 0.60f),
            new EnemySpawnData(EnemyType.Tank, 4, 0.60f)
        });

        // The first eight entries equal stage 5's third wave; the ninth adds Fast 9 at 0.62.
        WaveData wave3 = new WaveData(new EnemySpawnData[]
        {
            new EnemySpawnData(EnemyType.Basic, 2, 0.94f),
            new EnemySpawnData(EnemyType.Tank, 3, 0.94f),
            new EnemySpawnData(EnemyType.Basic, 4, 0.94f),
            new EnemySpawnData(EnemyType.Split, 7, 0.82f),
            new EnemySpawnData(EnemyType.Fast, 8, 0.82f),
            new EnemySpawnData(EnemyType.Fast, 1, 0.70f),
            new EnemySpawnData(EnemyType.Fast, 3, 0.70f),
            new EnemySpawnData(EnemyType.Fast, 5, 0.70f),
            new EnemySpawnData(EnemyType.Fast, 9, 0.62f)
        });

        // Integers repeat at different floats. For example, Basic 2 appears at 0.94 and again at
        // 0.82, and Basic 4 does the same.
        WaveData wave4 = new WaveData(new EnemySpawnData[]
        {
            new EnemySpawnData(EnemyType.Basic, 2, 0.94f),
            new EnemySpawnData(EnemyType.Basic, 4, 0.94f),
            new EnemySpawnData(EnemyType.Basic, 2, 0.82f),
            new EnemySpawnData(EnemyType.Basic, 3, 0.82f),
            new EnemySpawnData(EnemyType.Basic, 4, 0.82f),
            new EnemySpawnData(EnemyType.Basic, 3, 0.72f),
            new EnemySpawnData(EnemyType.Fast, 7, 0.72f),
            new EnemySpawnData(EnemyType.Fast, 8, 0.72f),
            new EnemySpawnData(EnemyType.Tank, 2, 0.62f),
            new EnemySpawnData(EnemyType.Tank, 4, 0.62f)
        });

        // This is the largest wave in this stage: 14 entries over nine float values, stepping down
        // from 0.96 to 0.40. Its first five types and integers match stage 5's final wave.
        WaveData wave5 = new WaveData(new EnemySpawnData[]
        {
            new EnemySpawnData(EnemyType.Basic, 2, 0.96f),
            new EnemySpawnData(EnemyType.Tank, 3, 0.96f),
            new EnemySpawnData(EnemyType.Basic, 4, 0.96f),
            new EnemySpawnData(EnemyType.Split, 7, 0.86f),
            new EnemySpawnData(EnemyType.Fast, 8, 0.86f),
            new EnemySpawnData(EnemyType.Basic, 2, 0.76f),
            new EnemySpawnData(EnemyType.Basic, 3, 0.70f),
            new EnemySpawnData(EnemyType.Basic, 4, 0.64f),
            new EnemySpawnData(EnemyType.Fast, 7, 0.58f),
            new EnemySpawnData(EnemyType.Fast, 8, 0.52f),
            new EnemySpawnData(EnemyType.Basic, 2, 0.46f),
            new EnemySpawnData(EnemyType.Basic, 4, 0.46f),
            new EnemySpawnData(EnemyType.Basic, 3, 0.40f),
            new EnemySpawnData(EnemyType.Fast, 9, 0.40f)
        });

        return new StageData(StageId.Stage4, "Stage4", wave1, wave2, wave3, wave4, wave5);
    }
}
