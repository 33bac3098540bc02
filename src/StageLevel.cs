/// <summary>
/// The tower stages that TowerStageData's modifiers are read for.
/// </summary>
public static class StageLevel
{
    public const int Stage2 = 2;
    public const int Stage3 = 3;
}
