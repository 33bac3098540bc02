/// <summary>
/// Tutorial steps finished outside ScenarioFactory's scenario list; the names are the saved keys.
/// </summary>
public enum SceneCanvasType
{
    UpgradeHeroScene,
    GoToSeveralScene,
    Finish
}
