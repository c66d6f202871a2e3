/*
 * Defines stage layouts as plain data: a stage holds waves, a wave holds enemy spawn entries, and
 * each entry gives an enemy type, a lane number and a viewport Y position. TestStageData and
 * Stage1Data each build a new five-wave StageData on every Create call, so callers can change the
 * result without affecting later calls. FinalWave reads the count from the wave array, so adding a
 * WaveData to a Create method raises it with no other change.
 */
using UnityEngine;

/// <summary>
/// The stages below use lane numbers from 1 to 9 and ViewportY values from 0.72 to 0.92.
/// </summary>
public class EnemySpawnData
{
    public EnemyType EnemyType;
    public int LaneNumber;
    public float ViewportY;

    public EnemySpawnData(EnemyType enemyType, int laneNumber, float viewportY)
    {
        EnemyType = enemyType;
        LaneNumber = laneNumber;
        ViewportY = viewportY;
    }
}

public class WaveData
{
    public EnemySpawnData[] Enemies;

    /// <summary>
    /// With params, a passed array is stored as that same array, and a call with no arguments
    /// stores an empty array rather than null.
    /// </summary>
    public WaveData(params EnemySpawnData[] enemies)
    {
        Enemies = enemies;
    }
}

public class StageData
{
    public StageId StageId;
    public string StageName;
    public WaveData[] Waves;

    /// <summary>
    /// Counts the waves, so it is 0 for null or empty Waves and 5 for both stages below.
    /// </summary>
    public int FinalWave
    {
        get
        {
            if (Waves == null)
            {
                return 0;
            }

            return Waves.Length;
        }
    }

    /// <summary>
    /// Like WaveData, a passed array is kept as is rather than copied, so later changes to it show
    /// up in Waves.
    /// </summary>
    public StageData(StageId stageId, string stageName, params WaveData[] waves)
    {
        StageId = stageId;
        StageName = stageName;
        Waves = waves;
    }
}

public static class TestStageData
{
    public static StageData Create()
    {
        // The test stage uses every enemy type that appears here. Its second wave places Fast
        // enemies in mirrored lane pairs at heights 0.92, 0.82 and 0.72, and its last wave fills
        // lanes 1 to 9 with nine entries.
        return new StageData(
            StageId.TestStage,
            "TestStage",
            new WaveData[]
            {
                new WaveData(
                    new EnemySpawnData(EnemyType.Basic, 1, 0.92f),
                    new EnemySpawnData(EnemyType.Basic, 2, 0.92f),
                    new EnemySpawnData(EnemyType.Basic, 3, 0.92f),
                    new EnemySpawnData(EnemyType.Basic, 4, 0.92f),
                    new EnemySpawnData(EnemyType.Basic, 5, 0.92f)
                ),

                new WaveData(
                    new EnemySpawnData(EnemyType.Fast, 1, 0.92f),
                    new EnemySpawnData(EnemyType.Fast, 5, 0.92f),
                    new EnemySpawnData(EnemyType.Fast, 2, 0.82f),
                    new EnemySpawnData(EnemyType.Fast, 4, 0.82f),
                    new EnemySpawnData(EnemyType.Fast, 1, 0.72f),
                    new EnemySpawnData(EnemyType.Fast, 5, 0.72f)
                ),

                new WaveData(
                    new EnemySpawnData(EnemyType.Basic, 1, 0.92f),
                    new EnemySpawnData(EnemyType.Tank, 2, 0.92f),
                    new EnemySpawnData(EnemyType.Basic, 3, 0.92f),
                    new EnemySpawnData(EnemyType.Tank, 4, 0.92f),
                    new EnemySpawnData(EnemyType.Basic, 5, 0.92f),
                    new EnemySpawnData(EnemyType.Tank, 3, 0.78f)
                ),

                new WaveData(
                    new EnemySpawnData(EnemyType.Basic, 1, 0.92f),
                    new EnemySpawnData(EnemyType.Basic, 5, 0.92f),
                    new EnemySpawnData(EnemyType.Split, 7, 0.84f),
                    new EnemySpawnData(EnemyType.Split, 8, 0.84f),
                    new EnemySpawnData(EnemyType.Basic, 1, 0.76f),
                    new EnemySpawnData(EnemyType.Basic, 5, 0.76f)
                ),

                new WaveData(
                    new EnemySpawnData(EnemyType.Basic, 1, 0.92f),
                    new EnemySpawnData(EnemyType.Tank, 2, 0.92f),
                    new EnemySpawnData(EnemyType.Basic, 3, 0.92f),
                    new EnemySpawnData(EnemyType.Tank, 4, 0.92f),
                    new EnemySpawnData(EnemyType.Basic, 5, 0.92f),
                    new EnemySpawnData(EnemyType.Fast, 6, 0.82f),
                    new EnemySpawnData(EnemyType.Split, 7, 0.82f),
                    new EnemySpawnData(EnemyType.Split, 8, 0.82f),
                    new EnemySpawnData(EnemyType.Fast, 9, 0.82f)
                )
            }
        );
    }
}

