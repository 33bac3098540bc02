/*
 * Static wrapper over an Android Java helper class and platform APIs for device details such as
 * RAM use, network state and MAC address. Init must run first, because most getters call the
 * javaClass field it sets; it also creates a persistent GameObject carrying this component.
 * CheckInternet throttles reachability checks: within the timeout it replays the cached result.
 * Otherwise it pings one URL and falls back to a second, each ping running as a coroutine on
 * Main.Instance.
 */
namespace Garmerel.Native.Crossplatform
{
	using UnityEngine;

	using System;
	using System.IO;
	using System.Collections;
	using System.Net.NetworkInformation;

	public class DeviceInfo : MonoBehaviour
	{
		/// <summary>
		/// _prevTimestamp holds the time of the last check that went out to the network.
		/// _lastResult holds its outcome, which is replayed to callers until the timeout passes.
		/// </summary>
		private static int _prevTimestamp;
		private static bool _lastResult;
		private static Func<string, bool> _pingFunc;

		private static AndroidJavaClass javaClass;

		public static void Init()
		{
			// javaClass doubles as the initialised flag, so repeat calls create no second
			// GameObject.
			if(javaClass != null)
				return;
			
			GameObject go = new GameObject("DeviceInfo");
			DontDestroyOnLoad(go);
			go.AddComponent<DeviceInfo>();

			javaClass = new AndroidJavaClass("com.GarmeRel.deviceinfo.Main");
		}

		#region IDeviceInfo implementation

		public static string UsedRamMemory
		{
			get
			{
				return javaClass.CallStatic<string>("UsedRamMemory");
			}
		}

		public static int SDKVersion
		{
			get
			{
				return javaClass.CallStatic<int>("APIVersion");
			}
		}


		public static string BundleVersion
		{
			get
			{
				return javaClass.CallStatic<string>("GetBundleVersion", Android.GetUnityActivity());
			}
		}

		public static string SystemVersion
		{
			get
			{
				return string.Empty;
			}
		}

		public static string Platform
		{
			get
			{
				string platform = "and";

				return platform;
			}
		}

		public static string SystemLanguage
		{
			get
			{
				string lang = string.Empty;

				lang = javaClass.CallStatic<string>("GetSystemLanguage");

				return lang;
			}
		}

		public static string MacAddress
		{
			get
			{				
				// Three sources are tried in turn: .NET network interfaces, the wlan0 sysfs file,
				// then the Java WifiManager. The first non-empty result is returned.
				string mac = GetAndroidMacAddress1();
				if (!string.IsNullOrEmpty(mac))
				{	
					return mac;
				}
		
				mac = GetAndroidMacAddress2();
				if (string.IsNullOrEmpty(mac))
				{
					mac = GetAndroidMacAddress3();
				}

				return mac;
			}

		}

		public static int NetworkType
		{
			get
			{
				return javaClass.CallStatic<int>("NetworkType", Android.GetUnityActivity());
			}
		}

		public static bool IsWiFiConnected
		{
			get
			{
				return javaClass.CallStatic<bool>("isWifiConnected", Android.GetUnityActivity());
			}
		}


		public static void CheckInternet(Action success = null, Action fail = null)
		{
			// Chooses success or fail from _lastResult, skipping whichever callback is null.
			Action DoCallback = () =>
			{
				PrintPingResult(_lastResult);

				if (_lastResult)
				{					
		            if (success != null)
		                success();
		        }
		        else
		        {		            
                    if (fail != null)
                        fail();                    
		        }
			};

			Action Success = () =>
			{
		        _lastResult = true;
		        DoCallback();
			};

			Action Fail = () =>
			{	        
		        _lastResult = false;
		        DoCallback();
			};

		    
			if(!HasInternetCheckTimeoutPassed())
        	{
        		DoCallback();
        		return;
        	}


        	// The second URL is pinged only if the first ping fails; if the second also fails,
        	// Fail runs.
        	Ping("http://cdn7.pingcheck.example/ping.txt", Success, () =>
	        {
	        	Ping("http://cdn2.pingcheck.example/ping.txt", Success, Fail);
	        });
		}

		#endregion 

