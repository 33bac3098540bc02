/*
 * Builds the session, player-action and payment loggers in Awake and routes game events to them.
 * Nearly every Process method makes one positional AddData call on the action log, whose type
 * argument decides which of the other arguments are read, and then saves the whole list to
 * PlayerPrefs. Only the four level methods also send at once; other actions wait for Load or
 * SendToServer to flush all three logs. Notification methods keep the last scheduled time per id
 * in PlayerPrefs to decide whether a send or a delete is worth logging.
 */
using System;
using Garmerel.Native.Crossplatform;
using PFExtensions;
using Garmerel.Server;
using UnityEngine;
using UnityEngine.Purchasing.Security;

namespace Log
{
	public class LogManager : MonoBehaviour
	{
		/// <summary>
		/// One shared zero-length array fills every unused array argument, so AddData gets non-null
		/// arrays without a new allocation per call.
		/// </summary>
		private static readonly int[] EmptyArray = new int[0];

		/// <summary>
		/// PlayerActionLog keeps at most this many entries and drops the oldest once an add goes
		/// past it.
		/// </summary>
		public const int MAX_TABLES = 100;

		/// <summary>
		/// These strings go into the action record's status field.
		/// </summary>
		public const string STOCK_CLOSE = "close";
		public const string STOCK_BUY = "buy";
		public const string SKIP = "skip";
		public const string NOTIFICATION_SEND = "send";
		public const string NOTIFICATION_APPLY = "apply";
		public const string NOTIFICATION_DELETE = "delete";

		/// <summary>
		/// Per-notification PlayerPrefs key prefix; for example, id 7 gives the key
		/// "LocalNotification_7".
		/// </summary>
		private const string NOTIFICATION_PREFS = "LocalNotification_";

		private SessionLog _sessionLog;
		private PlayerActionLog _playerActionLog;
		private PaymentLog _paymentLog;

		public LogManager()
		{
		}

		/// <summary>
		/// The loggers exist only after this runs. PlayerActionLog's constructor reloads unsent
		/// actions saved in PlayerPrefs by an earlier run.
		/// </summary>
		private void Awake()
		{
			_sessionLog = new SessionLog(this);
			_playerActionLog = new PlayerActionLog(this);
			_paymentLog = new PaymentLog(this);
		}

		/// <summary>
		/// Flushes whatever the loggers hold, including entries restored from PlayerPrefs.
		/// </summary>
		public void Load()
		{
			SendToServer();
		}

		/// <summary>
		/// Records a session entry with id 0 and sends the session log right away instead of
		/// waiting for the next flush.
		/// </summary>
		public void ProcessRegLog()
		{
			ProcessSessionLog(0);
			_sessionLog.SendToServer();
		}

		public void ProcessSessionLog(int sessionId)
		{
			// Of the methods here, only this one checks that Awake has already created the
			// loggers.
			if (_sessionLog == null) return;

			_sessionLog.AddData(sessionId);
			_sessionLog.SaveLog();
		}

		public void RemoveSession()
		{
			_sessionLog.RemoveLast();
		}

		public void SendToServer()
		{
			_sessionLog.SendToServer();
			_playerActionLog.SendToServer();
			_paymentLog.SendToServer();
		}

		/// <summary>
		/// PlayerActionLog's constructor treats a null result, or a null array inside it, as
		/// nothing saved.
		/// </summary>
		public T LoadFromPlayerPrefs<T>(string prefsKey)
		{
			return JsonUtility.FromJson<T>(PlayerPrefs.GetString(prefsKey, string.Empty));
		}

		/// <summary>
		/// Overwrites the key with the whole serialized object. Callers pass their full list, so
		/// the stored copy matches memory after each save.
		/// </summary>
		public void SaveToPlayerPrefs<T>(T data, string prefsKey)
		{
			var json = JsonUtility.ToJson(data);
			PlayerPrefs.SetString(prefsKey, json);
		}

		/// <summary>
		/// For boost_buy, AddData reads only id, price.Hard and window, so price must not be null.
		/// </summary>
		public void ProcessBoostBuyLog(int id, ResourceData price, string window)
		{
			_playerActionLog.AddData(PlayerActionLog.Type.boost_buy, id, price, null, 0, string.Empty, 0, window, 0, 0, 0, EmptyArray, EmptyArray, EmptyArray, EmptyArray);
			_playerActionLog.SaveLog();
		}

