/*
 * Maps a StageId to freshly built stage data. Stages 2 to 5 and the test stage delegate to their
 * own builders, and Endless gets an empty wave array. Stage1 and any unlisted value fall back to
 * stage 1's builder.
 */
using UnityEngine;

public static class StageDataFactory
{
    // StageIdに対応するStageDataを生成する。
    public static StageData Create(StageId stageId)
    {
        switch (stageId)
        {
            case StageId.TestStage:
                return TestStageData.Create();
            case StageId.Endless:
                return new StageData(StageId.Endless, "Endless", new WaveData[0]);
            case StageId.Stage2:
                return Stage2Data.Create();
            case StageId.Stage3:
                return Stage3Data.Create();
            case StageId.Stage4:
                return Stage4Data.Create();
            case StageId.Stage5:
                return Stage5Data.Create();
            case StageId.Stage1:
            default:
                return Stage1Data.Create();
        }
    }
}
