/*
 * Tests that replay the calls the menu screens' buttons make on a game started through Harness,
 * then restart it and check what the player prefs kept. Most tests begin with StartWithLevels,
 * which serialises a PlayerSave with the chosen levels done and 550 of currency 5, writes it to
 * the First slot after a new install, and starts the game on that slot. Restart quits the engine
 * loop and starts again without wiping prefs, so assertions after it see only what reached
 * storage. Scene changes are awaited by polling the active scene's name, and private screen
 * members are reached by name ("Run", "drop", "freeBtn") through the statically imported helpers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using PFExtensions;
using Garmerel.Uniswf;
using UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static Example.LoadScene;
using static Harness;

/// <summary>
/// The player's progress on the menu screens: each test replays the calls that its screen's
/// buttons make (minus the views that need prefabs) on a game started as the program starts it.
/// </summary>
public class ProgressTests
{
    [Fact]
    public void ANewGameIsSavedInItsSlotReadBackLoadedDeletedAndStartedAgain()
    {
        // A fresh start already owns exactly one save slot, First, as the next assertion requires.
        var main = Harness.StartGame();
        Assert.Equal(new[] { PlayerModel.SaveType.First }, PlayerModel.GetPlayerPrefsList());
        // The model is rebuilt from prefs on restart, so level 32 reading as complete afterwards
        // proves SaveDebugProgress wrote the slot.
        main.player.SaveDebugProgress(1, true);

        main = Restart();
        Assert.True(main.player.Model.IsLevelComplete(32));

        // The load screen's slots (SetPlayView): load the slot, then delete it and start anew.
        main.LoadMainScene();
        WaitFor("LoadScene");
        // Single() fails the test if reaching the load screen added or dropped a slot.
        var slot = PlayerModel.GetPlayerPrefsList().Single();
        // The test expects the stored save to hold one location entry with id 1, while the model
        // reports level 32 complete, so location ids and level ids are separate numbering.
        Assert.Equal(1, PlayerModel.LoadFromPlayerPrefs(slot).levelComplete.Single().id);
        main.Load(new PlayerModel(slot));
        Assert.True(main.player.Model.IsLevelComplete(32));

        // Removing the only slot leaves the list empty; loading an empty save then writes the
        // First slot again, as the last assertion checks.
        PlayerModel.RemovePlayerPrefs(slot);
        Assert.Empty(PlayerModel.GetPlayerPrefsList());
        main.Load(new PlayerModel(PlayerModel.GetEmptyPlayerPrefs()));
        Assert.Empty(main.player.Model.LocationDict);
        // 550 is the same starting amount of currency 5 that StartWithLevels writes into its
        // saves.
        Assert.Equal(550, main.player.Model.currencyDict[5]);
        Assert.Equal(new[] { PlayerModel.SaveType.First }, PlayerModel.GetPlayerPrefsList());
    }

    [Fact]
    public void ChaptersAndLocationsOpenByTheLevelsDoneAndBackWalksTheSceneChain()
    {
        // With levels 32 and 35 done, the game opens on ChapterScene, chapter 4 is open but 5 is
        // not, and location 3 is the last opened.
        var main = StartWithLevels(32, 35);
        var model = main.player.Model;
        Assert.Equal("ChapterScene", Scene());
        Assert.True(model.IsChapterOpen(4));
        Assert.False(model.IsChapterOpen(5));
        Assert.True(model.IsLocationOpen(3));
        Assert.Equal(3, model.GetLastOpenedLocation());

        // A chapter button (ChapterGUIManager), then two screens, then back down the chain.
        main.ChapterId = 4;
        main.LoadMapScene();
        // Called after LoadMapScene but before the wait, in the order the chapter button makes the
        // calls.
        main.player.TrySaveChapterWasClikedOnChapterScene(4);
        WaitFor("MapScene");
        Assert.Contains(4, model.chapterWasClikedOnChapterSceneList);
        main.LoadMarketScene();
        WaitFor("MarketScene");
        main.LoadMapScene();
        WaitFor("MapScene");
        main.LoadUpgradeScene();
        WaitFor("UpgradeScene");

        // The chain visited is Chapter, Map, Market, Map, Upgrade; backing out yields Map, Market,
        // Map, Chapter, and one more back from ChapterScene lands on MapScene.
        foreach (var back in new[] { "MapScene", "MarketScene", "MapScene", "ChapterScene", "MapScene" })
        {
            main.LoadPrevScene();
            WaitFor(back);
        }
        // Without the flag, TryLoadChestScene ends on MapScene; the chest test passes true and
        // reaches ChestScene.
        main.TryLoadChestScene();
        WaitFor("MapScene");
        main.TryLoadChapterScene(true);
        WaitFor("ChapterScene");
    }

    [Fact]
    public void BeforeALevelTheTowersHeroAndDropAreChosenThenTheLevelLoads()
    {
        // Only level 32 done gives four tower slots whose highest available ids are 1, 3, 5 and
        // 401.
        var main = StartWithLevels(32);
        var player = main.player;
        var model = player.Model;

        // StartLevelPanel.Load: the tower slots, then the mode tabs' drops.
        var towers = model.GetCurrentTowerList().Select(model.GetMaxTowerAvalaible).ToList();
        Assert.Equal(new[] { 1, 3, 5, 401 }, towers.OrderBy(id => id));
        var location = ChapterData.GetLocationByIconId(1);
        // Level 1 of the location with icon 1 is expected to drop 70 of currency 5 plus fragments
        // totalling one.
        var oneHit = model.GetLevelDrop(location.GetLevel(1)).ToList();
        Assert.Equal(70, oneHit.Single(d => d.ResourceType == ResourceType.Currency && d.TypeId == 5).Quantity);
        Assert.Equal(1, oneHit.Where(d => d.ResourceType == ResourceType.Fragment).Sum(d => d.Quantity));

        // FinishBundle gives hero 2 to a player without heroes; the hero panel selects it.
        player.Buy(HeroTypeData.HeroTypeDic[2], string.Empty);
        player.SaveHero(2);
        // The repeat drop of level 0 is written as quotients: 60 / 3 = 20 of currency and 30 / 10
        // = 3 hero experience.
        var repeat = model.GetSecondDrop(location.GetLevel(0)).ToList();
        Assert.Equal(60 / 3, repeat.Single(d => d.ResourceType == ResourceType.Currency).Quantity);
        Assert.Equal(30 / 10, repeat.Single(d => d.ResourceType == ResourceType.HeroExp).Quantity);

        // Play (CloseTowerPanel saves the slots).
        player.SaveTowerChoose(new[] { 5, 401 }.Select(id => TowerTypeData.itemDic[id]).ToList());
        // The level scene keeps the progress from before the load in oldLocationProgress, which
        // still shows level 32 complete.
        main.LoadLevelScene(33, LevelModel.PlayMode.GamePlay, model.currentHeroId);
        WaitFor("LevelScene");
        Assert.Equal(33, main.LevelId);
        Assert.Equal(2, main.HeroId);
        Assert.True(main.oldLocationProgress.IsLevelComplete(32));

        model = Restart().player.Model;
        Assert.Equal(new[] { 5, 401 }, model.choosedTowerList);
        Assert.Equal(2, model.currentHeroId);
    }

    [Fact]
    public void ResearchTakesItsPriceAndTimeAndFinishingEarlyCostsRubiesAndCountsAchievements()
    {
        var main = StartWithLevels(32);
        var player = main.player;
        var model = player.Model;
        // Currency 5 starts at 550, so after this grant it is 700, the base of the price
        // arithmetic below.
        player.ManualApplyCurrencyDrop(5, 150);
        player.ManualApplyCurrencyDrop(2, 100);
        player.ManualApplyFragmentDrop(4, 5);
        player.ManualApplyFragmentDrop(49, 2);

        // The upgrade button (UpgradePanel): one research at a time, the price, then Unlock.
        var level2 = TowerTypeData.itemDic[101];
        var grade2 = TowerTypeData.itemDic[2];
        // IsUpgradeProgress returns the seconds left on a running research, 0 when none runs.
        Assert.Equal(0, model.IsUpgradeProgress(PFExtension.GetTimestamp()));
        // Unlocking tower 101 starts no timer, while grade 2 below starts a 600 s one; the 599
        // lower bound allows a clock second to pass between Unlock and the read.
        Assert.True(player.Unlock(level2));
        Assert.Equal(0, model.IsUpgradeProgress(PFExtension.GetTimestamp()));
        Assert.True(player.Unlock(grade2));
        Assert.InRange(model.IsUpgradeProgress(PFExtension.GetTimestamp()), 599, 600);
        // The two unlocks cost 100 and 300 of currency 5: 700 − 100 − 300 = 300, and all five
        // fragments of type 4 are spent.
        Assert.Equal(700 - 100 - 300, model.currencyDict[5]);
        Assert.Equal(0, model.fragmentDict[4]);
        Assert.False(grade2.IsUpgradeComplete);

        // Finishing early (CompleteUpgradePanel), then the achievements of the tab's reload.
        int cost = grade2.GetCompleteUpgradeHardCount(grade2.LeftedTimeUpgradeComplete);
        Assert.True(model.EnougthHard(cost));
        Assert.True(player.CompleteUnlock(grade2));
        // Every achievement of group 12 is incremented once, as the tab's reload does, before
        // CheckUpgradeAchieve reports which upgrade achievements were reached.
        foreach (int id in AchievementData.GetAchievementIDByGroup(12))
            player.IncAchieve(id);
        Assert.Equal(100 - cost, model.currencyDict[2]);
        Assert.Equal(0, model.IsUpgradeProgress(PFExtension.GetTimestamp()));
        Assert.True(grade2.IsUpgradeComplete);
        var reached = player.CheckUpgradeAchieve();
        Assert.Contains(13, reached);
        Assert.DoesNotContain(14, reached);

        var ability = BuffTypeData.itemDic[7];
        Assert.True(player.Unlock(ability));
        Assert.InRange(model.IsUpgradeProgress(PFExtension.GetTimestamp()), 599, 600);
        Assert.True(player.CompleteUnlock(ability));
        // The second check returns only 16, so achievement 13, reached earlier, is not reported
        // again.
        Assert.Equal(new[] { 16 }, player.CheckUpgradeAchieve());

        model = Restart().player.Model;
        Assert.Equal(new[] { 101, 2 }, model.gradeDict[1].generationGradeList);
        Assert.Equal(new[] { 7 }, model.abilityDict[2].generationGradeList);
        Assert.Equal(0, model.IsUpgradeProgress(PFExtension.GetTimestamp()));
        Assert.True(model.IsAchieveComplete(AchievementData.itemDic[13]));
        Assert.Equal(1, model.achievementDic[9].currentValue);
    }

    [Fact]
    public void HeroesAreBoughtChosenGivenBooksAndUpgraded()
    {
        var main = StartWithLevels(32);
        var player = main.player;
        var model = player.Model;
        var chaplain = HeroTypeData.HeroTypeDic[2];
        var hero = HeroTypeData.HeroTypeDic[1];

        // The map gives hero 2; the hero screen buys hero 1 for rubies, then selects hero 2.
        Assert.True(player.Buy(chaplain, string.Empty));
        Assert.False(model.HasPrice(hero.price.Currency));
        player.ManualApplyCurrencyDrop(2, 150);
        // Buying hero 1 also makes it the current hero; SaveHero(2) then switches back. Currency 2
        // is 0 after the restart, so together the purchases took all 150.
        Assert.True(player.Buy(hero, "HeroScene"));
        Assert.Equal(1, model.currentHeroId);
        player.SaveHero(2);

        // The hero upgrade panel: books bring the experience of the next level.
        player.ManualApplyCurrencyDrop(7, 1);
        // One of currency 7 and ApplyHeroExp raise hero 2 to level 3 with 2 points; after the
        // restart currency 7 is 0 and the hero's experience is 600.
        player.ApplyHeroExp(2, 1);
        Assert.Equal(3, model.heroUpgrade[2].Level);
        Assert.Equal(2, model.heroUpgrade[2].point);

        // The ability panel: the next grade of the hero's ability for its cost in points.
        var ability = chaplain.abilityList[0];
        // GetHeroUpgradeModificator gives the hero's current grade of the ability together with
        // its next one; upgrading to next spends next.cost of the 2 points.
        var current = model.GetHeroUpgradeModificator(chaplain, ability);
        player.UpgradeHeroModificator(2, current.next);
        Assert.Equal(current.next, model.GetHeroUpgradeModificator(chaplain, ability));

        model = Restart().player.Model;
        Assert.Equal(new[] { 1, 2 }, model.boughtHeroList.OrderBy(id => id));
        Assert.Equal(2, model.currentHeroId);
        Assert.Equal(0, model.currencyDict[2]);
        Assert.Equal(0, model.currencyDict[7]);
        Assert.Equal(600, model.heroUpgrade[2].exp);
        Assert.Equal(2 - current.next.cost, model.heroUpgrade[2].point);
        Assert.Equal(new[] { current.next.id }, model.heroUpgrade[2].modificators);
    }

    [Fact]
    public void TheMarketSellsABoostForItsPriceAndSendsToTheBankWithoutTheMoney()
    {
        // Three levels done, yet boost 13 is still unaffordable because the save holds no currency
        // 2.
        var main = StartWithLevels(32, 35, 36);
        var player = main.player;
        var boost = BuffTypeData.itemDic[13];

        // The buy button (MarketGUIPanel) without the price: the bank's hard-currency tab.
        Assert.False(player.Model.HasPrice(boost.technologyPrice.Currency, 1));
        main.LoadBankScene(Main.BankTabState.hard);
        WaitFor("BankScene");
        // Twenty of currency 2 covers the boost; the restart shows 5 left, so its price is 15.
        player.ManualApplyCurrencyDrop(2, 20);
        Assert.True(player.Model.HasPrice(boost.technologyPrice.Currency, 1));
        Assert.True(player.Buy(boost, "MarketScene", 1, false));

        var model = Restart().player.Model;
        Assert.Equal(1, model.buffDict[13]);
        Assert.Equal(20 - 15, model.currencyDict[2]);
    }

    [Fact]
    public void AChestIsOpenedIntoThePlayersStockAndTheChestScreenShowsItsList()
    {
        var main = StartWithLevels(32);
        var model = main.player.Model;
        var chest = ChestTypeData.chestDic[8];

        // The daily-bonus chest panel's button (ChestBonusPanel).
        main.ChestDropList.Clear();
        main.ChestDropList.AddRange(main.player.OpenChest(chest));
        main.ChestDropList.Add(new ChestDropData(chest));
        main.TryLoadChestScene(true);
        WaitFor("ChestScene");

        // Currency 5 rises by 200 to 299 and currency 2 lands between 5 and 9, so the chest draws
        // amounts within ranges rather than fixed numbers.
        Assert.InRange(model.currencyDict[5], 550 + 200, 550 + 299);
        Assert.InRange(model.currencyDict[2], 5, 9);
        Assert.Equal(1, model.buffDict[10]);
        Assert.Equal(chest.fragmentCount, model.fragmentDropDict.Values.Sum());
        // Assert.Subset takes the superset first: every resource in the chest's drop list appears
        // among the drops shown.
        Assert.Subset(main.ChestDropList.ToHashSet(), chest.drop.ResourceList.ToHashSet());
        Assert.Equal(chest.fragmentCount, main.ChestDropList.Where(d => d.ResourceType == ResourceType.Fragment).Sum(d => d.Quantity));
        // Equal currency after a restart shows OpenChest saved the stock.
        Assert.Equal(model.currencyDict[5], Restart().player.Model.currencyDict[5]);
    }

    [Fact]
    public void TheDailyBonusGivesEachDaysDropOncePerDayAndItsChestOnTheChestScreen()
    {
        var main = StartWithLevels(32, 35);
        var player = main.player;
        var info = player.Model.dailyBonus;

        // BonusGUIManager.Load, then the get button (OnGetClick).
        player.TryResetDailyBonus();
        Assert.True(ClaimDailyBonus(main));
        // Day 1 gives 50 of currency 5 and moves the counter to day 2; a second claim the same day
        // finds the button hidden and returns false.
        Assert.Equal(550 + 50, player.Model.currencyDict[5]);
        Assert.Equal(2, info.day);
        Assert.False(ClaimDailyBonus(main));
        // NextBonus counts down from a full day, 86400 s, with up to 5 s allowed for the run.
        Assert.InRange(info.NextBonus, 86400 - 5, 86400);

        // A day later (the debug widget's reset of the day's cooldown).
        info.SetDayCooldownHack(0);
        Assert.True(ClaimDailyBonus(main));
        Assert.Equal(550 + 50 + 100, player.Model.currencyDict[5]);
        Assert.Equal(3, info.day);

        // Day 7's claim opens ChestScene with that day's drop list instead of paying out directly.
        info.SetDayHack(7);
        info.SetDayCooldownHack(0);
        Assert.True(ClaimDailyBonus(main));
        WaitFor("ChestScene");
        Assert.Equal(DailyBonusData.itemDic[7].drop.ResourceList, main.ChestDropList);
        player.X2DailyBonusDrop();
        // The daily chest opens once; the second call returns false.
        Assert.True(player.OpenDailyChest());
        Assert.False(player.OpenDailyChest());

        var model = Restart().player.Model;
        Assert.Equal(8, model.dailyBonus.day);
        // X2DailyBonusDrop leaves a coefficient of 2 in the saved bonus state.
        Assert.Equal(2, model.dailyBonus.coef);
        Assert.Equal(PFExtension.GetDay() + 1, model.day);
        Assert.False(model.dailyBonus.CanGetBonus);
    }

    [Fact]
    public void TheFortuneWheelGivesOneFreeSpinPerPeriodAndAppliesTheSlotItStopsOn()
    {
        var main = StartWithLevels(32);
        var model = main.player.Model;
        var screen = FortuneScreen();
        // A fresh save allows the free spin at once.
        Assert.True(FreeSpinEnabled(screen));

        // The free button: Run, then the same button (or the 5 s timer) stops the wheel.
        Call(screen, "Run", true);
        var drop = (IResourceItem)Get(screen, "drop");
        Assert.Contains(drop, FortuneData.itemDic[1].freeSlotList.SelectMany(slot => slot.ResourceList));
        // The count is read between Run and Stop, so the increase shows the drop is applied only
        // when the wheel stops.
        int before = Count(model, drop);
        Call(screen, "Stop", true);

        Assert.Equal(before + drop.Quantity, Count(model, drop));
        // The spin stamp is within 5 s of now, and the free button is then disabled for the rest
        // of the period.
        Assert.InRange(model.fortuneLastSpinStamp, PFExtension.GetTimestamp() - 5, PFExtension.GetTimestamp());
        Assert.False(FreeSpinEnabled(screen));
        Assert.Equal(model.fortuneLastSpinStamp, Restart().player.Model.fortuneLastSpinStamp);
    }

    [Fact]
    public void AchievementsCountProgressAndTheirRewardIsClaimedOnce()
    {
        var main = StartWithLevels(32);
        var player = main.player;
        var model = player.Model;
        var gold = AchievementData.itemDic[26];
        var skips = AchievementData.itemDic[4];

        // Gold held counts towards its achievement; events count up one at a time.
        player.ManualApplyCurrencyDrop(5, 1000);
        // Gold held counts directly: 550 + 1000 = 1550 is below the goal, while 2000 after the
        // next grant reaches it.
        Assert.Equal(1550, model.GetAchieveCurrentValue(gold));
        Assert.False(model.IsAchieveComplete(gold));
        player.ManualApplyCurrencyDrop(5, 450);
        Assert.True(model.IsAchieveComplete(gold));
        // IncAchieve returns true only on the increment that completes the achievement, here the
        // fifth.
        Assert.Equal(new[] { false, false, false, false, true }, Enumerable.Range(0, 5).Select(i => player.IncAchieve(skips.id)));
        // Two rewards wait unclaimed, the gold one and the skips one.
        Assert.Equal(2, model.AchievementRewardsCount);

        // The claim button (AchieveGUIItem).
        player.ReachAchieve(gold);
        Assert.True(model.IsAchieveRewarded(gold));
        // Claiming pays 10 of currency 2, starting from 0, and leaves one reward waiting.
        Assert.Equal(10, model.currencyDict[2]);
        Assert.Equal(1, model.AchievementRewardsCount);

        model = Restart().player.Model;
        Assert.True(model.IsAchieveRewarded(gold));
        Assert.Equal(5, model.GetAchieveCurrentValue(skips));
        // The test expects achievement 25 to stand at 10 after the claim.
        Assert.Equal(10, model.GetAchieveCurrentValue(AchievementData.itemDic[25]));
    }

    [Fact]
    public void LimitedOffersStartRunOutOnPurchaseAndFollowLevelLosses()
    {
        var main = StartWithLevels(32);
        var player = main.player;
        var offers = player.Model.BankAction;

        // MapGUIManager.TryStartStocks, then the offer's panel (OpenStockPanel).
        var stock = offers.GetAvailableAction();
        Assert.Equal(1, stock.id);
        offers.StartNewAction(stock);
        Assert.InRange(offers.StockLeftedTime(stock), stock.duration - 5, stock.duration);
        // The show stamp is reset to 0 before OnShowStock, and IsStockShown after the restart
        // shows the shown state was saved.
        player.SaveLastActionShowStamp(0);
        offers.OnShowStock(stock);

        // Bought (Main.OnPurchaseSucess): the limit of one is reached.
        offers.OnPurchaseSucess(stock);
        Assert.Null(offers.GetAvailableAction());

        // Two losses on one level bring the loss offer for that level, once.
        offers.AppendLevelLose(35);
        Assert.Equal(0, offers.LoseStockLevelId());
        offers.AppendLevelLose(35);
        Assert.Equal(35, offers.LoseStockLevelId());
        // StartLoseAction succeeds once per level; a repeat call returns false.
        Assert.True(offers.StartLoseAction(35));
        Assert.False(offers.StartLoseAction(35));

        offers = Restart().player.Model.BankAction;
        Assert.True(offers.IsStockShown(stock));
        Assert.Null(offers.GetAvailableAction());
        Assert.Equal(35, offers.LoseStockLevelId());
        // The loss offer, the level it belongs to and its hour-long timer survive the restart,
        // within 5 s.
        Assert.InRange(offers.StockLeftedTime(BankActionData.LoseAction), 3600 - 5, 3600);

        // Once bought, the next level lost twice has the offer, once.
        offers.OnPurchaseSucess(BankActionData.LoseAction);
        offers.AppendLevelLose(41);
        offers.AppendLevelLose(41);
        // The offer is started for whatever level LoseStockLevelId returns, then that level is
        // checked to be 41.
        Assert.True(offers.StartLoseAction(offers.LoseStockLevelId()));
        Assert.Equal(41, offers.LoseStockLevelId());
        Assert.False(offers.StartLoseAction(41));
    }

    [Fact]
    public void NotificationsAreScheduledAndCancelledForResearchDailyBonusFortuneAndAbsence()
    {
        // Stamps taken before and after startup bracket the moment the startup notifications were
        // scheduled.
        int start = PFExtension.GetTimestamp();
        var main = StartWithLevels(32, 35);
        var player = main.player;
        int now = PFExtension.GetTimestamp();
        // Notification 6 is set two days after startup, shifted by ShiftToNextDay; 5 comes two
        // days after 6, and 7 seven days after startup.
        Assert.InRange(Scheduled(6), PFExtension.ShiftToNextDay(start + 2 * 86400), PFExtension.ShiftToNextDay(now + 2 * 86400));
        Assert.Equal(Scheduled(6) + 2 * 86400, Scheduled(5));
        Assert.InRange(Scheduled(7), PFExtension.ShiftToNextDay(start + 7 * 86400), PFExtension.ShiftToNextDay(now + 7 * 86400));
        // Research and the daily bonus have no notification until they are started.
        Assert.Equal(0, Scheduled(1));
        Assert.Equal(0, Scheduled(2));

        player.ManualApplyCurrencyDrop(5, 1000);
        player.ManualApplyCurrencyDrop(2, 100);
        player.ManualApplyFragmentDrop(4, 5);
        player.ManualApplyFragmentDrop(45, 2);
        player.Unlock(TowerTypeData.itemDic[101]);
        player.Unlock(TowerTypeData.itemDic[2]);
        // Starting the 600 s research schedules notification 1 for its end; completing early
        // records its deletion.
        Assert.InRange(Scheduled(1) - PFExtension.GetTimestamp(), 595, 600);
        player.CompleteUnlock(TowerTypeData.itemDic[2]);
        Assert.Contains("notification delete 1", NotificationRecords());
        player.Unlock(BuffTypeData.itemDic[3]);
        // Unlocking ability 3 schedules notification 8 for the end of its research.
        Assert.InRange(Scheduled(8) - PFExtension.GetTimestamp(), 595, 600);

        player.TryResetDailyBonus();
        ClaimDailyBonus(main);
        int ready = player.Model.dailyBonus.lastStamp + 86400;
        // Notification 2 is due a day plus four hours after the claim, shifted; the upper bound
        // allows one second.
        Assert.InRange(Scheduled(2), PFExtension.ShiftToNextDay(ready + 4 * 3600), PFExtension.ShiftToNextDay(ready + 4 * 3600 + 1));
        // Notification 4 is set twelve hours after 2, shifted again.
        Assert.Equal(PFExtension.ShiftToNextDay(Scheduled(2) + 12 * 3600), Scheduled(4));

        player.SaveLastFortuneSpinStamp();
        // A spin schedules notification 24 eight hours later, shifted, and records it as sent.
        Assert.Equal(PFExtension.ShiftToNextDay(player.Model.fortuneLastSpinStamp + 8 * 3600), Scheduled(24));
        Assert.Contains("notification send 24", NotificationRecords());
    }

    [Fact]
    public void OptionsKeepSoundQualityAndTheRatePanelAcrossStartsAndOpenTheSupportPage()
    {
        var main = StartWithLevels(32);
        SoundView.Instance.SetMusicOn(false);
        SoundView.Instance.SetEffectsOn(false);
        main.player.SetCurrentQuality(PlayerModel.QualityType.low);
        // Choosing low quality also sets HasLowMemory, which the restart keeps.
        Assert.True(main.player.Model.HasLowMemory);
        main.player.SaveShowRatePanelAfterThirdLevel();

        // Logged captures console output while the support page opens, and the assertion finds the
        // query the page is opened with.
        string log = Logged(main.OpenSupportWebView);
        Assert.Contains("?locale=" + main.CurrentLang + "&platform=and&platform_id=and." + Garmerel.Native.Crossplatform.SharedPrefs.UniqueId + "&", log);

        main = Restart();
        Assert.False(main.IsMusicOn);
        Assert.False(main.IsEffectsOn);
        // The restored sound view also reads music as off, not just the Main flags.
        Assert.False(SoundView.Instance.IsMusicOn());
        Assert.Equal(PlayerModel.QualityType.low, main.player.Model.currentQuality);
        Assert.True(main.player.Model.HasLowMemory);
        Assert.True(main.player.Model.showRatePanelAfterThirdLevel);
    }

    [Fact]
    public void TheDebugResourcesScreenGrantsResourcesSetsTheDailyBonusAndClearsTheSave()
    {
        var main = StartWithLevels(32);
        var player = main.player;
        var info = player.Model.dailyBonus;
        player.ManualApplyCurrencyDrop(2, 25);
        // Granting 25 and taking 40 leaves 0 after the restart rather than −15.
        player.ManualApplyCurrencyDrop(2, -40);
        // A fragment grant is counted in both fragmentDict and fragmentDropDict.
        player.ManualApplyFragmentDrop(50, 3);
        info.SetDayHack(5);
        // Day 5 with a negative reset cooldown leaves the bonus unclaimable, and the restart keeps
        // both.
        info.SetResetCooldownHack(-1);
        Assert.False(info.CanGetBonus);

        var model = Restart().player.Model;
        Assert.Equal(0, model.currencyDict[2]);
        Assert.Equal(3, model.fragmentDict[50]);
        Assert.Equal(3, model.fragmentDropDict[50]);
        Assert.Equal(5, model.dailyBonus.day);
        Assert.False(model.dailyBonus.CanGetBonus);

        // The clear button: the slot holds a new game from the next start on.
        model.Clear();
        Assert.Equal(3, model.fragmentDict[50]);
        model = Restart().player.Model;
        Assert.Empty(model.LocationDict);
        Assert.Equal(0, model.fragmentDict[50]);
        Assert.Equal(550, model.currencyDict[5]);
    }

    [Fact]
    public void TheBookShowsTheCurrentTowersAndKeepsWhatWasRead()
    {
        var main = StartWithLevels(32);
        var player = main.player;
        var model = player.Model;
        Assert.Equal(new[] { 1, 3, 5, 401 }, model.GetCurrentTowerList().OrderBy(id => id));
        player.ManualApplyCurrencyDrop(5, 1000);
        player.ManualApplyFragmentDrop(4, 5);
        player.Unlock(TowerTypeData.itemDic[101]);
        player.Unlock(TowerTypeData.itemDic[2]);
        // Researching tower 101 then grade 2 replaces tower 1 with 2 in the current list.
        Assert.Equal(new[] { 2, 3, 5, 401 }, model.GetCurrentTowerList().OrderBy(id => id));

        // The enemies met (LevelView.Start) and the pages read.
        player.AddEnemyAvailable(LevelData.LevelDic[32]);
        int enemy = model.enemyListAvailable.First();
        model.readAboutTowerList.Add(2);
        model.readAboutEnemyList.Add(enemy);
        // The read lists are edited directly, then SaveReadAbout and Save write them before the
        // restart.
        player.SaveReadAbout(model.currentData);
        model.Save();

        model = Restart().player.Model;
        Assert.Equal(LevelData.LevelDic[32].enemyList.Select(e => e.typeData.id).Distinct(), model.enemyListAvailable);
        Assert.Equal(new[] { 2 }, model.readAboutTowerList);
        Assert.Equal(new[] { enemy }, model.readAboutEnemyList);
    }

    private static Main Restart()
    {
        // The running loop is quit first, so the new Main reads only what the previous game stored
        // in prefs.
        EngineLoop.Quit();
        return Harness.StartGame(newInstall: false);
    }

    /// <summary>
    /// A new install whose slot holds a save with these levels done, started as the program starts.
    /// </summary>
    public static Main StartWithLevels(params int[] levelIds)
    {
        // A no-op edit keeps the generated save as it is.
        return StartWithLevels(save => { }, levelIds);
    }

    public static Main StartWithLevels(Action<PlayerSave> edit, params int[] levelIds)
    {
        var save = new PlayerSave();
        save.currencies.Add(new PlayerSave.Currency(5, 550));
        // Each location of the English library gets one flag per level, true where its level id
        // was requested; locations with no requested level are left out.
        foreach (var icon in Harness.Library("en").response.levelIcon)
        {
            var done = icon.level.Select(levelIds.Contains).ToArray();
            if (done.Any(d => d))
                save.levelComplete.Add(new PlayerSave.LocationComplete { id = icon.id, levelComplete = done, useAbility = new bool[done.Length] });
        }
        // The edit runs on the finished save, just before it is serialised.
        edit(save);
        return StartWithSave(JsonUtility.ToJson(save));
    }

    public static Main StartWithSave(string json)
    {
        // The new install comes first, then the slot is written; starting with newInstall false
        // keeps that slot instead of wiping it.
        Harness.NewInstall();
        // The slot key is PREFS_KEY followed by the enum's name, First.
        PlayerPrefs.SetString(PlayerModel.PREFS_KEY + PlayerModel.SaveType.First, json);
        return Harness.StartGame(newInstall: false);
    }

    private static string Scene()
    {
        return SceneManager.GetActiveScene().name;
    }

    private static void WaitFor(string scene)
    {
        // Polls until the active scene has the given name.
        Harness.RunUntil(() => Scene() == scene);
    }

    /// <summary>
    /// The daily bonus screen (BonusGUIManager) opened as its scene holds it, with an item a day;
    /// its get button is pressed when the screen shows it. True when it did.
    /// </summary>
    public static bool ClaimDailyBonus(Main main)
    {
        var screen = Screen<BonusGUIManager>("BonusGUIManager");
        // Blank is applied to the screen and to each day's item, found by the child name "Day"
        // plus the day number under itemParentTransform, before activation.
        Blank(screen);
        var items = ((Transform)Get(screen, "itemParentTransform")).gameObject;
        foreach (var data in DailyBonusData.itemDic.Values)
            Blank(Child<BonusGUIItem>(items, "Day" + data.day));
        // Activating the object starts the screen; the loop runs until it reports being opened.
        screen.gameObject.SetActive(true);
        Harness.RunUntil(() => screen.IsOpened);
        // The get button's visibility decides the claim; when it is hidden, nothing is clicked and
        // false is returned.
        bool shown = screen.GetBtn.gameObject.activeSelf;
        if (shown)
            screen.GetBtn.onClick.Invoke();
        return shown;
    }

    /// <summary>
    /// One tick of the screen's TimerTick: the free button is enabled once the period is over.
    /// </summary>
    public static bool FreeSpinEnabled(FortuneGuiManager screen)
    {
        ((IEnumerator)Call(screen, "TimerTick")).MoveNext();
        // Only one MoveNext is taken, so the button state read here is the one set before
        // TimerTick's first yield.
        return ((Button)Get(screen, "freeBtn")).enabled;
    }

    public static int Count(PlayerModel model, IResourceItem item)
    {
        // Currencies, fragments and buffs are read from the model's dictionaries; every other type
        // is counted in the chest drop list by ==.
        switch (item.ResourceType)
        {
            case ResourceType.Currency: return model.currencyDict[item.TypeId];
            case ResourceType.Fragment: return model.fragmentDict[item.TypeId];
            case ResourceType.Buff: return model.buffDict[item.TypeId];
            default: return Main.Instance.ChestDropList.Count(drop => drop == item);
        }
    }

    /// <summary>
    /// The time that LogManager recorded for a local notification (0 when never scheduled).
    /// </summary>
    public static int Scheduled(int id)
    {
        // A missing key gives 0, which tests read as never scheduled.
        return PlayerPrefs.GetInt("LocalNotification_" + id, 0);
    }

    /// <summary>
    /// The stat.log notification records, queued or already sent, as "notification status id".
    /// </summary>
    public static List<string> NotificationRecords()
    {
        // Records come from two places: those still queued in the "PlayerActionData" pref and
        // those the server kept under "stat".
        var records = new List<JToken>();
        string queue = PlayerPrefs.GetString("PlayerActionData", string.Empty);
        // An empty queue string is skipped instead of being parsed.
        if (queue != string.Empty)
            records.AddRange(JObject.Parse(queue)["DataArray"]);
        foreach (var stat in JObject.Parse(Harness.Server.Kept())["stat"])
            records.Add(JObject.Parse((string)stat["form"]["message"])["data"]);
        // Only notification records are kept, each formatted as "notification", status and push
        // id, for Contains checks.
        return records.Where(r => (string)r["type"] == "notification").Select(r => "notification " + r["status"] + " " + r["push_id"]).ToList();
    }

    public static string Logged(Action action)
    {
        // The previous writer is restored in finally, so output goes back to the console even if
        // the action throws.
        var console = System.Console.Out;
        var text = new StringWriter();
        System.Console.SetOut(text);
        try
        {
            action();
        }
        finally
        {
            System.Console.SetOut(console);
        }
        return text.ToString();
    }
}
