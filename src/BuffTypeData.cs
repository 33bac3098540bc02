/*
 * Loads buff definitions from the server library into the static itemDic, keyed by buff id. Each
 * buff keeps its first ability, its prices, its drop and its tags, plus a prevId link to an
 * earlier grade. Load builds every entry first and then fills each nextGradeList, so entries link
 * up whatever order the library lists them in. The upgrade timing members read the player's start
 * timestamp and compare it with the current time. TagTypeData and ModificatorTypeData must be
 * loaded before Load, because the constructor looks up tags and checks modificators in their
 * dictionaries.
 */
using System.Linq;
using System.Collections.Generic;
public class BuffTypeData
{
	public const int HolyRockId = 10;
	public const int IndulgentsId = 11;
	public const int OffertoryId = 12;

	public const int ArchangelId = 13;
	public const int PopesCortegeId = 14;


	public static readonly int[] RallyMonk = new[] {2, 7, 8, 9};
	public static readonly int[] HollyBooze = new[] {1, 3, 4, 5};
	public static readonly int[] WithoutAOE = new[] { IndulgentsId, OffertoryId };
	public static readonly int[] AchievementUseAll = new int[] { HolyRockId, IndulgentsId, OffertoryId, ArchangelId, PopesCortegeId };
	/// <summary>
	/// Takes the first entry of each group array, so it holds {1, 2}.
	/// </summary>
	public static readonly int[] FIRST_GRADES = new[] { HollyBooze[0], RallyMonk[0] };
	public int id;
	public string title;
	public string description;
	public int prevId;

	public readonly AbilityData ability;
	public readonly List<TagTypeData> tagList = new List<TagTypeData>();
	public bool usePath;

	public readonly ResourceData price;
	public readonly ResourceData technologyPrice;
	public readonly ResourceData drop;

	public readonly int technologyTime;
	public readonly int grade;
	public readonly List<BuffTypeData> nextGradeList = new List<BuffTypeData>();

	/// <summary>
	/// The assertions check every ability in the library item, but only the first one is kept in
	/// ability.
	/// </summary>
	public BuffTypeData(GameServer.BuffLibItem libItem)
	{
		id = libItem.id;
		title = libItem.title;
		description = libItem.description;

		Debug.AssertFormat(libItem.abilityList.Length > 0, "Buff {0} has {1} ability", id, libItem.abilityList.Length);
		Debug.AssertFormat(libItem.abilityList.All(a => a.modificatorList.Length>0), "Buff {0} has zero modificators", id);
		Debug.AssertFormat(libItem.abilityList.All(a => a.modificatorList.All(m => ModificatorTypeData.ModificatorTypeDic.ContainsKey(m))), "Buff {0} has not existing modificator", id);
		ability = new AbilityData(0, libItem.abilityList[0]);
		prevId = libItem.prevId;

		technologyPrice = new ResourceData(libItem.technologyPrice);
		price = new ResourceData(libItem.price);
		technologyTime = libItem.technologyTime;
		grade = libItem.grade;
		drop = new ResourceData(libItem.drop, string.Format("BuffTypeData {0}", id));

		usePath = libItem.usePath;
		foreach (int tag in libItem.tag)
		{
			// The dictionary indexer throws KeyNotFoundException for a tag id that TagTypeData has
			// not loaded.
			tagList.Add(TagTypeData.TagTypeDic[tag]);
		}
	}


	/// <summary>
	/// True when the id appears in either group array, for example 3 in HollyBooze or 8 in
	/// RallyMonk.
	/// </summary>
	public bool IsAbility => HollyBooze.Contains(id) || RallyMonk.Contains(id);

	public float BulletSpeed => ability.Cooldown;
	public float Range => ability.Range;
	public float Damage => ability.Damage;

	/// <summary>
	/// Walks the prevId chain recursively until it reaches an entry whose prevId is 0. For example,
	/// if 7 has prevId 2 and 2 has prevId 0, the result for 7 is 2.
	/// </summary>
	public int FirstGradeId => prevId == 0 ? id : itemDic[prevId].FirstGradeId;

	public static readonly Dictionary<int, BuffTypeData> itemDic = new Dictionary<int, BuffTypeData>();
	public static void Load(GameServer.JSONContainer lib)
	{
		// Clearing first lets a reload replace the old entries, and Add throws on a duplicate id.
		itemDic.Clear();
		foreach (GameServer.BuffLibItem item in lib.response.buff)
		{
			itemDic.Add(item.id, new BuffTypeData(item));
		}

		// This second pass needs every entry in place so the prevId lookup can find grades listed
		// later.
		foreach (GameServer.BuffLibItem item in lib.response.buff)
		{
			if (item.prevId != 0)
			{
				itemDic[item.prevId].nextGradeList.Add(itemDic[item.id]);
			}
		}

		foreach (BuffTypeData item in itemDic.Values)
		{
			Debug.AssertFormat(item.prevId == 0 || itemDic.ContainsKey(item.prevId), "Buff id {0} not exist, check buff id {1} nextId", item.prevId, item.id);
		}
	}

	public bool IsUpgradeComplete => LeftedTimeUpgradeComplete <= 0;

	public int LeftedTimeUpgradeComplete
	{
		get
		{
			int startUpgradeTimestamp = Main.Instance.player.Model.GetAbilityGradeInfo(this).startUpgradeTimestamp;
			// For example, a start of 1000, a technologyTime of 300 and a current time of 1200
			// leave 100, and the value goes negative once the time has passed.
			return startUpgradeTimestamp + technologyTime - PFExtensions.PFExtension.GetTimestamp();
		}
	}

	/// <summary>
	/// Integer division drops partial minutes, so 119 seconds count as 1 minute and return 2. For
	/// 600 seconds, 10 minutes gives (int)21.28 = 21. For 1200 seconds, 20 minutes uses the upper
	/// line and gives (int)35.67 = 35.
	/// </summary>
	public int GetCompleteUpgradeHardCount(int lefttedTimeStamp)
	{
		int minute = lefttedTimeStamp / 60;
		if (minute <= 1) return 2;
		else if (minute >= 15) return (int)(0.734752f * minute + 20.9787f);
		else return (int)(2.14286f * minute - 0.142857f);
	}

	/// <summary>
	/// Stops at the first id from AchievementUseAll that is missing from buffList and logs that
	/// buff's title, so an empty list returns false. Every listed id must be in itemDic, or the
	/// title lookup throws.
	/// </summary>
	public static bool CheckAllBuff(List<int> buffList)
	{
		foreach (int buffID in AchievementUseAll)
		{
			var check = buffList.Contains(buffID);
			if (!check)
			{
				Debug.LogFormat("Использовать все бафы: {0} - еще не использовался!", itemDic[buffID].title);
				return false;
			}
		}
		return true;
	}
}
