// Stand-in for Smart Localization (SmartLocalization): src only imports the namespace, so this is its one type.
namespace SmartLocalization
{
    public class LanguageManager
    {
    }
}