		private static bool HasInternetCheckTimeoutPassed()
		{
			int timestamp = PFExtensions.PFExtension.GetTimestamp();
			// If the last network check was at T, any call before T + INTERNET_CHECK_TIMEOUT
			// returns false and leaves _prevTimestamp unchanged. A passing call records the new
			// time before the ping finishes.
			if (timestamp - _prevTimestamp < Garmerel.Net.Backend_CONST.INTERNET_CHECK_TIMEOUT)
			{
				return false;
			}

			_prevTimestamp = timestamp;
			return true;
		}

		private static void Ping(string url, Action success, Action fail)
		{
			Main.Instance.StartCoroutine (PingEnumerator (url, success, fail));
		}

		private static IEnumerator PingEnumerator(string url, Action success, Action fail)
		{
			// The request time is polled once per frame. Once it exceeds PING_REQUEST_TIMEOUT, the
			// request is disposed and fail runs.
			int t = PFExtensions.PFExtension.GetTimestamp();
			WWW www = new WWW(url);

			while (!www.isDone)
			{


				int time = PFExtensions.PFExtension.GetTimestamp() - t;
				if (time > Garmerel.Net.Backend_CONST.PING_REQUEST_TIMEOUT)
				{
					www.Dispose ();
					fail();
					yield break;
				}

				yield return null;
			}

				yield return www;

			if (string.IsNullOrEmpty(www.error))
			{
				
				string responce = www.text;
				
				// Success requires no error and a body that contains "OK" anywhere in it.
				if (responce.Contains ("OK"))
					success();
				else
					fail ();

			}
				else
				{
				fail ();
				}
		}

		private static void PrintPingResult(bool isAvbl)
		{
		}

		private static string GetAndroidMacAddress1()
		{
			string	macAddress = string.Empty;
			try
			{
				NetworkInterface[]	networkInterfaces	= NetworkInterface.GetAllNetworkInterfaces();
				foreach (NetworkInterface netInterface in networkInterfaces)
				{
					var	nicMacAddress	= netInterface.GetPhysicalAddress();
					var	address			= nicMacAddress.ToString();
	
					// Skips interfaces whose address is empty or starts with "0000". The first
					// other one is taken as hex digits without separators.
					if ( String.IsNullOrEmpty(address) || address.StartsWith("0000") )	
						continue;
					macAddress = address;
					break;
				}
			}
			catch
			{	// ignored
			}

			return macAddress;
		}

		private static string GetAndroidMacAddress2()
		{
			string macAddress = string.Empty;
			try
			{
				var reader	= new StreamReader("/sys/class/net/wlan0/address");
				macAddress	= reader.ReadLine();
				// Colons are stripped so this result has the same separator-free form as the first
				// method's.
				macAddress	= macAddress.Replace(":", string.Empty);
				reader.Close();
			}
			catch
			{	// ignored
			}

			return macAddress;
		}

		 private static string GetAndroidMacAddress3()
		 {
			string macAddress = string.Empty;

			AndroidJavaClass  jcPlayer			= new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			AndroidJavaObject jcPlayerActivity	= jcPlayer.GetStatic<AndroidJavaObject>("currentActivity");

			AndroidJavaClass  jcContext		    = new AndroidJavaClass("android.content.Context");
			string			  sWIFI_SERVICE		= jcContext.GetStatic<string>("WIFI_SERVICE");				

			AndroidJavaObject jcWifiManager			= jcPlayerActivity.Call<AndroidJavaObject>("getSystemService", sWIFI_SERVICE);
			AndroidJavaObject jcWifiInfo			= jcWifiManager.Call<AndroidJavaObject>("getConnectionInfo");
			macAddress					= jcWifiInfo.Call<string>("getMacAddress");
			macAddress					= macAddress.Replace(":", string.Empty);


			return macAddress;
		}

		#region classes
		/// <summary>
		/// Each call builds a new AndroidJavaClass for UnityPlayer and reads its static
		/// currentActivity field.
		/// </summary>
		public class Android
		{
			public static AndroidJavaClass GetUnityPlayer()
			{
				return new AndroidJavaClass( "com.unity3d.player.UnityPlayer" );
			}
			public static AndroidJavaObject GetUnityActivity()
			{
				return GetUnityPlayer().GetStatic<AndroidJavaObject>("currentActivity");
			}
		}

		public enum NETWORK_TYPE
		{
		    GPRS	= 1,
		    EDGE	= 2,
		    UMTS	= 3,
		    HSDPA	= 8,
		    HSUPA	= 9,
		    HSPA	= 10,
		}
		#endregion
	}
}
