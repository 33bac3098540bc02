using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using AppodealAds.Unity.Api;
using Garmerel.Native.Crossplatform;
using Garmerel.Server;
using Newtonsoft.Json.Linq;
using UI;
using UI.ScreenWithTabAndScrollablePages;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Bank = UI.ScreenWithTabAndScrollablePages.Bank;
using static Example.LoadScene;
using static Harness;

/// <summary>
/// Purchases, rewarded ads, the logs, compensation and the content bundles, each through the
/// calls that its screen makes.
/// </summary>
public class ServicesTests
{
    private const int GOLD = 5;
    private const int RUBY = 2;

    // ---- purchases ----

    /// <summary>
    /// The bank opened at the chest tab lists the chest pack, at the ruby tab the ruby pack; the
    /// pack's item, pressed, buys it through the store; the pack's grant, the payment, the server
    /// save and the receipt follow.
    /// </summary>
    [Theory]
    [InlineData("chest_pack_1", Main.BankTabState.chest, GOLD, 100, 149, true)]
    [InlineData("ruby_pack_1", Main.BankTabState.hard, RUBY, 100, 100, false)]
    public void ABoughtBankPackGrantsWhatItHoldsCountsThePaymentAndReportsTheReceipt(string packId, Main.BankTabState bankTab, int currency, int leastGain, int mostGain, bool chests)
    {
        var main = Harness.StartGame();
        var tab = OpenBank(main, bankTab);
        int before = main.player.Model.currencyDict[currency];
        StandInStore.ApprovePurchases = true;
        StandInStore.Prices[packId] = 149;
        try
        {
            Assert.Equal(new[] { BankTypeData.GetByPackId(packId) }, tab.ScrollItems.Keys);
            Press(tab, packId);

            // Chest pack 3 holds chest 1: 100 to 149 gold.
            Assert.InRange(main.player.Model.currencyDict[currency] - before, leastGain, mostGain);
            Assert.Equal(chests, main.ChestDropList.Any(item => item.ResourceType == ResourceType.Chest));
            Assert.Equal(149, main.paymentAmount);
            Assert.Equal(1, main.paymentCount);

            string player = SharedPrefs.UniqueId;
            Harness.RunUntil(() => Receipts().Any() && Kept()["saves"][player] != null);
            var receipt = Receipts().Single();
            Assert.Equal(BankTypeData.GetByPackId(packId).ToString(), (string)receipt["bankId"]);
            Assert.Equal(packId, (string)receipt["sku"]);
            Assert.Equal(player, (string)receipt["platformId"]);
            var saved = Kept()["saves"][player]["currencies"].First(c => (int)c["id"] == currency);
            Assert.Equal(main.player.Model.currencyDict[currency], (int)saved["count"]);
        }
        finally
        {
            StandInStore.ApprovePurchases = false;
            StandInStore.Prices.Clear();
        }
    }

    /// <summary>
    /// The map starts the available offer and its stock panel buys the offer's pack: the offer
    /// ends, the pack's currency and drop are granted once and the pack, not consumable, is kept as
    /// bought.
    /// </summary>
    [Fact]
    public void AStockBoughtFromItsPanelEndsTheOfferAndGrantsItsDrop()
    {
        var main = Harness.StartGame();
        var model = main.player.Model;
        var action = model.BankAction.GetAvailableAction();
        model.BankAction.StartNewAction(action);
        var pack = action.bankItemList[model.BankAction.GetActionLevel(action)];
        int gold = model.currencyDict[GOLD], ruby = model.currencyDict[RUBY];
        StandInStore.ApprovePurchases = true;
        try
        {
            main.purchaser.BuyProductID(pack.packId);

            Assert.Equal("stock_bundle_1", pack.packId);
            Assert.Equal(gold + 500, model.currencyDict[GOLD]);
            Assert.Equal(ruby + 50, model.currencyDict[RUBY]);
            Assert.Equal(3, model.buffDict[10]);
            Assert.Equal(0, model.BankAction.StockLeftedTime(action));
            Assert.Null(model.BankAction.GetAvailableAction());
            Assert.Contains("stock_bundle_1", model.boughtUnconsumableList);
            Assert.True(main.StockPurchase);
            Harness.RunUntil(() => Receipts().Any());
        }
        finally
        {
            StandInStore.ApprovePurchases = false;
        }
    }

