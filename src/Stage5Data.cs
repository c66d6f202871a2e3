/*
 * Produces the fifth stage: five hard-coded waves of 9, 7, 8, 9 and 15 entries, passed in order to
 * a new StageData for StageId.Stage5 named "Stage5". Its floats run from 0.98 down to 0.40. Its
 * last wave opens with the same five types and integers as stage 4's last wave, with each float
 * raised by 0.02 (0.96 becomes 0.98, 0.86 becomes 0.88).
 */
using UnityEngine;

public static class Stage5Data
{
    // 5面データを生成する。
    public static StageData Create()
    {
        // Every integer from 1 to 9 appears once: Basic on 1 to 5 at 0.96, and Fast on 6 to 9 at
        // 0.84.
        WaveData wave1 = new WaveData(new EnemySpawnData[]
        {
            new EnemySpawnData(EnemyType.Basic, 1, 0.96f),
            new EnemySpawnData(EnemyType.Basic, 2, 0.96f),
            new EnemySpawnData(EnemyType.Basic, 3, 0.96f),
            new EnemySpawnData(EnemyType.Basic, 4, 0.96f),
            new EnemySpawnData(EnemyType.Basic, 5, 0.96f),
            new EnemySpawnData(EnemyType.Fast, 6, 0.84f),
            new EnemySpawnData(EnemyType.Fast, 7, 0.84f),
            new EnemySpawnData(EnemyType.Fast, 8, 0.84f),
            new EnemySpawnData(EnemyType.Fast, 9, 0.84f)
        });

        // Split 7 and 8 at 0.72 are added to the shape of stage 2's opening wave. The other floats
        // are 0.94 and 0.84 here instead of 0.92 and 0.82.
        WaveData wave2 = new WaveData(new EnemySpawnData[]
        {
            new EnemySpawnData(EnemyType.Basic, 2, 0.94f),
            new EnemySpawnData(EnemyType.Basic, 3, 0.94f),
            new EnemySpawnData(EnemyType.Basic, 4, 0.94f),
            new EnemySpawnData(EnemyType.Fast, 7, 0.84f),
            new EnemySpawnData(EnemyType.Fast, 8, 0.84f),
            new EnemySpawnData(EnemyType.Split, 7, 0.72f),
            new EnemySpawnData(EnemyType.Split, 8, 0.72f)
        });

        WaveData wave3 = new WaveData(new EnemySpawnData[]
        {
            new EnemySpawnData(EnemyType.Basic, 2, 0.94f),
            new EnemySpawnData(EnemyType.Tank, 3, 0.94f),
            new EnemySpawnData(EnemyType.Basic, 4, 0.94f),
            new EnemySpawnData(EnemyType.Split, 7, 0.82f),
            new EnemySpawnData(EnemyType.Fast, 8, 0.82f),
            new EnemySpawnData(EnemyType.Fast, 1, 0.70f),
            new EnemySpawnData(EnemyType.Fast, 3, 0.70f),
            new EnemySpawnData(EnemyType.Fast, 5, 0.70f)
        });

        // The first five floats fall by 0.06 per entry (0.96, 0.90, 0.84, 0.78, 0.72). A Split at
        // 0.62 and three Tanks at 0.52 follow.
        WaveData wave4 = new WaveData(new EnemySpawnData[]
        {
            new EnemySpawnData(EnemyType.Basic, 2, 0.96f),
            new EnemySpawnData(EnemyType.Basic, 3, 0.90f),
            new EnemySpawnData(EnemyType.Basic, 4, 0.84f),
            new EnemySpawnData(EnemyType.Fast, 7, 0.78f),
            new EnemySpawnData(EnemyType.Fast, 8, 0.72f),
            new EnemySpawnData(EnemyType.Split, 7, 0.62f),
            new EnemySpawnData(EnemyType.Tank, 2, 0.52f),
            new EnemySpawnData(EnemyType.Tank, 3, 0.52f),
            new EnemySpawnData(EnemyType.Tank, 4, 0.52f)
        });

        // Fifteen entries, the most of any wave in stages 2 to 5. The final three put Fast at the
        // odd integers 1, 3 and 5 with 0.40.
        WaveData wave5 = new WaveData(new EnemySpawnData[]
        {
            new EnemySpawnData(EnemyType.Basic, 2, 0.98f),
            new EnemySpawnData(EnemyType.Tank, 3, 0.98f),
            new EnemySpawnData(EnemyType.Basic, 4, 0.98f),
            new EnemySpawnData(EnemyType.Split, 7, 0.88f),
            new EnemySpawnData(EnemyType.Fast, 8, 0.88f),
            new EnemySpawnData(EnemyType.Basic, 2, 0.78f),
            new EnemySpawnData(EnemyType.Basic, 3, 0.72f),
            new EnemySpawnData(EnemyType.Basic, 4, 0.66f),
            new EnemySpawnData(EnemyType.Fast, 7, 0.60f),
            new EnemySpawnData(EnemyType.Fast, 8, 0.54f),
            new EnemySpawnData(EnemyType.Split, 7, 0.48f),
            new EnemySpawnData(EnemyType.Split, 8, 0.48f),
            new EnemySpawnData(EnemyType.Fast, 1, 0.40f),
            new EnemySpawnData(EnemyType.Fast, 3, 0.40f),
            new EnemySpawnData(EnemyType.Fast, 5, 0.40f)
        });

        return new StageData(StageId.Stage5, "Stage5", wave1, wave2, wave3, wave4, wave5);
    }
}
