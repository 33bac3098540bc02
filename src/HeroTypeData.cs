/*
 * Builds hero definitions from server library items into HeroTypeDic, keyed by hero id. Each hero
 * gets one Property per level entry, holding that level's stats, its first ability and its
 * resists. A separate hero-level ability list keeps only abilities whose first modificator has
 * prev equal to 0. Tags, resists and modificators are resolved through their own type
 * dictionaries, which must be loaded first. GetByPackId searches the loaded heroes by their pack
 * string.
 */
using System.Collections.Generic;
using System.Linq;

public class HeroTypeData
{
	public const int ChaplainBlondy = 2;
	public const int AbbotDrunkel = 3;
	public const int CardinalBorgia = 4;
	public const int Erelim = 5;
	public const int Mad_O_Shon = 7;
	public const int Esmeralda = 8;
	public const int Pimpy = 9;
	public const int Viking = 10;
	public const int Sisters = 11;

	/// <summary>
	/// Stats for one hero level, taken from a single props entry of the library item.
	/// </summary>
	public class Property
	{
		public readonly int level;
		public readonly int hp;
		public readonly float hpregen;
		public readonly int radiusFocus;
		public readonly float speed;
		public readonly int experience;

		public readonly List<AbilityData> abilityList = new List<AbilityData>();
		public readonly List<ResistTypeData> resistList = new List<ResistTypeData>();
		public Property(GameServer.HeroLibItem.Props libItem, int id)
		{
			level = libItem.level;
			hp = libItem.hp;
			// Regeneration and speed are stored in tenths, so a value of 15 becomes 1.5.
			hpregen = libItem.hpregen * 0.1f;
			radiusFocus = libItem.radiusFocus;
			speed = libItem.speed * 0.1f;
			experience = libItem.experience;

			Debug.AssertFormat(hp > 0, "Hero id {0} lvl {1} hp {2} <= 0", id, level, hp);
			Debug.AssertFormat(speed > 0, "Hero id {0} lvl {1} speed {2} <= 0", id, level, speed);
			Debug.AssertFormat(libItem.abilityList.All(a => a.modificatorList.Length>0), "Hero {0} lvl {1} has zero modificators", id, level);
			Debug.AssertFormat(libItem.abilityList.All(a => a.modificatorList.All(m => ModificatorTypeData.ModificatorTypeDic.ContainsKey(m))), "Hero {0} has not existing modificator", id);
			// Only the level's first ability is kept, and the Damage, Cooldown and Range shortcuts
			// below read it.
			abilityList.Add(new AbilityData(0, libItem.abilityList[0]));
			Debug.AssertFormat(libItem.resistList.Length > 0, "Hero {0} lvl {1} Have {2} resists", id, level, libItem.resistList.Length);
			foreach (int resist in libItem.resistList)
			{
				Debug.AssertFormat(ResistTypeData.ResistTypeDic.ContainsKey(resist), "There is no resist id {0}, check hero id {1} lvl {2}",  resist, id, level);
                // Unknown resist ids are skipped after the check, so resistList can end up shorter
                // than the source list.
                if (ResistTypeData.ResistTypeDic.TryGetValue(resist, out ResistTypeData item))
                    resistList.Add(ResistTypeData.ResistTypeDic[resist]);
            }
		}

		public int Damage => abilityList[0].Damage;
		public int Cooldown => abilityList[0].Cooldown;
		public int Range => abilityList[0].Range;
		public int Hp => hp;
	}

	public readonly int id;
	public readonly string title;
	public readonly string description;
	public readonly int radiusExp2;
	public readonly int respawnCooldown;
	public readonly int distanceToFlag;
	public readonly ResourceData price;

	public string packId;

	public List<TagTypeData> tagList = new List<TagTypeData>();

	public readonly List<Property> propertyList = new List<Property>();
	public readonly List<AbilityData> abilityList = new List<AbilityData>();

	private HeroTypeData(GameServer.HeroLibItem libItem)
	{
		id = libItem.id;
		title = libItem.title;
		description = libItem.description;

		foreach (int tag in libItem.tag)
		{
			tagList.Add(TagTypeData.TagTypeDic[tag]);
		}
		Debug.AssertFormat(libItem.tag.Length > 0, "hero id {0} has {1} tags", id, libItem.tag.Length);

		// Stores the square of the radius, so 300 becomes 90000.
		radiusExp2 = libItem.radiusExp * libItem.radiusExp;
		Debug.AssertFormat(libItem.radiusExp > 256, "hero id {0} radiusExp {1} <= 256", id, libItem.radiusExp);

		respawnCooldown = libItem.respawnCooldown;
		Debug.AssertFormat(respawnCooldown > Viking, "hero id {0} respawnCooldown {1} <= 10", id, respawnCooldown);

		distanceToFlag = libItem.distanceToFlag;
		Debug.AssertFormat(distanceToFlag >= 16, "hero id {0} distanceToFlag {1} < 16", id, distanceToFlag);
		Debug.AssertFormat(distanceToFlag <= 96, "hero id {0} distanceToFlag {1} > 96", id, distanceToFlag);

		price = new ResourceData(libItem.price);

		// Properties keep the order of the props array, so propertyList[0] is the first listed
		// level.
		foreach (GameServer.HeroLibItem.Props propsItem in libItem.props)
		{
			propertyList.Add(new Property(propsItem, id));
		}

		for (int i = 0; i < libItem.abilityList.Length; i++)
		{
            // An ability is kept only when its first modificator id is known, not null, and has
            // prev equal to 0. The index i stays its position in the source array, so the kept
            // indices can have gaps.
            if (ModificatorTypeData.ModificatorTypeDic.TryGetValue(libItem.abilityList[i].modificatorList[0], out var mod) && mod != null && mod.prev == 0)
            {
                abilityList.Add(new AbilityData(i, libItem.abilityList[i]));
            }
            Debug.AssertFormat(libItem.abilityList[i].modificatorList.Length > 0, "Hero {0} ability {1} modificatorList is Empty", id, i);
		}
		packId = libItem.packId;
	}

	/// <summary>
	/// Always returns true, whatever the hero.
	/// </summary>
	public bool IsPaid => true;

	/// <summary>
	/// Returns the id of the first loaded hero whose packId equals the argument, or 0 when none
	/// match. With several matches, the result depends on the dictionary's enumeration order.
	/// </summary>
	public static int GetByPackId(string packId)
	{
		foreach (HeroTypeData item in HeroTypeDic.Values)
		{
			if (item.packId == packId)
				return item.id;
		}
		return 0;
	}

	public static readonly Dictionary<int, HeroTypeData> HeroTypeDic = new Dictionary<int, HeroTypeData>();
	public static void Load(GameServer.JSONContainer lib)
	{
		HeroTypeDic.Clear();
		foreach (GameServer.HeroLibItem libItem in lib.response.hero)
		{
			// Add throws ArgumentException when two heroes share an id.
			HeroTypeDic.Add(libItem.id, new HeroTypeData(libItem));
		}
	}
}