    /// <summary>
    /// On the hero scene the hero panel buys a hero by its pack id; the open hero screen gets it.
    /// </summary>
    [Fact]
    public void AHeroBoughtOnTheHeroSceneJoinsThePlayersHeroes()
    {
        var main = Harness.StartGame();
        main.LoadHeroScene(0);
        Harness.RunUntil(() => main.IsOnHeroScene);
        new GameObject("HeroGUIManager").AddComponent<HeroScreen>();
        StandInStore.ApprovePurchases = true;
        try
        {
            main.purchaser.BuyProductID(HeroTypeData.HeroTypeDic[2].packId);

            Assert.Contains(2, main.player.Model.boughtHeroList);
            Assert.Equal(2, main.player.Model.currentHeroId);
            Harness.RunUntil(() => Receipts().Any());
        }
        finally
        {
            StandInStore.ApprovePurchases = false;
        }
    }

    /// <summary>
    /// The fortune screen's pay button buys paid_spin_1; the open screen then starts a paid spin,
    /// which is not a bank payment.
    /// </summary>
    [Fact]
    public void APaidSpinBoughtOnTheFortuneScreenStartsAPaidSpin()
    {
        var main = Harness.StartGame();
        main.LoadFortuneScene();
        Harness.RunUntil(() => SceneManager.GetActiveScene().name == "FortuneScene");
        var screen = FortuneScreen();
        screen.gameObject.SetActive(true);
        StandInStore.ApprovePurchases = true;
        try
        {
            main.purchaser.BuyProductID("paid_spin_1");

            Assert.True(screen.IteractionLocked);
            var spin = QueuedActions().Last();
            Assert.Equal("fortune", (string)spin["type"]);
            Assert.Equal("pay", (string)spin["status"]);
            Assert.Equal(0, main.paymentCount);
            Harness.RunUntil(() => Receipts().Any());
            Assert.Equal("paid_spin_1", (string)Receipts().Single()["sku"]);
        }
        finally
        {
            StandInStore.ApprovePurchases = false;
        }
    }

    /// <summary>
    /// A purchase the store refuses (the ruby item pressed), and a pack the store does not know
    /// (which no bank item sells, so it is asked of the purchaser), call onFail and grant, count
    /// and report nothing.
    /// </summary>
    [Theory]
    [InlineData("ruby_pack_1", false)]
    [InlineData("no_such_pack", true)]
    public void ARefusedOrUnknownPurchaseCallsOnFailAndGrantsNothing(string packId, bool approve)
    {
        var main = Harness.StartGame();
        var tab = OpenBank(main, Main.BankTabState.hard);
        int ruby = main.player.Model.currencyDict[RUBY];
        StandInStore.ApprovePurchases = approve;
        try
        {
            bool succeeded = false, failed = false;
            main.purchaser.onSucces += id => succeeded = true;
            main.purchaser.onFail += () => failed = true;
            if (approve)
                main.purchaser.BuyProductID(packId);
            else
                Press(tab, packId);

            Assert.True(failed);
            Assert.False(succeeded);
            Assert.Equal(ruby, main.player.Model.currencyDict[RUBY]);
            Assert.Empty(main.ChestDropList);
            Assert.Equal(0, main.paymentCount);
            main.LogManager.SendToServer();
            Harness.RunUntil(() => SentMessages().Any());
            Assert.Empty(Receipts());
        }
        finally
        {
            StandInStore.ApprovePurchases = false;
        }
    }

    // ---- rewarded ads ----

