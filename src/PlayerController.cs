/*
 * Applies player actions to a PlayerModel and mirrors the changes into Model.currentData, the
 * PlayerSave copy, which is then written by Model.Save. Most operations follow the same order:
 * change the model's in-memory dictionaries and lists, rebuild the matching PlayerSave section
 * (SaveInventory, SaveTechnology, CurrencyToData, SaveAchieveToData and so on), save, then report
 * through Main.Instance.LogManager. Rewards pass through ApplyDrops, which rolls each item's
 * probability and feeds currencies, fragments, buffs, heroes and hero experience into the model.
 * From there they reach tower unlocks and currency achievements. Level completion, ad callbacks
 * and the daily bonus also request Google Play Games achievements through GPGSWrapper, and each is
 * recorded locally only when its callback runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PFExtensions;
using Garmerel.Server;
using UI.Tutorial;
using UnityEngine;

public class PlayerController
{
    /// <summary>
    /// Currency ids, used as keys into Model.currencyDict. HeroBookCurrencyId is spent by
    /// ApplyHeroExp, HardCurrencyId pays for speed-ups, and the nut, hard and nickel ids select
    /// achievement groups in TrySetCurrencyAchieves.
    /// </summary>
    private const int HeroBookCurrencyId = 7;
    private const int HardCurrencyId = 2;
    private const int NutCurrencyId = 5;
    private const int NickelCurrencyId = 1;

    /// <summary>
    /// Amounts in PFExtension.GetTimestamp units. TimeAfterAdsShow is the length of the start-panel
    /// ad window and the time one upgrade-scene ad removes. TimeAfterAdsRefreshFirst is how long
    /// the upgrade-scene ad counter lasts from its first show.
    /// </summary>
    private const int TimeAfterAdsShow = 1800;
    private const int TimeAfterAdsRefreshFirst = 3600;

    /// <summary>
    /// Achievement ids passed to GPGSWrapper.UnlockAchievement and stored in
    /// Model.googleAchievmentsUnlocked, so each one is requested only until it is recorded there.
    /// </summary>
    private const string GoogleOneLevelCompleteId = "ACHIEVEMENT_ID_ONE_LEVEL_COMPLETE";
    private const string GoogleTenLevelCompleteId = "ACHIEVEMENT_ID_TEN_LEVEL_COMPLETE";
    private const string GoogleTwentyLevelCompleteId = "ACHIEVEMENT_ID_TWENTY_LEVEL_COMPLETE";
    private const string GoogleThirtyLevelCompleteId = "ACHIEVEMENT_ID_THIRTY_LEVEL_COMPLETE";
    private const string GoogleLevelCompleteFiveId = "ACHIEVEMENT_ID_LEVEL_COMPLETE_FIVE";
    private const string GoogleLevelCompleteTwentyFiveId = "ACHIEVEMENT_ID_LEVEL_COMPLETE_TWENTY_FIVE";
    private const string GoogleLevelCompleteFiftyId = "ACHIEVEMENT_ID_LEVEL_COMPLETE_FIFTY";
    private const string GoogleX2AdsId = "ACHIEVEMENT_ID_X2_ADS";
    private const string GoogleFullArmorId = "ACHIEVEMENT_ID_FULL_ARMOR";
    private const string GoogleHolyRockId = "ACHIEVEMENT_ID_HOLY_ROCK";
    private const string GoogleNatesHeroUnlockId = "ACHIEVEMENT_ID_HERO_2";
    private const string GoogleLeeshaHeroUnlockId = "ACHIEVEMENT_ID_HERO_3";
    private const string GoogleMurhuckHeroUnlockId = "ACHIEVEMENT_ID_HERO_4";
    private const string GoogleNeytiriHeroUnlockId = "ACHIEVEMENT_ID_HERO_5";
    private const string GoogleDailyBonusId = "ACHIEVEMENT_ID_DAILY_BONUS";

    /// <summary>
    /// Thresholds and ids for the Google achievements. They are compared with totalX2ShowCount,
    /// towerSlotUnlockCount, a data id, hero ids and the daily bonus day. DailyBonusDays is the
    /// last day before TryIncDailyBonus wraps the counter to 0.
    /// </summary>
    private const int GoogleX2ShowCount = 20;
    private const int GoogleFullArmorAdsCount = 15;
    private const int GoogleHolyRockDataId = 10;
    private const int GoogleNatesHeroId = 2;
    private const int GoogleLeeshaHeroId = 3;
    private const int GoogleMurhuckHeroId = 4;
    private const int GoogleNeytiriHeroId = 5;
    private const int GoogleDailyBonusDayCount = 25;
    private const int DailyBonusDays = 14;

    /// <summary>
    /// Achievement group ids passed to AchievementData.GetAchievementIDByGroup for the nickel, hard
    /// and nut currencies.
    /// </summary>
    private const int AchieveNickelGroupId = 33;
    private const int AchieveHardGroupId = 34;
    private const int AchieveNutGroupId = 35;

    /// <summary>
    /// Pairs of a required grade and the achievement id that CheckUpgradeAchieve increments once
    /// any tower or ability reaches that grade.
    /// </summary>
    private const int AchieveSecondTowerGrade = 2;
    private const int AchieveSecondTowerGradeId = 13;
    private const int AchieveThirdTowerGrade = 3;
    private const int AchieveThirdTowerGradeId = 14;
    private const int AchieveAllTowerUpgradeId = 15;
    private const int AchieveSecondAbilityGrade = 2;
    private const int AchieveSecondAbilityGradeId = 16;
    private const int AchieveThirdAbilityGrade = 3;
    private const int AchieveThirdAbilityGradeId = 17;
    private const int AchieveFourthAbilityGrade = 4;
    private const int AchieveFourthAbilityGradeId = 18;

    /// <summary>
    /// The state that every method reads and writes. Its currentData field is the save copy that
    /// the Save helpers rebuild.
    /// </summary>
    public readonly PlayerModel Model;

    /// <summary>
    /// Built from the same model. Its Refresh calls follow changes to towers, abilities, the daily
    /// bonus and the fortune spin.
    /// </summary>
    public readonly NotificationController Notification;

    public PlayerController(PlayerModel model)
    {
        Model = model;
        Notification = new NotificationController(model);
    }

    /// <summary>
    /// Set by SaveLevelComplete when the level's drops raised the current hero's level, so a caller
    /// can read it after the win.
    /// </summary>
    public bool HeroWasUpgraded { get; set; }

    /// <summary>
    /// Spends bookCount hero books for 600 experience each. Example: 3 books add 1800 exp, and if
    /// Level moves from 2 to 4 the hero gains 2 upgrade points. The call returns without change
    /// when the book balance is too low. The indexer read assumes the book currency key already
    /// exists.
    /// </summary>
    public void ApplyHeroExp(int id, int bookCount)
    {
        if (Model.currencyDict[HeroBookCurrencyId] < bookCount)
            return;
        Model.currencyDict[HeroBookCurrencyId] -= bookCount;
        // A hero with no upgrade record yet starts from a fresh HeroUpgrade, so the first books
        // are counted from its default values.
        if (!Model.heroUpgrade.ContainsKey(id))
        {
            Model.heroUpgrade.Add(id, new PlayerModel.HeroUpgrade());
        }

        var heroUpgrade = Model.heroUpgrade[id];
        heroUpgrade.id = id;
        // Level is read before and after the exp change, which implies HeroUpgrade derives Level
        // from exp. The difference is the number of points earned.
        var oldLevel = heroUpgrade.Level;
        heroUpgrade.exp += bookCount * 600;
        var levelDiff = heroUpgrade.Level - oldLevel;
        heroUpgrade.point += levelDiff;
        if (heroUpgrade.point < 0)
            heroUpgrade.point = 0;
        // Both the currency balance and the hero record changed, so both save sections are
        // rebuilt. SaveUpgradeHero performs the Model.Save.
        SaveInventory(Model.currentData);
        SaveUpgradeHero();
        Main.Instance.LogManager.ProcessHeroUpgradeLog(id, heroUpgrade.Level);
        Main.Instance.LogManager.ProcessHeroBookUseLog(id, HeroBookCurrencyId);
    }

    /// <summary>
    /// Same level and point logic as ApplyHeroExp, but the experience is given directly and no
    /// books are spent. ApplyDrops calls it for HeroExpDropData items.
    /// </summary>
    public void UpgradeHero(int id, int exp)
    {
        if (!Model.heroUpgrade.ContainsKey(id))
        {
            Model.heroUpgrade.Add(id, new PlayerModel.HeroUpgrade());
        }

        var heroUpgrade = Model.heroUpgrade[id];
        heroUpgrade.id = id;
        var oldLevel = heroUpgrade.Level;
        heroUpgrade.exp += exp;
        var levelDiff = heroUpgrade.Level - oldLevel;
        heroUpgrade.point += levelDiff;
        if (heroUpgrade.point < 0)
            heroUpgrade.point = 0;
        SaveUpgradeHero();
        Main.Instance.LogManager.ProcessHeroUpgradeLog(id, heroUpgrade.Level);
    }

    /// <summary>
    /// Installs a modifier on a hero. If the hero already owns any modifier from the same
    /// generation group (ModificatorGenDic keyed by data.firstTypeId), that entry is replaced in
    /// place. Otherwise the new one is appended. Either way data.cost is taken from the hero's
    /// points.
    /// </summary>
    public void UpgradeHeroModificator(int heroId, ModificatorTypeData data)
    {
        if (!Model.heroUpgrade.ContainsKey(heroId))
        {
            Model.heroUpgrade.Add(heroId, new PlayerModel.HeroUpgrade());
        }

        var heroUpgrade = Model.heroUpgrade[heroId];
        var replaceModificatorId = 0;
        // Finds the first owned modifier of the group. An id of 0 means none is owned, so modifier
        // ids are expected to be positive.
        foreach (var preModificatorTypeData in ModificatorTypeData.ModificatorGenDic[data.firstTypeId])
        {
            if (heroUpgrade.modificators.Contains(preModificatorTypeData.id))
            {
                replaceModificatorId = preModificatorTypeData.id;
                break;
            }
        }

        // A replacement happens only while the hero has points left. When an owned modifier exists
        // and points are 0 or less, the list and points stay as they were, but the record is still
        // saved and the upgrade is still logged.
        if (replaceModificatorId > 0 && heroUpgrade.point > 0)
        {
            heroUpgrade.modificators[heroUpgrade.modificators.IndexOf(replaceModificatorId)] = data.id;
            heroUpgrade.point -= data.cost;
        }

        if (replaceModificatorId == 0)
        {
            heroUpgrade.modificators.Add(data.id);
            heroUpgrade.point -= data.cost;
        }

        SaveUpgradeHero();
        Main.Instance.LogManager.ProcessHeroSkillUpgradeLog(heroId, data.id, data.level);
    }


    /// <summary>
    /// Rebuilds the PlayerSave hero list from Model.heroUpgrade in full, so entries removed from
    /// the dictionary also disappear from the save. Then it writes the save.
    /// </summary>
    public void SaveUpgradeHero()
    {
        Model.currentData.heroUpgrade.Clear();
        foreach (var keyValuePair in Model.heroUpgrade)
            Model.currentData.heroUpgrade.Add(new PlayerSave.HeroUpgrade
            {
                id = keyValuePair.Key,
                exp = keyValuePair.Value.exp,
                point = keyValuePair.Value.point,
                modificators = keyValuePair.Value.modificators
            });
        Model.Save();
    }

    /// <summary>
    /// Only GamePlay-mode wins are recorded. Any other mode returns null with no reward and no save.
    /// Otherwise this returns the location's progress after marking the level complete.
    /// </summary>
    public LocationProgress SaveLevelComplete(LevelModel level, int livesCount, int duration)
    {
        if (level.WorkMode != LevelModel.PlayMode.GamePlay)
            return null;
        // ChestDropList collects this win's rewards. It is cleared first so that drops from an
        // earlier win are not merged in by SaveDropList or applied again.
        Main.Instance.ChestDropList.Clear();
        var currentDay = PFExtension.GetDay();
        // Model.day only moves forward here. A value already ahead of today, as set by
        // OpenDailyChest to today + 1, is kept.
        if (Model.day < currentDay)
            Model.day = currentDay;
        LocationProgress locationProgress;
        var location = LocationData.GetLocationByLevel(level.data.id);
        var levelIndex = location.GetIndex(level.data.id);
        // A known location is a replay or a new level in it. FixByLocation runs before indexing so
        // that levelCompleteList matches the location's levels. Replaying a level that was already
        // complete gives the second-drop table, and a first completion gives the level-drop table.
        if (Model.LocationDict.TryGetValue(location.id, out locationProgress))
        {
            var oldState = false;
            locationProgress.FixByLocation(location);
            oldState = locationProgress.levelCompleteList[levelIndex];
            locationProgress.levelCompleteList[levelIndex] = true;
            if (oldState)
                SaveDropList(Model.GetSecondDrop(level.data));
            else
                SaveDropList(Model.GetLevelDrop(level.data));
        }
        else
        {
            // First completion in this location. The progress is created with this level's index
            // and a flag telling whether any ability was used. CheckBundle is called with the
            // location id only on this path.
            var useAbilityFlag = level.abilityList.Any(f => f.isAbility);
            locationProgress = new LocationProgress(location, levelIndex, useAbilityFlag);
            Model.LocationDict.Add(location.id, locationProgress);
            SaveDropList(Model.GetLevelDrop(level.data));
            Main.Instance.CheckBundle(location.id);
        }

        HeroWasUpgraded = false;
        // The hero's level is recorded before ApplyDrops because a HeroExpDropData in the drops
        // can raise it through UpgradeHero.
        var oldHeroLevel = 0;
        if (Model.currentHeroId > 0 && Model.heroUpgrade.ContainsKey(Model.currentHeroId))
            oldHeroLevel = Model.heroUpgrade[Model.currentHeroId].Level;
        ApplyDrops(Main.Instance.ChestDropList);
        if (Model.currentHeroId > 0 && Model.heroUpgrade.ContainsKey(Model.currentHeroId))
        {
            // A hero with no earlier record counts as level 1. Example: a new record that reaches
            // Level 1 is not reported as an upgrade, but one that reaches 2 is.
            if (oldHeroLevel == 0)
                oldHeroLevel = 1;
            Debug.LogFormat("oldHeroLevel {0}, newHeroLevel {1}", oldHeroLevel,
                Model.heroUpgrade[Model.currentHeroId].Level);
            if (Model.heroUpgrade[Model.currentHeroId].Level > oldHeroLevel)
                HeroWasUpgraded = true;
        }

        // Completion flags go into the save copy, which is sent with GameServerAPI.SaveToServer.
        // The level-count achievements are checked against the updated LocationDict.
        CompleteLevelToData(Model.currentData);
        GameServerAPI.SaveToServer(Model.currentData, null);
        TryUnlockLevelComleteGoogleAchievement();
        return locationProgress;
    }

    /// <summary>
    /// Merges items into Main.Instance.ChestDropList. Each new item is offered to the existing
    /// entries through Append, and the first entry that accepts it absorbs it. Only items no entry
    /// accepts are added as new entries.
    /// </summary>
    private void SaveDropList(IEnumerable<IResourceItem> addList)
    {
        var list = Main.Instance.ChestDropList;
        foreach (var item in addList)
        {
            var notAppended = true;
            foreach (var settingsItem in list)
                if (settingsItem.Append(item))
                {
                    notAppended = false;
                    break;
                }

            if (notAppended)
                list.Add(item);
        }
    }

    /// <summary>
    /// Sets or creates progress for a location without playing it. An existing record gets
    /// UpdateStars(complete, 0, false). A new one is built at level index 0 from
    /// LocationData.IconDic, which must contain the id.
    /// </summary>
    public void SaveDebugProgress(int locationId, bool complete)
    {
        LocationProgress locationProgress;
        if (Model.LocationDict.TryGetValue(locationId, out locationProgress))
        {
            locationProgress.UpdateStars(complete, 0, false);
        }
        else
        {
            var location = LocationData.IconDic[locationId];
            locationProgress = new LocationProgress(location, 0, false);
            Model.LocationDict.Add(locationId, locationProgress);
        }

        CompleteLevelToData(Model.currentData);
        Model.Save();
    }

    /// <summary>
    /// Extends the start-panel ad window by TimeAfterAdsShow from whichever is later, the stored
    /// stamp or now. Example: stamp = now + 600 gives now + 2400, and a past stamp gives now +
    /// 1800. Each completed ad also adds one tower slot unlock, which feeds the full-armor
    /// achievement.
    /// </summary>
    public void OnStartLevelPanelAdsFinished()
    {
        var currentTimestap = PFExtension.GetTimestamp();
        var timestamp = Model.startLevelPanelAdsStampFinished > currentTimestap
            ? Model.startLevelPanelAdsStampFinished + TimeAfterAdsShow
            : currentTimestap + TimeAfterAdsShow;
        Model.startLevelPanelAdsStampFinished =
            Model.currentData.startLevelPanelAdsStampFinished = timestamp;
        Model.towerSlotUnlockCount++;
        Model.currentData.towerSlotUnlockCount = Model.towerSlotUnlockCount;
        Model.Save();
        TryUnlockFullArmorGoogleAchievement();
        Main.Instance.LogManager.ProcessAdsLog((int)PlayerModel.AdsType.startLevelPanel);
    }

    /// <summary>
    /// One upgrade-scene ad moves the tower's upgrade start earlier by TimeAfterAdsShow and adds
    /// the same amount to adsCut, so both fields are saved by SaveTechnology. showCount counts ads
    /// in the current window, and the first ad of a window sets startStamp.
    /// </summary>
    public void OnUpgardeSceneAdsFinished(TowerTypeData tower)
    {
        Model.adsShowInfo.showCount++;
        // The gradeDict indexer requires the tower's root type to already have grade info.
        Model.gradeDict[tower.rootTypeId]
            .startUpgradeTimestamp -= TimeAfterAdsShow;
        Model.gradeDict[tower.rootTypeId].adsCut += TimeAfterAdsShow;
        if (Model.adsShowInfo.showCount == 1)
            Model.adsShowInfo.startStamp = PFExtension.GetTimestamp();
        SaveAdsShowInfo();
        SaveTechnology(Model.currentData);
        Main.Instance.LogManager.ProcessAdsLog((int)PlayerModel.AdsType.upgradeScene);
    }

    /// <summary>
    /// Counts every completed x2 ad on the win panel for the whole game, with no window. The total
    /// drives the x2 ads achievement.
    /// </summary>
    public void OnWinLevelPanelAdsFinished()
    {
        Model.adsShowInfo.totalX2ShowCount++;
        SaveAdsShowInfo();
        TryUnlockX2AdsGoogleAchievement();
        Main.Instance.LogManager.ProcessAdsLog((int)PlayerModel.AdsType.levelWinPanel);
    }

    /// <summary>
    /// Clears the upgrade-scene ad counter once more than TimeAfterAdsRefreshFirst has passed since
    /// its first ad. Example: startStamp = t and now = t + 3601 resets it, while t + 3600 does not.
    /// It saves in both cases.
    /// </summary>
    public void TryResetUpgardeSceneAdsShowInfo()
    {
        var currentStamp = PFExtension.GetTimestamp();
        if (currentStamp - Model.adsShowInfo.startStamp >
            TimeAfterAdsRefreshFirst)
        {
            Model.adsShowInfo.startStamp = 0;
            Model.adsShowInfo.showCount = 0;
        }

        SaveAdsShowInfo();
    }

    /// <summary>
    /// Replaces the save's ad info with a new object holding the three values, then writes the
    /// save.
    /// </summary>
    private void SaveAdsShowInfo()
    {
        Model.currentData.adsShowInfo = new PlayerSave.AdsShowInfo
        {
            startStamp = Model.adsShowInfo.startStamp,
            showCount = Model.adsShowInfo.showCount,
            totalX2ShowCount = Model.adsShowInfo.totalX2ShowCount
        };
        Model.Save();
    }

    /// <summary>
    /// Writes every currency and fragment entry, zero or negative balances included, unlike
    /// CurrencyToData and FragmentsToData, which skip them. It does not call Model.Save, so the
    /// caller saves.
    /// </summary>
    private void SaveInventory(PlayerSave data)
    {
        data.currencies.Clear();
        foreach (var currecyId in Model.currencyDict.Keys)
            data.currencies.Add(new PlayerSave.Currency(currecyId, Model.currencyDict[currecyId]));
        data.fragments.Clear();
        foreach (var fragmentDictKey in Model.fragmentDict.Keys)
            data.fragments.Add(new PlayerSave.Fragment(fragmentDictKey, Model.fragmentDict[fragmentDictKey]));
        data.fragmentDrop.Clear();
        foreach (var fragmentDropDictKey in Model.fragmentDropDict.Keys)
            data.fragmentDrop.Add(new PlayerSave.Fragment(fragmentDropDictKey,
                Model.fragmentDropDict[fragmentDropDictKey]));
    }

    /// <summary>
    /// Replaces the save's bought-hero list with the model's list. It does not save.
    /// </summary>
    private void SaveBoughtHero(PlayerSave data)
    {
        data.boughtHeroes.Clear();
        data.boughtHeroes.AddRange(Model.boughtHeroList);
    }

    /// <summary>
    /// Rebuilds the three technology sections of a PlayerSave from the model: tower grades with
    /// their timestamp and adsCut, ability grades without adsCut, and buff counts. Each section is
    /// cleared first, so the save mirrors the dictionaries exactly. The caller saves.
    /// </summary>
    private void SaveTechnology(PlayerSave data)
    {
        data.technology.towers.Clear();
        foreach (var key in Model.gradeDict.Keys)
        {
            var upgradable = new PlayerSave.Technology.Upgradable
            {
                id = key,
                gradeIds = Model.gradeDict[key].generationGradeList.ToArray(),
                timestamp = Model.gradeDict[key].startUpgradeTimestamp,
                adsCut = Model.gradeDict[key].adsCut
            };
            data.technology.towers.Add(upgradable);
        }

        data.technology.ability.Clear();
        foreach (var key in Model.abilityDict.Keys)
        {
            var upgradable = new PlayerSave.Technology.Upgradable
            {
                id = key,
                gradeIds = Model.abilityDict[key].generationGradeList.ToArray(),
                timestamp = Model.abilityDict[key].startUpgradeTimestamp
            };
            data.technology.ability.Add(upgradable);
        }

        data.technology.buffs.Clear();
        foreach (var key in Model.buffDict.Keys)
        {
            var upgradable = new PlayerSave.Technology.Buff
            {
                id = key,
                count = Model.buffDict[key]
            };
            data.technology.buffs.Add(upgradable);
        }
    }

    /// <summary>
    /// Copies the three read-about lists into new lists, so later changes to the model lists do not
    /// reach the save object. It does not save.
    /// </summary>
    public void SaveReadAbout(PlayerSave data)
    {
        data.readAboutEnemyList = new List<int>(Model.readAboutEnemyList);
        data.readAboutTowerList = new List<int>(Model.readAboutTowerList);
        data.readAboutHintList = new List<int>(Model.readAboutHintList);
    }

    public void SaveHero(int id)
    {
        Model.currentHeroId = id;
        Model.currentData.currrentHeroId = id;
        Model.Save();
    }

    /// <summary>
    /// Records a buff type the first time it is used. It returns false and writes nothing when the
    /// type is already recorded.
    /// </summary>
    public bool SaveUsedBuffType(int buffTypeId)
    {
        if (Model.usedBuffType.Contains(buffTypeId))
            return false;
        Model.usedBuffType.Add(buffTypeId);
        Model.currentData.usedBuffType.Clear();
        Model.currentData.usedBuffType.AddRange(Model.usedBuffType);
        Model.Save();
        return true;
    }

    /// <summary>
    /// Marks a dialog as shown once. Only the first call saves and sends the reading times to the
    /// dialog log, and repeats return false.
    /// </summary>
    public bool SaveDialogShown(int id, int[] readingTime)
    {
        if (Model.dialogShownList.Contains(id))
            return false;
        Model.dialogShownList.Add(id);
        Model.currentData.levelIconPreDialogShown.Clear();
        Model.currentData.levelIconPreDialogShown.AddRange(Model.dialogShownList);
        Model.Save();
        Main.Instance.LogManager.ProcessDialogLog(id, readingTime);
        return true;
    }

    public bool SaveChapterPreviewShown(int id)
    {
        if (Model.chapterPreviewShownList.Contains(id))
            return false;
        Model.chapterPreviewShownList.Add(id);
        Model.currentData.chapterPreviewShownList.Clear();
        Model.currentData.chapterPreviewShownList.AddRange(Model.chapterPreviewShownList);
        Model.Save();
        return true;
    }

    /// <summary>
    /// Adds without a duplicate check. AddEnemyAvailable performs that check before calling it.
    /// </summary>
    public void SaveEnemyAvailable(int dataId)
    {
        Model.enemyListAvailable.Add(dataId);
        Model.currentData.enemyListAvailable.Clear();
        Model.currentData.enemyListAvailable.AddRange(Model.enemyListAvailable);
        Model.Save();
    }

    /// <summary>
    /// Records that the level-achieved log was sent for this id. Repeat ids are ignored, so the log
    /// can be gated on this list.
    /// </summary>
    public void SaveLevelOpenAppsflyerLogSended(int dataId)
    {
        if (Model.levelAchievedAppsflyerLogSended.Contains(dataId))
            return;
        Model.levelAchievedAppsflyerLogSended.Add(dataId);
        Model.currentData.levelAchievedAppsflyerLogSended.Clear();
        Model.currentData.levelAchievedAppsflyerLogSended.AddRange(Model.levelAchievedAppsflyerLogSended);
        Model.Save();
    }

    /// <summary>
    /// Runs the four fixed-level checks and then the count-based check after every GamePlay win.
    /// </summary>
    private void TryUnlockLevelComleteGoogleAchievement()
    {
        TryUnlockOneLevelComleteGoogleAchievement();
        TryUnlockTenLevelComleteGoogleAchievement();
        TryUnlockTwentyLevelComleteGoogleAchievement();
        TryUnlockThirtyLevelComleteGoogleAchievement();
        TryUnlockAdditionalLevelComleteGoogleAchievement();
    }

    /// <summary>
    /// The one, ten, twenty and thirty checks only need the location that contains the given level
    /// to exist in LocationDict. Every level in that location satisfies the check as soon as the
    /// location has any progress.
    /// </summary>
    private void TryUnlockOneLevelComleteGoogleAchievement()
    {
        if (Model.googleAchievmentsUnlocked.Contains(GoogleOneLevelCompleteId) ||
            !Model.LocationDict.ContainsKey(LocationData.GetLocationByLevel(LevelData.FIRST_ID).id))
            return;
        UnlockGoogleAchievement(GoogleOneLevelCompleteId);
    }

    private void TryUnlockTenLevelComleteGoogleAchievement()
    {
        if (Model.googleAchievmentsUnlocked.Contains(GoogleTenLevelCompleteId) ||
            !Model.LocationDict.ContainsKey(LocationData.GetLocationByLevel(LevelData.TENTH_ID).id))
            return;
        UnlockGoogleAchievement(GoogleTenLevelCompleteId);
    }

    private void TryUnlockTwentyLevelComleteGoogleAchievement()
    {
        if (Model.googleAchievmentsUnlocked.Contains(GoogleTwentyLevelCompleteId) ||
            !Model.LocationDict.ContainsKey(LocationData.GetLocationByLevel(LevelData.TWENTY_ID).id))
            return;
        UnlockGoogleAchievement(GoogleTwentyLevelCompleteId);
    }

    private void TryUnlockThirtyLevelComleteGoogleAchievement()
    {
        if (Model.googleAchievmentsUnlocked.Contains(GoogleThirtyLevelCompleteId) ||
            !Model.LocationDict.ContainsKey(LocationData.GetLocationByLevel(LevelData.THIRTY_ID).id))
            return;
        UnlockGoogleAchievement(GoogleThirtyLevelCompleteId);
    }

    /// <summary>
    /// Counts the Normal and Hard entries of each location's completion list, so each location adds
    /// at most 2. Example: 3 locations with both entries true give 6, which unlocks the five-level
    /// achievement but not the 25 one.
    /// </summary>
    private void TryUnlockAdditionalLevelComleteGoogleAchievement()
    {
        var levelCompleteCount = 0;
        foreach (var location in Model.LocationDict.Values)
        {
            if (location.levelCompleteList[(int) LocationProgress.DifficultyLevel.Normal])
                levelCompleteCount++;
            if (location.levelCompleteList[(int) LocationProgress.DifficultyLevel.Hard])
                levelCompleteCount++;
        }

        if (levelCompleteCount >= 5 &&
            !Model.googleAchievmentsUnlocked.Contains(GoogleLevelCompleteFiveId))
            UnlockGoogleAchievement(GoogleLevelCompleteFiveId);
        if (levelCompleteCount >= 25 &&
            !Model.googleAchievmentsUnlocked.Contains(GoogleLevelCompleteTwentyFiveId))
            UnlockGoogleAchievement(GoogleLevelCompleteTwentyFiveId);
        if (levelCompleteCount >= 50 &&
            !Model.googleAchievmentsUnlocked.Contains(GoogleLevelCompleteFiftyId))
            UnlockGoogleAchievement(GoogleLevelCompleteFiftyId);
    }

    private void TryUnlockX2AdsGoogleAchievement()
    {
        if (Model.googleAchievmentsUnlocked.Contains(GoogleX2AdsId) ||
            Model.adsShowInfo.totalX2ShowCount <
            GoogleX2ShowCount)
            return;
        UnlockGoogleAchievement(GoogleX2AdsId);
    }

    private void TryUnlockFullArmorGoogleAchievement()
    {
        if (Model.googleAchievmentsUnlocked.Contains(GoogleFullArmorId) ||
            Model.towerSlotUnlockCount <
            GoogleFullArmorAdsCount)
            return;
        UnlockGoogleAchievement(GoogleFullArmorId);
    }

    /// <summary>
    /// Only data id GoogleHolyRockDataId unlocks this achievement, and other ids return at once.
    /// </summary>
    public void TryUnlockHolyRockGoogleAchievement(int dataId)
    {
        if (dataId != GoogleHolyRockDataId ||
            Model.googleAchievmentsUnlocked.Contains(GoogleHolyRockId))
            return;
        UnlockGoogleAchievement(GoogleHolyRockId);
    }

    /// <summary>
    /// Maps hero ids 2 to 5 to their achievement ids before asking GPGSWrapper to unlock the
    /// matching one.
    /// </summary>
    public void TryUnlockHeroGoogleAchievement(int heroId)
    {
        var googleAchievementId = string.Empty;
        switch (heroId)
        {
            case GoogleNatesHeroId:
                googleAchievementId = GoogleNatesHeroUnlockId;
                break;
            case GoogleLeeshaHeroId:
                googleAchievementId = GoogleLeeshaHeroUnlockId;
                break;
            case GoogleMurhuckHeroId:
                googleAchievementId = GoogleMurhuckHeroUnlockId;
                break;
            case GoogleNeytiriHeroId:
                googleAchievementId = GoogleNeytiriHeroUnlockId;
                break;
        }

        if (Model.googleAchievmentsUnlocked.Contains(googleAchievementId))
            return;
        UnlockGoogleAchievement(googleAchievementId);
    }

    /// <summary>
    /// Called after each daily bonus increment, and unlocks once Model.dailyBonus.day is at least
    /// GoogleDailyBonusDayCount.
    /// </summary>
    private void TryUnlockDailyBonusGoogleAchievement()
    {
        if (Model.googleAchievmentsUnlocked.Contains(GoogleDailyBonusId) ||
            Model.dailyBonus.day < GoogleDailyBonusDayCount)
            return;
        UnlockGoogleAchievement(GoogleDailyBonusId);
    }

    /// <summary>
    /// The local record is written only in the callback handed to GPGSWrapper.UnlockAchievement.
    /// Until that callback runs, the id is not in googleAchievmentsUnlocked, and later Try calls
    /// request it again.
    /// </summary>
    private void UnlockGoogleAchievement(string googleId)
    {
        GPGSWrapper.UnlockAchievement(googleId, delegate { SaveGoogleAchievmentUnlocked(googleId); }, null);
    }

    /// <summary>
    /// The duplicate check here covers callbacks that arrive more than once for the same id.
    /// </summary>
    private void SaveGoogleAchievmentUnlocked(string googleId)
    {
        if (Model.googleAchievmentsUnlocked.Contains(googleId))
            return;
        Model.googleAchievmentsUnlocked.Add(googleId);
        Model.currentData.googleAchievmentsUnlocked.Clear();
        Model.currentData.googleAchievmentsUnlocked.AddRange(Model.googleAchievmentsUnlocked);
        Model.Save();
        Debug.LogFormat("GoogleAchievmentUnlocked {0}", googleId);
    }

    /// <summary>
    /// Advances the tutorial to the scenario that follows the completed one: step of
    /// completeScenarioId + 1, converted back to an id. The log receives the new step number.
    /// </summary>
    public void SaveCompleteScenario(string completeScenarioId)
    {
        var completeStep = ScenarioFactory.GetStepById(completeScenarioId) + 1;
        Model.currentTutorialScenario = ScenarioFactory.GetIdByStep(completeStep);
        Model.currentData.currentTutorialScenario = Model.currentTutorialScenario;
        Model.Save();
        Main.Instance.LogManager.ProcessTutorialLog(completeStep);
    }

    /// <summary>
    /// Stores a non-consumable pack id once. Repeat purchases of the same pack change nothing.
    /// </summary>
    public void SaveBoughtUnconsumable(string packId)
    {
        if (Model.boughtUnconsumableList.Contains(packId))
            return;
        Model.boughtUnconsumableList.Add(packId);
        Model.currentData.boughtUnconsumableList.Clear();
        Model.currentData.boughtUnconsumableList.AddRange(Model.boughtUnconsumableList);
        Model.Save();
    }

    /// <summary>
    /// Starts a new last-chance ad period, with count 0 and firstStamp now, when at least one whole
    /// day (TotalDays ≥ 1) has passed since the current period began. It saves either way.
    /// </summary>
    public void TryResetLastChance()
    {
        var currentTimestamp = PFExtension.GetTimestamp();
        var lastDateTime = PFExtension.GetUtcDateTime(Model.lastChanceAd.firstStamp);
        var currentDateTime = PFExtension.GetUtcDateTime(currentTimestamp);
        var diffSec = currentDateTime.Subtract(lastDateTime).TotalDays;
        if (diffSec >= 1)
        {
            Model.lastChanceAd = new PlayerModel.LastChanceAd
            {
                firstStamp = currentTimestamp,
                count = 0
            };
        }

        SaveLastChance();
    }

    /// <summary>
    /// Counts one more last-chance ad in the current period. TryResetLastChance decides when the
    /// count returns to 0.
    /// </summary>
    public void IncLastChance()
    {
        Model.lastChanceAd.count++;
        SaveLastChance();
    }

    private void SaveLastChance()
    {
        Model.currentData.lastChanceAd.firstStamp = Model.lastChanceAd.firstStamp;
        Model.currentData.lastChanceAd.count = Model.lastChanceAd.count;
        Model.Save();
    }

    /// <summary>
    /// Doubles the daily bonus reward coefficient and saves it. Nothing in this class sets it back.
    /// </summary>
    public void X2DailyBonusDrop()
    {
        Model.dailyBonus.coef = 2;
        SaveDailyBonus();
    }

    /// <summary>
    /// The bonus streak restarts when more than 21 days have passed since it first began, measured
    /// from firstStamp and not from the last claim.
    /// </summary>
    public void TryResetDailyBonus()
    {
        var currentTimestamp = PFExtension.GetTimestamp();
        var lastDateTime = PFExtension.GetUtcDateTime(Model.dailyBonus.firstStamp);
        var currentDateTime = PFExtension.GetUtcDateTime(currentTimestamp);
        var diffSec = currentDateTime.Subtract(lastDateTime).TotalDays;
        if (diffSec > 21)
            ResetDailyBonus();
    }

    /// <summary>
    /// Restarts the streak at day 1 with both stamps set to now. SaveDailyBonus also refreshes the
    /// daily bonus notification.
    /// </summary>
    public void ResetDailyBonus()
    {
        Model.dailyBonus.day = 1;
        Model.dailyBonus.firstStamp =
            Model.dailyBonus.lastStamp = PFExtension.GetTimestamp();
        SaveDailyBonus();
    }

    public void TryIncDailyBonus()
    {
        var currentTimestamp = PFExtension.GetTimestamp();
        var lastDateTime = PFExtension.GetUtcDateTime(Model.dailyBonus.lastStamp);
        var currentDateTime = PFExtension.GetUtcDateTime(currentTimestamp);
        var diffSec = currentDateTime.Subtract(lastDateTime).TotalDays;
        // The day moves on once a full day has passed since the last claim, as CanGetBonus allows
        // the claim, or always while on day 1. The check is made on fractional days, so 1.5 days
        // counts.
        if (diffSec >= 1 || Model.dailyBonus.day == 1)
        {
            Model.dailyBonus.day++;
            Model.dailyBonus.lastStamp = PFExtension.GetTimestamp();
        }

        // Wrap after the last bonus day. Example: day 14 becomes 15 and is set to 0 here.
        if (Model.dailyBonus.day > DailyBonusDays)
            Model.dailyBonus.day = 0;
        SaveDailyBonus();
        TryUnlockDailyBonusGoogleAchievement();
    }

    /// <summary>
    /// Replaces the save's daily bonus with the model's four values, saves, and then refreshes the
    /// daily bonus notification.
    /// </summary>
    public void SaveDailyBonus()
    {
        Model.currentData.dailyBonus = new PlayerSave.DailyBonus
        {
            day = Model.dailyBonus.day,
            lastStamp = Model.dailyBonus.lastStamp,
            firstStamp = Model.dailyBonus.firstStamp,
            coef = Model.dailyBonus.coef
        };
        Model.Save();
        Notification.RefreshDailyBonus();
    }

    /// <summary>
    /// Marks every enemy type in the level as available. SaveEnemyAvailable is called only for new
    /// ids, so each call writes the save once per new enemy.
    /// </summary>
    public void AddEnemyAvailable(LevelData level)
    {
        foreach (var enemyData in level.enemyList)
            if (!Model.enemyListAvailable.Contains(enemyData.typeData.id))
                SaveEnemyAvailable(enemyData.typeData.id);
    }

    /// <summary>
    /// Stores the current time as the last action-show stamp in the model and the save. The level
    /// parameter is not read.
    /// </summary>
    public void SaveLastActionShowStamp(int level = 0)
    {
        var timestamp = PFExtension.GetTimestamp();
        Model.lastActionShowStamp = Model.currentData.lastActionShowStamp = timestamp;
        Model.Save();
    }

    /// <summary>
    /// An empty selection is ignored, so the previous tower choice stays saved. Otherwise the model
    /// list is replaced with the chosen tower ids.
    /// </summary>
    public void SaveTowerChoose(List<TowerTypeData> choosedTowerList)
    {
        if (choosedTowerList.Count <= 0)
            return;
        Model.choosedTowerList.Clear();
        Model.choosedTowerList.AddRange(choosedTowerList.Select(f => f.Id));
        Model.currentData.choosedTowerList = Model.choosedTowerList;
        Model.Save();
    }

    /// <summary>
    /// Stores the time of the fortune spin and refreshes the fortune notification, which can then
    /// compare against this stamp.
    /// </summary>
    public void SaveLastFortuneSpinStamp()
    {
        var timestamp = PFExtension.GetTimestamp();
        Model.fortuneLastSpinStamp = Model.currentData.fortuneLastSpinStamp = timestamp;
        Model.Save();
        Notification.RefreshFortune();
    }

    /// <summary>
    /// Buys a tower's technology. It checks the full price with HasPrice before SubstractPrice,
    /// because SubstractPrice checks each requirement on its own. Then it adds grade info,
    /// refreshes notifications, saves and logs. It returns false without changes when the player
    /// cannot pay.
    /// </summary>
    public bool Unlock(TowerTypeData data)
    {
        if (!Model.HasPrice(data.technologyPrice.ResourceList))
        {
            Debug.Log("Not Enouth money");
            return false;
        }

        SubstractPrice(data.technologyPrice.ResourceList);
        Model.AddTowerGradeInfo(data);
        Notification.RefreshTower();
        Model.LogTower();
        SaveTechnology(Model.currentData);
        Model.Save();
        Main.Instance.LogManager.ProcessUpgradeTowerLog(data.Id, data.technologyPrice);
        return true;
    }

    /// <summary>
    /// Called for each fragment drop. It unlocks the tower the fragment belongs to when that tower
    /// has no grade info yet. The unlock still goes through Unlock and its price, so an
    /// unaffordable tower stays locked and the result is ignored.
    /// </summary>
    public void UnlockTowerBranch(int fragmentId)
    {
        var towerId = FragmentTypeData.GetTowerId(fragmentId);
        if (towerId == 0) return;
        TowerTypeData.itemDic.TryGetValue(towerId, out var towerData);
        if (towerData == null) return;
        if (Model.gradeDict.ContainsKey(towerId)) return;
        Unlock(towerData);
    }

    /// <summary>
    /// Finishes a running tower upgrade at once for hard currency, priced from the time left. In
    /// tutorial mode the price is 0. Clearing the timestamp and adsCut marks the upgrade complete.
    /// It returns false when no grade info exists or hard currency is short.
    /// </summary>
    public bool CompleteUnlock(TowerTypeData data, bool tutorial = false)
    {
        if (!Model.IsTowerGradeInfoExist(data))
            return false;

        if (Model.GetTowerGradeInfo(data) == null)
            return false;

        var hardCount = data.GetCompleteUpgradeHardCount(data.LeftedTimeUpgradeComplete);

        if (tutorial)
            hardCount = 0;

        if (!Model.EnougthHard(hardCount))
            return false;

        ManualApplyCurrencyDrop(HardCurrencyId, -hardCount);
        Model.GetTowerGradeInfo(data).startUpgradeTimestamp = 0;
        Model.GetTowerGradeInfo(data).adsCut = 0;
        Notification.RefreshTower();
        SaveTechnology(Model.currentData);
        Model.Save();
        Main.Instance.LogManager.ProcessUpgradeTowerSpeedUpLog(data, hardCount);
        return true;
    }

    /// <summary>
    /// Only abilities can be unlocked here. A new ability's grade info starts its upgrade now, with
    /// a generation list holding just its own id.
    /// </summary>
    public bool Unlock(BuffTypeData data)
    {
        if (!data.IsAbility)
            return false;

        if (!Model.HasPrice(data.technologyPrice.ResourceList))
        {
            Debug.Log("Not Enouth money");
            return false;
        }

        SubstractPrice(data.technologyPrice.ResourceList);
        var generationInfo = new PlayerModel.GradeInfo
        {
            startUpgradeTimestamp = PFExtension.GetTimestamp(),
            generationGradeList = new List<int> {data.id}
        };
        Model.AddAbilityGradeInfo(data, generationInfo);
        Notification.RefreshAbility();
        Model.LogAbility();
        SaveTechnology(Model.currentData);
        Model.Save();
        Main.Instance.LogManager.ProcessUpgradeSkillLog(data.id, data.technologyPrice);
        return true;
    }

    public bool CompleteUnlock(BuffTypeData data)
    {
        if (!Model.IsAbilityGradeInfoExist(data))
            return false;

        if (Model.GetAbilityGradeInfo(data) == null)
            return false;

        // As in the tower version, the speed-up has to be affordable. ManualApplyCurrencyDrop
        // clamps the balance at zero.
        var hardCount = data.GetCompleteUpgradeHardCount(data.LeftedTimeUpgradeComplete);
        if (!Model.EnougthHard(hardCount))
            return false;

        ManualApplyCurrencyDrop(HardCurrencyId, -hardCount);
        Model.GetAbilityGradeInfo(data).startUpgradeTimestamp = 0;
        Notification.RefreshAbility();
        SaveTechnology(Model.currentData);
        Model.Save();
        Main.Instance.LogManager.ProcessUpgradeSkillSpeedUpLog(data.id, hardCount);
        return true;
    }

    /// <summary>
    /// Adds quantity charges of a buff that is already in buffDict. In tutorial mode the price is
    /// still checked but not charged. Example: price 50 of one currency and quantity 3 needs 150,
    /// and 150 is removed.
    /// </summary>
    public bool Buy(BuffTypeData buff, string window, int quantity = 1, bool tutorial = false)
    {
        if (!Model.buffDict.ContainsKey(buff.id))
            return false;

        var requirementList = buff.technologyPrice.ResourceList;
        if (!Model.HasPrice(requirementList, quantity))
        {
            Debug.Log("has no price");
            return false;
        }

        if (!tutorial)
            SubstractPrice(requirementList, quantity);
        Model.buffDict[buff.id] += quantity;
        SaveTechnology(Model.currentData);
        Model.Save();
        Main.Instance.LogManager.ProcessBoostBuyLog(buff.id, buff.technologyPrice, window);
        return true;
    }

    /// <summary>
    /// Spends buff charges. The count is clamped at 0, but the spent log is still written quantity
    /// times. Example: 2 charges, quantity 3, gives 0 charges and 3 log entries.
    /// </summary>
    public bool Decrease(BuffTypeData buff, int quantity = 1)
    {
        if (quantity <= 0)
            return false;

        if (Model == null)
            return false;

        if (buff == null)
            return false;

        if (!Model.buffDict.ContainsKey(buff.id))
            return false;

        Model.buffDict[buff.id] -= quantity;
        if (Model.buffDict[buff.id] < 0)
            Model.buffDict[buff.id] = 0;
        SaveTechnology(Model.currentData);
        Model.Save();
        for (var i = 0; i < quantity; i++)
            Main.Instance.LogManager.ProcessBoostSpentLog(buff.id, buff.technologyPrice);

        return true;
    }

    /// <summary>
    /// A hero can be bought only once. After paying, the hero is added, saved and selected as the
    /// current hero through SaveHero.
    /// </summary>
    public bool Buy(HeroTypeData hero, string window)
    {
        if (Model.boughtHeroList.Contains(hero.id))
            return false;

        if (!Model.HasPrice(hero.price.ResourceList))
            return false;

        SubstractPrice(hero.price.ResourceList);
        Model.boughtHeroList.Add(hero.id);
        SaveBoughtHero(Model.currentData);
        SaveHero(hero.id);
        Model.Save();
        Main.Instance.LogManager.ProcessHeroBuyLog(hero.id, hero.price, window);
        return true;
    }

    /// <summary>
    /// Model.day holds the first day the daily chest may be opened again. Opening sets it to
    /// tomorrow, so a second call on the same day returns false.
    /// </summary>
    public bool OpenDailyChest()
    {
        var day = PFExtension.GetDay();
        if (Model.day > day)
            return false;

        Model.day = day + 1;
        Model.currentData.day = Model.day;
        Model.Save();
        return true;
    }

    /// <summary>
    /// Picks the next unseen hint for a level in a fixed order: hints for that level, then the
    /// upgrade-tower hint while no tower has a first generation grade different from its own key,
    /// then the common hints. Each pick is marked as shown. When all are shown, the level's shown
    /// list is cleared and the loop starts over, so hints cycle.
    /// </summary>
    public HintData GetHintForLevel(int levelId)
    {
        while (true)
        {
            if (HintData.hintListForLevelDic.ContainsKey(levelId))
                foreach (var hint in HintData.hintListForLevelDic[levelId])
                    if (!Model.hintShown.ContainsKey(levelId) ||
                        (Model.hintShown.ContainsKey(levelId) &&
                         !Model.hintShown[levelId].Contains(hint.id)))
                    {
                        SaveHintShown(levelId, hint.id);
                        return hint;
                    }

            var hasUpgradebleTower = false;
            foreach (var keyValuePair in Model.gradeDict)
                if (keyValuePair.Value.generationGradeList.Count > 0
                    && keyValuePair.Value.generationGradeList.First() != keyValuePair.Key)
                    hasUpgradebleTower = true;
            if (!hasUpgradebleTower)
                if (!Model.hintShown.ContainsKey(levelId) ||
                    (Model.hintShown.ContainsKey(levelId) &&
                     !Model.hintShown[levelId].Contains(HintData.upgradeTowerHint.id)))
                {
                    SaveHintShown(levelId, HintData.upgradeTowerHint.id);
                    return HintData.upgradeTowerHint;
                }

            foreach (var hintData in HintData.commonHintList)
                if (!Model.hintShown.ContainsKey(levelId) ||
                    (Model.hintShown.ContainsKey(levelId) && !Model.hintShown[levelId].Contains(hintData.id)))
                {
                    SaveHintShown(levelId, hintData.id);
                    return hintData;
                }

            ResetHintShownForLevel(levelId);
        }
    }

    /// <summary>
    /// Adds a hint to the level's shown list, creating the list on first use, and writes the whole
    /// hint map to the save.
    /// </summary>
    private void SaveHintShown(int levelId, int hintId)
    {
        if (Model.hintShown.ContainsKey(levelId))
        {
            if (!Model.hintShown[levelId].Contains(hintId))
                Model.hintShown[levelId].Add(hintId);
        }
        else
        {
            Model.hintShown.Add(levelId, new List<int> {hintId});
        }

        SaveHintShownToData();
    }

    private void ResetHintShownForLevel(int levelId)
    {
        if (Model.hintShown.ContainsKey(levelId))
            Model.hintShown[levelId].Clear();
        SaveHintShownToData();
    }

    /// <summary>
    /// Replaces the save's hint list with one entry per level, built from Model.hintShown, and
    /// saves.
    /// </summary>
    private void SaveHintShownToData()
    {
        Model.currentData.hintShown = new List<PlayerSave.HintInfo>();
        foreach (var keyValuePair in Model.hintShown)
            Model.currentData.hintShown.Add(new PlayerSave.HintInfo
            {
                levelId = keyValuePair.Key,
                hintList = keyValuePair.Value
            });
        Model.Save();
    }

    /// <summary>
    /// Rolls the chest's drops and applies them. The returned list is the full drop list, including
    /// items whose probability roll failed, so it is not the exact set that was granted.
    /// </summary>
    public List<IResourceItem> OpenChest(ChestTypeData chest)
    {
        var rewardList = new List<IResourceItem>(Model.GetChestDrop(chest));
        ApplyDrops(rewardList);
        SaveInventory(Model.currentData);
        return rewardList;
    }

    /// <summary>
    /// Grants each reward item by type and returns a text summary of "title:count " pairs for the
    /// items that were granted. coef multiplies quantities, and needCheckProbability = false grants
    /// every currency, fragment and buff item without a roll. Currencies, fragments and the save
    /// are written once at the end.
    /// </summary>
    public string ApplyDrops(List<IResourceItem> rewardList, int coef = 1, bool needCheckProbability = true)
    {
        var messageSb = new System.Text.StringBuilder();
        foreach (var rewardItem in rewardList)
        {
            // Random.Range with integers excludes the upper bound, so the roll is 1 to 100. An
            // item with probability 30 is kept when the roll is 30 or lower, which is 30 out of
            // 100 rolls. Probability 0 never drops.
            var probability = UnityEngine.Random.Range(1, 101);
            if (rewardItem is CurrencyDropData)
            {
                var currencyDrop = rewardItem as CurrencyDropData;
                if (needCheckProbability)
                    if (currencyDrop.probability == 0 ||
                        currencyDrop.probability < probability)
                        continue;
                // The integer upper bound is exclusive. Example: quantity 10 and delta 5 give 10
                // to 14, and with coef 2 that is 20 to 28. With delta 0, Unity returns the
                // minimum, so the result is exactly 10.
                var currencyDropCount = UnityEngine.Random.Range(currencyDrop.quantity,
                    currencyDrop.quantity + currencyDrop.delta);
                currencyDropCount = currencyDropCount * coef;
                if (currencyDropCount > 0)
                {
                    // Unlike ManualApplyCurrencyDrop, this line has no key check, so the currency
                    // id must already be in currencyDict.
                    Model.currencyDict[currencyDrop.typeData.id] += currencyDropCount;
                    if (Model.onCurrencyChange != null)
                        Model.onCurrencyChange();
                    TrySetCurrencyAchieves(currencyDrop.typeData.id, currencyDropCount);
                    messageSb.AppendFormat("{0}:{1} ", currencyDrop.typeData.title, currencyDropCount);
                }
            }
            else if (rewardItem is FragmentDropData)
            {
                var fragmentDrop = rewardItem as FragmentDropData;
                if (needCheckProbability)
                    if (fragmentDrop.probability == 0 ||
                        fragmentDrop.probability < probability)
                        continue;
                // Each fragment is counted in both the owned dictionary and fragmentDropDict, then
                // offered to UnlockTowerBranch.
                var quantity = fragmentDrop.Quantity * coef;
                Model.fragmentDict[fragmentDrop.typeData.id] += quantity;
                Model.fragmentDropDict[fragmentDrop.typeData.id] += quantity;
                messageSb.AppendFormat("{0}:{1} ", fragmentDrop.typeData.title, quantity);
                UnlockTowerBranch(fragmentDrop.typeData.id);
            }
            else if (rewardItem is BuffDropData)
            {
                var buffDrop = rewardItem as BuffDropData;
                if (needCheckProbability)
                    if (buffDrop.probability == 0 ||
                        buffDrop.probability < probability)
                        continue;
                var quantity = buffDrop.Quantity * coef;
                Model.buffDict[buffDrop.typeData.id] += quantity;
                SaveTechnology(Model.currentData);
                messageSb.AppendFormat("{0}:{1} ", buffDrop.typeData.title, quantity);
            }
            else if (rewardItem is HeroDropData)
            {
                // Hero drops have no probability roll. An owned hero gives nothing and adds no
                // text to the summary.
                var heroDrop = rewardItem as HeroDropData;
                var quantity = heroDrop.Quantity * coef;
                if (!Model.boughtHeroList.Contains(heroDrop.TypeId))
                {
                    Model.boughtHeroList.Add(heroDrop.TypeId);
                    SaveBoughtHero(Model.currentData);
                    messageSb.AppendFormat("{0}:{1} ", heroDrop.typeData.title, quantity);
                }
            }
            else if (rewardItem is HeroExpDropData)
            {
                // Hero experience goes to the current hero through UpgradeHero, and is dropped
                // when no hero is selected (id 0).
                if (Main.Instance.player.Model.currentHeroId > 0)
                    Main.Instance.player.UpgradeHero(Main.Instance.player.Model.currentHeroId, rewardItem.Quantity);
            }
        }

        CurrencyToData(Model.currentData);
        FragmentsToData(Model.currentData);
        Model.Save();
        return messageSb.ToString();
    }

    /// <summary>
    /// Adds or removes currency directly. A missing id is created with the given amount, and the
    /// balance is clamped at 0. Example: balance 5 and quantity -8 give 0. Achievements are checked
    /// after the save, with the signed quantity.
    /// </summary>
    public void ManualApplyCurrencyDrop(int currencyId, int quantity)
    {
        if (!Model.currencyDict.ContainsKey(currencyId))
        {
            Model.currencyDict.Add(currencyId, quantity);
        }
        else
        {
            Model.currencyDict[currencyId] += quantity;
        }

        if (Model.currencyDict[currencyId] < 0)
            Model.currencyDict[currencyId] = 0;

        if (Model.onCurrencyChange != null)
            Model.onCurrencyChange();
        CurrencyToData(Model.currentData);
        Model.Save();

        TrySetCurrencyAchieves(currencyId, quantity);
    }

    /// <summary>
    /// Nut and hard achievements follow the current balance through TrySetAchieve, which only ever
    /// raises the stored value. Nickel achievements accumulate the quantity passed in through
    /// IncAchieve.
    /// </summary>
    public void TrySetCurrencyAchieves(int currencyId, int quantity)
    {
        if (currencyId == NutCurrencyId)
        {
            var achieveIdList = AchievementData.GetAchievementIDByGroup(AchieveNutGroupId);
            foreach (var achieveId in achieveIdList)
                TrySetAchieve(achieveId, Model.currencyDict[currencyId]);
        }

        if (currencyId == HardCurrencyId)
        {
            var achieveIdList = AchievementData.GetAchievementIDByGroup(AchieveHardGroupId);
            foreach (var achieveId in achieveIdList)
                TrySetAchieve(achieveId, Model.currencyDict[currencyId]);
        }

        if (currencyId == NickelCurrencyId)
        {
            var achieveIdList = AchievementData.GetAchievementIDByGroup(AchieveNickelGroupId);
            foreach (var achieveId in achieveIdList)
                IncAchieve(achieveId, quantity);
        }
    }

    /// <summary>
    /// Adds fragments to both the owned and the dropped dictionaries, creating missing keys, and
    /// saves. There is no clamp here.
    /// </summary>
    public void ManualApplyFragmentDrop(int fragmentId, int quantity)
    {
        if (!Model.fragmentDict.ContainsKey(fragmentId))
        {
            Model.fragmentDict.Add(fragmentId, quantity);
        }
        else
        {
            Model.fragmentDict[fragmentId] += quantity;
        }

        if (!Model.fragmentDropDict.ContainsKey(fragmentId))
        {
            Model.fragmentDropDict.Add(fragmentId, quantity);
        }
        else
        {
            Model.fragmentDropDict[fragmentId] += quantity;
        }

        FragmentsToData(Model.currentData);
        Model.Save();
    }

    /// <summary>
    /// Replaces the save's currency list, skipping balances of 0 or less. It does not save.
    /// </summary>
    public void CurrencyToData(PlayerSave data)
    {
        data.currencies.Clear();
        foreach (var key in Model.currencyDict.Keys)
        {
            if (Model.currencyDict[key] <= 0) continue;
            var pair = new PlayerSave.Currency(key, Model.currencyDict[key]);
            data.currencies.Add(pair);
        }
    }

    /// <summary>
    /// Same as CurrencyToData for owned and dropped fragments: entries of 0 or less are left out.
    /// It does not save.
    /// </summary>
    public void FragmentsToData(PlayerSave data)
    {
        data.fragments.Clear();
        foreach (var key in Model.fragmentDict.Keys)
        {
            if (Model.fragmentDict[key] <= 0) continue;
            var pair = new PlayerSave.Fragment(key, Model.fragmentDict[key]);
            data.fragments.Add(pair);
        }

        data.fragmentDrop.Clear();
        foreach (var key in Model.fragmentDropDict.Keys)
        {
            if (Model.fragmentDropDict[key] <= 0) continue;
            var pair = new PlayerSave.Fragment(key, Model.fragmentDropDict[key]);
            data.fragmentDrop.Add(pair);
        }
    }

    /// <summary>
    /// Writes the chest day and one completion record per location, copying the completion and
    /// ability-use arrays. It does not save.
    /// </summary>
    private void CompleteLevelToData(PlayerSave data)
    {
        data.day = Model.day;
        data.levelComplete.Clear();
        foreach (var keyValuePair in Model.LocationDict)
            data.levelComplete.Add(new PlayerSave.LocationComplete
            {
                id = keyValuePair.Key,
                levelComplete = keyValuePair.Value.levelCompleteList.ToArray(),
                useAbility = keyValuePair.Value.useAbilityList.ToArray()
            });
    }

    /// <summary>
    /// Takes quantity times each requirement's amount. Each requirement is checked on its own: a
    /// short one is logged and skipped while the others are still taken, which is why callers call
    /// HasPrice first. Example: price 40 nickel plus 2 fragments with quantity 2 removes 80 nickel
    /// and 4 fragments.
    /// </summary>
    public void SubstractPrice(List<IResourceItem> requirementList, int quantity = 1)
    {
        foreach (var requirement in requirementList)
            if (requirement is CurrencyPriceData)
            {
                var requirementData = requirement as CurrencyPriceData;
                var currencyCount = Model.currencyDict[requirementData.TypeId];
                if (currencyCount >= requirementData.Quantity * quantity)
                {
                    Model.currencyDict[requirementData.TypeId] -= requirementData.Quantity * quantity;
                    if (Model.onCurrencyChange != null)
                        Model.onCurrencyChange();
                }
                else
                {
                    Debug.LogErrorFormat("SubstractPrice: {0} is not enough",
                        CurrencyTypeData.itemDic[requirementData.TypeId].title);
                }
            }
            else if (requirement is FragmentPriceData)
            {
                var requirementData = requirement as FragmentPriceData;
                var fragmentCount = Model.fragmentDict[requirementData.typeData.id];
                if (fragmentCount >= requirementData.Quantity * quantity)
                {
                    Model.fragmentDict[requirementData.typeData.id] -= requirementData.Quantity * quantity;
                }
                else
                {
                    Debug.LogErrorFormat("SubstractPrice: {0} is not enough",
                        requirementData.typeData.title);
                }
            }

        // The save's currency and fragment lists are refreshed, but Model.Save is left to the
        // caller.
        CurrencyToData(Model.currentData);
        FragmentsToData(Model.currentData);
    }

    /// <summary>
    /// Increments each upgrade achievement whose grade condition holds, on every call. It returns
    /// the ids whose counter reached the target exactly on this call.
    /// </summary>
    public List<int> CheckUpgradeAchieve()
    {
        var achieveIdList = new List<int>();

        if (Model.HasTowerWithGrade(AchieveSecondTowerGrade))
            if (IncAchieve(AchieveSecondTowerGradeId))
                achieveIdList.Add(AchieveSecondTowerGradeId);

        if (Model.HasTowerWithGrade(AchieveThirdTowerGrade))
            if (IncAchieve(AchieveThirdTowerGradeId))
                achieveIdList.Add(AchieveThirdTowerGradeId);

        if (Model.HasAbilityWithGrade(AchieveSecondAbilityGrade))
            if (IncAchieve(AchieveSecondAbilityGradeId))
                achieveIdList.Add(AchieveSecondAbilityGradeId);

        if (Model.HasAbilityWithGrade(AchieveThirdAbilityGrade))
            if (IncAchieve(AchieveThirdAbilityGradeId))
                achieveIdList.Add(AchieveThirdAbilityGradeId);

        if (Model.HasAbilityWithGrade(AchieveFourthAbilityGrade))
            if (IncAchieve(AchieveFourthAbilityGradeId))
                achieveIdList.Add(AchieveFourthAbilityGradeId);

        if (Model.IsAllTowerUpgradeComplete)
            if (IncAchieve(AchieveAllTowerUpgradeId))
                achieveIdList.Add(AchieveAllTowerUpgradeId);

        return achieveIdList;
    }

    /// <summary>
    /// Adds step to the counter, creating it if needed, and saves all achievements. It returns true
    /// only when the counter equals the target exactly. Example: target 3 with step 1 gives false,
    /// false, true, then false at 4.
    /// </summary>
    public bool IncAchieve(int dataId, int step = 1)
    {
        if (Model.achievementDic.ContainsKey(dataId))
        {
            Model.achievementDic[dataId].currentValue += step;
        }
        else
        {
            Model.achievementDic.Add(dataId, new PlayerModel.AchievementInfo
            {
                currentValue = step
            });
        }

        SaveAchieveToData();
        return Model.achievementDic[dataId].currentValue == AchievementData.itemDic[dataId].value;
    }

    /// <summary>
    /// Raises the counter to newValue only when it is higher than the stored value, and returns
    /// whether it now equals the target. This method changes only the model, and currentData is
    /// refreshed by the next SaveAchieveToData.
    /// </summary>
    public bool TrySetAchieve(int dataId, int newValue)
    {
        if (AchievementData.itemDic.TryGetValue(dataId, out var achievementData))
        {
            if (Model.achievementDic.ContainsKey(dataId))
            {
                if (newValue <= Model.achievementDic[dataId].currentValue)
                    return false;
                Model.achievementDic[dataId].currentValue = newValue;
            }
            else
            {
                Model.achievementDic.Add(dataId, new PlayerModel.AchievementInfo
                {
                    currentValue = newValue
                });
            }

            return Model.achievementDic[dataId].currentValue == achievementData.value;
        }

        Debug.LogErrorFormat("Can't find AchievementData {0} from achievementDic", dataId);
        return false;
    }

    /// <summary>
    /// Grants the achievement's reward through ApplyDrops, which rolls each item's probability, and
    /// marks the drop as taken so it is not offered again.
    /// </summary>
    public void ReachAchieve(AchievementData data)
    {
        ApplyDrops(data.drop.ResourceList);
        if (Model.achievementDic.ContainsKey(data.id))
        {
            Model.achievementDic[data.id].dropIsGot = true;
        }
        else
        {
            Model.achievementDic.Add(data.id, new PlayerModel.AchievementInfo
            {
                dropIsGot = true
            });
        }

        SaveAchieveToData();
        Main.Instance.LogManager.ProcessAchieveLog(data.id, data.drop);
    }

    /// <summary>
    /// Replaces the save's achievement list with the counter and drop flag of every tracked
    /// achievement, then saves.
    /// </summary>
    public void SaveAchieveToData()
    {
        Model.currentData.achievement.Clear();

        foreach (var keyValuePair in Model.achievementDic)
            Model.currentData.achievement.Add(new PlayerSave.Achievement
            {
                id = keyValuePair.Key,
                current = keyValuePair.Value.currentValue,
                dropIsGot = keyValuePair.Value.dropIsGot
            });
        Model.Save();
    }

    /// <summary>
    /// Stores the quality setting as its int value, then recomputes HasLowMemory for it.
    /// </summary>
    public void SetCurrentQuality(PlayerModel.QualityType value)
    {
        Model.currentQuality = value;
        Model.currentData.currentQuality = (int) Model.currentQuality;
        Model.Save();
        SetHasLowMemory();
    }

    /// <summary>
    /// Recommended quality decides from device memory, where Unity reports systemMemorySize in
    /// megabytes. Low and high force the flag. Any other quality value leaves it unchanged.
    /// </summary>
    public void SetHasLowMemory()
    {
        if (Model.currentQuality == PlayerModel.QualityType.recommended)
            // Minimal is 1512
            Model.HasLowMemory = SystemInfo.systemMemorySize < PlayerModel.LOW_MEMOTY_SIZE;
        else if (Model.currentQuality == PlayerModel.QualityType.low)
            Model.HasLowMemory = true;
        else if (Model.currentQuality == PlayerModel.QualityType.high)
            Model.HasLowMemory = false;
    }

    /// <summary>
    /// Marks the rate panel as already shown after the third level, in the model and the save.
    /// </summary>
    public void SaveShowRatePanelAfterThirdLevel()
    {
        Model.showRatePanelAfterThirdLevel = true;
        Model.currentData.showRatePanelAfterThirdLevel = true;
        Model.Save();
    }
    
    /// <summary>
    /// Records a chapter click once. The list is changed only in memory here, and nothing is
    /// written to currentData or saved.
    /// </summary>
    public void TrySaveChapterWasClikedOnChapterScene(int id)
    {
        if (Model.chapterWasClikedOnChapterSceneList.Contains(id))
            return;
        Model.chapterWasClikedOnChapterSceneList.Add(id);
    }
}