		public void ProcessBoostSpentLog(int id, ResourceData price)
		{
			_playerActionLog.AddData(PlayerActionLog.Type.boost_spend, id, price, null, 0, string.Empty, 0, string.Empty, 0, 0, 0, EmptyArray, EmptyArray, EmptyArray, EmptyArray);
			_playerActionLog.SaveLog();
		}

		/// <summary>
		/// Status "start" makes AddData skip the build-tower and wave arrays. This and the three
		/// level methods below are the only action events sent at once.
		/// </summary>
		public void ProcessLevelStartLog(int id)
		{
			_playerActionLog.AddData(PlayerActionLog.Type.level, id, null, null, 0, "start", 0, string.Empty, 0, 0, 0, EmptyArray, EmptyArray, EmptyArray, EmptyArray);
			_playerActionLog.SaveLog();
			_playerActionLog.SendToServer();
		}

		/// <summary>
		/// AddData checks drop for null on level records, so a level with no reward is allowed. It
		/// also adds the current hero and that hero's skills.
		/// </summary>
		public void ProcessLevelCompleteLog(int id, int[] buildTower, int[] buildTowerStage, int[] waveLives, int livesCount, int duration, ResourceData drop)
		{
			_playerActionLog.AddData(PlayerActionLog.Type.level, id, null, drop, livesCount, "complete", duration, string.Empty, 0, 0, 0, buildTower, buildTowerStage, waveLives, EmptyArray);
			_playerActionLog.SaveLog();
			_playerActionLog.SendToServer();
		}

		public void ProcessLevelRestartLog(int id, int[] buildTower, int[] buildTowerStage, int[] waveLives, int livesCount, int duration)
		{
			_playerActionLog.AddData(PlayerActionLog.Type.level, id, null, null, livesCount, "restart", duration, string.Empty, 0, 0, 0, buildTower, buildTowerStage, waveLives, EmptyArray);
			_playerActionLog.SaveLog();
			_playerActionLog.SendToServer();
		}

		public void ProcessLevelFailLog(int id, int[] buildTower, int[] buildTowerStage, int[] waveLives, int livesCount, int duration)
		{
			_playerActionLog.AddData(PlayerActionLog.Type.level, id, null, null, livesCount, "fail", duration, string.Empty, 0, 0, 0, buildTower, buildTowerStage, waveLives, EmptyArray);
			_playerActionLog.SaveLog();
			_playerActionLog.SendToServer();
		}

		/// <summary>
		/// The day is stored as step. AddData reads drop.Hard and drop.Soft without a null check,
		/// so drop is required.
		/// </summary>
		public void ProcessDailyLog(int day, ResourceData drop)
		{
			_playerActionLog.AddData(PlayerActionLog.Type.daily, day, null, drop, 0, string.Empty, 0, string.Empty, 0, 0, 0, EmptyArray, EmptyArray, EmptyArray, EmptyArray);
			_playerActionLog.SaveLog();
		}

		public void ProcessHeroBuyLog(int id, ResourceData price, string window)
		{
			_playerActionLog.AddData(PlayerActionLog.Type.heroes_buy, id, price, null, 0, string.Empty, 0, window, 0, 0, 0, EmptyArray, EmptyArray, EmptyArray, EmptyArray);
			_playerActionLog.SaveLog();
		}

		public void ProcessChestBuyLog(int id, string window)
		{
			_playerActionLog.AddData(PlayerActionLog.Type.chest_buy, id, null, null, 0, string.Empty, 0, window, 0, 0, 0, EmptyArray, EmptyArray, EmptyArray, EmptyArray);
			_playerActionLog.SaveLog();
		}

		public void ProcessTutorialLog(int id)
		{
			_playerActionLog.AddData(PlayerActionLog.Type.tutorial, id, null, null, 0, string.Empty, 0, string.Empty, 0, 0, 0, EmptyArray, EmptyArray, EmptyArray, EmptyArray);
			_playerActionLog.SaveLog();
		}