    /// <summary>
    /// The start-level ad slot: a watched video opens one more tower slot and puts the next ad off
    /// for 1800 s; without the video nothing changes.
    /// </summary>
    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void TheStartLevelAdSlotOpensOnlyAfterAWatchedVideo(bool watched)
    {
        var main = Harness.StartGame();
        var model = main.player.Model;
        Appodeal.StandInVideoWatched = watched;
        try
        {
            main.appodealRewardedVideoAdListener.ShowVideo(main.player.OnStartLevelPanelAdsFinished, null);

            Assert.Equal(watched ? 1 : 0, model.towerSlotUnlockCount);
            if (watched)
                Assert.InRange(model.startLevelPanelAdsStampFinished - PFExtensions.PFExtension.GetTimestamp(), 1799, 1800);
            else
                Assert.Equal(0, model.startLevelPanelAdsStampFinished);
            Assert.Equal(watched, QueuedActions().Any(a => (string)a["type"] == "adtv" && (int)a["spot_id"] == 1));
        }
        finally
        {
            Appodeal.StandInVideoWatched = false;
        }
    }

    /// <summary>
    /// The research ad (AdsRewardAlert): a watched video cuts 1800 s from the tower's research and
    /// opens the hour's ad window; the next panel, opened once the window is over, counts the
    /// views left from the new window.
    /// </summary>
    [Fact]
    public void AWatchedResearchAdCutsTheResearchTime()
    {
        var main = Harness.StartGame();
        var player = main.player;
        var tower = TowerTypeData.itemDic[2];
        player.ManualApplyFragmentDrop(4, 3);
        Assert.True(player.Unlock(tower));
        Assert.InRange(tower.LeftedTimeUpgradeComplete, 599, 600);
        Appodeal.StandInVideoWatched = true;
        try
        {
            player.TryResetUpgardeSceneAdsShowInfo();
            Blank(Resources.CreatePrefab("GUI/AdsRewardPanel").AddComponent<AdsRewardAlert>());
            var screen = Screen<UpdateGUIManager>("UpdateGUIManager");
            Blank(screen).gameObject.SetActive(true);
            var alert = screen.OpenPanel<AdsRewardAlert>("GUI/AdsRewardPanel", true, true);
            alert.Load(tower, screen, null);
            main.appodealRewardedVideoAdListener.ShowVideo(alert.OnAdsFinished, null);

            Assert.InRange(tower.LeftedTimeUpgradeComplete, -1201, -1200);
            Assert.Equal(1800, player.Model.gradeDict[tower.rootTypeId].adsCut);
            Assert.Equal(1, player.Model.adsShowInfo.showCount);
            Assert.NotEqual(0, player.Model.adsShowInfo.startStamp);

            player.Model.adsShowInfo.startStamp -= PlayerModel.COMPLETE_UPGRADE_TOWER_RESET_STAMP + 1;
            alert = screen.OpenPanel<AdsRewardAlert>("GUI/AdsRewardPanel", true, true);
            alert.Load(tower, screen, null);
            Assert.Equal(string.Format(LocaleData.instance.adsRewardPanelShowLeft, 4, 4), ((Text)Get(alert, "charMessage1")).text);
        }
        finally
        {
            Appodeal.StandInVideoWatched = false;
        }
    }

