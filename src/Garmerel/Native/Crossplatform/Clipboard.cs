/*
 * Copies a string to the Android clipboard as plain text with the label "text". The Java clipboard
 * calls are posted to the Unity activity's UI thread through runOnUiThread instead of running on
 * the calling thread.
 */
namespace Garmerel.Native.Crossplatform
{
	using UnityEngine;

	public class Clipboard : MonoBehaviour
	{
		public static void Push(string message)
		{
			AndroidJavaObject activity = DeviceInfo.Android.GetUnityActivity();

			activity.Call("runOnUiThread", new AndroidJavaRunnable(
				() =>
				{
					AndroidJavaObject clipboard = activity.Call<AndroidJavaObject>("getSystemService", "clipboard");
			        AndroidJavaClass clipData = new AndroidJavaClass("android.content.ClipData");
					AndroidJavaObject clip = clipData.CallStatic<AndroidJavaObject>("newPlainText", "text", message);

			        clipboard.Call("setPrimaryClip", clip);
				}
			));
		}
	}
}
