using System;
using System.Collections.Generic;
using System.Linq;
using PFExtensions;
using Garmerel.Native.Crossplatform;
using Garmerel.Server;
using UnityEngine;

namespace Log
{
	using GameServer = Garmerel.Server.GameServer;

	/// <summary>
	/// One player-action record. JsonUtility serializes it both for PlayerPrefs and for the message
	/// to the server, so only public fields are included.
	/// </summary>
	[System.Serializable]
	public class PlayerActionData
	{
		public long client_date; //#(bigint, required) - Дата по клиенту в мс (client_date_stamp * 1000), ОСН
		public long client_stamp; //#(bigint, required) - unix-времени по клиенту - ОСН
		public string platform; //#(string, required) - Платформа(android, iOs, tab, web) - ОСН
		public string platform_id; //#(string, required) - Для facebook fbId, для android - android-id и т.п - ОСН
		public int session_id; //#(int, required) - Номер сессии - ОСН
		public string country; //#(string, not required) - Определяется по ip или профайлу фейсбука - ОСН
		public string lang; //#(string, required) - Установленный язык(Если не определить язык, передавать default) - ОСН
		public string device; //#(string, required) - Модель устройства - ОСН
		public string os; //#(string, required) - OS устройства - ОСН
		public string os_version; //#(string, required) - Версия OS - ОСН
		public string browser; //#(string, not required) - Браузер - ОСН
		public string browser_version; //#(string, not required) - Версия брауузера - ОСН
		public string resolution; //#(string, required) - Разрешение экрана - ОСН
		public string runtime_version; //#(string, required) - Версия Unity - ОСН
		public string client_version; //#(string, required) - Версия клиента - ОСН
		public string library; //#(string, required) - Библиотека - ОСН
		public string sex; //#(string, required) - пол для facebook - ОСН
		public int age; //#(int, required) - количество лет пользователя - ОСН
		public long register_stamp; //#(bigint, required) - Дата регистрации - ОСН
		public string session_ref; //#(string, not required) - реферрал при старте - ОСН
		public string inviter_platform_id; //(string, not required) - Id того кто перезвал - ОСН
		public string inviter_register_ref; //#(string, not required) - реферрал при регистрации - ОСН
		public string inviter_register_stamp; //#(string, not required) - реферрал при регистрации - ОСН
		public int payments_amount; //#(int, required) - Сумма всех платежей - ОСН
		public int payments_count; //#(int, required) - Количество платежей - ОСН
		public int soft; //#(int, required) - ОСН
		public int hard; //#(int, required) - ОСН
		public int level_id_max; //#(int, required) - айди максимальной кампани и максимального уровня - ОСН
		public int level_max; //#(int, required) - айди максимальной кампани и максимального уровня - ОСН
		public int level; //#(int, required) - номер уровня в ткущей кампании - ОСН
		public int level_id; //#(int, required) - айди уровня в ткущей кампании - ОСН

		public string type; //#(string, required) - в будущем может быть много событий, поэтому нужен этот параметр - ОСН

		public int boost_id; //#(int, required) - id бустера ОСН
		public int chest_id; //#(int, required) - id шкатулки ОСН

		public int hero_id; //#(int, required) - id героя (вуду) ОСН
		public int tower_id; //#(int, required) - id башни (пандаплют) ОСН
		public int tower_gen; //#(int, required) - generationId башни - Поколение башни ОСН
		public int tower_lvl; //#(int, required) - level башни - Уровень башни ОСН
		public int skill_id; //#(int, required) - id улучшения (наблюдатель) ОСН
		public int soft_gain; //#(int, required) - ОСН
		public int hard_gain; //#(int, required) - ОСН
		public int soft_spend; //#(int, required) - ОСН
		public int hard_spend; //#(int, required) - ОСН
		public int lives_count; //#(int, required) - количество жизней - ОСН
		public int step; //#(int, required) - шаг в обучении или ежедневных наградах - ОСН
		public string status; //action type     //#(string, required) - start complete restart fail close buy skip send delete purchase_fail - ОСН
		public int achievement_id; //#(int, required) - id достижения (айди Ивенда) - ОСН
		public int duration; //#(int, required) - длительность матча - ОСН
		public string window_id; // popup из которого была открыта покупка бустера, шкатулки или нового вуду.
		public int bank_id; //#(int, required) - id банка - ОСН
		public int spot_id; //#(int) - id видео-рекламы из adSpots - ОСН