    /// <summary>
    /// The double-drop panel (the map win's gold, the fortune wheel's chest): a watched video
    /// grants the prize once more; a chest is opened again into ChestDropList and its contents are
    /// granted once.
    /// </summary>
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void AWatchedDoubleDropVideoGrantsThePrizeOnceMore(bool chest)
    {
        var main = Harness.StartGame();
        var model = main.player.Model;
        var prize = new ResourceData(new[] { chest ? ChestDrop(8) : CurrencyDrop(GOLD, 300) }, "test").ResourceList.Single();
        var panel = new GameObject("AdX2Panel").AddComponent<AdX2Panel>();
        Set(panel, "drop", prize);
        int gold = model.currencyDict[GOLD], boost = model.buffDict[10];
        Appodeal.StandInVideoWatched = true;
        try
        {
            main.appodealRewardedVideoAdListener.ShowVideo(panel.OnAdsFinished);

            // Chest 8 holds 200 to 299 gold and one boost 10.
            Assert.InRange(model.currencyDict[GOLD] - gold, chest ? 200 : 300, chest ? 299 : 300);
            Assert.Equal(boost + (chest ? 1 : 0), model.buffDict[10]);
            Assert.Equal(chest, main.ChestDropList.FirstOrDefault() == prize);
        }
        finally
        {
            Appodeal.StandInVideoWatched = false;
        }
    }

    // ---- logs ----

    /// <summary>
    /// A session is counted on start, finished and kept on pause, sent after a long pause (which
    /// starts the next session) and kept again on quit.
    /// </summary>
    [Fact]
    public void ASessionIsFinishedOnPauseAndSentAfterALongPause()
    {
        var main = Harness.StartGame();
        Assert.Equal(1, main.sessionCount);

        EngineLoop.Pause(true);
        Assert.Equal(new[] { 1 }, QueuedSessions());
        PauseStartedSecondsAgo(main, 180);
        EngineLoop.Pause(false);

        Assert.Equal(2, main.sessionCount);
        Harness.RunUntil(() => SentSessions().Contains(1) && QueuedSessions().Count == 0);
        EngineLoop.Quit();
        Assert.Equal(new[] { 2 }, QueuedSessions());
    }

    /// <summary>
    /// A pause shorter than PAUSE_TIME (180 s) stays in the same session: the record written on
    /// pause is dropped.
    /// </summary>
    [Fact]
    public void APauseShorterThanPauseTimeKeepsTheSession()
    {
        var main = Harness.StartGame();

        EngineLoop.Pause(true);
        PauseStartedSecondsAgo(main, 179);
        EngineLoop.Pause(false);

        Assert.Equal(1, main.sessionCount);
        Assert.Empty(QueuedSessions());
    }

    /// <summary>
    /// The registration log (session 0) goes to the server once per install, across starts.
    /// </summary>
    [Fact]
    public void TheRegistrationLogIsSentOncePerInstall()
    {
        var main = Harness.StartGame();
        main.TrySendRegLog();
        main.TrySendRegLog();
        Harness.RunUntil(() => SentSessions().Contains(0) && !QueuedSessions().Contains(0));
        EngineLoop.Quit();

        main = Harness.StartGame(newInstall: false);
        main.TrySendRegLog();
        Harness.RunUntil(() => SentSessions().Contains(1) && QueuedSessions().Count == 0);

        Assert.Single(SentSessions(), 0);
    }

    /// <summary>
    /// Player-action records that could not be sent are kept in PlayerPrefs, and the next start
    /// sends them all as stat.log.
    /// </summary>
    [Fact]
    public void PlayerActionRecordsAreKeptAcrossStartsAndSentAsStatLog()
    {
        var main = Harness.StartGame();
        Harness.Server.FailNext("stat.log", 1000);
        var log = main.LogManager;
        int before = QueuedActions().Count;
        var buff = BuffTypeData.itemDic.Values.First(b => b.price != null);
        var hero = HeroTypeData.HeroTypeDic[1];
        log.ProcessLevelStartLog(LevelData.LevelDic.Keys.First());
        log.ProcessBoostBuyLog(buff.id, buff.price, "LevelScene");
        log.ProcessHeroBuyLog(hero.id, hero.price, "HeroScene");
        log.ProcessChestBuyLog(8, "BankScene");
        log.ProcessUpgradeTowerLog(1, TowerTypeData.itemDic[1].technologyPrice);
        log.ProcessAchieveLog(1, AchievementData.itemDic[1].drop);
        log.ProcessStockLog(10, true);
        log.ProcessAdsLog(1);
        log.ProcessFortuneLog(1, "free");
        log.ProcessDialogLog(1, new[] { 3 });
        log.UpdateNotification(1, PFExtensions.PFExtension.GetTimestamp());
        var queued = QueuedActions().Select(a => (string)a["type"]).ToList();
        Assert.Equal(new[] { "level", "boost_buy", "heroes_buy", "chest_buy", "upgrade_tower", "achievement", "popup", "adtv", "fortune", "dialogue", "notification" }, queued.Skip(before));
        EngineLoop.Quit();
        Harness.Server.FailNext("stat.log", 0);

        Harness.StartGame(newInstall: false);

        Harness.RunUntil(() => SentActions().Count() >= queued.Count);
        Assert.Equal(queued, SentActions().Take(queued.Count).Select(a => (string)a["type"]));
    }