		/// <summary>
		/// Shares the tutorial type with ProcessTutorialLog. The two differ only by status SKIP
		/// versus an empty status.
		/// </summary>
		public void ProcessTutorialSkipLog(int id)
		{
			_playerActionLog.AddData(PlayerActionLog.Type.tutorial, id, null, null, 0, SKIP, 0, string.Empty, 0, 0, 0, EmptyArray, EmptyArray, EmptyArray, EmptyArray);
			_playerActionLog.SaveLog();
		}

		/// <summary>
		/// readingTime goes in the last array slot and is stored as reading_time.
		/// </summary>
		public void ProcessDialogLog(int id, int[] readingTime)
		{
			_playerActionLog.AddData(PlayerActionLog.Type.dialogue, id, null, null, 0, string.Empty, 0, string.Empty, 0, 0, 0, EmptyArray, EmptyArray, EmptyArray, readingTime);
			_playerActionLog.SaveLog();
		}

		public void ProcessDialogSkipLog(int id)
		{
			_playerActionLog.AddData(PlayerActionLog.Type.dialogue, id, null, null, 0, SKIP, 0, string.Empty, 0, 0, 0, EmptyArray, EmptyArray, EmptyArray, EmptyArray);
			_playerActionLog.SaveLog();
		}

		public void ProcessUpgradeTowerLog(int id, ResourceData price)
		{
			_playerActionLog.AddData(PlayerActionLog.Type.upgrade_tower, id, price, null, 0, string.Empty, 0, string.Empty, 0, 0, 0, EmptyArray, EmptyArray, EmptyArray, EmptyArray);
			_playerActionLog.SaveLog();
		}

		public void ProcessUpgradeSkillLog(int id, ResourceData price)
		{
			_playerActionLog.AddData(PlayerActionLog.Type.upgrade_skill, id, price, null, 0, string.Empty, 0, string.Empty, 0, 0, 0, EmptyArray, EmptyArray, EmptyArray, EmptyArray);
			_playerActionLog.SaveLog();
		}

		/// <summary>
		/// The tower id fills both the main id and the tower slot. A zero skill slot makes AddData
		/// look up the generation and level in TowerTypeData.itemDic[tower.Id]. hardCount is
		/// recorded as hard_spend.
		/// </summary>
		public void ProcessUpgradeTowerSpeedUpLog(TowerTypeData tower, int hardCount)
		{
			_playerActionLog.AddData(
				PlayerActionLog.Type.speed_up,
				tower.Id,
				null,
				null,
				0,
				string.Empty,
				0,
				string.Empty,
				tower.Id,
				0,
				hardCount,
				EmptyArray,
				EmptyArray,
				EmptyArray,
				EmptyArray);
			_playerActionLog.SaveLog();
		}

		/// <summary>
		/// The skill slot must be nonzero, because AddData treats a zero skill slot as a tower
		/// speed-up and looks id up in TowerTypeData.itemDic.
		/// </summary>
		public void ProcessUpgradeSkillSpeedUpLog(int id, int hardCount)
		{
			// The skill id fills the skill slot and also the main id.
			_playerActionLog.AddData(
				PlayerActionLog.Type.speed_up,
				id,
				null,
				null,
				0,
				string.Empty,
				0,
				string.Empty,
				0,
				id,
				hardCount,
				EmptyArray,
				EmptyArray,
				EmptyArray,
				EmptyArray);
			_playerActionLog.SaveLog();
		}
		public void ProcessAchieveLog(int id, ResourceData drop)
		{
			_playerActionLog.AddData(PlayerActionLog.Type.achievement, id, null, drop, 0, string.Empty, 0, string.Empty, 0, 0, 0, EmptyArray, EmptyArray, EmptyArray, EmptyArray);
			_playerActionLog.SaveLog();
		}

		/// <summary>
		/// The id is stored as bank_id. isBuy chooses "buy" and false chooses "close".
		/// </summary>
		public void ProcessStockLog(int id, bool isBuy)
		{
			_playerActionLog.AddData(PlayerActionLog.Type.popup, id, null, null, 0, isBuy ? STOCK_BUY : STOCK_CLOSE, 0, string.Empty, 0, 0, 0, EmptyArray, EmptyArray, EmptyArray, EmptyArray);
			_playerActionLog.SaveLog();
		}

