/*
 * Keeps the server locale object and reads strings from it by field name through reflection.
 */
using System.Reflection;

public static class LocaleData
{
    public static GameServer.LocaleLibItem instance;

    public static void Load(GameServer.JSONContainer lib)
    {
        instance = lib.response.locale;
    }
    
    public static string GetByTitle(string title)
    {
        // GetField(string) matches public fields by exact, case-sensitive name and ignores
        // properties; a missing or empty value logs an error and returns an empty string.
        FieldInfo fieldInfo = instance.GetType().GetField(title);
        if (fieldInfo == null) {
            Debug.LogErrorFormat("There is no locale {0}", title);
            return string.Empty;
        }

        string text = System.Convert.ToString(fieldInfo.GetValue(instance));
        if (string.IsNullOrEmpty(text)) {
            Debug.LogErrorFormat("Locale {0} is empty", title);
            return string.Empty;
        }
        return text;
    }
}