    /// <summary>
    /// The queue keeps at most MAX_TABLES records: past it the oldest is dropped.
    /// </summary>
    [Fact]
    public void TheActionQueueDropsItsOldestRecordPastMaxTables()
    {
        var main = Harness.StartGame();

        for (int spot = 1; spot <= Log.LogManager.MAX_TABLES + 1; spot++)
            main.LogManager.ProcessAdsLog(spot);

        var queued = QueuedActions();
        Assert.Equal(Log.LogManager.MAX_TABLES, queued.Count);
        Assert.Equal(2, (int)queued[0]["spot_id"]);
        Assert.Equal(Log.LogManager.MAX_TABLES + 1, (int)queued.Last()["spot_id"]);
    }

    /// <summary>
    /// The queue is sent head first, one record a request: an error answer stops it and keeps the
    /// records for the next send; up to three redirects are followed, the fourth fails the same way.
    /// </summary>
    [Theory]
    [InlineData("error", 1, 1, false)]
    [InlineData("redirect", 3, 4, true)]
    [InlineData("redirect", 4, 4, false)]
    public void AServerErrorOrTooManyRedirectsKeepTheRecordForTheNextSend(string kind, int count, int requests, bool delivered)
    {
        var main = Harness.StartGame();
        var requestLog = new StringWriter();
        var writer = TextWriter.Synchronized(requestLog);
        Harness.Server.FailNext("stat.log", count, kind);
        Harness.Server.Log = writer;
        int queued = QueuedActions().Count;
        try
        {
            main.LogManager.SendToServer();

            Harness.RunUntil(() => Lines(writer, requestLog) >= requests);
            EngineLoop.RunUntil(() => delivered && SentActions().Count() == queued, 0.5);
            Assert.Equal(delivered ? queued : 0, SentActions().Count());
            Assert.Equal(delivered ? requests + queued - 1 : requests, Lines(writer, requestLog));

            Harness.RunUntil(() =>
            {
                main.LogManager.SendToServer();
                return SentActions().Count() == queued;
            });
        }
        finally
        {
            Harness.Server.Log = null;
        }
    }

    // ---- compensation ----

    /// <summary>
    /// The map's compensation check (MapGUIManager.GetCompensation, which the opened map calls):
    /// its alert's button takes the server's pending drop and grants it once.
    /// </summary>
    [Fact]
    public void TheServersCompensationIsGrantedOnceFromTheMapsAlert()
    {
        var main = Harness.StartGame();
        Harness.Server.SetCompensation(SharedPrefs.UniqueId, "[" + CurrencyDropJson(GOLD, 250) + "]");
        int gold = main.player.Model.currencyDict[GOLD];
        Blank(Resources.CreatePrefab("GUI/CompensationAlert").AddComponent<WipeAlert>());
        // Not woken: the map's Awake builds its pages from art that is not in the repository.
        var map = Screen<MapGUIManager>("MapGUIManager");
        bool checkedOut = false;

        Call(map, "GetCompensation", (Action)(() => checkedOut = true));
        Harness.RunUntil(() => map.GetComponentInChildren<WipeAlert>(true) != null);
        ((Button)Get(map.GetComponentInChildren<WipeAlert>(true), "okBtn")).onClick.Invoke();
        Harness.RunUntil(() => checkedOut);

        Assert.Equal(gold + 250, main.player.Model.currencyDict[GOLD]);
        Assert.False(CompensationActive());
    }

