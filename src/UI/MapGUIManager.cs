/*
 * Builds and drives the chapter map screen: on Awake it wires the feature buttons, fills the
 * current MapGUIPage with one MapLevelItem per open location of the current chapter, and creates a
 * second page placed behind it. Location clicks go through the OnClick delegate, which closes the
 * screen and then opens a StartLevelPanel for that location. Most other buttons register a scene
 * load on OnClose and then call PlayCloseAnim, so the load runs after the close animation. Each
 * time the screen opens, it asks the server about compensation and, once that is handled, shows
 * either the current bank stock or the level-lose stock with once-per-second countdown coroutines.
 * State is shared with Main.Instance, whose closed-location list, chest drops, start-level info
 * and last-completed fields are read here and then cleared.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Game;
using Garmerel.Server;
using DorbeVans;
using UI.Tutorial;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class MapGUIManager : BaseGUIManager
    {
        /// <summary>
        /// Awake subscribes CloseAndOpenStartLevelPanel to this delegate, so invoking it with a
        /// location icon starts the close-then-open-start-panel sequence for that location.
        /// </summary>
        public Action<ChapterData.LocationIcon> OnClick;

        [SerializeField]
        private Text chapterTitle;

        [SerializeField]
        private Text chapterNumber;

        [SerializeField]
        private Transform chapterScrollBarParent;

        [SerializeField]
        private Button achieveBtn;

        [SerializeField]
        private Button bookBtn;

        [SerializeField]
        private Button chestBtn;

        [SerializeField]
        private Button upgradeBtn;

        [SerializeField]
        private Button heroBtn;

        [SerializeField]
        private Button marketBtn;

        [SerializeField]
        private Button dailyBonusBtn;

        [SerializeField]
        private Button fortuneBtn;

        /// <summary>
        /// LoadButton hides this button, TryStartStocks shows it only when the player has an
        /// available bank action, and StockTimerTick hides it again when its countdown ends.
        /// </summary>
        [SerializeField]
        public Button stockBtn;

        /// <summary>
        /// Shown by TryStartStocks only when no regular stock is available and LoseStockLevelId
        /// returns a positive id, so it is never shown together with stockBtn from there.
        /// </summary>
        [SerializeField]
        public Button levelLoseStockBtn;

        /// <summary>
        /// The page that LoadLevel fills with location items; MapBackground exposes its Background
        /// image, and CreateNextPage parents the second page beside it.
        /// </summary>
        [SerializeField]
        private MapGUIPage currentPage;

        [SerializeField]
        private CanvasScaler canvas;

        /// <summary>
        /// Badge shown by LoadButton when AchievementRewardsCount is above zero; achieveTextHint
        /// carries that count.
        /// </summary>
        [SerializeField]
        private GameObject achieveBtnHint;

        [SerializeField]
        private Text achieveTextHint;

        [SerializeField]
        private GameObject upgradeBtnHint;

        [SerializeField]
        private Text upgradeTextHint;

        /// <summary>
        /// Assigned to a button's Icon image by DisableBtn to grey out a feature that is not yet
        /// available.
        /// </summary>
        [SerializeField]
        private Material greyScaleMaterial;

        /// <summary>
        /// Active only when the bonus button got its real handler and the daily bonus can be taken.
        /// </summary>
        [SerializeField]
        private GameObject dailyBonusBtnEffect;

        /// <summary>
        /// Shown while the current stock is not yet marked as shown; OpenStockPanel refreshes it
        /// after opening a panel.
        /// </summary>
        [SerializeField]
        private GameObject stockBtnEffect;

        [SerializeField]
        private GameObject levelLoseStockBtnEffect;

        [SerializeField]
        private Text stockTimer;

        [SerializeField]
        private Text levelLoseStockTimer;

        /// <summary>
        /// Fallback used by LoadLevel when DLCManager.LoadSprite returns null for the chapter's map
        /// image.
        /// </summary>
        [SerializeField]
        private Sprite defaultMapBg;

        public LevelPreView preView;

        /// <summary>
        /// Maps a location icon id to the item created for it; only open locations get an entry,
        /// and LoadLevel clears it before refilling.
        /// </summary>
        private Dictionary<int, MapLevelItem> mapLevelItemDict = new Dictionary<int, MapLevelItem>();

        /// <summary>
        /// Copy of Main.Instance.lastClosedLocations taken at load, holding the icon ids that were
        /// closed on the previous map load; items for those ids start hidden, and AnimateIcons
        /// plays their appear animation.
        /// </summary>
        private List<int> lastClosedLocations = new List<int>();

        /// <summary>
        /// Second page created by CreateNextPage; it receives the manager reference but no level
        /// items here.
        /// </summary>
        private MapGUIPage nextPage;

        private int nextPageId;

        /// <summary>
        /// Bank action currently offered, set by TryStartStocks and again by the stock button;
        /// while it is null SetTimer returns 0, which ends StockTimerTick.
        /// </summary>
        private BankActionData stock;

        private int chestBonusLeftedStamp;

        /// <summary>
        /// Set by OpenStartLevelPanel; TryHideOpenedPanel checks it to take the navigation panel
        /// out of start-level mode once every panel is closed.
        /// </summary>
        public StartLevelPanel StartLevelPanel { get; private set; }

        public Dictionary<int, MapLevelItem> MapLevelItemDict { get { return mapLevelItemDict; } }

        public Button UpgradeBtn { get { return upgradeBtn; } }

        public Button MarketBtn { get { return marketBtn; } }

        public Button HeroBtn { get { return heroBtn; } }

        public Button BonusBtn { get { return dailyBonusBtn; } }

        public Button BookBtn { get { return bookBtn; } }

        public Button AchieveBtn { get { return achieveBtn; } }

        public Image MapBackground
        {
            get
            {
                return currentPage.Background;
            }
        }

        protected override void Awake()
        {
            // Paired with FinishTracking in OnDestroy; TryStartStocks records a step under the
            // same key.
            DebugLogger.StartTracking("Map");

            base.Awake();

            // Subscribed before LoadLevel creates the items, so item clicks route through the
            // close animation to the start-level panel.
            this.OnClick += this.CloseAndOpenStartLevelPanel;
            // Load All button status
            this.LoadButton();

            int chapter = Main.Instance.ChapterId;

            // The preview is offered only if the player has progress on none of this chapter's
            // locations: any LocationDict key matching a chapter icon id turns it off. Example:
            // keys {3, 9} against chapter icons {9, 10} match on 9, so no preview.
            bool showChapterPreview = true;
            foreach (var i in Main.Instance.player.Model.LocationDict.Keys)
            {

                if (ChapterData.ChapterDic[chapter].LocationList.Any(f => f.IconId == i))
                {
                    showChapterPreview = false;
                }
            }

            // Also skipped once the chapter id is in chapterPreviewShownList.
            if (!Main.Instance.player.Model.chapterPreviewShownList.Contains(chapter) && showChapterPreview)
            {
                Main.Instance.chapterPreviewManager.TryToShow(chapter, this);
            }

            // Sets the title and number texts before LoadLevel places the location items on the
            // current page.
            LoadChapter(chapter);

            LoadLevel(this.currentPage, chapter);

            // Play Button Sound
            this.OnOpen += delegate
            {
                // Runs on every open; icons animate only while LastCompleteLevel is nonzero, and
                // AnimateIcons and OnDestroy both reset it to 0.
                SoundView.Instance.ButtonClick();
                if (Main.Instance.LastCompleteLevel != 0)
                {
                    this.AnimateIcons();
                }
                // TryStartStocks is passed as the callback, so stocks start only after the
                // compensation status arrives or after the compensation alert's drop is applied.
                this.GetCompensation(this.TryStartStocks);
            };

            // Created after the current page is filled; LoadLevel is not run for this page here.
            this.CreateNextPage();

            // Each level-achieved event is sent at most once per player, tracked in
            // levelAchievedAppsflyerLogSended.
            this.TryAppsflyerLogSendLevelOpened();

            // Called last, once the buttons, level items and open handler exist.
            ScenarioFactory.TryStart(this);
        }

        protected override void Start()
        {
            base.Start();

            // The back button is visible only once the player has progress on the location of
            // level 35, the same test OnBackClick uses to choose between loading the chapter scene
            // and showing the quit alert.
            navigationPanel.BackBtn.gameObject.SetActive(Main.Instance.player.Model.LocationDict.ContainsKey(LocationData.GetLocationByLevel(35).id));
        }

        public override void PlayOpenAnim()
        {
            // The branches are checked in order, so pending chest drops take priority over a saved
            // start-level panel, which takes priority over a launch notification, and only then
            // does the normal open animation play.
            IteractionLocked = true;
            // Show chest panel first if there is one
            if (Main.Instance.ChestDropList.Count > 0 && !string.IsNullOrEmpty(Main.Instance.KilledLastWin))
            {
                // Requires both drops and a nonempty KilledLastWin; ShowWinLevelPanel clears both,
                // so this branch runs once per win.
                ShowWinLevelPanel();
                NavigationPanel.Open();
            }
            else if (Main.Instance.startLevelPanelInfo != null)
            {
                // Restores a start-level panel that was open when the map was left, since
                // OpenStartLevelPanel stores its location in Main.Instance.startLevelPanelInfo.
                OpenStartLevelPanel(Main.Instance.startLevelPanelInfo);
            }
            else if (LocalNotification.GetLaunchNotification() == 8)
            {
                // When the launch notification id is 8, the reward panel uses notification entry
                // 7; if that entry is missing the normal open animation plays instead.
                NotificationData data;
                if (NotificationData.itemDic.TryGetValue(7, out data))
                    OpenRewardPanel(data);
                else
                    base.PlayOpenAnim();
            }
            else
                base.PlayOpenAnim();
        }

        void OnDestroy()
        {
            // Guarded because Main.Instance can be null at this point; resetting LastCompleteLevel
            // keeps the next map open from calling AnimateIcons unless it is set again.
            if (Main.Instance != null)
                Main.Instance.LastCompleteLevel = 0;

            DebugLogger.FinishTracking("Map");
        }

        public override bool TryHideOpenedPanel()
        {
            bool hasClosedPanels = base.TryHideOpenedPanel();
            // While other panels remain open nothing more happens; only when the stack is empty
            // and a start-level panel had been opened does the navigation panel leave start-level
            // mode and the saved start-level info get cleared, so PlayOpenAnim will not reopen it.
            if (openedPanel.Count > 0)
                return hasClosedPanels;
            if (StartLevelPanel != null)
            {
                NavigationPanel.CloseForStartLevelPanel();
                Main.Instance.startLevelPanelInfo = null;
            }
            return hasClosedPanels;
        }

        public override void OnBackClick()
        {
            // With pausing off, back only closes the top panel.
            if (!CanPause)
            {
                CloseTopPanelWhilePauseIsOff();
                return;
            }

            // During a tutorial scenario, back only closes a dialog panel on top and is otherwise
            // ignored.
            if (TutorialScenarios != null)
            {
                if (openedPanel.Count > 0 && openedPanel.Last() is DialogPanel)
                    TryHideOpenedPanel();
                return;
            }

            // Short-circuit order matters: a locked screen ignores back, then an open popup is
            // closed, then an open panel; only when none applies does back leave the map.
            if (IteractionLocked || TryHideOpenedPopup() || TryHideOpenedPanel())
                return;

            // With progress on the location of level 35, back returns to the chapter scene after
            // the close animation; before that it asks to quit.
            if (Main.Instance.player.Model.LocationDict.
                ContainsKey(LocationData.GetLocationByLevel(35).id))
            {
                OnClose += () => Main.Instance.TryLoadChapterScene(true);
                PlayCloseAnim();
            }
            else
                ShowQuitAlert();
        }

        public override void OnQuitClick()
        {
            if (IteractionLocked)
                return;
            // Needs at least one open panel, as Last throws on an empty list; the main scene loads
            // when that panel's close animation ends.
            var panel = openedPanel.Last();
            panel.OnClose += Main.Instance.LoadMainScene;
            panel.PlayCloseAnim();
        }

        public void LoadButton()
        {
            // Treasure Button
            this.chestBtn.onClick.RemoveAllListeners();
            // Every scene-switching button follows one pattern: ignore clicks while
            // IteractionLocked, register the scene load on OnClose, then play the close animation
            // so the load happens after it. RemoveAllListeners first keeps repeated LoadButton
            // calls from stacking handlers.
            this.chestBtn.onClick.AddListener(delegate
            {
                if (IteractionLocked)
                    return;
                this.OnClose += delegate
                {
                    Main.Instance.LoadBankScene(Main.BankTabState.chest);
                };
                this.PlayCloseAnim();
            });

            // Upgrade Button
            this.upgradeBtn.onClick.RemoveAllListeners();
            this.upgradeBtn.onClick.AddListener(delegate
                {
                    if (IteractionLocked)
                        return;
                    this.OnClose += delegate
                        {
                            Main.Instance.LoadUpgradeScene(true);
                        };

                    this.PlayCloseAnim();
                });

            PlayerModel playerModel = Main.Instance.player.Model;

            // Without the hero sprite from DLCManager the button is greyed out and shows a dialog
            // instead of opening the hero scene.
            if (!DLCManager.HasSprite("heroe_01.png"))
            {
                this.DisableBtn(this.heroBtn, DialogData.MAP_HERO_BTN_DIALOG_ID);
            }
            else
            {
                // When the player owns no hero, hero type 2 is bought with an empty string
                // argument before the button is wired.
                if (Main.Instance.player.Model.boughtHeroList.Count == 0)
                    Main.Instance.player.Buy(HeroTypeData.HeroTypeDic[2], string.Empty);
                this.heroBtn.onClick.RemoveAllListeners();
                this.heroBtn.onClick.AddListener(delegate
                {
                    if (IteractionLocked)
                        return;
                    this.OnClose += delegate
                    {
                        Main.Instance.LoadHeroScene(0);
                    };

                    this.PlayCloseAnim();
                });
            }

            // SHOP BUTTON
            if (!playerModel.LocationDict.ContainsKey(LocationData.GetLocationByLevel(36).id))
            {
                // The market opens only with progress on the location of level 36; until then
                // DisableBtn shows the market dialog.
                this.DisableBtn(this.marketBtn, DialogData.MAP_MARKET_BTN_DIALOG_ID);
            }
            else
            {
                this.marketBtn.onClick.RemoveAllListeners();
                this.marketBtn.onClick.AddListener(delegate
                {
                    if (IteractionLocked)
                        return;

                    this.OnClose += Main.Instance.LoadMarketScene;

                    this.PlayCloseAnim();
                });
            }

            // BOOK BUTTON
            this.bookBtn.onClick.RemoveAllListeners();
            this.bookBtn.onClick.AddListener(delegate
                {
                    if (IteractionLocked)
                        return;
                    this.OnClose += Main.Instance.LoadBookScene;

                    this.PlayCloseAnim();
                });

            // Achievement BUTTON
            this.achieveBtn.onClick.RemoveAllListeners();
            this.achieveBtn.onClick.AddListener(delegate
                {
                    if (IteractionLocked)
                        return;
                    this.OnClose += Main.Instance.LoadAchieveScene;

                    this.PlayCloseAnim();
                });

            // Records whether the bonus button got its real handler, so the glow effect never
            // shows on a disabled button.
            bool btnBonusEnabled = false;
            if (!playerModel.LocationDict.ContainsKey(LocationData.GetLocationByLevel(35).id))
            {
                this.DisableBtn(this.dailyBonusBtn, DialogData.MAP_BONUS_BTN_DIALOG_ID);
            }
            else
            {
                btnBonusEnabled = true;
                // BONUS BUTTON
                this.dailyBonusBtn.onClick.RemoveAllListeners();
                this.dailyBonusBtn.onClick.AddListener(delegate
                {
                    if (IteractionLocked)
                        return;
                    this.OnClose += delegate
                    {
                        Main.Instance.LoadDailyBonusScene(true);
                    };

                    this.PlayCloseAnim();
                });
            }

            // Daily Bonus Effect
            this.dailyBonusBtnEffect.SetActive(playerModel.dailyBonus.CanGetBonus && btnBonusEnabled);

            // Achievement Button status
            int achievementCount = playerModel.AchievementRewardsCount;
            // A count of 0 hides the badge; the number text is written either way.
            this.achieveBtnHint.SetActive(achievementCount > 0);
            this.achieveTextHint.text = achievementCount.ToString();

            int upgradeCount = Main.Instance.player.Model.TechnologyAvailableCount;
            // The badge shows whenever at least one technology is available.
            this.upgradeBtnHint.SetActive(upgradeCount > 0);

            // Stock Button
            this.stockBtn.gameObject.SetActive(false);
            // Both stock buttons start hidden; TryStartStocks decides later which one, if any, to
            // show.
            this.stockBtn.onClick.RemoveAllListeners();
            this.stockBtn.onClick.AddListener(delegate
            {
                if (IteractionLocked)
                    return;
                // The available action is looked up again on each click instead of reusing the one
                // TryStartStocks found, and nothing opens when none is available now.
                stock = playerModel.BankAction.GetAvailableAction();
                if (stock != null)
                    OpenStockPanel(stock);
            });

            // Level Lose Stock Button
            this.levelLoseStockBtn.gameObject.SetActive(false);
            this.levelLoseStockBtn.onClick.RemoveAllListeners();
            this.levelLoseStockBtn.onClick.AddListener(delegate
            {
                if (IteractionLocked)
                    return;
                // Always opens the fixed LoseAction; OpenStockPanel still cancels it when its
                // remaining time is negative.
                OpenStockPanel(BankActionData.LoseAction);
            });

            // The fortune button is hidden entirely, not greyed out, when its background sprite is
            // absent.
            if (!DLCManager.HasSprite("FortuneBg.png"))
            {
                this.fortuneBtn.gameObject.SetActive(false);
            }
            else
            {
                this.fortuneBtn.onClick.RemoveAllListeners();
                this.fortuneBtn.onClick.AddListener(delegate
                {
                    if (IteractionLocked)
                        return;
                    this.OnClose += delegate
                    {
                        Main.Instance.LoadFortuneScene();
                    };

                    this.PlayCloseAnim();
                });
            }
        }

        private void TryStartStocks()
        {
            // Does nothing while the chapter preview is open.
            if (Main.Instance.chapterPreviewManager.isOpen)
                return;

            PlayerController player = Main.Instance.player;
            this.stock = player.Model.BankAction.GetAvailableAction();

            DebugLogger.StepTracking("Map", "Stocks");

            // The countdown coroutines start only when bank action data is loaded; each stops
            // itself once its timer returns 0 or less.
            if (BankActionData.itemDic.Count > 0)
            {
                StartCoroutine(this.StockTimerTick());
                StartCoroutine(this.LevelLoseStockTimerTick());
            }
            // Both buttons are hidden before the checks below; during a tutorial they stay hidden
            // even though the timers are already running.
            stockBtn.gameObject.SetActive(false);
            levelLoseStockBtn.gameObject.SetActive(false);
            if (TutorialScenarios != null)
                return;
            // Compared with lastActionShowStamp to decide whether the stock panel opens by itself.
            int timestamp = DorbeVan.GetTimestamp();
            if (this.stock != null)
            {
                // A regular stock takes precedence; the level-lose stock is considered only when
                // no regular action is available.
                player.Model.BankAction.StartNewAction(this.stock);
                stockBtn.gameObject.SetActive(true);
                // The timer's parent object is shown only for stocks with showDate set.
                stockTimer.transform.parent.gameObject.SetActive(this.stock.showDate);
                stockBtnEffect.SetActive(!player.Model.BankAction.IsStockShown(this.stock));

                // Auto-opens only when more than ACTION_SHOW_INTERVAL has passed since
                // lastActionShowStamp and lastPlayedLevelId is 0. Example: with an interval of
                // 100, stamps 1150 and 1000 give 150 > 100, so the panel opens and OpenStockPanel
                // then calls SaveLastActionShowStamp with 0.
                if (timestamp - player.Model.lastActionShowStamp > PlayerModel.ACTION_SHOW_INTERVAL && Main.Instance.lastPlayedLevelId == 0)
                {
                    OpenStockPanel(this.stock, true);
                }
                this.SetTimer(this.stock);
            }
            else
            {
                // A positive level id means a lose stock applies; StartLoseAction returning true
                // makes its panel open by itself.
                int loseStockLevelId = player.Model.BankAction.LoseStockLevelId();
                if (loseStockLevelId > 0)
                {
                    levelLoseStockBtn.gameObject.SetActive(true);
                    levelLoseStockTimer.transform.parent.gameObject.SetActive(BankActionData.LoseAction.showDate);
                    levelLoseStockBtnEffect.SetActive(!player.Model.BankAction.IsStockShown(BankActionData.LoseAction));
                    if (player.Model.BankAction.StartLoseAction(loseStockLevelId))
                        OpenStockPanel(BankActionData.LoseAction, true);
                    SetLevelLoseTimer();
                }
            }
        }

        private IEnumerator StockTimerTick()
        {
            // StartCoroutine runs this first check at once, before TryStartStocks sets the button
            // active, so a stock without showDate still ends with its button shown. SetTimer reads
            // this.stock on every tick, so a stock replaced by the stock button is counted from
            // then on.
            while (this.SetTimer(this.stock) > 0)
            {
                yield return new WaitForSeconds(1f);
            }
            this.stockBtn.gameObject.SetActive(false);
            Debug.LogFormat("StockTimerTick finished");
        }

        private IEnumerator LevelLoseStockTimerTick()
        {
            // Ends once the lose action's remaining time is 0 or less, then hides the lose-stock
            // button.
            while (this.SetLevelLoseTimer() > 0)
            {
                yield return new WaitForSeconds(1f);
            }
            this.levelLoseStockBtn.gameObject.SetActive(false);
            Debug.LogFormat("LevelLoseStockTimerTick finished");
        }

        private int SetTimer(BankActionData data)
        {
            // A null stock or one without a visible date returns 0, which the tick loop treats as
            // finished.
            if (this.stock == null)
                return 0;

            if (!data.showDate)
                return 0;

            int remainderTime = Main.Instance.player.Model.BankAction.StockLeftedTime(data);

            this.stockTimer.text = remainderTime.GetHourMinSecStr();
            return remainderTime;
        }

        private int SetLevelLoseTimer()
        {
            // Unlike SetTimer, there is no null or showDate guard, so the text is always written.
            int remainderTime = Main.Instance.player.Model.BankAction.StockLeftedTime(BankActionData.LoseAction);
            this.levelLoseStockTimer.text = remainderTime.GetHourMinSecStr();
            return remainderTime;
        }

        private void TryAppsflyerLogSendLevelOpened()
        {
            var player = Main.Instance.player;
            // Levels 34 and 36 are checked independently; each event is sent and recorded only
            // when its location is open and the level is not yet in
            // levelAchievedAppsflyerLogSended.
            bool shopIsOpen = player.Model.IsLocationOpen(LocationData.GetLocationByLevel(34).id);
            bool marketIsOpen = player.Model.IsLocationOpen(LocationData.GetLocationByLevel(36).id);
            if (shopIsOpen && !player.Model.levelAchievedAppsflyerLogSended.Contains(34))
            {
                AppsFlyerHelper.SendLevelAchieved("34");
                player.SaveLevelOpenAppsflyerLogSended(34);
            }
            if (marketIsOpen && !player.Model.levelAchievedAppsflyerLogSended.Contains(36))
            {
                AppsFlyerHelper.SendLevelAchieved("36");
                player.SaveLevelOpenAppsflyerLogSended(36);
            }
        }

        private void LoadLevel(MapGUIPage page, int chapterId)
        {
            // Clear Dictionary
            this.mapLevelItemDict.Clear();

            // Takes over the ids the previous load recorded as closed, then empties the shared
            // list so it can collect this load's closed ids. Example: location 12 closed last time
            // but open now is in the copy, so its item starts hidden and AnimateIcons later makes
            // it appear.
            lastClosedLocations.Clear();
            foreach (var ls in Main.Instance.lastClosedLocations)
            {
                lastClosedLocations.Add(ls);
            }
            Main.Instance.lastClosedLocations.Clear();

            var chapter = ChapterData.ChapterDic[chapterId];

            // Missing DLC map images fall back to defaultMapBg; SetNativeSize then sizes the image
            // to whichever sprite was chosen.
            page.Background.sprite = DLCManager.LoadSprite("map" + chapter.BgImageId + ".jpg") ?? defaultMapBg;

            page.Background.SetNativeSize();

            // Create a MapLevelItem for each location
            foreach (var location in chapter.LocationList)
            {
                // Closed locations get no item and are saved for the next load's comparison.
                if (!Main.Instance.player.Model.IsLocationOpen(location.IconId))
                {
                    Main.Instance.lastClosedLocations.Add(location.IconId);
                    continue;
                }

                GameObject go = Instantiate(Main.Instance.Prefabs.GetGui("GUI/MapLevelItem"));
                go.transform.SetParent(page.Background.transform, false);
                // Location coordinates are shifted by half the map size to positions relative to
                // the background's origin. Example: with a 2000 by 1000 map, a location at (1500,
                // 200) lands at (500, -300).
                go.transform.localPosition =
                    new Vector2(location.X - ControlData.instance.mapSize.width / 2f,
                        location.Y - ControlData.instance.mapSize.height / 2f);
                var levelItem = go.GetComponent<MapLevelItem>();

                // Add throws if the chapter lists the same icon id twice.
                this.mapLevelItemDict.Add(location.IconId, levelItem);
                // The location just completed loads its progress from before the win, so
                // AnimateIcons can animate from the old state to the new one; other items load
                // their current progress, or the default when there is no entry.
                if (Main.Instance.LastCompleteLocation != null && Main.Instance.LastCompleteLocation.id == location.IconId)
                    levelItem.Load(location, Main.Instance.oldLocationProgress, this);
                else
                {
                    LocationProgress progress;
                    Main.Instance.player.Model.LocationDict.TryGetValue(location.IconId, out progress);
                    levelItem.Load(location, progress, this);
                }

                // Closed on the previous load but open now, so the item stays hidden until
                // AnimateIcons plays its appear animation.
                if (lastClosedLocations.Contains(location.IconId))
                {
                    go.SetActive(false);
                }
            }
        }

        private void DisableBtn(Button btn, int dialogId)
        {
            // Removes the button's Emission effect, shows its Disable child and greys its Icon
            // child; clicks then open the given dialog. Expects children named Disable and Icon,
            // since Find returns null otherwise.
            Destroy(btn.GetComponentInChildren<Emission>());
            btn.transform.Find("Disable").gameObject.SetActive(true);
            btn.transform.Find("Icon").gameObject.GetComponent<Image>().material = this.greyScaleMaterial;
            btn.onClick.AddListener(delegate
                {
                    if (IteractionLocked)
                        return;
                    this.ShowDialogPanel(dialogId);
                });
        }

        private void CreateNextPage()
        {
            // Parented beside the current page and moved to first sibling so it renders behind it.
            this.nextPage = Instantiate(Main.Instance.Prefabs.GetGui("GUI/MapGUIPage")).GetComponent<MapGUIPage>();
            this.nextPage.Load(this);
            this.nextPage.transform.SetParent(this.currentPage.transform.parent, false);
            this.nextPage.transform.SetAsFirstSibling();
        }

        /// <summary>
        /// Called by MapGUIPage.OnScrollAnimFinish; does nothing.
        /// </summary>
        public void OnScrollAnimFinish()
        {
        }

        private void LoadChapter(int chapterId)
        {
            ChapterData chapter = ChapterData.ChapterDic[chapterId];
            chapterTitle.text = chapter.Title;
            var list = ChapterData.ChapterDic.Values.ToList();
            // The number is the chapter's position among the ChapterDic values plus one, so the
            // third value shows the localized mapChapter text followed by 3.
            chapterNumber.text = string.Format(LocaleData.instance.mapChapter + " {0}", list.IndexOf(chapter) + 1);
        }

        public void OpenStockPanel(BankActionData stock, bool forceOpen = false)
        {
            PlayerController player = Main.Instance.player;

            int timerValue = player.Model.BankAction.StockLeftedTime(stock);
            // A negative remaining time cancels the opening; zero and above proceed.
            if (timerValue < 0)
            {
                Debug.LogFormat("OpenStockPanel cancel: timer {0} < 0", timerValue);
                return;
            }
            player.SaveLastActionShowStamp(0);

            // The panel prefab follows the stock's bank type: hero, discounts, or bundle for any
            // other type, all loaded as StockPanel.
            if (stock.BankType.type == BankTypeData.HERO_STOCK_TYPE)
            {
                StockPanel panel = this.OpenPanel<StockPanel>("GUI/StockHeroPanel");
                panel.Load(stock, this, forceOpen);
            }
            else if (stock.BankType.type == BankTypeData.DISCOUNTS_STOCK_TYPE)
            {
                StockPanel panel = this.OpenPanel<StockPanel>("GUI/StockDiscountPanel");
                panel.Load(stock, this, forceOpen);
            }
            else
            {
                StockPanel panel = this.OpenPanel<StockPanel>("GUI/StockBundlePanel");
                panel.Load(stock, this, forceOpen);
            }

            // Stock id 6 refreshes the lose-stock button's effect; any other id refreshes the
            // regular stock button's effect.
            if (stock.id == 6)
            {
                levelLoseStockBtnEffect.SetActive(!player.Model.BankAction.IsStockShown(stock));
            }
            else
            {
                stockBtnEffect.SetActive(!player.Model.BankAction.IsStockShown(stock));
            }
        }

        private void CloseAndOpenStartLevelPanel(ChapterData.LocationIcon location)
        {
            if (IteractionLocked)
                return;
            // Locations flagged as developing show a locked alert instead of closing the map.
            if (LocationData.IconDic[location.IconId].developing)
            {
                OpenLocationLockedAlert();
                return;
            }

            // The panel opens from OnClose, so it appears only after the map's close animation.
            OnClose += () => OpenStartLevelPanel(location);
            PlayCloseAnim();
        }

        public void OpenStartLevelPanel(ChapterData.LocationIcon location)
        {
            // Stored first so PlayOpenAnim can reopen this panel on a later open;
            // TryHideOpenedPanel clears it.
            Main.Instance.startLevelPanelInfo = location;
            this.StartLevelPanel = this.OpenPanel<StartLevelPanel>("GUI/StartLevelPanel", onTop: false);
            this.StartLevelPanel.Load(location, this);
            this.NavigationPanel.OpenForStartLevelPanel(this);
        }

        public void OpenRewardPanel(NotificationData data)
        {
            RewardPanel panel = this.OpenPanel<RewardPanel>("GUI/RewardPanel");
            panel.Load(data, this);
        }

        public void ShowWinLevelPanel(bool needAds = true)
        {
            this.NavigationPanel.Close();

            // Counts drops that are not chest views and have a sprite; up to 7 use the small
            // panel, more use the big one. Example: 9 drops with 2 chest views leave 7, so the
            // small panel opens.
            var nonChestItems =
                Main.Instance.ChestDropList.Where(f => f.ResourceType != ResourceType.ChestView && f.Sprite != null).ToList();

            BaseWinPanel panel = this.OpenPanel<BaseWinPanel>(nonChestItems.Count <= 7 ? "GUI/MapWinSmallPanel" : "GUI/MapWinBigPanel");
            panel.Load(this, needAds);

            // Clear chest drop after loading
            Main.Instance.ChestDropList.Clear();
            // Cleared after panel.Load; emptying both drops and KilledLastWin makes PlayOpenAnim's
            // win-panel test fail until both are set again.
            Main.Instance.KilledLastWin = string.Empty;
        }

        /// <summary>
        /// Precondition: LastCompleteLocation is set and its icon exists in mapLevelItemDict,
        /// otherwise the lookup throws.
        /// </summary>
        private void AnimateIcons()
        {
            // Animate appear
            int id = Main.Instance.LastCompleteLocation.id;
            LocationProgress locationProgress;
            Main.Instance.player.Model.LocationDict.TryGetValue(id, out locationProgress);
            // The completed location animates from oldLocationProgress to its current progress;
            // TryGetValue leaves the default when there is no entry.
            mapLevelItemDict[id].AnimateForLastComplete(Main.Instance.oldLocationProgress, locationProgress);
            // Items that LoadLevel created hidden for newly opened locations play their appear
            // animation.
            foreach (KeyValuePair<int, MapLevelItem> pair in mapLevelItemDict)
            {
                if (lastClosedLocations.Contains(pair.Key))
                {
                    pair.Value.AnimateAppear();
                }
            }
            // Both resets keep a later OnOpen from animating the same completion again.
            Main.Instance.oldLocationProgress = null;

            Main.Instance.LastCompleteLevel = 0;
        }

        private void GetCompensation(Action callback)
        {
            DebugLogger.StepTracking("Load", "Compensation");
            GameServerAPI.GetCompensationStatus(delegate(bool isActive)
            {
                Debug.LogFormat("GetCompensation status: {0}", isActive);
                // An active compensation shows the alert and defers the callback until its drop is
                // handled; otherwise the callback runs at once. A null callback is allowed in both
                // paths.
                if (isActive)
                    ShowCompensationAlert(callback);
                else if (callback != null)
                    callback();
            });
        }

        private void ShowCompensationAlert(Action callback)
        {
            WipeAlert panel = this.OpenPanel<WipeAlert>("GUI/CompensationAlert", true, true);

            panel.Load(delegate
            {
                // Accepting the alert claims the compensation from the server; a null drop applies
                // nothing, but the callback still runs and the open panel is then hidden.
                GameServerAPI.SetCompensation(delegate(ResourceData drop)
                {
                    if (drop != null)
                    {
                        string compensation = Main.Instance.player.ApplyDrops(drop.ResourceList);
                        Debug.LogFormat("compensation drop: {0}", compensation);
                    }

                    if (callback != null)
                        callback();
                    TryHideOpenedPanel();
                });
            });
        }

        private void OpenLocationLockedAlert()
        {
            this.OpenSmallAlert(LocaleData.instance.alertLocationLockedTitle, LocaleData.instance.alertLocationLockedMessage);
        }
    }
}
