/// <summary>
/// Appends "://" to the scheme, logs it, and returns false, since result stays zero.
/// </summary>
class IosAppDetector
{
	public static bool IsAppInstalled(string urlScheme)
	{
		urlScheme += "://";
		Debug.Log("IosAppDetector: url scheme: " + urlScheme);

		int result = 0;
		Debug.Log("IosAppDetector: IsAppInstalled ios: " + (result == 1));
		return result == 1;		
	}
}