    // ---- content bundles ----

    /// <summary>
    /// No bundle needs nothing; a bundle missing from the CDN fails with its error as the
    /// progress text; a bundle on the CDN is downloaded and cached once, and a later check uses
    /// the loaded bundle without the CDN.
    /// </summary>
    [Fact]
    public void ABundleIsDownloadedFromTheCdnOnceAndCached()
    {
        var main = Harness.StartGame();
        string link = "bundle_" + Guid.NewGuid().ToString("N");
        string file = Path.Combine(Harness.Server.CdnDir, link);
        var results = new List<bool>();
        var progress = new List<string>();
        Action check = () => main.StartCoroutine(DLCManager.CheckBundle(new[] { link }, false, (ok, wifiOnly) => results.Add(ok), progress.Add));
        try
        {
            main.StartCoroutine(DLCManager.CheckBundle(new string[0], false, (ok, wifiOnly) => results.Add(ok)));
            Assert.Equal(new[] { true }, results);

            check();
            Harness.RunUntil(() => results.Count == 2);
            Assert.False(results[1]);
            Assert.Contains("404", progress.Last());

            Directory.CreateDirectory(Harness.Server.CdnDir);
            File.WriteAllText(file, "Sprite/Hero/test_hero_icon.png\n");
            check();
            Harness.RunUntil(() => results.Count == 3);
            Assert.True(results[2]);
            Assert.True(Caching.IsVersionCached(Main.staticUrl + link, 1));
            Assert.True(DLCManager.HasSprite("test_hero_icon"));

            File.Delete(file);
            check();
            Harness.RunUntil(() => results.Count == 4);
            Assert.True(results[3]);
        }
        finally
        {
            File.Delete(file);
        }
    }

    // ---- helpers ----

    /// <summary>
    /// The hero screen without its views (they need prefabs).
    /// </summary>
    private class HeroScreen : HeroGUIManager
    {
        protected override void Start()
        {
        }

        public override void UpdateView()
        {
        }
    }

    /// <summary>
    /// The bank scene opened at the tab, with its screen as the scene holds it: the gold, ruby and
    /// chest tabs (in Main.BankTabState order) and their items' prefabs, their parts blank objects.
    /// Gives the tab the screen shows.
    /// </summary>
    private static BaseTab OpenBank(Main main, Main.BankTabState bankTab)
    {
        main.LoadBankScene(bankTab);
        Harness.RunUntil(() => main.IsOnBankScene);
        var manager = Screen<BaseTabManager>("BankGUIManager");
        Set(BankTab<Bank.Currency.Tab, Bank.Currency.Item>(manager, "Gold"), "currencyId", GOLD);
        Set(BankTab<Bank.Currency.Tab, Bank.Currency.Item>(manager, "Ruby"), "currencyId", RUBY);
        var chest = BankTab<Bank.Chest.Tab, Bank.Chest.Item>(manager, "Chest");
        Set(chest, "chestOpenEffect", Child<Transform>(chest.gameObject, "ChestOpenEffect").gameObject);
        manager.gameObject.SetActive(true);
        Harness.RunUntil(() => manager.SelectedTab != null);
        return manager.SelectedTab;
    }

    private static TTab BankTab<TTab, TItem>(BaseTabManager manager, string name) where TTab : BaseTab where TItem : BaseItem
    {
        var tab = Child<TTab>(manager.gameObject, name + "Tab");
        Set(tab, "button", Child<Button>(tab.gameObject, "Button"));
        Set(tab, "content", Child<Transform>(tab.gameObject, "Content").gameObject);
        Set(tab, "itemGrid", Child<Transform>(tab.gameObject, "Grid"));
        Set(tab, "itemPath", "GUI/Bank" + name + "Item");
        Blank(Resources.CreatePrefab("GUI/Bank" + name + "Item").AddComponent<TItem>());
        manager.tabList.Add(tab);
        return tab;
    }

