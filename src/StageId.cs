/// <summary>
/// Every playable stage. TestStage is the demo build's stage; Endless has no wave table of its own.
/// </summary>
public enum StageId
{
    TestStage,
    Stage1,
    Stage2,
    Stage3,
    Stage4,
    Stage5,
    Endless
}
