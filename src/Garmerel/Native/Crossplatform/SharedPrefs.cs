/*
 * Keeps the player's platform id and debug-device flag in step between local storage and the
 * cloud. Init reads the id from a file through a Java delegate, falling back to PlayerPrefs.
 * GenerateUniqueId queues callbacks and resolves the id from the local copy, the cloud, or server
 * registration, then runs the whole queue.
 */
namespace Garmerel.Native.Crossplatform
{
	using System;
	using UnityEngine;
	using System.Collections.Generic;
	using Debug = global::Debug;

	using Garmerel.Server;

	public class SharedPrefs
	{
		public const string UNIQUE_ID_SAVE_KEY 	= "uniqueId";
		public const string DEBUG_SAVE_KEY 		= "debugDevice";

		private static bool isInvoked;
		private static readonly List<Action> Callbacks = new List<Action>();
		public static string UniqueId
		{
			get
			{
				return _uniqueId;
			}
			set
			{				
				// Leading and trailing newlines, carriage returns and spaces are removed, so
				// "abc\r\n" becomes "abc". The value must not be null.
				_uniqueId = value.Trim(new char[]{'\n', ' ', '\r'});
			}
		}

		public static string Authvars
		{
			get
			{
				return string.Format("{{\"platformId\":\"{0}\",\"locale\":\"ru\"}}", UniqueId);
			}
		}

		public static bool IsDebugDevice
		{
			get
			{
				// -1 means the flag has not been read and 0 means a normal device; only positive
				// values count as debug.
				return _debugDevice > 0;
			}
		}

		private static string _uniqueId 		= string.Empty;
		private static int _debugDevice 		= -1;

		private static AndroidJavaClass javaClass;

		public static void Init()
		{
			if(javaClass != null)
				return;
			
			javaClass = new AndroidJavaClass("unity.pfplugins.com.sharedpreferences.SharedPrefsDelegate");
			UniqueId = ReadKey();
		}

		public const string FILE_NAME = "HolyTd_100.id";

		public static void GenerateUniqueId(Action internalCallback = null)
		{
			if (internalCallback != null)
				Callbacks.Add(internalCallback);
			
			// isInvoked is set only in OnInternetSuccess and cleared in ApplyCallbacks, so this
			// guard holds while registration is pending. Callbacks added meanwhile still run when
			// it ends.
			if (isInvoked)
				return;

			if (!string.IsNullOrEmpty(UniqueId))
			{
				//прочитано с файла
				Debug.Log("---------- UniqueId already generated: " + UniqueId);
				ApplyCallbacks();

				//ищем в облаке
				GPGSWrapper.LoadUniqueIdFromCloud(
					result =>
					{
						if(string.IsNullOrEmpty(result))
							GPGSWrapper.SaveUniqueIdToCloud(UniqueId);
					}
				);
			}
			else
			{
				//ищем в облаке
				GPGSWrapper.LoadUniqueIdFromCloud(
					result =>
					{						
						if(string.IsNullOrEmpty(result))//в облаке нет идентификатора пользователя
						{
							//запрашиваем идентификатор
                            DeviceInfo.CheckInternet(OnInternetSuccess, ApplyCallbacks);
						}
						else//в облаке есть идентификатор пользователя
						{
							UniqueId = result;
							SaveKey (UniqueId);

							ApplyCallbacks();
						}	
					}
				);    
			}
		}

		private static void OnInternetSuccess()
		{
			GameServerAPI.Register(
				result =>
				{
					if (!string.IsNullOrEmpty(result))
					{
						UniqueId = result;
						SaveKey (UniqueId);

						GPGSWrapper.SaveUniqueIdToCloud (UniqueId);


					}

					ApplyCallbacks();
				}
			);

			isInvoked = true;
		}

		private static void ApplyCallbacks()
		{
			isInvoked = false;
			foreach (var cb in Callbacks)
			{
				cb();
			}
			Callbacks.Clear();
		}

		private static void SaveKey(string val)
		{
			if(string.IsNullOrEmpty(val))
				return;
			
			PlayerPrefs.SetString (UNIQUE_ID_SAVE_KEY, val);
			PlayerPrefs.Save ();

			// The id is stored in PlayerPrefs and also as FILE_NAME under /Garmerel, so ReadKey
			// can recover it from either place.
			javaClass.CallStatic("Save", "/Garmerel", FILE_NAME, val);			
		}

		public static string ReadKey ()
		{
			string key = string.Empty;

			try
			{
                string path = "/Garmerel/" + FILE_NAME;

                key = javaClass.CallStatic<string>("Read", path);
			}
			catch
			{				//не прошло чтение с файла
				Debug.LogError("Не получилось прочитать файл PlatformId с устройства. Вероятно отключен WRITE_EXTERNAL_STORAGE. PlatformId будет взят с PlayerPrefs");
			}

			if(string.IsNullOrEmpty(key) && PlayerPrefs.HasKey (UNIQUE_ID_SAVE_KEY))
			{
				key = PlayerPrefs.GetString (UNIQUE_ID_SAVE_KEY);
			}

			return key;
		}

		public static void CheckDebug(Action callback = null)
		{
			// With a stored value of 0 or above, the callback runs at once. The cloud is written
			// only when it holds a value below 1.
			_debugDevice = PlayerPrefs.GetInt (DEBUG_SAVE_KEY, -1);
			if (_debugDevice >= 0)
			{
				if(callback != null)
					callback();

				GPGSWrapper.LoadDebugFromCloud(result => {
					if(result < 1)
						GPGSWrapper.SaveDebugToCloud(_debugDevice > 0);
				});
				return;
			}
			GPGSWrapper.LoadDebugFromCloud(
				result => {

                    // Without a local value, a non-negative cloud value is adopted and cached. A
                    // negative one sets 0 for this session without saving it.
                    if(result >= 0)
					{
						_debugDevice = result;
						PlayerPrefs.SetInt (DEBUG_SAVE_KEY, _debugDevice);
					}
					else
					{
						_debugDevice = 0;
					}

					if(callback != null)
						callback();

				}
			);
		}
	}
}
