/*
 * Static bridge to a Java local-notification delegate. Init loads the class once, and the other
 * methods forward their arguments to its static methods, so Init must be called before any of
 * them. The two icon badge methods do nothing.
 */
namespace Garmerel.Native.Crossplatform
{
	using UnityEngine;

	public class Notification
	{	
		private static AndroidJavaClass notificationSDK;

		public static void Init()
		{
			if (notificationSDK == null)
			{
				notificationSDK = new AndroidJavaClass( "unity.pfplugins.com.notification.LocalDelegate" );
			}
		}

		public static void Create(int id, string notifyBar, string title, string description, int secondInterval)
		{
			notificationSDK.CallStatic( "LocalNotify", id, notifyBar, title, description, secondInterval );
		}

		public static void Cancel(int notificationID)
		{
			notificationSDK.CallStatic( "Cancel", notificationID );
		}

		public static void CancelAll()
		{
			notificationSDK.CallStatic( "CancelAll" );
		}

		public static void CleanIconBudge() { }

		public static void SetIconBudge(int count) { }

		public static int GetLaunchNotification(int notificationID)
		{
			return notificationSDK.CallStatic<int>( "GetLaunchNotification", notificationID );
		}
	}
}
