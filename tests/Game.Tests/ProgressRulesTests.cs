/*
 * Starts the game through StartWithLevels or StartWithSave, then calls player actions and compares
 * the model's currency, fragment, buff and grade dictionaries with what each rule expects. Screens
 * are built without art by Harness.FortuneScreen, and their private members are reached with Set
 * and Call. Random draws are seeded with InitState(1) so that the counts repeat, and Drop turns a
 * drop-list JSON string into ResourceData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PFExtensions;
using UnityEngine;
using Xunit;
using static Example.LoadScene;
using static Harness;
using static ProgressTests;

/// <summary>
/// The rules that the progress screens rest on: prices and refusals, probabilities, the daily and
/// fortune cooldowns, the needs that open locations, the carry-over of an older save.
/// </summary>
public class ProgressRulesTests
{
    /// <summary>
    /// With 29 of currency 2, three of boost 10 are refused; with 30 they are bought and nothing is
    /// left, so the asserts price the boost at 10 a unit.
    /// </summary>
    [Theory]
    [InlineData(29, 3, false, 29, 0)]
    [InlineData(30, 3, true, 0, 3)]
    public void ABoostCostsItsPriceTimesTheQuantityAndIsRefusedWhenShort(int rubies, int quantity, bool bought, int left, int count)
    {
        var player = StartWithLevels(32).player;
        player.ManualApplyCurrencyDrop(2, rubies);
        Assert.Equal(bought, player.Buy(BuffTypeData.itemDic[10], "MarketScene", quantity));
        Assert.Equal(left, player.Model.currencyDict[2]);
        Assert.Equal(count, player.Model.buffDict[10]);
    }

    [Theory]
    [InlineData(100, 2, true)]
    [InlineData(99, 2, false)]
    [InlineData(100, 1, false)]
    public void ResearchIsRefusedUnlessEveryPartOfItsPriceIsHeld(int gold, int fragments, bool done)
    {
        var player = StartWithLevels(32).player;
        var model = player.Model;
        // Start-up leaves 550 of currency 5, as the asserts rely on, so adding gold − 550
        // (negative when below) sets the balance to gold.
        player.ManualApplyCurrencyDrop(5, gold - 550);
        player.ManualApplyFragmentDrop(4, fragments);
        // Research of tower 101 should take 100 of currency 5 and 2 of fragment 4; if either part
        // is short, nothing is charged and the grade stays 1.
        Assert.Equal(done, player.Unlock(TowerTypeData.itemDic[101]));
        Assert.Equal(done ? gold - 100 : gold, model.currencyDict[5]);
        Assert.Equal(done ? fragments - 2 : fragments, model.fragmentDict[4]);
        Assert.Equal(done ? 101 : 1, model.gradeDict[1].generationGradeList.Single());
    }

    [Fact]
    public void HeroesBooksAndFinishingEarlyAreRefusedWithoutTheirPriceAndChargeNothing()
    {
        var player = StartWithLevels(32).player;
        var model = player.Model;
        var hero = HeroTypeData.HeroTypeDic[1];
        player.ManualApplyCurrencyDrop(2, 149);
        Assert.False(player.Buy(hero, "HeroScene"));
        player.ManualApplyCurrencyDrop(2, 1);
        Assert.True(player.Buy(hero, "HeroScene"));
        player.ManualApplyCurrencyDrop(2, 150);
        Assert.False(player.Buy(hero, "HeroScene"));
        Assert.Equal(150, model.currencyDict[2]);

        player.ManualApplyCurrencyDrop(7, 1);
        // The asserts expect this call to take nothing from the single unit of currency 7 and to
        // add no upgrade for hero 1.
        player.ApplyHeroExp(1, 2);
        Assert.Equal(1, model.currencyDict[7]);
        Assert.False(model.heroUpgrade.ContainsKey(1));

        player.ManualApplyCurrencyDrop(5, 1000);
        player.ManualApplyFragmentDrop(4, 5);
        var tower = TowerTypeData.itemDic[2];
        player.Unlock(TowerTypeData.itemDic[101]);
        player.Unlock(tower);
        // Adding 1 minus the balance leaves exactly 1 of currency 2, too little to finish the
        // research early.
        player.ManualApplyCurrencyDrop(2, 1 - model.currencyDict[2]);
        Assert.False(player.CompleteUnlock(tower));
        Assert.Equal(1, model.currencyDict[2]);
        Assert.False(tower.IsUpgradeComplete);

        player.ManualApplyCurrencyDrop(2, 1000);
        Assert.True(player.CompleteUnlock(tower));
        player.ManualApplyFragmentDrop(49, 2);
        var ability = BuffTypeData.itemDic[7];
        Assert.True(player.Unlock(ability));
        player.ManualApplyCurrencyDrop(2, 1 - model.currencyDict[2]);
        Assert.False(player.CompleteUnlock(ability));
        Assert.Equal(1, model.currencyDict[2]);
        Assert.False(ability.IsUpgradeComplete);
    }

    /// <summary>
    /// Probability is a percent over 200 tries: 0 gives none, 100 gives all and 50 about half; with
    /// check false the probability is skipped and all 200 drop.
    /// </summary>
    [Theory]
    [InlineData(0, true, 0, 0)]
    [InlineData(100, true, 200, 200)]
    [InlineData(50, true, 70, 130)]
    [InlineData(0, false, 200, 200)]
    public void ADropFallsByItsProbabilityWithAnAmountSpreadOverItsDelta(int probability, bool check, int minCount, int maxCount)
    {
        var player = StartWithLevels(32).player;
        var drop = Drop("[{\"_id\":1,\"data\":{\"options\":[{\"options\":{\"value\":10,\"probability\":" + probability + ",\"delta\":5,\"type\":2}}]}}]").ResourceList;
        UnityEngine.Random.InitState(1);
        var amounts = Enumerable.Range(0, 200).Select(i =>
        {
            int before = player.Model.currencyDict[2];
            player.ApplyDrops(drop, 1, check);
            return player.Model.currencyDict[2] - before;
        }).Where(amount => amount > 0).ToList();
        Assert.InRange(amounts.Count, minCount, maxCount);
        Assert.All(amounts, amount => Assert.InRange(amount, 10, 14));
        // Value 10 with delta 5 should give the five amounts 10 to 14, and every one of them
        // should appear over the tries.
        Assert.True(amounts.Count == 0 || amounts.Distinct().Count() == 5);
    }

    /// <summary>
    /// With fragments 1, 2 and 4 complete, chest 1 should offer only fragment 50; with 50 complete
    /// too, it offers none.
    /// </summary>
    [Theory]
    [InlineData(new[] { 1, 2, 4 }, 50)]
    [InlineData(new[] { 1, 2, 4, 50 }, 0)]
    public void AChestDrawsOnlyFragmentsThatAreStillToBeHad(int[] collected, int fragment)
    {
        var player = StartWithLevels(32).player;
        foreach (int id in collected)
            player.ManualApplyFragmentDrop(id, TowerTypeData.GetAllFragmentQuantity(id));
        var drops = player.OpenChest(ChestTypeData.chestDic[1]).Where(d => d.ResourceType == ResourceType.Fragment).ToList();
        Assert.Equal(fragment == 0 ? new int[0] : new[] { fragment }, drops.Select(d => d.TypeId));
    }

    /// <summary>
    /// Timestamps are in seconds. 23 hours after a claim is too soon and 25 is enough; 20.5 days
    /// after the first claim the run is closed, and after 21.5 it starts over, so the claim leaves
    /// day 2.
    /// </summary>
    [Theory]
    [InlineData(2, 23, 48, false, 2)]
    [InlineData(2, 25, 48, true, 3)]
    [InlineData(9, 25, 20 * 24 + 12, false, 9)]
    [InlineData(9, 25, 21 * 24 + 12, true, 2)]
    public void TheDailyBonusWaitsADayClosesAfterTwentyDaysAndStartsAgainAfterTwentyOne(int day, int hoursSinceClaim, int hoursSinceFirst, bool claimed, int dayAfter)
    {
        var main = StartWithLevels(32, 35);
        var info = main.player.Model.dailyBonus;
        int now = PFExtension.GetTimestamp();
        info.day = day;
        info.lastStamp = now - hoursSinceClaim * 3600;
        info.firstStamp = now - hoursSinceFirst * 3600;

        main.player.TryResetDailyBonus();
        Assert.Equal(claimed, ClaimDailyBonus(main));
        Assert.Equal(dayAfter, info.day);
    }

    /// <summary>
    /// −1 leaves the last-spin stamp as start-up set it; 8 hours less a minute is too soon, and 8
    /// hours and a minute is enough.
    /// </summary>
    [Theory]
    [InlineData(-1, true)]
    [InlineData(8 * 60 - 1, false)]
    [InlineData(8 * 60 + 1, true)]
    public void TheFreeSpinComesBackEightHoursAfterTheLastOne(int minutesSinceSpin, bool enabled)
    {
        var model = StartWithLevels(32).player.Model;
        if (minutesSinceSpin >= 0)
            model.fortuneLastSpinStamp = PFExtension.GetTimestamp() - minutesSinceSpin * 60;
        Assert.Equal(enabled, FreeSpinEnabled(FortuneScreen()));
    }

    [Fact]
    public void TheWheelLandsOnASlotInProportionToItsWeight()
    {
        StartWithLevels(32);
        // The weights total 100, so 1000 draws should give each slot about ten times its weight,
        // within 50, and a zero weight none at all.
        int[] weights = { 0, 10, 0, 60, 30 };
        var screen = FortuneScreen();
        var slots = weights.Select(w => Drop("[{\"_id\":1,\"data\":{\"options\":[{\"options\":{\"value\":1,\"probability\":" + w + ",\"delta\":0,\"type\":5}}]}}]")).ToList();
        var counts = new int[weights.Length];
        UnityEngine.Random.InitState(1);
        Logged(() =>
        {
            for (int i = 0; i < 1000; i++)
                counts[(int)Call(screen, "FindRandomSlotIndex", slots)]++;
        });
        for (int i = 0; i < weights.Length; i++)
        {
            int spread = weights[i] == 0 ? 0 : 50;
            Assert.InRange(counts[i], weights[i] * 10 - spread, weights[i] * 10 + spread);
        }
    }

    [Fact]
    public void AChestWonOnTheWheelGivesItsContentsOnceAndGoesToTheChestScreen()
    {
        var main = StartWithLevels(32);
        var model = main.player.Model;
        var screen = FortuneScreen();
        var chest = FortuneData.itemDic[1].freeSlotList.SelectMany(slot => slot.ResourceList).Single(d => d.ResourceType == ResourceType.Chest);
        // Puts the chest in the screen's private drop field and calls Stop(true) at once, with no
        // spin.
        Set(screen, "drop", chest);
        Call(screen, "Stop", true);

        // The asserts expect the chest to add 100 to 149 of currency 5 over the 550 held, one
        // fragment, and three chest drops led by this chest.
        Assert.InRange(model.currencyDict[5], 550 + 100, 550 + 149);
        Assert.Equal(1, model.fragmentDropDict.Values.Sum());
        Assert.Equal(chest, main.ChestDropList.First());
        Assert.Equal(3, main.ChestDropList.Count);
    }

    /// <summary>
    /// Level 33 alone should open location 1 and chapter 3; levels 32, 35 and 41 open locations 1
    /// to 3 and chapters 3, 4, 5 and 7.
    /// </summary>
    [Theory]
    [InlineData(new[] { 33 }, new[] { 1 }, new[] { 3 })]
    [InlineData(new[] { 32, 35, 41 }, new[] { 1, 2, 3 }, new[] { 3, 4, 5, 7 })]
    public void LocationsAndChaptersOpenOnceTheLevelsTheyNeedAreDone(int[] levels, int[] locations, int[] chapters)
    {
        var model = StartWithLevels(levels).player.Model;
        Assert.Equal(locations, LocationData.IconDic.Keys.Where(model.IsLocationOpen).OrderBy(id => id));
        Assert.Equal(chapters, ChapterData.ChapterDic.Keys.Where(model.IsChapterOpen).OrderBy(id => id));
    }

    [Fact]
    public void AnOlderSaveIsCarriedOverToOneFlagPerLevel()
    {
        var old = new PlayerSave_30_06_2017 { currrentHeroId = 2 };
        old.levelComplete.Add(new PlayerSave_30_06_2017.LocationComplete(1, presetTowerComplete: false, baseLevelComplete: true, oneHitComplete: true, useAbility: true));
        old.currencies.Add(new PlayerSave_30_06_2017.Currency(5, 777));
        old.boughtHeroes.Add(2);
        var model = StartWithSave(JsonUtility.ToJson(old)).player.Model;

        // The asserts expect the old flags (preset tower false, base true, one hit true) to become
        // levels complete true, true, false, and useAbility true to mark all three.
        Assert.Equal(new[] { true, true, false }, model.LocationDict[1].levelCompleteList);
        Assert.Equal(new[] { true, true, true }, model.LocationDict[1].useAbilityList);
        Assert.Equal(777, model.currencyDict[5]);
        Assert.Equal(2, model.currentHeroId);
        Assert.Equal(new[] { true, true, false }, PlayerModel.LoadFromPlayerPrefs(PlayerModel.SaveType.First).levelComplete.Single().levelComplete);
    }

    /// <summary>
    /// Offer 1 should still be shown 23 hours in, gone at 25 hours, and gone after one purchase.
    /// </summary>
    [Theory]
    [InlineData(23, 0, true)]
    [InlineData(25, 0, false)]
    [InlineData(1, 1, false)]
    public void AnOfferRunsForItsDurationUpToItsLimit(int hoursSinceStart, int bought, bool offered)
    {
        var offers = StartWithLevels(save => save.stockStartStamp.Add(new PlayerSave.Stock
        {
            id = 1,
            startTimestamp = PFExtension.GetTimestamp() - hoursSinceStart * 3600,
            buyCount = bought
        }), 32).player.Model.BankAction;
        Assert.Equal(offered, offers.GetAvailableAction() != null);
    }

    /// <summary>
    /// JsonUtility reads an object, not a bare array, so Drop wraps the JSON array as this class's
    /// drop field.
    /// </summary>
    [Serializable]
    public class DropList
    {
        public GameServer.DropLibItem[] drop;
    }

    private static ResourceData Drop(string json)
    {
        return new ResourceData(JsonUtility.FromJson<DropList>("{\"drop\":" + json + "}").drop, "test");
    }
}
