/*
 * Loads map chapters (zones) from the server library, each with a type, bundle link, background
 * id, unlock needs and a list of location icons placed on the chapter map. The icons store only a
 * position and an icon id; everything else about a location is read on demand from
 * LocationData.IconDic, so LocationData must be loaded before those properties are used. Static
 * helpers search across chapters to find a chapter by location, collect bundle links up to a
 * location, and produce the fragment drop sequence in chapter and dot order.
 */
using GameServer;
using System.Collections.Generic;
using System.Linq;

public class ChapterData
{
    public const int FIRST_ID = 3;
    public const int SECOND_ID = 4;
    public const int THIRD_ID = 5;
    public const int FORTH_ID = 7;

    public const string BasicType = "basic";
    public const string EventType = "event";

    public static readonly Dictionary<int, ChapterData> ChapterDic = new Dictionary<int, ChapterData>();

    public readonly List<INeedItem> NeedList = new List<INeedItem>();

    public readonly int Id;

    public readonly string Title;

    public readonly string Description;

    public readonly ChapterType Type;

    public readonly string PlatformAction;

    public readonly string BundleLink;

    public readonly int BgImageId;

    /// <summary>
    /// Filled by the constructor in library order.
    /// </summary>
    public List<LocationIcon> LocationList = new List<LocationIcon>();
    public int dotId;

    public ChapterData(ZoneLibItem libItem)
	{
	    dotId = libItem.zoneNumber;
	    Id = libItem.id;
	    Title = libItem.title;
	    Description = libItem.description;
	    // "basic" maps to Basic, "event" to Events and anything else to Unknow; the comparison is
	    // exact and case-sensitive.
	    Type = libItem.type == BasicType ? ChapterType.Basic : libItem.type == EventType ? ChapterType.Events : ChapterType.Unknow;
	    PlatformAction = libItem.platformAction;
		BundleLink = libItem.andLink;
	    BgImageId = libItem.map.bgId;
        foreach (var location in libItem.map.levelIcon) {
            var n = new LocationIcon() {
                X = location.x,
                Y = location.y,
                IconId = location.iconId,
                Width =  location.width,
                Height = location.height,
            };

            LocationList.Add(n);
        }
        // Fills NeedList from the library needs through InventoryModel.
        InventoryModel.LoadFromLib(NeedList, libItem.needs);
    }

    public static void Load(JSONContainer lib) {
        ChapterDic.Clear();

        foreach (var item in lib.response.zone) {
            ChapterDic.Add(item.id, new ChapterData(item));
        }
    }

    /// <summary>
    /// Returns the id of the first chapter that has an icon with this id. When none has, it falls
    /// back to the first key in the dictionary, which throws if no chapters are loaded.
    /// </summary>
    public static int GetChapterByLocation(int locationId)
    {
        foreach (var chapter in ChapterDic.Values)
        {
            if (chapter.LocationList.Any(location => location.IconId == locationId))
            {
                return chapter.Id;
            }
        }

        return ChapterDic.First().Key;
    }

    /// <summary>
    /// Collects the bundle links of chapters in dictionary order, up to and including the chapter
    /// that holds this location. It then adds the links of location icons up to the location's icon
    /// id. Contains compares by reference because LocationIcon does not override Equals, so the
    /// location must be one of the loaded instances.
    /// </summary>
    public static string[] GetByLocation(LocationIcon location)
    {
        var result = new List<string>();
        
        foreach (var chapter in ChapterDic.Values)
        {
            if (!string.IsNullOrEmpty(chapter.BundleLink))
            {
                result.Add(chapter.BundleLink);
            }
            if (chapter.LocationList.Contains(location))
            {
                // For the first chapter and a dot below 4, the chapter links gathered so far are
                // dropped.
                if (chapter.Id == FIRST_ID && location.DotId < 4)
                {
                    result.Clear();
                }
                break;
            }
        }
        
        foreach (var loc in LocationData.IconDic.Values)
        {
            if (string.IsNullOrEmpty(loc.BundleLink))
            {
                continue;
            }
            // Icons with empty links are skipped before this check; the loop stops at the first
            // linked icon whose id exceeds the target, and icons after it are not examined.
            if (loc.id > location.IconId)
            {
                break;
            }
            result.Add(loc.BundleLink);
        }
        return result.ToArray();
    }
    
    /// <summary>
    /// Searches this chapter's own LocationList for the given dot id and returns null when none
    /// matches. It also returns null when Main.Instance is absent or its current chapter id is not
    /// loaded.
    /// </summary>
    public LocationIcon GetLocationByDotID(int dotId)
    {
        if (Main.Instance == null)
        {
            return null;
        }
        ChapterData chapter;
        if (!ChapterDic.TryGetValue(Main.Instance.ChapterId, out chapter))
        {
            return null;
        }
        
        foreach (var location in LocationList)
        {
            if (location.DotId == dotId)
            {
                return location;
            }
        }
        return null;
    }

    /// <summary>
    /// Returns the first icon across all chapters with this icon id, or null.
    /// </summary>
    public static LocationIcon GetLocationByIconId(int iconId)
    {
        return ChapterDic.Values.SelectMany(chpter => chpter.LocationList).FirstOrDefault(f => f.IconId == iconId);
    }

    /// <summary>
    /// Lazily yields one fragment type id for each unit of quantity, walking chapters by ascending
    /// id and their icons by ascending dot id and using each icon's first level. For example, a
    /// drop with quantity 3 of type 7 yields 7, 7, 7; icons without a first level are skipped.
    /// </summary>
    public static IEnumerable<int> GetFragmentSequence()
    {
        foreach (var chapter in ChapterDic.Values.OrderBy(item => item.Id))
        {
            foreach (var locationIcon in chapter.LocationList.OrderBy(item => item.DotId))
            {
                var level = locationIcon.GetLevel(0);
                if (level == null)
                {
                    continue;
                }
                foreach (var fragmentDrop in level.Drop.Fragment)
                {
                    for (var i = 0; i < fragmentDrop.Quantity; i++)
                    {
                        yield return fragmentDrop.TypeId;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Map placement of one location; the other properties read LocationData.IconDic by IconId on
    /// every access and throw if the id is missing.
    /// </summary>
    public class LocationIcon
    {
        public float X;

        public float Y;

        public int IconId;

        public float Width;

        public float Height;

        public List<int> LevelList { get { return LocationData.IconDic[IconId].levelList; } }

        public LevelData GetLevel(int index) {
            var icon = LocationData.IconDic[IconId];
            return icon.GetLevel(index);
        }

        public string Title {
            get { return LocationData.IconDic[IconId].title; }
        }

        public string Description {
            get { return LocationData.IconDic[IconId].description; }
        }

        public int DotId {
            get { return LocationData.IconDic[IconId].dotId; }
        }

        public List<int> BuffOfferList
        {
            get { return LocationData.IconDic[IconId].buffOfferList; }
        }

        public override string ToString() {
            var loIcon = LocationData.IconDic[IconId];
            return string.Format("{0} ({1})", loIcon.title, IconId);
        }
    }

    public enum ChapterType
    {
        Unknow,

        Basic,

        Events,
    }
}