		public int[] start_towers; // Список стартовых башен.
		public int[] start_towers_lvl; // Список уровней стартовых башен.

		public int[] build_towers; // Список построенных башен.
		public int[] build_towers_stage; // Список улучшения построенных башен.

		public int push_id; // id Пуш уведомления - ОСН

		public int[] wave_lives; //## Список здоровий бандитов в волне

		public int[] reading_time; // Длительность того как долго игрок читал. Расчитывается исходя из длительности стадий

		public int heroes_level; // Уровень Героя 

		public int heroes_skill_level; // Уровень скилла 

		public int[] start_heroes_skill; //список навыков

		public int[] start_heroes_skill_level; //список уровней навыков
	}

	/// <summary>
	/// Queue of player-action records, mirrored in PlayerPrefs under PREFS_KEY. Records are sent
	/// oldest first, one request at a time.
	/// </summary>
	public class PlayerActionLog
	{
		/// <summary>
		/// The enum member name itself is sent as the record's "type" string, so renaming a member
		/// changes the data the server receives.
		/// </summary>
		public enum Type
		{
			boost_buy,
			boost_spend,
			level,
			daily,
			tutorial,
			heroes_buy,
			chest_buy,
			upgrade_tower,
			upgrade_skill,
			speed_up,
			achievement,
			dialogue,
			popup,
			notification,
			adtv,
			fortune,
			heroes
		}

		public const string PREFS_KEY = "PlayerActionData";

		private readonly LogManager _manager;
		private readonly List<PlayerActionData> _logList = new List<PlayerActionData>();

		private bool _isSending;

		public PlayerActionLog(LogManager logManager)
		{
			_manager = logManager;

			// A missing or empty save leaves the queue empty. Records restored here come before
			// any added later.
			var savedData = _manager.LoadFromPlayerPrefs<DataContainer>(PREFS_KEY);
			if (savedData == null) return;
			if (savedData.DataArray == null) return;

			_logList.Clear();
			_logList.AddRange(savedData.DataArray);
		}

		[Serializable]
		private class DataContainer
		{
			[SerializeField] public PlayerActionData[] DataArray;
		}

