/// <summary>
/// Static event-logging hooks whose bodies are empty, so every call returns without effect.
/// </summary>
public static class FacebookEventManager
{
    public static void ActivateApp()
    {
    }

    public static void LogSoftMoneySpent(int itemType, int itemId, float amount)
    {
    }

    public static void LogTutorialCompleted(bool isSuccess, int levelId)
    {
    }
}
