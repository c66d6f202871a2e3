/*
 * Builds the second stage from five hard-coded waves of 5, 5, 6, 5 and 7 spawn entries. It passes
 * them, in order wave1 to wave5, to a new StageData for StageId.Stage2 named "Stage2". Every call
 * allocates fresh arrays and entries, so two results never share wave objects.
 */
using UnityEngine;

public static class Stage2Data
{
    // 2面データを生成する。
    public static StageData Create()
    {
        // Entries are grouped by equal float values. Here Basic at integers 2, 3 and 4 share 0.92,
        // and Fast at 7 and 8 share 0.82.
        WaveData wave1 = new WaveData(new EnemySpawnData[]
        {
            new EnemySpawnData(EnemyType.Basic, 2, 0.92f),
            new EnemySpawnData(EnemyType.Basic, 3, 0.92f),
            new EnemySpawnData(EnemyType.Basic, 4, 0.92f),
            new EnemySpawnData(EnemyType.Fast, 7, 0.82f),
            new EnemySpawnData(EnemyType.Fast, 8, 0.82f)
        });

        // This wave mirrors wave1 with the groups swapped: Fast 7 and 8 take 0.92, and Basic 2, 3
        // and 4 take 0.82.
        WaveData wave2 = new WaveData(new EnemySpawnData[]
        {
            new EnemySpawnData(EnemyType.Fast, 7, 0.92f),
            new EnemySpawnData(EnemyType.Fast, 8, 0.92f),
            new EnemySpawnData(EnemyType.Basic, 2, 0.82f),
            new EnemySpawnData(EnemyType.Basic, 3, 0.82f),
            new EnemySpawnData(EnemyType.Basic, 4, 0.82f)
        });

        // Integer 3 appears three times with different floats, so an integer may repeat within a
        // wave when its float differs.
        WaveData wave3 = new WaveData(new EnemySpawnData[]
        {
            new EnemySpawnData(EnemyType.Basic, 3, 0.94f),
            new EnemySpawnData(EnemyType.Basic, 3, 0.84f),
            new EnemySpawnData(EnemyType.Basic, 3, 0.74f),
            new EnemySpawnData(EnemyType.Fast, 2, 0.64f),
            new EnemySpawnData(EnemyType.Fast, 3, 0.64f),
            new EnemySpawnData(EnemyType.Fast, 4, 0.64f)
        });

        // Tank and Split first appear here; waves 1 to 3 use only Basic and Fast.
        WaveData wave4 = new WaveData(new EnemySpawnData[]
        {
            new EnemySpawnData(EnemyType.Basic, 2, 0.92f),
            new EnemySpawnData(EnemyType.Tank, 3, 0.92f),
            new EnemySpawnData(EnemyType.Basic, 4, 0.92f),
            new EnemySpawnData(EnemyType.Split, 7, 0.80f),
            new EnemySpawnData(EnemyType.Fast, 8, 0.80f)
        });

        WaveData wave5 = new WaveData(new EnemySpawnData[]
        {
            new EnemySpawnData(EnemyType.Basic, 2, 0.94f),
            new EnemySpawnData(EnemyType.Basic, 3, 0.88f),
            new EnemySpawnData(EnemyType.Basic, 4, 0.82f),
            new EnemySpawnData(EnemyType.Fast, 7, 0.76f),
            new EnemySpawnData(EnemyType.Fast, 8, 0.70f),
            new EnemySpawnData(EnemyType.Split, 7, 0.60f),
            new EnemySpawnData(EnemyType.Split, 8, 0.60f)
        });

        return new StageData(StageId.Stage2, "Stage2", wave1, wave2, wave3, wave4, wave5);
    }
}
