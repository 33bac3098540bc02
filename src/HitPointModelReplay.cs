/// <summary>
/// Реплей для модели
/// </summary>
[System.Serializable]
public class HitPointModelReplay
{
    public float maxValue;

    /// <summary>
    /// The spelling of this field is part of the saved JSON, so renaming it breaks old replays.
    /// </summary>
    public float deafultValue;

    public BreakNodeReplay[] nodeList;

    /// <summary>
    /// Реплей для узла
    /// </summary>
    [System.Serializable]
    public class BreakNodeReplay
    {
        public float maxValue;

        public float startTime;

        public float startValue;

        public float rateValue;
    }
}
