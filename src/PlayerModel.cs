/*
 * Holds the player's whole progress in memory. It reads a JSON save from PlayerPrefs and unpacks
 * it into dictionaries and lists for locations, currencies, fragments, tower and ability grades,
 * achievements and many flags, then answers game queries from them. The constructor loads the
 * save, keeps it as currentData and runs Load. Load seeds every known currency and fragment type
 * with zero before applying saved counts, so price checks can index those dictionaries directly.
 * Progress queries combine this state with static tables such as ChapterData, LocationData,
 * LevelData, TowerTypeData and BuffTypeData. Drop methods build rewards lazily and draw random
 * fragments weighted by how many of each type can still be obtained.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PlayerModel
{
    public Action onCurrencyChange;

	public const string PREFS_KEY = "UserData";
    public const int DAILY_BONUS_MAX_DAYS_COUNT = 20;
    public const int DAILY_BONUS_DAYS_COUNT = 14;
    public const int START_PANEL_ADS_TIMER_STAMP = 1800;
    public const int COMPLETE_UPGRADE_TOWER_MAX_ADS_COUNT = 4;
    public const int COMPLETE_UPGRADE_TOWER_RESET_STAMP = 3600;
    public const int COMPLETE_UPGRADE_TOWER_STAMP_CUT = 1800;
    public const int ACTION_SHOW_INTERVAL = 86400;
    public const int LOW_MEMOTY_SIZE = 1512;

    // This fields will be save in PlayerPrefs.
    [SerializeField] private readonly PlayerSave playerPrefsData;
    /// <summary>
    /// The save object that Save serialises. The constructor points it at the loaded save before
    /// Load runs, because Load reads heroUpgrade from it and may call Save.
    /// </summary>
    [SerializeField] public PlayerSave currentData;

    public State currentState = State.FirstRun;
    public Platform currentPlatform = Platform.None;
    public int dataVersion;
    public int day;
    public int currentHeroId;
    public LastChanceAd lastChanceAd;
    /// <summary>
    /// Save slot whose enum name is appended to PREFS_KEY whenever this instance writes to
    /// PlayerPrefs.
    /// </summary>
    private SaveType currentSave;
    public int startLevelPanelAdsStampFinished;
    public int fortuneLastSpinStamp;
    public string currentTutorialScenario;
    public int lastActionShowStamp;
    public int towerSlotUnlockCount;
    public QualityType currentQuality = QualityType.recommended;
    public bool showRatePanelAfterThirdLevel;
    public DailyBonusInfo dailyBonus;
    public bool HasLowMemory { get; set; } //девайс с низкой памятью

    /// <summary>
    /// Progress per location id. Load adds a key only for locations that the save lists and
    /// LocationData.IconDic knows. IsLocationComplete and IsChapterComplete treat the mere presence
    /// of a key as completion.
    /// </summary>
    public readonly Dictionary<int, LocationProgress> LocationDict = new Dictionary<int, LocationProgress>();
    public readonly List<int> boughtHeroList = new List<int>();
	/// <summary>
	/// Hero progress keyed by hero id. It is filled from the save in Load and read by
	/// GetHeroUpgradeModificator.
	/// </summary>
	public Dictionary<int, HeroUpgrade> heroUpgrade = new Dictionary<int, HeroUpgrade>();
    public readonly List<int> choosedTowerList = new List<int>();
    /// <summary>
    /// Amount held per currency type id. Load seeds every CurrencyTypeData id with 0, so HasPrice,
    /// HasGold and HasRuby can use the indexer for any known id.
    /// </summary>
    public readonly Dictionary<int, int> currencyDict = new Dictionary<int, int>();
    public readonly Dictionary<int, int> fragmentDict = new Dictionary<int, int>();
    /// <summary>
    /// Fragments already handed out per fragment type. GetRandomDrop subtracts these from each
    /// type's total, so random drops of a type stop once its full quantity has been given.
    /// </summary>
    public readonly Dictionary<int, int> fragmentDropDict = new Dictionary<int, int>();
	/// <summary>
	/// Owned count per buff id. The constructor adds a zero entry for every BuffTypeData id that
	/// the save did not supply.
	/// </summary>
	public readonly Dictionary<int, int> buffDict = new Dictionary<int, int>();
    /// <summary>
    /// Tower upgrade lines keyed by root type id. Each GradeInfo lists one grade id per generation,
    /// and most queries treat the last entry as the line's current grade.
    /// </summary>
    public readonly Dictionary<int, GradeInfo> gradeDict = new Dictionary<int, GradeInfo>();
    /// <summary>
    /// Ability upgrade lines keyed by the ability's first grade id. This matches the FirstGradeId
    /// lookups in GetAbilityGradeInfo and AddAbilityGradeInfo.
    /// </summary>
    public readonly Dictionary<int, GradeInfo> abilityDict = new Dictionary<int, GradeInfo>();
    public readonly Dictionary<int, AchievementInfo> achievementDic = new Dictionary<int, AchievementInfo>();
    /// <summary>
    /// Chapters unlocked by payment. IsChapterOpen returns true for these without checking
    /// requirements, and CanUnlock returns false for them.
    /// </summary>
    public readonly List<int> unlockedByMoneyChapter = new List<int>();
    public readonly List<int> readAboutEnemyList = new List<int>();
    public readonly List<int> readAboutTowerList = new List<int>();
    public readonly List<int> readAboutHintList = new List<int>();
    public readonly List<int> usedBuffType = new List<int>();
    public readonly List<int> dialogShownList = new List<int>();
    public readonly List<int> enemyListAvailable = new List<int>();
    public readonly BankActionSave BankAction = new BankActionSave();
    public readonly List<int> levelAchievedAppsflyerLogSended = new List<int>();

    public AdsShowInfo adsShowInfo = new AdsShowInfo();

    /// <summary>
    /// Hint ids already shown, grouped by level id, restored from the save's hintShown entries.
    /// </summary>
    public Dictionary<int, List<int>> hintShown = new Dictionary<int, List<int>>();
    public readonly List<int> chapterPreviewShownList = new List<int>();

    public readonly List<string> googleAchievmentsUnlocked = new List<string>();

    public readonly List<int> chapterWasClikedOnChapterSceneList = new List<int>();

    public readonly List<string> boughtUnconsumableList = new List<string>();

    /// <summary>
    /// The order matters: currentData must be set before Load because Load reads
    /// currentData.heroUpgrade and can call Save, which writes currentData.
    /// </summary>
    public PlayerModel(SaveType save = SaveType.First)
    {
        currentSave = save;
        playerPrefsData = LoadFromPlayerPrefs(currentSave);

        currentData = playerPrefsData;

        Load(currentData);

        // This runs after Load, so buff counts restored from the save are kept. Every other
        // BuffTypeData id gets a zero entry, so lookups by any known buff id find a value.
        foreach (BuffTypeData buff in BuffTypeData.itemDic.Values)
        {
            if (!buffDict.ContainsKey(buff.id))
            {
                buffDict.Add(buff.id, 0);
            }
        }
    }

    /// <summary>
    /// Overwrites the stored slot with a fresh new game rather than deleting the key. The
    /// dictionaries of this instance keep their current contents.
    /// </summary>
    public void Clear()
    {
        ClearPlayerPrefs();
        ClearCloud();
    }

    /// <summary>
    /// Builds a blank save stamped with the device SDK version and seeded with 550 of currency type
    /// 5, the type that HasGold and EnougthSoft check.
    /// </summary>
    private static PlayerSave CreateNewGame()
    {
        var result = new PlayerSave();
        result.sdkVersion = Garmerel.Native.Crossplatform.DeviceInfo.SDKVersion;
        result.currencies.Add(new PlayerSave.Currency(5, 550));

        return result;
    }

    /// <summary>
    /// Counts the chapter's locations that have at least levelType completed flags. For example,
    /// flags [true, false, true] hold two completions, so that location counts for levelType 1 or 2
    /// but not for 3. Locations without progress never count. An unknown chapterId throws from the
    /// ChapterDic indexer.
    /// </summary>
    public int CompleteChapter(int chapterId, int levelType)
    {
        int completedCount = 0;
        foreach (var data in ChapterData.ChapterDic[chapterId].LocationList)
        {
            if (LocationDict.ContainsKey(data.IconId))
            {
                if (LocationDict[data.IconId].levelCompleteList.Where(isComplete => isComplete).ToList().Count >= levelType)
                {
                    completedCount++;
                }
            }
        }
        return completedCount;
    }

    /// <summary>
    /// For each buff entry, multiplies the hard part of its technology price by the owned count and
    /// adds the results up. For example, 3 owned at a hard price of 10 adds 30. A buff id missing
    /// from BuffTypeData.itemDic makes the indexer throw.
    /// </summary>
    public int GetBuffTechologyPriceSum()
    {
        return buffDict.Sum(item => BuffTypeData.itemDic[item.Key].technologyPrice.Hard * item.Value);
    }

    /// <summary>
    /// Collects every level of each open location, in the order ChapterDic and each chapter's
    /// LocationList enumerate. It relies on IsLocationOpen, so a bad location id is logged and
    /// skipped.
    /// </summary>
    public List<int> GetAllOpenedLevelIds()
    {
        List<int> allOpenedLevelIdList = new List<int>();
        foreach (var chapter in ChapterData.ChapterDic.Values)
        {
            foreach (var location in chapter.LocationList)
            {
                if (IsLocationOpen(location.IconId))
                {
                    allOpenedLevelIdList.AddRange(location.LevelList);
                }
            }
        }
        return allOpenedLevelIdList;
    }

    /// <summary>
    /// Turns saved completion flags into level ids by pairing index i of levelCompleteList with
    /// index i of the location's levelList.
    /// </summary>
    public List<int> GetCompletedLeveList()
    {
        var levelIdCompleteList = new List<int>();

        foreach (var location in LocationDict)
        {
            // Load keeps only ids that IconDic contains, so this lookup finds every key present in
            // LocationDict.
            var locationData = LocationData.IconDic[location.Key];
            var levelList = locationData.levelList;
            var levelCompleteList = location.Value.levelCompleteList;

            for (int i = 0; i < levelCompleteList.Count; i++)
            {
                if (levelCompleteList[i])
                {
                    levelIdCompleteList.Add(levelList[i]);
                }
            }
        }
        return levelIdCompleteList;
    }

    /// <summary>
    /// Within each chapter, adds the first level of an open location only when its dotId beats the
    /// highest dotId seen so far in that chapter. For example, open locations with dotIds 1, 3, 2
    /// add the first and the second but skip the third. The result is the last id added across all
    /// chapters.
    /// </summary>
    public int GetLastOpenedBaseLevel()
    {
        var locationdIdList = new List<int>();

        foreach (var chapter in ChapterData.ChapterDic.Values)
        {
            int maxDot = 0;
            foreach (var location in chapter.LocationList)
            {
                if (IsLocationOpen(location.IconId) && LocationData.IconDic.ContainsKey(location.IconId) && LocationData.IconDic[location.IconId].dotId > maxDot)
                {
                    locationdIdList.Add(location.LevelList[0]);
                    maxDot = LocationData.IconDic[location.IconId].dotId;
                }
            }
        }

        // LastOrDefault gives 0 when no location is open, and callers test for that value.
        return locationdIdList.LastOrDefault();
    }

    /// <summary>
    /// Returns the numLevel of the last opened base level, or 0 when that id is 0 or missing from
    /// LevelData.LevelDic.
    /// </summary>
    public int GetLastCompleteLevel()
    {
        int lastLoadedLevelId = GetLastOpenedBaseLevel();

        if (LevelData.LevelDic.ContainsKey(lastLoadedLevelId))
        {
            return LevelData.LevelDic[lastLoadedLevelId].numLevel;
        }
        return 0;
    }

    /// <summary>
    /// Maps the last opened base level back to its location. With nothing open, it falls back to
    /// the first location of the first chapter in ChapterDic's enumeration order.
    /// </summary>
    public int GetLastOpenedLocation()
    {
        int lastLoadedLevelId = GetLastOpenedBaseLevel();
        if (lastLoadedLevelId != 0)
        {
            return LocationData.GetLocationByLevel(lastLoadedLevelId).id;
        }
        else
        {
            var chapter = ChapterData.ChapterDic.Values.First();
            if (chapter == null)
            {
                return 0;
            }
            return chapter.LocationList[0].IconId;
        }
    }

    /// <summary>
    /// A location is open when every Level requirement in its needList is complete. Other
    /// requirement types are ignored, so a location with no Level requirements is open. An unknown
    /// id or a null table entry logs an error and counts as closed.
    /// </summary>
    public bool IsLocationOpen(int id)
    {
        LocationData location;
        if (!LocationData.IconDic.TryGetValue(id, out location))
        {
            Debug.LogErrorFormat("В главе указаны несуществующая локация {0}. Обнови кеш в админке", id);
            return false;
        }
        if (location == null)
        {
            Debug.LogErrorFormat("В главе указаны несуществующая локация {0}. Обнови кеш в админке", id);
            return false;
        }

        foreach (var requirement in location.needList)
        {
            var type = requirement.NeedType;
            switch (type)
            {
                case NeedType.Level:
                    LevelNeedItem level = (LevelNeedItem)requirement;
                    if (!IsLevelComplete(level.Id))
                    {
                        return false;
                    }
                    break;
                default:
                    break;
            }
        }
        return true;
    }

    /// <summary>
    /// Takes a level id, not a location id. It reports whether the enclosing location has any
    /// progress entry at all, regardless of which of its flags are set.
    /// </summary>
    public bool IsLocationComplete(int levelId)
    {
        LocationData location = LocationData.GetLocationByLevel(levelId);
        if (location == null)
        {
            return false;
        }
        return LocationDict.ContainsKey(location.id);
    }

    /// <summary>
    /// A money unlock overrides the requirements. Otherwise, only Level requirements are checked,
    /// exactly as in IsLocationOpen. An unknown chapter id is never open.
    /// </summary>
    public bool IsChapterOpen(int chapterId)
    {
        if (!ChapterData.ChapterDic.ContainsKey(chapterId))
        {
            return false;
        }
        if (unlockedByMoneyChapter.Contains(chapterId))
        {
            return true;
        }

        var chapter = ChapterData.ChapterDic[chapterId];
        foreach (var requirement in chapter.NeedList)
        {
            var type = requirement.NeedType;
            switch (type)
            {
                case NeedType.Level:
                    LevelNeedItem level = (LevelNeedItem)requirement;
                    if (!IsLevelComplete(level.Id))
                    {
                        return false;
                    }
                    break;
                default:
                    break;
            }
        }
        return true;
    }

    /// <summary>
    /// True when every location in the chapter has a progress entry, whatever its flags. An unknown
    /// chapterId throws from the ChapterDic indexer.
    /// </summary>
    public bool IsChapterComplete(int chapterId)
    {
        foreach (var location in ChapterData.ChapterDic[chapterId].LocationList)
        {
            if (!LocationDict.ContainsKey(location.IconId))
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Finds the level's position in its location's levelList and reads the flag at the same
    /// position in the saved progress. A location without progress counts as not complete.
    /// </summary>
    public bool IsLevelComplete(int levelId)
    {
        LocationData location = LocationData.GetLocationByLevel(levelId);
        LocationProgress locationProgress;
        if (LocationDict.TryGetValue(location.id, out locationProgress))
        {
            int levelIndex = location.levelList.IndexOf(levelId);
            return locationProgress.levelCompleteList[levelIndex];
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Complete once the tracked value reaches the achievement's target. For example, 10 of 10 is
    /// complete and 9 of 10 is not. Untracked achievements are incomplete.
    /// </summary>
    public bool IsAchieveComplete(AchievementData data)
    {
        AchievementInfo achievementInfo;
        if (achievementDic.TryGetValue(data.id, out achievementInfo))
        {
            return achievementInfo.currentValue >= data.value;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// True only when a tracked achievement has its drop marked as collected.
    /// </summary>
    public bool IsAchieveRewarded(AchievementData data)
    {
        AchievementInfo achievementInfo;
        if (achievementDic.TryGetValue(data.id, out achievementInfo))
        {
            return achievementInfo.dropIsGot;
        }
        else
        {
            return false;
        }
    }

    public int GetAchieveCurrentValue(AchievementData data)
    {
        return achievementDic.ContainsKey(data.id) ? achievementDic[data.id].currentValue : 0;
    }

    /// <summary>
    /// Counts the tracked locations whose ability flag at index is false, whether or not that level
    /// is marked complete. It also changes the stored progress.
    /// </summary>
    public int CompleteWithoutAbilityCount(int index)
    {
        int count = 0;
        foreach (var currentLocationProgress in LocationDict.Values)
        {
            // Pads both flag lists with false up to index + 1 so the index read below cannot go
            // out of range. The padding stays in LocationProgress afterwards.
            while (currentLocationProgress.levelCompleteList.Count <= index)
            {
                currentLocationProgress.levelCompleteList.Add(false);
            }
            while (currentLocationProgress.useAbilityList.Count <= index)
            {
                currentLocationProgress.useAbilityList.Add(false);
            }
            if (!currentLocationProgress.useAbilityList[index])
            {
                count++;
            }
        }
        return count;
    }

    /// <summary>
    /// Only chapters already unlocked by money are refused. Every other chapter, open or not, can
    /// be unlocked.
    /// </summary>
    public bool CanUnlock(ChapterData chapter)
    {
        if (unlockedByMoneyChapter.Contains(chapter.Id))
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// TryGetValue leaves count at 0 for an unknown buff, and a negative stored count is reported
    /// as 0.
    /// </summary>
    public int GetCurrentCount(BuffTypeData data)
    {
        int count;
        buffDict.TryGetValue(data.id, out count);

        if (count < 0)
        {
            count = 0;
        }
        return count;
    }

    /// <summary>
    /// Counts achievements that are complete but whose drop is not yet collected. Entries missing
    /// from AchievementData.itemDic are logged and skipped.
    /// </summary>
    public int AchievementRewardsCount
    {
        get
        {
            int count = 0;
            foreach (var item in achievementDic)
            {
                AchievementData data;
                if (AchievementData.itemDic.TryGetValue(item.Key, out data))
                {
                    if (!item.Value.dropIsGot && item.Value.currentValue >= data.value)
                    {
                        count++;
                    }
                }
                else
                {
                    Debug.LogErrorFormat("Can't find AchievementData {0} from achievementDic", item.Key);
                }
            }
            return count;
        }
    }

    /// <summary>
    /// For each tower line and each ability line whose newest grade has finished upgrading, counts
    /// the next grades whose technology price the player can pay now. Lines with no grades or an
    /// unknown newest grade are skipped.
    /// </summary>
    public int TechnologyAvailableCount
    {
        get
        {
            int count = 0;
            foreach (GradeInfo info in gradeDict.Values)
            {
                if (info.generationGradeList.Count == 0)
                {
                    continue;
                }
                TowerTypeData currentData;
                if (!TowerTypeData.itemDic.TryGetValue(info.generationGradeList.Last(), out currentData))
                {
                    Debug.LogErrorFormat("Can't find currentGradeID {0} in TowerTypeDic", info.generationGradeList);
                    continue;
                }
                if (!currentData.IsUpgradeComplete)
                {
                    continue;
                }
                foreach (var nextData in currentData.nextGradeList)
                {
                    if (HasPrice(nextData.technologyPrice.ResourceList))
                    {
                        count++;
                    }
                }
            }
            foreach (GradeInfo info in abilityDict.Values)
            {
                if (info.generationGradeList.Count == 0)
                {
                    continue;
                }
                BuffTypeData currentData;
                if (!BuffTypeData.itemDic.TryGetValue(info.generationGradeList.Last(), out currentData))
                {
                    Debug.LogErrorFormat("Can't find currentGradeID {0} in TowerTypeDic", info.generationGradeList);
                    continue;
                }
                if (!currentData.IsUpgradeComplete)
                {
                    continue;
                }
                foreach (var nextData in currentData.nextGradeList)
                {
                    if (HasPrice(nextData.technologyPrice.ResourceList))
                    {
                        count++;
                    }
                }
            }
            return count;
        }
    }

    public bool IsDialogShown(int id)
    {
        return dialogShownList.Contains(id);
    }

    public bool IsEnemyAvailable(int id)
    {
        return enemyListAvailable.Contains(id);
    }

    public bool IsOldSdk
    {
        get { return false; }
    }

    /// <summary>
    /// For each grade in the tower's line, taken from the gradeDict of Main.Instance.player.Model
    /// and not from this instance, keeps grades that have a next level whose technology price is
    /// affordable. The tower's rootTypeId must be present in that dictionary.
    /// </summary>
    public List<int> GetAllAvalableTowerFromBranch(TowerTypeData tower)
    {
        List<int> towerList = new List<int>();
        foreach (var child in Main.Instance.player.Model.gradeDict[tower.rootTypeId].generationGradeList)
        {
            if (TowerTypeData.itemDic[child].NextLevel != null && HasPrice(TowerTypeData.itemDic[child].NextLevel.technologyPrice.ResourceList))
            {
                towerList.Add(child);
            }
        }
        return towerList;
    }

    /// <summary>
    /// Every currency and fragment price must be covered quantity times over. For example, a price
    /// of 100 with quantity 3 needs 300, so holding 250 fails. Other resource kinds are ignored, so
    /// an empty list passes.
    /// </summary>
    public bool HasPrice(IEnumerable<IResourceItem> requirementList, int quantity = 1)
    {
        foreach (var item in requirementList)
        {
            if (item is CurrencyPriceData)
            {
                CurrencyPriceData price = item as CurrencyPriceData;
                // This uses the indexer with no fallback, so a currency or fragment type not
                // seeded by Load throws instead of failing the check.
                var currencyMoney = currencyDict[price.TypeId];
                if (currencyMoney < price.Quantity * quantity)
                {
                    return false;
                }
            }
            else if (item is FragmentPriceData)
            {
                FragmentPriceData price = item as FragmentPriceData;
                var fragmentCount = fragmentDict[price.typeData.id];
                if (fragmentCount < price.Quantity * quantity)
                {
                    return false;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// The same check as HasPrice but limited to fragment prices, so currency costs are ignored.
    /// </summary>
    public bool HasFragment(IEnumerable<IResourceItem> requirementList, int quantity = 1)
    {
        foreach (var item in requirementList)
        {
            if (item is FragmentPriceData)
            {
                FragmentPriceData price = item as FragmentPriceData;
                var fragmentCount = fragmentDict[price.typeData.id];
                if (fragmentCount < price.Quantity * quantity)
                {
                    return false;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Checks only currency prices of type 5. Every other resource is skipped, so a list without
    /// such a price passes.
    /// </summary>
    public bool HasGold(IEnumerable<IResourceItem> requirementList, int quantity = 1)
    {
        foreach (var item in requirementList)
        {
            if (item is CurrencyPriceData)
            {
                CurrencyPriceData price = item as CurrencyPriceData;
                if (price.TypeId != 5)
                {
                    continue;
                }
                var currencyMoney = currencyDict[price.TypeId];
                if (currencyMoney < price.Quantity * quantity)
                {
                    return false;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Checks only currency prices of type 2, ignoring everything else, in the same way as HasGold.
    /// </summary>
    public bool HasRuby(IEnumerable<IResourceItem> requirementList, int quantity = 1)
    {
        foreach (var item in requirementList)
        {
            if (item is CurrencyPriceData)
            {
                CurrencyPriceData price = item as CurrencyPriceData;
                if (price.TypeId != 2)
                {
                    continue;
                }
                var currencyMoney = currencyDict[price.TypeId];
                if (currencyMoney < price.Quantity * quantity)
                {
                    return false;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Compares the stored amount of currency type 2 with the goal. A missing entry gives false
    /// instead of throwing.
    /// </summary>
    public bool EnougthHard(int goalHardCount)
    {
        return currencyDict.Count > 0 && currencyDict.ContainsKey(2) && !(currencyDict[2] < goalHardCount);
    }

    /// <summary>
    /// Compares the stored amount of currency type 5 with the goal in the same way as EnougthHard.
    /// </summary>
    public bool EnougthSoft(int goalSoftCount)
    {
        return currencyDict.Count > 0 && currencyDict.ContainsKey(5) && !(currencyDict[5] < goalSoftCount);
    }

    /// <summary>
    /// A fragment check that always uses a multiplier of one. Non-fragment items are ignored.
    /// </summary>
    public bool EnougthFragment(IEnumerable<IResourceItem> requirementList)
    {
        foreach (var item in requirementList)
        {
            if (item is FragmentPriceData)
            {
                FragmentPriceData price = item as FragmentPriceData;
                var fragmentCount = fragmentDict[price.typeData.id];
                if (fragmentCount < price.Quantity)
                {
                    return false;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// An iterator that yields the level's fixed non-fragment drops first, then one merged entry
    /// per fragment type. The fragment entries combine fixed fragments with randomDropCount random
    /// ones.
    /// </summary>
    public IEnumerable<IResourceItem> GetLevelDrop(LevelData level)
    {
        Dictionary<int, int> dropDic = new Dictionary<int, int>(5);

        foreach (var dropItem in level.Drop.ResourceList)
        {
            if (dropItem.ResourceType != ResourceType.Fragment)
            {
                yield return dropItem;
            }
            else
            {
                // Dictionary.Add throws if the level's drop list names the same fragment type
                // twice.
                dropDic.Add(dropItem.TypeId, dropItem.Quantity);
            }
        }

        // This runs only when enumeration gets past the fixed items, and it runs again on every
        // new enumeration. Each enumeration therefore rolls its own random fragments.
        GetRandomDrop(level, level.randomDropCount, dropDic);

        foreach (var fragmentId in dropDic.Keys)
        {
            yield return new FragmentDropData(fragmentId, dropDic[fragmentId]);
        }
    }

    /// <summary>
    /// Yields a reduced copy of the level's drop: a third of each gold drop and a tenth of each
    /// hero experience drop, using integer division. For example, 100 gold gives 33 and 25
    /// experience gives 2. Experience is included only while a hero is selected. Every other drop
    /// is left out.
    /// </summary>
    public IEnumerable<IResourceItem> GetSecondDrop(LevelData level)
    {
        var goldType = CurrencyTypeData.itemDic[5];//current gold
        
        foreach (var dropItem in level.Drop.ResourceList)
        {
            if (dropItem.ResourceType == ResourceType.Currency && dropItem.TypeId == goldType.id)
            {
                CurrencyDropData result = new CurrencyDropData(goldType, dropItem.Quantity/3);
                yield return result;
            }
            else if (dropItem.ResourceType == ResourceType.HeroExp && Main.Instance.player.Model.currentHeroId > 0)
            {
                HeroExpDropData result = new HeroExpDropData(dropItem.Quantity / 10);
                yield return result;
            }
        }
    }

    /// <summary>
    /// Works like GetLevelDrop, but the number of random fragments comes from the chest. The
    /// fragment pool comes from the last opened base level.
    /// </summary>
    public IEnumerable<IResourceItem> GetChestDrop(ChestTypeData chest)
    {
        Dictionary<int, int> dropDic = new Dictionary<int, int>(5);

        foreach (var dropItem in chest.drop.ResourceList)
        {
            if (dropItem.ResourceType != ResourceType.Fragment)
            {
                yield return dropItem;
            }
            else
            {
                dropDic.Add(dropItem.TypeId, dropItem.Quantity);
            }
        }
        // The id from GetLastOpenedBaseLevel must exist in LevelData.LevelDic, otherwise the
        // indexer throws when enumeration reaches this step.
        LevelData lastLevel = LevelData.LevelDic[GetLastOpenedBaseLevel()];
        GetRandomDrop(lastLevel, chest.fragmentCount, dropDic);

        foreach (var fragmentId in dropDic.Keys)
        {
            yield return new FragmentDropData(fragmentId, dropDic[fragmentId]);
        }
    }

    /// <summary>
    /// Adds quantityDrop random fragments to dropDic, drawn without replacement and weighted by how
    /// many units of each type can still be obtained. Nothing is added when the count is zero or
    /// less, or when the level has no random drop group.
    /// </summary>
    private void GetRandomDrop(LevelData level, int quantityDrop, Dictionary<int, int> dropDic)
    {
        if (quantityDrop <= 0)
        {
            return;
        }

        if (level.randomDropGroupId <= 0)
        {
            return;
        }        

        Dictionary<int, int> randomDict = new Dictionary<int, int>();
        int count = 0;

        foreach (var genId in level.RandomDropFragmentList)
        {
            // Remaining weight is the type's total obtainable quantity minus what has already
            // dropped and minus what this reward already holds. Types with nothing left are
            // excluded.
            int validQuantity = TowerTypeData.GetAllFragmentQuantity(genId);

            int quantity = 0;
            if (fragmentDropDict.TryGetValue(genId, out quantity))
            {
                validQuantity -= quantity;
            }

            if (dropDic.TryGetValue(genId, out quantity))
            {
                validQuantity -= quantity;
            }

            if (validQuantity > 0)
            {
                randomDict.Add(genId, validQuantity);
                count += validQuantity;
            }

        }

        // Stops early once the pool is empty, so a reward can hold fewer random fragments than
        // requested.
        for (int i = 0; i < quantityDrop; i++)
        {
            if (count <= 0)
            {
                break;
            }

            // The draw walks the weights in order, subtracting each one that does not exceed the
            // roll. For example, with weights {A:3, B:2} the total is 5. A roll of 4 skips A,
            // leaving 1, which then selects B because 2 > 1.
            var random = UnityEngine.Random.Range(0, count);
            int selectedGenId = 0;
            foreach (var pair in randomDict)
            {
                if (pair.Value > random)
                {
                    if (dropDic.ContainsKey(pair.Key))
                    {
                        dropDic[pair.Key] = dropDic[pair.Key] + 1;
                    }
                    else
                    {
                        dropDic.Add(pair.Key, 1);
                    }
                    selectedGenId = pair.Key;
                    break;
                }
                random -= pair.Value;
            }

            // The chosen type loses one unit of weight and count drops by one. This keeps the
            // total equal to the sum of the remaining weights, so no type is drawn more often than
            // it has units left.
            if (selectedGenId > 0)
            {
                count--;

                if (randomDict[selectedGenId] <= 1)
                {
                    randomDict.Remove(selectedGenId);
                }
                else
                {
                    randomDict[selectedGenId]--;
                }
            }
        }
    }

    /// <summary>
    /// Copies the save into the model's collections. It must run only once per instance, because
    /// most entries are added with Dictionary.Add or AddRange, and a second run would throw or
    /// duplicate entries.
    /// </summary>
    private void Load(PlayerSave data)
    {
        day = data.day;
        List<PlayerSave.LocationComplete> removing = new List<PlayerSave.LocationComplete>();
        // Locations unknown to IconDic are removed from the save data itself as well, so the next
        // Save writes the save without them. They are removed in a second loop because changing a
        // list during its foreach throws.
        foreach (var location in data.levelComplete)
        {
            if (!LocationData.IconDic.ContainsKey(location.id))
            {
                removing.Add(location);
            }
            else
            {
                LocationDict.Add(location.id, new LocationProgress(location));
            }
        }

        foreach (var location in removing)
        {
            data.levelComplete.Remove(location);
        }

        // Zero entries for every table type are created first. Saved counts then overwrite them,
        // and saved ids no longer in the tables are dropped.
        foreach (var currency in CurrencyTypeData.itemDic.Keys)
        {
            currencyDict.Add(currency, 0);
        }
        foreach (var item in FragmentTypeData.FragmentTypeDic.Keys)
        {
            fragmentDict.Add(item, 0);
            fragmentDropDict.Add(item, 0);
        }
        readAboutEnemyList.AddRange(data.readAboutEnemyList);
        readAboutTowerList.AddRange(data.readAboutTowerList);
        readAboutHintList.AddRange(data.readAboutHintList);

        foreach (var item in data.currencies)
        {
            if (currencyDict.ContainsKey(item.id))
            {
                currencyDict[item.id] = item.count;
            }
        }
        foreach (var item in data.fragments)
        {
            if (fragmentDict.ContainsKey(item.id))
            {
                fragmentDict[item.id] = item.count;
            }
        }
        foreach (var item in data.fragmentDrop)
        {
            if (fragmentDropDict.ContainsKey(item.id))
            {
                fragmentDropDict[item.id] = item.count;
            }
        }
        // Buffs are added directly, so a duplicate id in the save throws. The constructor later
        // fills in the ids that are missing.
        foreach (var item in data.technology.buffs)
        {
            buffDict.Add(item.id, item.count);
        }

        // For duplicate tower ids in the save, the first entry wins. The GradeInfo gets its own
        // copy of the grade id list.
        foreach (var item in data.technology.towers)
        {
            if (!gradeDict.ContainsKey(item.id))
            {
                gradeDict.Add(item.id, new GradeInfo()
                {
					rootTypeId = item.id,
                    generationGradeList = new List<int>(item.gradeIds),
                    startUpgradeTimestamp = item.timestamp,
                    adsCut = item.adsCut,
                });
            }
        }

        // Ability lines are keyed by the saved id and, unlike tower lines, leave rootTypeId and
        // adsCut unset.
        foreach (var item in data.technology.ability)
        {
            if (!abilityDict.ContainsKey(item.id))
            {
                abilityDict.Add(item.id, new GradeInfo()
                {
                    generationGradeList = new List<int>(item.gradeIds),
                    startUpgradeTimestamp = item.timestamp,
                });
            }
        }

        // Makes sure every first ability grade has a line containing just itself, so a new save
        // starts with all base abilities.
        foreach (var firstGradeId in BuffTypeData.FIRST_GRADES)
        {
            if (!abilityDict.ContainsKey(firstGradeId))
            {
                abilityDict.Add(firstGradeId, new GradeInfo()
                {
                    generationGradeList = new List<int>() { firstGradeId },
                });
            }
        }

        // The same guarantee for the default towers. Saved lines take precedence because they were
        // added above.
        foreach (var item in TowerTypeData.DEFAULT_TOWERS)
        {
            if (!gradeDict.ContainsKey(item))
            {
                gradeDict.Add(item, new GradeInfo()
                {
                    generationGradeList = new List<int>() { item }
                });
            }
        }

        foreach (var item in data.boughtHeroes)
        {
            boughtHeroList.Add(item);
        }
        currentHeroId = data.currrentHeroId;
        startLevelPanelAdsStampFinished = data.startLevelPanelAdsStampFinished;

        lastChanceAd = new LastChanceAd()
        {
            firstStamp = data.lastChanceAd.firstStamp,
            count = data.lastChanceAd.count
        };

        dailyBonus = new DailyBonusInfo();
        // A missing or non-positive saved day or coef becomes 1, so the daily bonus always starts
        // on day 1 with a coefficient of 1.
        dailyBonus.day = data.dailyBonus.day > 0 ? data.dailyBonus.day : 1;
        dailyBonus.lastStamp = data.dailyBonus.lastStamp;
        dailyBonus.firstStamp = data.dailyBonus.firstStamp;
        dailyBonus.coef = data.dailyBonus.coef > 0 ? data.dailyBonus.coef : 1;

        foreach (var item in data.achievement)
        {
            achievementDic.Add(item.id, new AchievementInfo()
            {
                currentValue = item.current,
                dropIsGot = item.dropIsGot,
            });
        }
        usedBuffType.AddRange(data.usedBuffType);
        dialogShownList.AddRange(data.levelIconPreDialogShown);

        enemyListAvailable.AddRange(data.enemyListAvailable);
        levelAchievedAppsflyerLogSended.AddRange(data.levelAchievedAppsflyerLogSended);
        googleAchievmentsUnlocked.AddRange(data.googleAchievmentsUnlocked);

        choosedTowerList.AddRange(data.choosedTowerList);

        currentTutorialScenario = data.currentTutorialScenario;
        // A save without a tutorial scenario gets the first scenario in both the model and the
        // save data, and is written out at once. This works during construction because
        // currentData is already set.
        if (string.IsNullOrEmpty(currentTutorialScenario))//для старых сохранений
        {
            currentTutorialScenario = data.currentTutorialScenario = "SelectFirstMapLevel";
            Save();
        }

        BankAction.Load(data);

        adsShowInfo = new AdsShowInfo()
        {
            showCount = data.adsShowInfo.showCount,
            startStamp = data.adsShowInfo.startStamp,
            totalX2ShowCount = data.adsShowInfo.totalX2ShowCount
        };

        towerSlotUnlockCount = data.towerSlotUnlockCount;
        lastActionShowStamp = data.lastActionShowStamp;

        foreach (PlayerSave.HintInfo hint in data.hintShown)
        {
            hintShown.Add(hint.levelId, new List<int>(hint.hintList));
        }

        // The saved int is cast without checking its range. A number outside the enum's members is
        // kept as a plain value.
        currentQuality = (QualityType)data.currentQuality;
        showRatePanelAfterThirdLevel = data.showRatePanelAfterThirdLevel;

        fortuneLastSpinStamp = data.fortuneLastSpinStamp;

        // Hero upgrades are read from currentData rather than from the parameter. In the
        // constructor, both refer to the same save.
        foreach (var item in currentData.heroUpgrade)
        {
            heroUpgrade.Add(item.id, new HeroUpgrade()
            {
				id = item.id,
				exp = item.exp,
                point = item.point,
                modificators = new List<int>(item.modificators),
            });
        }

        chapterPreviewShownList.AddRange(data.chapterPreviewShownList);
        boughtUnconsumableList.AddRange(data.boughtUnconsumableList); 
    }

    /// <summary>
    /// Returns the line for the tower's root type, or null when the player has no such line.
    /// </summary>
    public GradeInfo GetTowerGradeInfo(TowerTypeData data)
    {
        if (!IsTowerGradeInfoExist(data))
        {
            return null;
        }
        return gradeDict[data.rootTypeId];
    }

    /// <summary>
    /// Looks through the generation family of the ability's first modificator and returns the first
    /// member this hero owns. If none is owned, or the hero has no upgrade entry, it returns the
    /// first modificator when it costs 0, and otherwise null.
    /// </summary>
    public ModificatorTypeData GetHeroUpgradeModificator(HeroTypeData data, AbilityData ability)
    {
        var defaultModificator = ability.modificatorList[0];
        if (!heroUpgrade.ContainsKey(data.id))
        {
            if (defaultModificator.cost == 0)
            {
                return defaultModificator;
            }
            return null;
        }
        var upgradeData = heroUpgrade[data.id];

        if (!ModificatorTypeData.ModificatorGenDic.ContainsKey(defaultModificator.id))
        {
            if (defaultModificator.cost == 0)
            {
                return defaultModificator;
            }
            return null;
        }

        foreach (var item in ModificatorTypeData.ModificatorGenDic[defaultModificator.id])
        {
            if (upgradeData.modificators.Contains(item.id))
            {
                return item;
            }
        }

        if (defaultModificator.cost == 0)
        {
            return defaultModificator;
        }
        return null;
    }

    /// <summary>
    /// Lists every grade, in every tower line, whose upgrade is complete, not just the newest grade
    /// of each line.
    /// </summary>
    public List<int> GetAllTowerGrade()
    {
        List<int> result = new List<int>();
        foreach (var item in gradeDict.Values)
        {
            foreach (var grade in item.generationGradeList)
            {
                if (TowerTypeData.itemDic[grade].IsUpgradeComplete)
                {
                    result.Add(grade);
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Ability lines are keyed by the ability's first grade id, so any grade of the same line finds
    /// the same GradeInfo.
    /// </summary>
    public GradeInfo GetAbilityGradeInfo(BuffTypeData data)
    {
        if (!IsAbilityGradeInfoExist(data))
        {
            return null;
        }
        return abilityDict[data.FirstGradeId];
    }

    /// <summary>
    /// Records data as the chosen grade for its generation in its root line, creating the line if
    /// needed.
    /// </summary>
    public void AddTowerGradeInfo(TowerTypeData data)
    {
        GradeInfo genInfo;
        if (IsTowerGradeInfoExist(data))
        {
            genInfo = GetTowerGradeInfo(data);
        }
        else
        {
            genInfo = new GradeInfo();
            // A line created here leaves rootTypeId at its default of 0. Only lines loaded from
            // the save carry it.
            gradeDict.Add(data.rootTypeId, genInfo);
        }

        // Generation is 1-based. For example, with the list [10, 20], generation 2 replaces 20
        // with data.Id and generation 3 appends it.
        if (data.Generation <= genInfo.generationGradeList.Count)
        {
            genInfo.generationGradeList[data.Generation - 1] = data.Id;
        }
        else
        {
            genInfo.generationGradeList.Add(data.Id);
        }

        // A level 1 grade starts the upgrade clock from now and clears the ads cut applied to the
        // previous upgrade.
        if (data.Level == 1)
        {
            genInfo.startUpgradeTimestamp = PFExtensions.PFExtension.GetTimestamp();
            genInfo.adsCut = 0;
        }
    }

    /// <summary>
    /// Logs each line as its key, a colon, each grade id followed by an underscore, and three
    /// spaces. For example, key 12 with grades 12 and 13 prints "12:12_13_   ".
    /// </summary>
    public void LogTower()
    {
        string s = string.Empty;
        foreach (var item in gradeDict)
        {
            s += item.Key + ":";
            s = item.Value.generationGradeList.Aggregate(s, (current, f) => current + f + "_");
            s += "   ";
        }
        Debug.Log(s);
    }

    public void LogAbility()
    {
        string s = string.Empty;
        foreach (var item in abilityDict)
        {
            s += item.Key + ":";
            s = item.Value.generationGradeList.Aggregate(s, (current, f) => current + f + "_");
            s += "   ";
        }
        Debug.Log(s);
    }

    /// <summary>
    /// Replaces or adds the whole GradeInfo under the ability's first grade id. No existing grade
    /// list is merged.
    /// </summary>
    public void AddAbilityGradeInfo(BuffTypeData data, GradeInfo gradeInfo)
    {
        if (IsAbilityGradeInfoExist(data))
        {
            abilityDict[data.FirstGradeId] = gradeInfo;
        }
        else
        {
            abilityDict.Add(data.FirstGradeId, gradeInfo);
        }
    }

    public bool IsTowerGradeInfoExist(TowerTypeData data)
    {
        return gradeDict.ContainsKey(data.rootTypeId);
    }

    public bool IsAbilityGradeInfoExist(BuffTypeData data)
    {
        return abilityDict.ContainsKey(data.FirstGradeId);
    }

    /// <summary>
    /// Collects the distinct rootGenId of each tower line's newest grade. Empty lines are skipped.
    /// </summary>
    public List<int> GetCurrentTowerList()
    {
        List<int> result = new List<int>();
        foreach (GradeInfo info in gradeDict.Values)
        {
            if (info.generationGradeList.Count == 0)
            {
                continue;
            }
            int newTowerId = TowerTypeData.itemDic[info.generationGradeList.Last()].rootGenId;
            if (!result.Contains(newTowerId))
            {
                result.Add(newTowerId);
            }
        }
        return result;
    }

	/// <summary>
	/// Returns the grade the player actually has for this tower's generation. For example, for a
	/// generation 2 tower with the line [A, B], it returns B if B's upgrade is complete and
	/// B.prevId if not. Without a line, or with a shorter line, it answers from towerId itself.
	/// </summary>
	public int GetMaxTowerAvalaible(int towerId)
	{
		var tower = TowerTypeData.itemDic[towerId];
		GradeInfo info;
		if (!gradeDict.TryGetValue(tower.rootTypeId, out info))
		{
			return towerId;
		}
		var nextTowerId = info.generationGradeList.Count >= tower.Generation ? info.generationGradeList[tower.Generation - 1] : towerId;
		var nextTower = TowerTypeData.itemDic[nextTowerId];
		if (nextTower.IsUpgradeComplete)
		{
			return nextTowerId;
		}
		else
		{
			return nextTower.prevId;
		}
	}

    /// <summary>
    /// For each line, names what to upgrade next: the rootGenId of the next level once the newest
    /// grade is complete, or the newest grade's own rootGenId while it is still upgrading. Fully
    /// upgraded lines add nothing.
    /// </summary>
    public List<int> GetUpdateTowerList()
    {
        List<int> result = new List<int>();
        foreach (GradeInfo info in gradeDict.Values)
        {
            if (info.generationGradeList.Count == 0)
            {
                continue;
            }
            TowerTypeData currentData;
            if (!TowerTypeData.itemDic.TryGetValue(info.generationGradeList.Last(), out currentData))
            {
                Debug.LogErrorFormat("Can't find currentGradeID {0} in TowerTypeDic", info.generationGradeList);
                continue;
            }
            if (currentData.IsUpgradeComplete)
            {
                var tower = currentData.NextLevel;
                if (tower != null)
                {
                    result.Add(tower.rootGenId);
                }
            }
            else
            {
                result.Add(currentData.rootGenId);
            }
        }
        return result;
    }

    /// <summary>
    /// Lists the rootGenId of each line whose newest grade is both the maximum upgrade and
    /// finished.
    /// </summary>
    public List<int> GetCompleteUpgradeTowerList()
    {
        List<int> result = new List<int>();
        foreach (var info in gradeDict)
        {
            if (info.Value.generationGradeList.Count == 0)
            {
                continue;
            }

            var tower = TowerTypeData.itemDic[info.Value.generationGradeList.Last()];
            if (tower.IsMaxUpgrade && tower.IsUpgradeComplete)
            {
                result.Add(tower.rootGenId);
            }
        }
        return result;
    }

    /// <summary>
    /// A tower with no previous grade is always available. Otherwise, the player's grade for the
    /// previous tower's generation decides: a higher level than the previous one unlocks it, a
    /// lower level does not, and the same level unlocks it only once that upgrade has finished. A
    /// missing line or a missing grade for that generation gives false.
    /// </summary>
    public bool IsTowerUnlockAvailable(TowerTypeData data)
    {
        if (data.prevId == 0)
        {
            return true;
        }
        TowerTypeData previousData;
        if (TowerTypeData.itemDic.TryGetValue(data.prevId, out previousData))
        {
            GradeInfo info;
            if (gradeDict.TryGetValue(previousData.rootTypeId, out info))
            {
                if (previousData.Generation > info.generationGradeList.Count)
                {
                    return false;
                }
                var currentGradeId = info.generationGradeList[previousData.Generation - 1];
                TowerTypeData currentData;
                if (TowerTypeData.itemDic.TryGetValue(currentGradeId, out currentData))
                {
                    if (previousData.Level < currentData.Level)
                    {
                        return true;
                    }
                    else if (previousData.Level > currentData.Level)
                    {
                        return false;
                    }
                    else
                    {
                        return currentData.IsUpgradeComplete;
                    }
                }
            }
        }
        else
        {
            Debug.LogErrorFormat("Can't find prevId {0} for tower {1}", data.prevId, data.Id);
        }
        return false;
    }

    /// <summary>
    /// True when every line's newest grade is the finished maximum upgrade. An empty line gives
    /// false, and an empty gradeDict gives true.
    /// </summary>
    public bool IsAllTowerUpgradeComplete
    {
        get
        {
            foreach (var info in gradeDict)
            {
                if (info.Value.generationGradeList.Count == 0)
                {
                    return false;
                }
                var tower = TowerTypeData.itemDic[info.Value.generationGradeList.Last()];
                if (!tower.IsMaxUpgrade || !tower.IsUpgradeComplete)
                {
                    return false;
                }
            }
            return true;
        }
    }

    /// <summary>
    /// Returns the seconds left on the first running upgrade found, checking towers before
    /// abilities, or 0 when none is running. For example, a start of 1000, a technologyTime of 600
    /// and a time of 1300 give 300.
    /// </summary>
    public int IsUpgradeProgress(int time)
    {
        foreach (var info in gradeDict.Values)
        {
            if (info.startUpgradeTimestamp > 0)
            {
                // A line with a start timestamp but no grades ends the whole search with 0, even
                // if other lines are still running.
                if (info.generationGradeList.Count == 0)
                {
                    return 0;
                }
                var tower = TowerTypeData.itemDic[info.generationGradeList.Last()];
                int endTime = info.startUpgradeTimestamp + tower.technologyTime;
                if (endTime > time)
                {
                    return endTime - time;
                }
            }
        }
        foreach (var info in abilityDict.Values)
        {
            if (info.startUpgradeTimestamp > 0)
            {
                if (info.generationGradeList.Count == 0)
                {
                    return 0;
                }
                var buff = BuffTypeData.itemDic[info.generationGradeList.Last()];
                int endTime = info.startUpgradeTimestamp + buff.technologyTime;
                if (endTime > time)
                {
                    return endTime - time;
                }
            }
        }
        return 0;
    }

    /// <summary>
    /// The tower-only form of IsUpgradeProgress. It returns true when any tower upgrade's end time
    /// is still ahead of time.
    /// </summary>
    public bool IsTowerUpgrading(int time)
    {
        foreach (var info in gradeDict.Values)
        {
            if (info.startUpgradeTimestamp > 0)
            {
                if (info.generationGradeList.Count == 0)
                {
                    return false;
                }
                var tower = TowerTypeData.itemDic[info.generationGradeList.Last()];
                int endTime = info.startUpgradeTimestamp + tower.technologyTime;
                if (endTime > time)
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Adds a single-grade line for every first tower grade that the player does not yet have.
    /// Existing lines are untouched.
    /// </summary>
    public void TryUnlockRootTowers()
    {
        foreach (var item in TowerTypeData.FIRST_GRADES)
        {
            if (!gradeDict.ContainsKey(item))
            {
                gradeDict.Add(item, new GradeInfo()
                {
                    generationGradeList = new List<int>() { item }
                });
            }
        }
    }

    /// <summary>
    /// Towers match when the newest finished grade's Generation is at least grade. The ability
    /// version below needs an exact grade match instead.
    /// </summary>
    public bool HasTowerWithGrade(int grade)
    {
        foreach (GradeInfo info in gradeDict.Values)
        {
            if (info.generationGradeList.Count == 0)
            {
                continue;
            }
            if (TowerTypeData.itemDic[info.generationGradeList.Last()].Generation >= grade && TowerTypeData.itemDic[info.generationGradeList.Last()].IsUpgradeComplete)
            {
                return true;
            }
        }
        return false;
    }

    public bool HasAbilityWithGrade(int grade)
    {
        foreach (GradeInfo info in abilityDict.Values)
        {
            if (info.generationGradeList.Count == 0)
            {
                continue;
            }
            if (BuffTypeData.itemDic[info.generationGradeList.Last()].grade == grade && BuffTypeData.itemDic[info.generationGradeList.Last()].IsUpgradeComplete)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Collects the distinct id of each ability line's newest grade. The last element of the grade
    /// list must be a key in BuffTypeData.itemDic.
    /// </summary>
    public List<int> GetCurrentAbilityList()
    {
        List<int> result = new List<int>();
        foreach (GradeInfo info in abilityDict.Values)
        {
            int newAbilityId = BuffTypeData.itemDic[info.generationGradeList.Last()].id;
            if (!result.Contains(newAbilityId))
            {
                result.Add(newAbilityId);
            }
        }
        return result;
    }

    /// <summary>
    /// For each ability line, lists every next grade once the newest grade is finished, or the
    /// newest grade itself while it is still upgrading. No id is added twice.
    /// </summary>
    public List<int> GetUpgradeAbilityList()
    {
        List<int> result = new List<int>();
        foreach (var info in abilityDict)
        {
            var gradeList = info.Value.generationGradeList;
            if (gradeList.Count <= 0)
            {
                continue;
            }

            var lastGradeId = gradeList[gradeList.Count - 1];
            var data = BuffTypeData.itemDic[lastGradeId];
            if (data.IsUpgradeComplete)
            {
                var nextdataIdList = data.nextGradeList.Select(x => x.id);
                foreach (var nextDateId in nextdataIdList)
                {
                    if (!result.Contains(nextDateId))
                    {
                        result.Add(nextDateId);
                    }
                }
            }
            else
            {
                if (!result.Contains(info.Value.generationGradeList.Last()))
                {
                    result.Add(info.Value.generationGradeList.Last());
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Lists the newest grade of each ability line that has no further grades and has finished
    /// upgrading.
    /// </summary>
    public List<int> GetCompleteUpgradeAbilityList()
    {
        List<int> result = new List<int>();
        foreach (var info in abilityDict)
        {
            if (info.Value.generationGradeList.Count == 0)
            {
                continue;
            }
            var data = BuffTypeData.itemDic[info.Value.generationGradeList.Last()];
            if (data.nextGradeList.Count == 0 && data.IsUpgradeComplete)
            {
                result.Add(info.Value.generationGradeList.Last());
            }
        }
        return result;
    }

    /// <summary>
    /// Serialises only currentData. Values held in this model's dictionaries reach PlayerPrefs only
    /// if they have been written into currentData first.
    /// </summary>
    public void Save()
    {
        currentData.sdkVersion = Garmerel.Native.Crossplatform.DeviceInfo.SDKVersion;
        SaveToPlayerPrefs(currentData);
        SaveToCloud(currentData);
    }

    #region GDataBase

    /// <summary>
    /// Only the First slot is probed, so the result is either empty or holds just that slot.
    /// </summary>
    public static List<SaveType> GetPlayerPrefsList()
    {
        List<SaveType> result = new List<SaveType>();
        if (PlayerPrefs.HasKey(PREFS_KEY + SaveType.First))
        {
            result.Add(SaveType.First);
        }
        return result;
    }

    public static SaveType GetEmptyPlayerPrefs()
    {
        return SaveType.First;
    }

    /// <summary>
    /// Reads the slot's JSON and starts a new game when nothing was parsed or no location entries
    /// exist. Saves whose location entries lack the levelComplete array are rebuilt from the older
    /// save layout type.
    /// </summary>
    public static PlayerSave LoadFromPlayerPrefs(SaveType saveType)
    {
        string dataAsJson = PlayerPrefs.GetString(PREFS_KEY + saveType, string.Empty);
        PlayerSave result = JsonUtility.FromJson<PlayerSave>(dataAsJson);
        if (result == null)
        {
            result = CreateNewGame();
        }
        else if (result.levelComplete.Count <= 0)
        {
            result = CreateNewGame();
        }
        else if (result.levelComplete.Any(location => location.levelComplete == null))
        {
            Debug.LogFormat("restore old levelComplete");
            var resultOld = JsonUtility.FromJson<PlayerSave_30_06_2017>(dataAsJson);
            result.levelComplete.Clear();
            foreach (var oldLocation in resultOld.levelComplete)
            {
                // Each old location becomes three completion flags taken from its base, one-hit
                // and preset-tower fields. The single old useAbility flag is copied into all three
                // ability slots.
                var newLocationData = new PlayerSave.LocationComplete()
                {
                    id = oldLocation.id,
                    levelComplete = new bool[] { oldLocation.baseLevelComplete, oldLocation.oneHitComplete, oldLocation.presetTowerComplete },
                    useAbility = new bool[] { oldLocation.useAbility, oldLocation.useAbility, oldLocation.useAbility }
                };
                result.levelComplete.Add(newLocationData);
            }
        }
        return result;
    }

    private void SaveToPlayerPrefs(PlayerSave data)
    {
        // The key is PREFS_KEY followed by the enum member name, for example "UserDataFirst" for
        // SaveType.First.
        PlayerPrefs.SetString(PREFS_KEY + currentSave, JsonUtility.ToJson(data));
    }

    private void ClearPlayerPrefs()
    {
        // Writes a fresh game instead of deleting the key, so GetPlayerPrefsList still finds the
        // slot afterwards.
        SaveToPlayerPrefs(CreateNewGame());
    }

    /// <summary>
    /// Deletes the slot's key outright, unlike ClearPlayerPrefs.
    /// </summary>
    public static void RemovePlayerPrefs(SaveType save)
    {
        PlayerPrefs.DeleteKey(PREFS_KEY + save);
    }

    private void SaveToCloud(PlayerSave data)
    {
    }

    private void ClearCloud()
    {
        SaveToCloud(CreateNewGame());
    }

    #endregion

    /// <summary>
    /// One upgrade line. startUpgradeTimestamp is in the same seconds as PFExtension.GetTimestamp
    /// and is added to technologyTime to get the finish time. adsCut is reset whenever a level 1
    /// grade is recorded.
    /// </summary>
    public class GradeInfo
    {
        public int rootTypeId;
        public int startUpgradeTimestamp;
        public int adsCut;
        public List<int> generationGradeList = new List<int>();
    }

    /// <summary>
    /// Daily bonus state: the current day, when the last and the first bonus were taken, and a
    /// reward coefficient. Load sets day and coef to at least 1.
    /// </summary>
    public class DailyBonusInfo
    {
        public int day;
        public int lastStamp;
        public int firstStamp;
        public int coef;

        /// <summary>
        /// Time elapsed since the first bonus, measured between the UTC dates of the current
        /// timestamp and firstStamp.
        /// </summary>
        public TimeSpan FirstBonusTimeSpan
        {
            get
            {
                return PFExtensions.PFExtension.GetUtcDateTime(PFExtensions.PFExtension.GetTimestamp()) - PFExtensions.PFExtension.GetUtcDateTime(firstStamp);
            }
        }

        /// <summary>
        /// Seconds until the next bonus, or 0 when one is available now. For example, lastStamp
        /// 1000 at time 50000 gives 1000 + 86400 - 50000 = 37400.
        /// </summary>
        public int NextBonus
        {
            get
            {
                if (CanGetBonus)
                {
                    return 0;
                }
                int secondsLeft = lastStamp + ACTION_SHOW_INTERVAL - PFExtensions.PFExtension.GetTimestamp();
                return secondsLeft;
            }
        }

        /// <summary>
        /// Day 1 or earlier can always claim. Once more than 20 days have passed since the first
        /// bonus, claiming stops. Otherwise, a full ACTION_SHOW_INTERVAL must have passed since the
        /// last claim.
        /// </summary>
        public bool CanGetBonus
        {
            get
            {
                if (day <= 1)
                {
                    return true;
                }
                if (FirstBonusTimeSpan.TotalDays > 20d)
                {
                    return false;
                }
                return PFExtensions.PFExtension.GetTimestamp() >= lastStamp + ACTION_SHOW_INTERVAL;
            }
        }

        /// <summary>
        /// Moves lastStamp so that the cooldown ends minutes from now. For example, minutes 5 sets
        /// it to now - 86400 + 300, so CanGetBonus turns true in 300 seconds.
        /// </summary>
        public void SetDayCooldownHack(int minutes)
        {
            lastStamp = PFExtensions.PFExtension.GetTimestamp() - ACTION_SHOW_INTERVAL + minutes * 60;
            Main.Instance.player.SaveDailyBonus();
            Debug.LogFormat("HACK! Стэмп взятия последнего бонуса сменен на {0}", lastStamp);
        }

        /// <summary>
        /// Sets firstStamp to now minus the constant 1728000 seconds plus the given minutes, then
        /// saves through the player and logs the new value.
        /// </summary>
        public void SetResetCooldownHack(int minutes)
        {
            firstStamp = PFExtensions.PFExtension.GetTimestamp() - 1728000 + minutes * 60;
            Main.Instance.player.SaveDailyBonus();
            Debug.LogFormat("HACK! Стэмп взятия первого бонуса сменен на {0}", firstStamp);
        }

        public void SetDayHack(int day)
        {
            this.day = day;
            Main.Instance.player.SaveDailyBonus();
            Debug.LogFormat("HACK! Текущий день: {0}", day);
        }
    }

    public class AchievementInfo
    {
        public int currentValue;
        public bool dropIsGot;
    }

    public class AdsShowInfo
    {
        public int startStamp;
        public int showCount;
        public int totalX2ShowCount;
    }

    public class LastChanceAd
    {
        public int firstStamp;
        public int count;
    }

    public class HeroUpgrade
    {
        public int id;
        public int exp;
        public int point;
        public List<int> modificators = new List<int>();

        /// <summary>
        /// Level is one less than the first property whose experience is above exp, or the last
        /// property's level once exp reaches its threshold. For example, with thresholds 0, 100 and
        /// 300 for levels 1 to 3, exp 150 gives 2 and exp 350 gives 3. An unknown hero gives 0.
        /// </summary>
        public int Level
        {
            get
            {
                HeroTypeData hero;
                if (!HeroTypeData.HeroTypeDic.TryGetValue(id, out hero))
                {
                    return 0;
                }
                int level = 1;
                foreach (var property in hero.propertyList)
                {
                    if (property.experience > exp)
                    {
                        level = property.level - 1;
                        break;
                    }
                }
                if (exp >= hero.propertyList.Last().experience)
                {
                    level = hero.propertyList.Last().level;
                }
                return level;
            }
        }
    }

    public enum AdsType
    {
        startLevelPanel = 1,
        upgradeScene = 2,
        levelWinPanel = 3,
    }

    public enum Platform
    {
        None = 0,
        FB = 1,
        VK = 2,
        OK = 3,
        GP = 4,
    }

    /// <summary>
    /// Tower lines whose kills count into their own achievement group.
    /// </summary>
    public enum ProgressType
    {
        Catapult = AchievementData.KILL_BY_SALT_CATAPULT_GROUP_ID,
        HolyArrow = AchievementData.KILL_BY_HOLY_POST_GROUP_ID,
        MagicBomb = AchievementData.KILL_BY_ORGAN_GROUP_ID,
        Tower = AchievementData.KILL_BY_HOLY_PUMP_GROUP_ID,
        Ballista = AchievementData.KILL_BY_BALLISTA_GROUP_ID,
        MagicMortair = AchievementData.KILL_BY_LANTERN_GROUP_ID,
        SulfurWell = AchievementData.KILL_BY_BURP_GROUP_ID,
        GoldenMace = AchievementData.KILL_BY_HOLY_BOOM_GROUP_ID
    }

    /// <summary>
    /// Stored in the save as an int. Load casts it back, so the numbers assigned here must stay the
    /// same for existing saves.
    /// </summary>
    public enum QualityType
    {
        recommended = 0,
        low = 1,
        high = 2,
    }

    /// <summary>
    /// Member names become part of the PlayerPrefs key through string concatenation, so renaming a
    /// member changes where that slot's save is stored.
    /// </summary>
    public enum SaveType
    {
        First = 0,
        Second = 1,
        Last = 2,
        Server = 3,
    }

    public enum State
    {
        FirstRun = 0,
        Saved = 1,
        OnLevel = 2,
        InStore = 3,
    }
}
