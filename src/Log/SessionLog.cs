using System;
using System.Collections.Generic;
using System.Linq;
using Garmerel.Native.Crossplatform;
using PFExtensions;
using UnityEngine;

namespace Log
{
	using Garmerel.Server;
	using GameServer = Garmerel.Server.GameServer;

	/// <summary>
	/// Queue of session records, mirrored in PlayerPrefs under PREFS_KEY and sent oldest first as
	/// "session" stat.log messages, one request at a time. Session 0 is the registration record.
	/// </summary>
	public class SessionLog
	{
		public const string PREFS_KEY = "SessionData";
		public const string TYPE = "session";

		private readonly LogManager _manager;
		private readonly List<SessionData> _logList = new List<SessionData>();

		private bool _isSending;

		public SessionLog(LogManager logManager)
		{
			_manager = logManager;

			var savedData = _manager.LoadFromPlayerPrefs<DataContainer>(PREFS_KEY);
			if (savedData == null || savedData.DataArray == null) return;

			_logList.AddRange(savedData.DataArray);
		}

		[Serializable]
		private class DataContainer
		{
			[SerializeField] public SessionData[] DataArray;
		}

		[Serializable]
		private class Message
		{
			public string type;
			public SessionData data;
		}

		/// <summary>
		/// Records the session as it stands now: its length, the time away before it, the device
		/// and the player's state. Past MAX_TABLES records the oldest is dropped.
		/// </summary>
		public void AddData(int sessionId)
		{
			var data = new SessionData
			{
				client_date = PFExtension.GetDatestamp() * 1000L,
				client_stamp = PFExtension.GetTimestamp() * 1000L,
				platform = DeviceInfo.Platform,
				session_id = sessionId,
				lang = Application.systemLanguage.ToString(),
				device = SystemInfo.deviceModel,
				os = SystemInfo.operatingSystemFamily.ToString(),
				os_version = SystemInfo.operatingSystem,
				op_memory = SystemInfo.systemMemorySize,
				gr_memory = SystemInfo.graphicsMemorySize,
				resolution = string.Format("{0}x{1}", Screen.width, Screen.height),
				client_version = DeviceInfo.BundleVersion,
			};

			var main = Main.Instance;
			if (main != null)
			{
				data.register_stamp = main.registerStamp * 1000L;
				data.payments_amount = main.paymentAmount;
				data.payments_count = main.paymentCount;
				data.inactivity = main.inactivitySessionStamp;
				data.duration = main.DuratioSessionStamp;
				data.level_id = main.lastPlayedLocationId;
				data.level = LevelData.LevelDic.ContainsKey(main.lastPlayedLevelId)
					? LevelData.LevelDic[main.lastPlayedLevelId].numLevel
					: 0;

				if (main.player != null && main.player.Model != null)
				{
					var model = main.player.Model;
					data.level_id_max = model.GetLastOpenedLocation();
					data.level_max = model.GetLastCompleteLevel();
					data.soft = model.currencyDict[(int)CurrencyTypeData.Type.Gold];
					data.hard = model.currencyDict[(int)CurrencyTypeData.Type.Ruby];
					data.boost_id = model.buffDict.Keys.ToArray();
					data.boost_count = model.buffDict.Values.ToArray();
				}
			}

			_logList.Add(data);
			if (_logList.Count > LogManager.MAX_TABLES)
			{
				_logList.RemoveAt(0);
			}
		}

		public void SaveLog()
		{
			_manager.SaveToPlayerPrefs(new DataContainer { DataArray = _logList.ToArray() }, PREFS_KEY);
		}

		/// <summary>
		/// Drops the newest record: the one written when the game was paused, if the pause turned
		/// out to be short.
		/// </summary>
		public void RemoveLast()
		{
			if (_logList.Count <= 0) return;

			_logList.RemoveAt(_logList.Count - 1);
			SaveLog();
		}

		public void SendToServer()
		{
			if (_isSending)
				return;

			if (_logList.Count <= 0)
			{
				SaveLog();
				return;
			}

			_isSending = true;

			var query = new Query
			{
				platform = DeviceInfo.Platform,
				method = "stat.log"
			};

			var data = _logList[0];
			data.platform_id = SharedPrefs.UniqueId;

			query.Add("message", JsonUtility.ToJson(new Message { type = TYPE, data = data }));
			query.Add("authvars", SharedPrefs.Authvars);

			GameServer.Instance.TrySendRequest<string>(query, (status, respose) =>
			{
				// As in PlayerActionLog: success removes the head and sends the next one; failure
				// keeps it for a later send.
				if (status == GameServer.ResponseStatus.Ready && _logList.Count > 0)
				{
					_logList.RemoveAt(0);

					if (_logList.Count > 0)
					{
						_isSending = false;
						SendToServer();
						return;
					}
				}

				_isSending = false;
				SaveLog();
			});
		}
	}
}