		public void ProcessAdsLog(int id)
		{
			_playerActionLog.AddData(PlayerActionLog.Type.adtv, id, null, null, 0, string.Empty, 0, string.Empty, 0, 0, 0, EmptyArray, EmptyArray, EmptyArray, EmptyArray);
			_playerActionLog.SaveLog();
		}

		/// <summary>
		/// spinIndex is stored as step, and status is passed through unchanged.
		/// </summary>
		public void ProcessFortuneLog(int spinIndex, string status)
		{
			_playerActionLog.AddData(PlayerActionLog.Type.fortune, spinIndex, null, null, 0, status, 0, string.Empty, 0, 0, 0, EmptyArray, EmptyArray, EmptyArray, EmptyArray);
			_playerActionLog.SaveLog();
		}

		/// <summary>
		/// The hero events use dedicated add methods that create heroes records with the fixed
		/// statuses "level_up", "skill_up" and "book".
		/// </summary>
		public void ProcessHeroUpgradeLog(int heroId, int level)
		{
			_playerActionLog.AddHeroUpgradeData(heroId, level);
			_playerActionLog.SaveLog();
		}

		public void ProcessHeroSkillUpgradeLog(int heroId, int skillId, int level)
		{
			_playerActionLog.AddHeroSkillUpgradeData(heroId, skillId, level);
			_playerActionLog.SaveLog();
		}

		/// <summary>
		/// The book id is stored in the heroes_level field.
		/// </summary>
		public void ProcessHeroBookUseLog(int heroId, int bookId)
		{
			_playerActionLog.AddHeroBookUseData(heroId, bookId);
			_playerActionLog.SaveLog();
		}

		public void CheckStartFromNotification()
		{
			var launch = LocalNotification.GetLaunchNotification();
			// A positive id means the app was opened from that notification. It is logged with
			// status apply.
			if (launch > 0)
			{
				_playerActionLog.AddData(PlayerActionLog.Type.notification, launch, null, null, 0, NOTIFICATION_APPLY, 0, string.Empty, 0, 0, 0, EmptyArray, EmptyArray, EmptyArray, EmptyArray);
				_playerActionLog.SaveLog();
			}
		}

		public void UpdateNotification(int id, int time)
		{
			var key = NOTIFICATION_PREFS + id;

			var oldValue = PlayerPrefs.GetInt(key, 0);
			// The new time is stored before the comparison, so the next call compares against it.
			PlayerPrefs.SetInt(key, time);

			// A send is logged only the first time or when the time moves later by more than 60.
			// For example, old 1000 and new 1030 logs nothing, while new 1100 logs. An earlier
			// time gives a negative gap and logs nothing.
			if (oldValue == 0 || time - oldValue > 60)
			{
				_playerActionLog.AddData(PlayerActionLog.Type.notification, id, null, null, 0, NOTIFICATION_SEND, 0, string.Empty, 0, 0, 0, EmptyArray, EmptyArray, EmptyArray, EmptyArray);
				_playerActionLog.SaveLog();
			}
		}

		public void CancelNotification(int id)
		{
			// The platform notification is cancelled even when nothing gets logged.
			LocalNotification.Cancel(id);

			var key = NOTIFICATION_PREFS + id;

			var oldValue = PlayerPrefs.GetInt(key, 0);
			if (oldValue <= 0)
				return;

			// Times stored before the current session started are ignored. The key is not cleared,
			// so cancelling the same id again logs again if it still qualifies.
			if (oldValue < Main.Instance.startSessionStamp)
				return;

			_playerActionLog.AddData(PlayerActionLog.Type.notification, id, null, null, 0, NOTIFICATION_DELETE, 0, string.Empty, 0, 0, 0, EmptyArray, EmptyArray, EmptyArray, EmptyArray);
			_playerActionLog.SaveLog();
		}

		/// <summary>
		/// The pack id is resolved to a bank id. Both overloads hand off to PaymentLog, which
		/// queues the purchase and sends it immediately.
		/// </summary>
		public void VerifyPurchase(string packId, GooglePlayReceipt receipt)
		{
			_paymentLog.AddPurchase(BankTypeData.GetByPackId(packId), receipt);
		}

		public void VerifyPurchase(int bankTypeId, string productStoreSpecificId, string packageName, string purchaseToken)
		{
			_paymentLog.AddPurchase(bankTypeId, productStoreSpecificId, packageName, purchaseToken);
		}

	}
}
