namespace Log
{
	/// <summary>
	/// One session record, serialized with JsonUtility, so only public fields reach the payload.
	/// All its fields are public and default to zero or null when not set. Timestamps use the same
	/// millisecond convention as the player-action records. The inviter fields are strings, stamp
	/// included, so a numeric stamp must be turned into text before it is assigned.
	/// </summary>
	[System.Serializable]
	public class SessionData
	{
		public long client_date; //#(bigint, required) - Дата по клиенту в мс (client_date_stamp * 1000), ОСН
		public long client_stamp; //#(bigint, required) - unix-времени по клиенту - ОСН
		public string platform; //#(string, required) - Платформа(android, iOs, tab, web) - ОСН
		public string platform_id; //#(string, required) - Для facebook fbId, для android - android-id и т.п - ОСН
		public int session_id; //#(int, required) - Номер сессии - ОСН
		public string country; //#(string, not required) - Определяется по ip или профайлу фейсбука - ОСН
		public string lang; //#(string, required) - Установленный язык(Если не определить язык, передавать default) - ОСН
		public string device; //#(string, required) - модель устройства - ОСН
		public string os; //#(string, required) - OS устройства - ОСН
		public string os_version; //#(string, required) - версия OS - ОСН
		public int op_memory; //#(int, required) - объем оперативной памяти в мегабайтах - ОСН
		public int gr_memory; //#(int, required) - объем видеопамяти в мегабайтах - ОСН
		public string browser; //#(string, not required) - браузер - ОСН
		public string browser_version; //#(string, not required) - версия брауузера - ОСН
		public string resolution; //#(string, required) - разрешение экрана - ОСН
		public string runtime_version; //#(string, required) - версия Unity - ОСН
		public string client_version; //#(string, required) - версия клиента - ОСН 
		public string library; //#(string, required) - библиотека - ОСН
		public string sex; //#(string, required) - пол для facebook - ОСН
		public int age; //#(int, required) - количество лет пользователя - ОСН
		public long register_stamp; //#(bigint, required) - дата регистрации - ОСН
		public string session_ref; //#(string, not required) - реферрал при старте - ОСН

		public string inviter_platform_id; //(string, not required) - Id того кто перезвал - ОСН
		public string inviter_register_ref; //#(string, not required) - реферрал при регистрации - ОСН
		public string inviter_register_stamp; //#(string, not required) - реферрал при регистрации - ОСН

		public int boost_price; // Айди слова для показа Всплывающих окон на старте.

		public int payments_amount; //#(int, required) - сумма всех платежей - ОСН
		public int payments_count; //#(int, required) - количество платежей - ОСН
		public int soft; //#(int, required) - количество золота - ОСН
		public int hard; //#(int, required) - количество гемов - ОСН
		public int level_id_max; //#(int, required) - айди максимальной кампани и максимального уровня - ОСН
		public int level_max; //#(int, required) - айди максимальной кампани и максимального уровня - ОСН
		public int level; //#(int, required) - номер уровня в ткущей кампании - ОСН 
		public int level_id; //#(int, required) - айди уровня в ткущей кампании - ОСН

        public int inactivity; //#(int, required) - длительность игры без активности - ОСН

		/// <summary>
		/// Duration is in seconds, unlike the millisecond timestamps.
		/// </summary>
		public int duration; //#(int, required) - длительность сессии в сек - ОСН

		/// <summary>
		/// boost_id and boost_count are separate arrays.
		/// </summary>
		public int[] boost_id; //#(int, required) - id бустера - ОСН
		public int[] boost_count; //#(int, required) - количество купленных бустеров 
	}
}
