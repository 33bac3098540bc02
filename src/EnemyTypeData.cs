/*
 * Builds enemy type definitions from server library items into the static EnemyTypeDic, keyed by
 * id. The constructor copies each field, checks ranges with assertions, scales speed, and resolves
 * tags, abilities and resists. Tags and resists are looked up through TagTypeData, ResistTypeData
 * and ModificatorTypeData, so those must be loaded before Load runs. Load clears the dictionary
 * first, so a second call replaces every entry.
 */
using System.Collections.Generic;
using System.Linq;
public class EnemyTypeData
{
	public const int Imp = 1;
	public const int Matyeriy = 2;
	public const int LilFatty = 5;
	public const int DemonFrog = 6;
	public const int Cerber = 11;
	public const int Giant = 15;
	public const int Baloon = 31;
	public const int BoomImp = 32;
	public const int Undead = 34;

	public readonly List<AbilityData> abilityList = new List<AbilityData>(1);
	public readonly List<ResistTypeData> resistList = new List<ResistTypeData>(1);
	public readonly List<TagTypeData> tagList = new List<TagTypeData>();
	public readonly int id;
	public readonly int rootId;
	public readonly int rank;
	public readonly string title;
	public readonly string description;
	public readonly string asset;
	public readonly int hp;
	public readonly float speed;
	public readonly int damageBase;
	public readonly int distanceToFlag;

    public readonly ResourceData drop;

    public EnemyTypeData(GameServer.EnemyLibItem libItem)
	{
		id = libItem.id;
		rootId = libItem.rootEnemyId;
		// rootId must be positive and no greater than the enemy's own id, so a variant always
		// points back to an equal or lower id.
		Debug.AssertFormat(0 < rootId && rootId <= id, "Enemy id {0} rootEnemyId {1} !", id, rootId);
		rank = libItem.rank;
		Debug.AssertFormat(1 <= rank && rank <= 4, "Enemy id {0} rank {1} (1..4)", id, rank);

		title = libItem.title;
		description = libItem.description;
		asset = libItem.asset;

		hp = libItem.hp;
		Debug.AssertFormat(hp>0, "Enemy id {0} hp=={1} !", id, hp);
		// The library stores speed in tenths, so a value of 25 becomes 2.5.
		speed = libItem.speed*0.1f;
		Debug.AssertFormat(speed>0, "Enemy id {0} speed {1} <= 0", id, speed);
		damageBase = libItem.damageBase;
		Debug.AssertFormat(damageBase >= 1, "Enemy id {0} damageBase {1} <= 0", id, damageBase);
		distanceToFlag = libItem.distanceToFlag;
		// Together with the next check, this keeps distanceToFlag within 16..96 inclusive.
		Debug.AssertFormat(distanceToFlag >= 16, "Enemy id {0} distanceToFlag {1} < 16", id, distanceToFlag);
		Debug.AssertFormat(distanceToFlag <= 96, "Enemy id {0} distanceToFlag {1} > 96", id, distanceToFlag);

		foreach (int tag in libItem.tag)
		{
			tagList.Add(TagTypeData.TagTypeDic[tag]);
		}
		Debug.AssertFormat(libItem.tag.Length > 0, "Enemy id {0} has {1} tags", id, libItem.tag.Length);

		Debug.AssertFormat(libItem.abilityList.Length > 0, "Enemy id {0} Have {1} abilities", id, libItem.abilityList.Length);
		Debug.AssertFormat(libItem.abilityList.All(a => a.modificatorList.Length>0), "Enemy {0} has zero modificators", id);
		Debug.AssertFormat(libItem.abilityList.All(a => a.modificatorList.All(m => ModificatorTypeData.ModificatorTypeDic.ContainsKey(m))), "Enemy {0} has not existing modificator", id);
		// Each ability gets its position in the source array as its index, so the first one is
		// index 0.
		for (int i = 0; i < libItem.abilityList.Length; i++)
		{
			abilityList.Add(new AbilityData(i, libItem.abilityList[i]));
		}
		Debug.AssertFormat(libItem.abilityList.Length > 0, "Enemy id {0} Have {1} resists", id, libItem.resistList.Length);
		foreach (int i in libItem.resistList)
		{
			Debug.AssertFormat(ResistTypeData.ResistTypeDic.ContainsKey(i), "Enemy id {0} Can't find resist id {1}", id, i);
			// The indexer still runs after a failed check, so an unknown resist id throws
			// KeyNotFoundException here.
			resistList.Add(ResistTypeData.ResistTypeDic[i]);
		}

		drop = new ResourceData(libItem.drop, string.Format("EnemyTypeData {0}", id));
        // The drop list must have at least one entry that is not empty.
        Debug.AssertFormat(drop.ResourceList.Count > 0 && drop.ResourceList.Any(item => !item.IsEmpty), "Enemy id {0} drop list is empty", id);
    }

	/// <summary>
	/// Scans the tag list for the flying tag id on each call.
	/// </summary>
	public bool IsFlying => tagList.Any(f => f.id == TagTypeData.FLYING_ENEMY);

	public static readonly Dictionary<int, EnemyTypeData> EnemyTypeDic = new Dictionary<int, EnemyTypeData>();
	public static void Load(GameServer.JSONContainer lib)
	{
		EnemyTypeDic.Clear();
		foreach (GameServer.EnemyLibItem libItem in lib.response.enemy)
		{
			// Add throws ArgumentException when two library items share an id.
			EnemyTypeDic.Add(libItem.id, new EnemyTypeData(libItem));
		}
	}
}