public static class Stage1Data
{
    public static StageData Create()
    {
        // Stage1 opens with five Basic enemies in lanes 1 to 5, then adds Fast enemies in lanes 7
        // and 8, then Tanks in lanes 1 and 5, and finally Split enemies in lanes 7 and 8 over a
        // row of five Basic enemies.
        return new StageData(
            StageId.Stage1,
            "Stage1",
            new WaveData[]
            {
                new WaveData(
                    new EnemySpawnData(EnemyType.Basic, 1, 0.92f),
                    new EnemySpawnData(EnemyType.Basic, 2, 0.92f),
                    new EnemySpawnData(EnemyType.Basic, 3, 0.92f),
                    new EnemySpawnData(EnemyType.Basic, 4, 0.92f),
                    new EnemySpawnData(EnemyType.Basic, 5, 0.92f)
                ),
                new WaveData(
                    new EnemySpawnData(EnemyType.Basic, 2, 0.92f),
                    new EnemySpawnData(EnemyType.Basic, 3, 0.92f),
                    new EnemySpawnData(EnemyType.Basic, 4, 0.92f),
                    new EnemySpawnData(EnemyType.Fast, 7, 0.82f),
                    new EnemySpawnData(EnemyType.Fast, 8, 0.82f)
                ),
                new WaveData(
                    new EnemySpawnData(EnemyType.Basic, 2, 0.92f),
                    new EnemySpawnData(EnemyType.Basic, 3, 0.92f),
                    new EnemySpawnData(EnemyType.Basic, 4, 0.92f),
                    new EnemySpawnData(EnemyType.Fast, 7, 0.82f),
                    new EnemySpawnData(EnemyType.Fast, 8, 0.82f)
                ),
                new WaveData(
                    new EnemySpawnData(EnemyType.Tank, 1, 0.9f),
                    new EnemySpawnData(EnemyType.Tank, 5, 0.9f),
                    new EnemySpawnData(EnemyType.Basic, 2, 0.78f),
                    new EnemySpawnData(EnemyType.Basic, 3, 0.78f),
                    new EnemySpawnData(EnemyType.Basic, 4, 0.78f)
                ),
                new WaveData(
                    new EnemySpawnData(EnemyType.Split, 7, 0.9f),
                    new EnemySpawnData(EnemyType.Split, 8, 0.9f),
                    new EnemySpawnData(EnemyType.Basic, 1, 0.76f),
                    new EnemySpawnData(EnemyType.Basic, 2, 0.76f),
                    new EnemySpawnData(EnemyType.Basic, 3, 0.76f),
                    new EnemySpawnData(EnemyType.Basic, 4, 0.76f),
                    new EnemySpawnData(EnemyType.Basic, 5, 0.76f)
                )
            }
        );
    }
}
