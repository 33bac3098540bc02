/// <summary>
/// Groups string constants for SDK setup: a developer key, Android and iOS app ids, and a GCM
/// project number.
/// </summary>
public static class AppsFlyer_CONST
{
	public const string APPSFLYER_DEV_KEY = "YOUR_APPSFLYER_DEV_KEY";
	public const string ANDROID_APP_ID = "com.example.towergame";
	public const string GCM_PROJECT_NUMBER = "YOUR_GCM_PROJECT_NUMBER";
	public const string IOS_APP_ID = "YOUR_IOS_APP_ID";
}