		/// <summary>
		/// Which arguments are read depends on the type. Price is required for boost_buy,
		/// boost_spend, heroes_buy and the upgrades. Drop is required for daily and achievement. Id
		/// must be a key in TowerTypeData.itemDic for upgrade_tower and a tower's speed_up.
		/// </summary>
		public void AddData(Type type, int id, ResourceData price, ResourceData drop, int livesCount, string status, int duration, string window, int towerComleteUpgradeId, int skillComleteUpgradeId, int hardCount, int[] buildTower, int[] buildTowerStage, int[] waveLives, int[] readingTime)
		{
			var data = Create(type);

			switch (type)
			{
				case Type.boost_buy:
					data.boost_id = id;
					data.hard_spend = price.Hard;
					data.window_id = window;
					break;
				case Type.boost_spend:
					data.boost_id = id;
					data.hard_spend = price.Hard;
					break;
				case Type.level:
					if (drop != null)
					{
						data.hard_gain = drop.Hard;
						data.soft_gain = drop.Soft;
					}

					data.lives_count = livesCount;
					data.duration = duration;
					data.status = status;

					// Only non-start level records carry the build and wave arrays.
					if (status != "start")
					{
						data.build_towers = buildTower;
						data.build_towers_stage = buildTowerStage;
						data.wave_lives = waveLives;
					}

					// When a hero is selected, its level and skill list are recorded, as they
					// stood when the record was made. Every skill id must be a key in
					// ModificatorTypeDic.
					if (Main.Instance.player.Model.currentHeroId > 0)
					{
						var heroId = Main.Instance.player.Model.currentHeroId;

						data.hero_id = heroId;

						if (Main.Instance.player.Model.heroUpgrade.ContainsKey(heroId))
						{
							var heroUpgrade = Main.Instance.player.Model.heroUpgrade[heroId];

							data.heroes_level = heroUpgrade.Level;
							data.start_heroes_skill = heroUpgrade.modificators.ToArray();
							// Skill levels line up by index with start_heroes_skill. For example,
							// skills [5, 9] give levels [level of 5, level of 9].
							data.start_heroes_skill_level = new int[data.start_heroes_skill.Length];
							for (int i = 0; i < data.start_heroes_skill.Length; i++)
							{
								int key = data.start_heroes_skill[i];
								ModificatorTypeData typeData = ModificatorTypeData.ModificatorTypeDic[key];
								data.start_heroes_skill_level[i] = typeData.level;
							}
						}
					}


					break;
				case Type.daily:
					data.step = id;
					data.hard_gain = drop.Hard;
					data.soft_gain = drop.Soft;
					break;
				case Type.tutorial:
					data.step = id;
					data.status = status;
					break;
				case Type.dialogue:
					data.step = id;
					data.status = status;
					data.reading_time = readingTime;
					break;
				case Type.heroes_buy:
					data.hero_id = id;
					data.hard_spend = price.Hard;
					data.window_id = window;
					break;
				case Type.chest_buy:
					data.chest_id = id;
					data.window_id = window;
					break;
				case Type.upgrade_tower:
					data.tower_id = id;
					data.tower_gen = TowerTypeData.itemDic[id].Generation;
					data.tower_lvl = TowerTypeData.itemDic[id].Level;
					data.soft_spend = price.Soft;
					break;
				case Type.upgrade_skill:
					data.skill_id = id;
					data.soft_spend = price.Soft;
					break;
				case Type.speed_up:
					data.tower_id = towerComleteUpgradeId;
					data.skill_id = skillComleteUpgradeId;
					// A skill's speed-up has no tower to look up.
					if (skillComleteUpgradeId == 0)
					{
						data.tower_gen = TowerTypeData.itemDic[id].Generation;
						data.tower_lvl = TowerTypeData.itemDic[id].Level;
					}
					data.hard_spend = hardCount;
					break;
				case Type.achievement:
					data.achievement_id = id;
					data.hard_gain = drop.Hard;
					data.soft_gain = drop.Soft;
					break;
				case Type.popup:
					data.status = status;
					data.bank_id = id;
					break;
				case Type.adtv:
					data.spot_id = id;
					break;
				case Type.notification:
					data.status = status;
					data.push_id = id;
					break;
				case Type.fortune:
					data.step = id;
					data.status = status;
					break;
				case Type.heroes:
					break;
				default:
					throw new ArgumentOutOfRangeException("type", type, null);
			}

			_logList.Add(data);

			// Cap the queue at MAX_TABLES by dropping the oldest record, so storage stays bounded
			// even if sends keep failing.
			if (_logList.Count > LogManager.MAX_TABLES)
			{
				_logList.RemoveAt(0);
			}
		}


