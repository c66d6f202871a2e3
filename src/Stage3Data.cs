/*
 * Defines the third stage as five fixed waves of 5, 4, 7, 6 and 9 entries, returned as a new
 * StageData for StageId.Stage3 named "Stage3". Several waves extend stage 2's waves. Wave4 and
 * wave5 repeat stage 2's fourth and fifth waves entry for entry, then append extra entries at a
 * lower float.
 */
using UnityEngine;

public static class Stage3Data
{
    // 3面データを生成する。
    public static StageData Create()
    {
        // Five Basic entries on consecutive integers 1 through 5, all sharing 0.92.
        WaveData wave1 = new WaveData(new EnemySpawnData[]
        {
            new EnemySpawnData(EnemyType.Basic, 1, 0.92f),
            new EnemySpawnData(EnemyType.Basic, 2, 0.92f),
            new EnemySpawnData(EnemyType.Basic, 3, 0.92f),
            new EnemySpawnData(EnemyType.Basic, 4, 0.92f),
            new EnemySpawnData(EnemyType.Basic, 5, 0.92f)
        });

        // Fast entries on the odd integers 1, 3 and 5 at 0.92, followed by a lone Fast at 7 with
        // 0.78.
        WaveData wave2 = new WaveData(new EnemySpawnData[]
        {
            new EnemySpawnData(EnemyType.Fast, 1, 0.92f),
            new EnemySpawnData(EnemyType.Fast, 3, 0.92f),
            new EnemySpawnData(EnemyType.Fast, 5, 0.92f),
            new EnemySpawnData(EnemyType.Fast, 7, 0.78f)
        });

        // The first five entries match stage 2's first wave. The last two add Basic 3 and Fast 9
        // at 0.72.
        WaveData wave3 = new WaveData(new EnemySpawnData[]
        {
            new EnemySpawnData(EnemyType.Basic, 2, 0.92f),
            new EnemySpawnData(EnemyType.Basic, 3, 0.92f),
            new EnemySpawnData(EnemyType.Basic, 4, 0.92f),
            new EnemySpawnData(EnemyType.Fast, 7, 0.82f),
            new EnemySpawnData(EnemyType.Fast, 8, 0.82f),
            new EnemySpawnData(EnemyType.Basic, 3, 0.72f),
            new EnemySpawnData(EnemyType.Fast, 9, 0.72f)
        });

        WaveData wave4 = new WaveData(new EnemySpawnData[]
        {
            new EnemySpawnData(EnemyType.Basic, 2, 0.92f),
            new EnemySpawnData(EnemyType.Tank, 3, 0.92f),
            new EnemySpawnData(EnemyType.Basic, 4, 0.92f),
            new EnemySpawnData(EnemyType.Split, 7, 0.80f),
            new EnemySpawnData(EnemyType.Fast, 8, 0.80f),
            new EnemySpawnData(EnemyType.Fast, 6, 0.68f)
        });

        // The appended pair at 0.52 carries the lowest float in this stage's data.
        WaveData wave5 = new WaveData(new EnemySpawnData[]
        {
            new EnemySpawnData(EnemyType.Basic, 2, 0.94f),
            new EnemySpawnData(EnemyType.Basic, 3, 0.88f),
            new EnemySpawnData(EnemyType.Basic, 4, 0.82f),
            new EnemySpawnData(EnemyType.Fast, 7, 0.76f),
            new EnemySpawnData(EnemyType.Fast, 8, 0.70f),
            new EnemySpawnData(EnemyType.Split, 7, 0.60f),
            new EnemySpawnData(EnemyType.Split, 8, 0.60f),
            new EnemySpawnData(EnemyType.Basic, 3, 0.52f),
            new EnemySpawnData(EnemyType.Fast, 9, 0.52f)
        });

        return new StageData(StageId.Stage3, "Stage3", wave1, wave2, wave3, wave4, wave5);
    }
}