    /// <summary>
    /// Presses the button of the tab's item for the pack.
    /// </summary>
    private static void Press(BaseTab tab, string packId)
    {
        ((Button)Get(tab.ScrollItems[BankTypeData.GetByPackId(packId)], "button")).onClick.Invoke();
    }

    private static bool CompensationActive()
    {
        bool? active = null;
        GameServerAPI.GetCompensationStatus(a => active = a);
        Harness.RunUntil(() => active.HasValue);
        return active.Value;
    }

    /// <summary>
    /// A library drop of a fixed amount of a currency.
    /// </summary>
    private static string CurrencyDropJson(int currency, int value)
    {
        return "{\"_id\":1,\"data\":{\"chestId\":0,\"items\":[],\"options\":[{\"options\":{\"value\":" + value + ",\"probability\":100,\"delta\":0,\"type\":" + currency + "}}],\"data\":0,\"probability\":0}}";
    }

    private static GameServer.DropLibItem CurrencyDrop(int currency, int value)
    {
        return JsonUtility.FromJson<GameServer.DropLibItem>(CurrencyDropJson(currency, value));
    }

    private static GameServer.DropLibItem ChestDrop(int chest)
    {
        return JsonUtility.FromJson<GameServer.DropLibItem>("{\"_id\":8,\"data\":{\"chestId\":0,\"items\":[],\"options\":[],\"data\":" + chest + ",\"probability\":100}}");
    }

    /// <summary>
    /// Pretends the pause began the given seconds ago.
    /// </summary>
    private static void PauseStartedSecondsAgo(Main main, int seconds)
    {
        typeof(Main).GetField("_timeInPause", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(main, (long)(PFExtensions.PFExtension.GetTimestamp() - seconds));
    }

    private static JObject Kept()
    {
        return JObject.Parse(Harness.Server.Kept());
    }

    /// <summary>
    /// The receipts the server got from this install's player.
    /// </summary>
    private static List<JToken> Receipts()
    {
        return Kept()["billing"].Where(r => (string)r["player"] == SharedPrefs.UniqueId).Select(r => r["form"]).ToList();
    }

    private static IEnumerable<JObject> SentMessages()
    {
        return Kept()["stat"].Where(r => (string)r["player"] == SharedPrefs.UniqueId).Select(r => JObject.Parse((string)r["form"]["message"]));
    }

    private static IEnumerable<JToken> SentActions()
    {
        return SentMessages().Where(m => (string)m["type"] != Log.SessionLog.TYPE).Select(m => m["data"]);
    }

    private static List<int> SentSessions()
    {
        return SentMessages().Where(m => (string)m["type"] == Log.SessionLog.TYPE).Select(m => (int)m["data"]["session_id"]).ToList();
    }

    private static List<JToken> QueuedActions()
    {
        return Queued(Log.PlayerActionLog.PREFS_KEY).ToList();
    }

    private static List<int> QueuedSessions()
    {
        return Queued(Log.SessionLog.PREFS_KEY).Select(s => (int)s["session_id"]).ToList();
    }

    private static IEnumerable<JToken> Queued(string key)
    {
        string saved = PlayerPrefs.GetString(key, string.Empty);
        return saved == string.Empty ? new JToken[0] : (IEnumerable<JToken>)JObject.Parse(saved)["DataArray"] ?? new JToken[0];
    }

    /// <summary>
    /// The stat.log requests in the server's request log (its synchronized writer locks itself).
    /// </summary>
    private static int Lines(TextWriter writer, StringWriter log)
    {
        lock (writer)
        {
            return log.ToString().Split('\n').Count(line => line.Contains("/stat.log/"));
        }
    }
}