		/// <summary>
		/// Hero events share the "heroes" type and are told apart by their status: level_up,
		/// skill_up or book.
		/// </summary>
		public void AddHeroUpgradeData(int heroId, int level)
		{
			var data = Create(Type.heroes);
			data.hero_id = heroId;
			data.status = "level_up";
			data.heroes_level = level;
			_logList.Add(data);

			Debug.Log("actionLogList.Count " + _logList.Count);

			if (_logList.Count > LogManager.MAX_TABLES)
			{
				_logList.RemoveAt(0);
			}
		}
		public void AddHeroSkillUpgradeData(int heroId, int skillId, int level)
		{
			var data = Create(Type.heroes);
			data.hero_id = heroId;
			data.status = "skill_up";
			data.skill_id = skillId;
			data.heroes_skill_level = level;
			_logList.Add(data);
			Debug.Log("actionLogList.Count " + _logList.Count);

			if (_logList.Count > LogManager.MAX_TABLES)
			{
				_logList.RemoveAt(0);
			}
		}
		public void AddHeroBookUseData(int heroId, int bookId)
		{
			var data = Create(Type.heroes);
			data.hero_id = heroId;
			data.status = "book";
			// For book use, the book id is stored in heroes_level.
			data.heroes_level = bookId;
			_logList.Add(data);
			Debug.Log("actionLogList.Count " + _logList.Count);
			if (_logList.Count > LogManager.MAX_TABLES)
			{
				_logList.RemoveAt(0);
			}
		}
		/// <summary>
		/// Fills the fields every record shares. Time stamps are multiplied by 1000, so a stamp of
		/// 1700000000 becomes 1700000000000.
		/// </summary>
		private PlayerActionData Create(Type type)
		{
			var data = new PlayerActionData
			{
				type = type.ToString(),
				client_date = PFExtension.GetDatestamp() * 1000L,
				client_stamp = PFExtension.GetTimestamp() * 1000L,
				platform = DeviceInfo.Platform,
				lang = Application.systemLanguage.ToString(),
				device = SystemInfo.deviceModel,
				os = SystemInfo.operatingSystemFamily.ToString(),
				os_version = SystemInfo.operatingSystem,
				resolution = $"{Screen.width}x{Screen.height}",
				client_version = DeviceInfo.BundleVersion,
			};

			// Game state is added only when Main exists. Otherwise those fields keep their
			// defaults.
			if (Main.Instance != null)
			{
				data.register_stamp = Main.Instance.registerStamp * 1000L;
				data.session_id = Main.Instance.sessionCount;
				data.payments_amount = Main.Instance.paymentAmount;
				data.payments_count = Main.Instance.paymentCount;
				data.level_id = Main.Instance.lastPlayedLocationId;
				// Level number is 0 when the last played level is not in LevelDic.
				data.level = LevelData.LevelDic.ContainsKey(Main.Instance.lastPlayedLevelId)
					? LevelData.LevelDic[Main.Instance.lastPlayedLevelId].numLevel
					: 0;

				if (Main.Instance.player != null && Main.Instance.player.Model != null)
				{
					var model = Main.Instance.player.Model;
					data.level_id_max = model.GetLastOpenedLocation();
					data.level_max = model.GetLastCompleteLevel();
					data.soft = model.currencyDict[(int)CurrencyTypeData.Type.Gold];
					data.hard = model.currencyDict[(int)CurrencyTypeData.Type.Ruby];
					// Every chosen tower id must be in TowerTypeData.itemDic, or building the
					// record throws.
					data.start_towers = model.choosedTowerList.Select(towerId => TowerTypeData.itemDic[towerId].rootGenId).ToArray();
					data.start_towers_lvl = model.choosedTowerList.Select(towerId => TowerTypeData.itemDic[towerId].Level).ToArray();
				}
			}

			return data;
		}

		/// <summary>
		/// Overwrites the whole saved queue with its current contents.
		/// </summary>
		public void SaveLog()
		{
			var container = new DataContainer
			{
				DataArray = _logList.ToArray()
			};

			_manager.SaveToPlayerPrefs(container, PREFS_KEY);
		}

		[Serializable]
		private class Message
		{
			public string type;
			public PlayerActionData data;
		}

		public void SendToServer()
		{
			if (_isSending)
				return;

			if (_logList.Count <= 0)
			{
				// An empty queue is still saved, which clears the stored copy.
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
			// The device id is stamped when the record is sent, not when it is created.
			data.platform_id = SharedPrefs.UniqueId;

			var message = new Message { type = data.type, data = data };
			query.Add("message", JsonUtility.ToJson(message));
			query.Add("authvars", SharedPrefs.Authvars);

			GameServer.Instance.TrySendRequest<string>(query, (status, respose) =>
			{
				// Success removes the head and sends the next record. Failure keeps the head for a
				// later retry. Either way, the queue is saved once the chain stops.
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
				return;
			});
		}
	}
}
