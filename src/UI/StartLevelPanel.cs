/*
 * Builds and runs the pre-level screen for one map location. Load must run first: it reads the
 * player's progress for the location, shows or hides the three mode tabs, locks tabs whose earlier
 * mode is not complete, fills the tower slots and wires the buttons. CheckBundle then decides
 * whether the location's bundles must be downloaded. SetView switches between a loading view, a
 * play view and a hero-picker view. Entering the play view fires a mode tab's click handler, which
 * sets choosedLevel and fills the enemy scroll and the drop summary. Once ReadyToPlay wires the
 * play button, it closes the panel and loads choosedLevel with the current hero.
 */
namespace UI
{
    using System;
    #region Using

    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using PFExtensions;
    using UI.Tutorial;
    using UnityEngine;
    using UnityEngine.UI;

    #endregion

    public class StartLevelPanel : BasePanel
    {
        /// <summary>
        /// Horizontal distance that SetToCenter subtracts from both part panels when the mode tabs
        /// are hidden.
        /// </summary>
        const float PANEL_CENTER_SHIFT = 75f;
        /// <summary>
        /// Page size of the hero picker. Page p shows dictionary entries p*10 through p*10+9.
        /// </summary>
        const int MAX_HERO_ON_PAGE = 10;

        [SerializeField] Text levelTitle;
        [SerializeField] Button playBtn;
        [SerializeField] Image playIcon;
        [SerializeField] Image downloadIcon;
        [SerializeField] Text playBtnText;
        [SerializeField] Text downloadBtnText;
        [SerializeField] Button baseLevelBtn;
        [SerializeField] Button oneHitBtn;
        [SerializeField] Button presetTowerBtn;
        [SerializeField] Animator baseAnim;
        [SerializeField] Animator oneHitAnim;
        [SerializeField] Animator presetAnim;
        [SerializeField] Material grayScaleMaterial;
        [SerializeField] GameObject panelPlayView;
        [SerializeField] GameObject panelLoadView;
        [SerializeField] GameObject panelHeroView;
        [SerializeField] Text loadStatusText;
        [SerializeField] ScrollRectController towerScroll;
        [SerializeField] ScrollRectController enemyScroll;
        [SerializeField] Button heroBtn;
        [SerializeField] Image heroBtnIcon;
        [SerializeField] StartLevelTowerPanel towerPanel;
        [SerializeField] Button changeTowerPanelCloseBtn;
        [SerializeField] Button heroPanelCloseBtn;
        [SerializeField] StartLevelBottomController bottomController;
        [SerializeField] Transform mainPartPanelTransform;
        [SerializeField] Transform bottomPartPanelTransform;
        [SerializeField] Transform heroParent;
        [SerializeField] Button heroScrollBtnLeft;
        [SerializeField] Button heroScrollBtnRight;
        /// <summary>
        /// These images get grayScaleMaterial while the matching scroll button is disabled, and a
        /// null material while it is enabled.
        /// </summary>
        [SerializeField] List<Image> heroScrollBtnLeftImage;
        [SerializeField] List<Image> heroScrollBtnRightImage;
        /// <summary>
        /// Set by a hero item's info callback just before HeroInfoPanel is opened and loaded with
        /// this panel.
        /// </summary>
        public HeroItem currentHeroItem;

        /// <summary>
        /// Hero items on the current picker page. LoadHeroPanel destroys and rebuilds them on every
        /// page change.
        /// </summary>
        List<HeroItem> heroItemList = new List<HeroItem>();
        int currentHeroPage = 0;

        /// <summary>
        /// After Load this holds exactly SLOT_MAX items. Real towers come first, then unlockable,
        /// ads and empty slots.
        /// </summary>
        public List<StartLevelTowerItem> towerItemList = new List<StartLevelTowerItem>(SLOT_MAX);

        #region Properties

        /// <summary>
        /// Cleared by DeselectAllTower; ReloadSelected reloads whatever item it holds.
        /// </summary>
        public StartLevelTowerItem SelectedTowerItem { get; set; }

        public Button PlayBtn { get { return playBtn; } }

        public Button OneHitBtn { get { return oneHitBtn; } }

        public ChapterData.LocationIcon LevelLocation { get { return levelLocation; } }

        public StartLevelTowerPanel TowerPanel { get { return towerPanel; } }

        public MapGUIManager sceneManager { get; private set; }

        /// <summary>
        /// The mode tabs appear only when a progress record exists, chapter 4 is open and the
        /// current chapter is not 7.
        /// </summary>
        private bool NeedShowModes
        {
            get
            {
                return progress != null && Main.Instance.player.Model.IsChapterOpen(4) && Main.Instance.ChapterId != 7;
            }
        }

        /// <summary>
        /// Looks up one mode's completion flag by index. Without a progress record, every mode
        /// counts as incomplete. FixByLocation is called with the current location before each
        /// read.
        /// </summary>
        private bool IsLevelComplete(int index)
        {
            if (progress == null)
            {
                return false;
            }
            progress.FixByLocation(LevelLocation);
            return progress.levelCompleteList[index];
        }

        #endregion

        const int SLOT_MAX = 6;
        ChapterData.LocationIcon levelLocation;
        /// <summary>
        /// Level id that Play loads. It starts as the location's first listed level and is then
        /// overwritten by whichever tab handler runs last.
        /// </summary>
        int choosedLevel;
        /// <summary>
        /// Prevents CheckBundle from starting a second WaitBundle while one is still polling.
        /// </summary>
        bool waitCoroutine;
        /// <summary>
        /// Null when the player has no entry for this location's icon id.
        /// </summary>
        LocationProgress progress;

        #region Methods

        public void Load(ChapterData.LocationIcon location, MapGUIManager manager)
        {
            levelLocation = location;
            levelTitle.text = levelLocation.Title;
            // Default level, used until a tab handler picks one.
            choosedLevel = levelLocation.LevelList[0];
            sceneManager = manager;

            var levelDict = Main.Instance.player.Model.LocationDict;
            // A missing entry leaves progress null. That makes NeedShowModes false and every
            // IsLevelComplete call false.
            levelDict.TryGetValue(levelLocation.IconId, out progress);

            if (NeedShowModes)
            {
                baseAnim.gameObject.SetActive(true);
                oneHitAnim.gameObject.SetActive(true);
                presetAnim.gameObject.SetActive(true);
            }
            else
            {
                baseAnim.gameObject.SetActive(false);
                oneHitAnim.gameObject.SetActive(false);
                presetAnim.gameObject.SetActive(false);
                // With the tabs hidden, both panel parts are moved left by PANEL_CENTER_SHIFT.
                SetToCenter();
            }

            // Tabs unlock in a chain: one-hit needs mode 0 complete, and preset needs mode 1
            // complete. This locking runs even when the tabs are hidden.
            if (!IsLevelComplete(0))
            {
                LockButton(oneHitBtn);
            }

            if (!IsLevelComplete(1))
            {
                LockButton(presetTowerBtn);
            }

            // Subscribe

            baseLevelBtn.onClick.AddListener(() =>
                {
                    // Each of the three tab handlers follows one pattern with index 0, 1 or 2. It
                    // opens its tab animation and takes the level at that index as choosedLevel.
                    // It then lists that level's enemies and shows the repeat drop if the mode is
                    // already complete, or the first-clear drop if not. If GetLevel returns null,
                    // only the animation changes and choosedLevel keeps its old value.
                    AnimateTabOpen(baseAnim);
                    var firstLevel = levelLocation.GetLevel(0);
                    if (firstLevel != null)
                    {
                        choosedLevel = firstLevel.id;
                        LoadEnemyScroll(firstLevel.id);
                        if (IsLevelComplete(0))
                        {
                            LoadSecondDrop(choosedLevel);
                        }
                        else
                        {
                            LoadDrop(choosedLevel);
                        }
                    }
                });

            oneHitBtn.onClick.AddListener(() =>
                {
                    AnimateTabOpen(oneHitAnim);
                    var firstLevel = levelLocation.GetLevel(1);
                    if (firstLevel != null)
                    {
                        choosedLevel = firstLevel.id;
                        LoadEnemyScroll(firstLevel.id);
                        if (IsLevelComplete(1))
                        {
                            LoadSecondDrop(choosedLevel);
                        }
                        else
                        {
                            LoadDrop(choosedLevel);
                        }
                    }
                });

            presetTowerBtn.onClick.AddListener(() =>
                {
                    AnimateTabOpen(presetAnim);
                    var firstLevel = levelLocation.GetLevel(2);
                    if (firstLevel != null)
                    {
                        choosedLevel = firstLevel.id;
                        LoadEnemyScroll(firstLevel.id);
                        if (IsLevelComplete(2))
                        {
                            LoadSecondDrop(choosedLevel);
                        }
                        else
                        {
                            LoadDrop(choosedLevel);
                        }
                    }
                });

            // Runs before the towers are built. When no bundles are needed, it reaches
            // SetView(true, false), which fires a tab handler right away. So the enemy and drop
            // lists fill during Load.
            CheckBundle();

            // load towers

            var locationData = LocationData.IconDic[levelLocation.IconId];

            var model = Main.Instance.player.Model;

            towerItemList.Clear();
            // Towers are ordered as follows: each chosen tower, upgraded to its highest available
            // id, then the current tower list under the same upgrade. The second loop skips ids
            // that are already present.
            var currentTowerIdList = new List<int>(model.gradeDict.Count);

            foreach (var id in model.choosedTowerList)
            {
                var lastTowerId = model.GetMaxTowerAvalaible(id);
                currentTowerIdList.Add(lastTowerId);
            }

            foreach (var id in model.GetCurrentTowerList())
            {
                var lastTowerId = model.GetMaxTowerAvalaible(id);
                if (currentTowerIdList.Any(t => t == lastTowerId))
                {
                    continue;
                }
                currentTowerIdList.Add(lastTowerId);
            }

            // Each opened ads slot lasts 30 minutes on one shared timestamp. The count is the
            // remaining seconds divided by 1800, rounded up, then capped at adsSlotCount. For
            // example, 2500 s left gives ceil(1.39) = 2, and with adsSlotCount 1 the count becomes
            // 1. A stamp at or before now gives 0.
            var currentAdsSlotOpenedCount = 0;
            var nowstamp = PFExtension.GetTimestamp();
            var stamp = Main.Instance.player.Model.startLevelPanelAdsStampFinished;
            if (stamp > nowstamp)
            {
                currentAdsSlotOpenedCount = (int)Math.Ceiling((stamp - nowstamp) / 1800d); //30 minutes in seconds.
                if (currentAdsSlotOpenedCount > locationData.adsSlotCount)
                {
                    currentAdsSlotOpenedCount = locationData.adsSlotCount;
                }
            }

            // Ids missing from itemDic are skipped. Filling stops once the count reaches the open
            // slots plus the opened ads slots, or SLOT_MAX.
            foreach (var id in currentTowerIdList)
            {
                if (TowerTypeData.itemDic.ContainsKey(id))
                {
                    var towerItem = StartLevelTowerItem.Create();
                    towerItem.Load(TowerTypeData.itemDic[id], this);
                    towerItemList.Add(towerItem);
                }
                if (towerItemList.Count >= locationData.openSlotCount + currentAdsSlotOpenedCount)
                {
                    break;
                }
                if (towerItemList.Count >= SLOT_MAX)
                {
                    break;
                }
            }

            // Remaining slots are filled in this order: unlockable slots up to the open count,
            // then ads offers up to openSlotCount + adsSlotCount, then empty slots. For example,
            // with openSlotCount 3, adsSlotCount 2, one ad opened and 2 towers, indices 2 and 3
            // are unlockable, index 4 is an ads slot and index 5 is empty.
            if (towerItemList.Count < SLOT_MAX)
            {
                for (var i = towerItemList.Count; i < SLOT_MAX; i++)
                {
                    var towerItem = StartLevelTowerItem.Create();

                    if (i < locationData.openSlotCount + currentAdsSlotOpenedCount)
                    {
                        towerItem.LoadUnlockable(this);
                    }
                    else if (i < locationData.openSlotCount + locationData.adsSlotCount)
                    {
                        towerItem.LoadAds(this, sceneManager);
                    }
                    else
                    {
                        towerItem.LoadEmpty(this);
                    }

                    towerItemList.Add(towerItem);
                }
            }

            towerScroll.Load(towerItemList.Select(item => item.GetComponent<RectTransform>()).ToList());

            // A hero id of zero or less hides the hero button. A successful FinishBundle shows it
            // again.
            if (Main.Instance.player.Model.currentHeroId <= 0)
            {
                heroBtn.gameObject.SetActive(false);
            }
            else
            {
                heroBtnIcon.sprite = HeroIconLoader.GetSprite(Main.Instance.player.Model.currentHeroId, HeroIconLoader.Type.small);
                heroBtnIcon.SetNativeSize();
                heroBtn.onClick.AddListener(() =>
                    {
                        if (!sceneManager.IteractionLocked)
                        {
                            SetView(true, true);
                        }
                    });
            }

            // The tower panel is loaded one frame later, after the tower items above exist.
            this.InvokeAfterWaitFrame(() =>
                {
                    towerPanel.Load(this);
                }, 1);

            changeTowerPanelCloseBtn.onClick.AddListener(CloseTowerPanel);
            // Hidden until OpenTowerPanel's bottom animation completes.
            changeTowerPanelCloseBtn.gameObject.SetActive(false);

            // bottom

            bottomController.Load(manager);
            // A scenario is tried against this panel on each later open.
            OnOpen += () =>
                {
                    ScenarioFactory.TryStart(this);
                };

            heroPanelCloseBtn.onClick.AddListener(CloseHeroPanel);
        }

        /// <summary>
        /// CanPause false marks the tower panel as open, and Close checks it to route to
        /// CloseTowerPanel. When the bottom opening animation finishes, the tower scroll is
        /// reparented under the close button, keeping its world position, and the button is shown.
        /// </summary>
        public void OpenTowerPanel()
        {
            sceneManager.CanPause = false;

            manager.NavigationPanel.Close();
            bottomController.PlayOpenAnim();
            bottomController.OnOpen += () =>
                {
                    towerScroll.transform.SetParent(changeTowerPanelCloseBtn.transform, true);
                    changeTowerPanelCloseBtn.gameObject.SetActive(true);
                };
        }

        /// <summary>
        /// Undoes OpenTowerPanel and saves the tower choice. Slot items whose Data is null are left
        /// out of the saved list. The play button also calls this before a level starts.
        /// </summary>
        public void CloseTowerPanel()
        {
            sceneManager.CanPause = true;

            manager.NavigationPanel.Open();
            towerScroll.transform.SetParent(panelPlayView.transform, true);
            changeTowerPanelCloseBtn.gameObject.SetActive(false);
            bottomController.PlayCloseAnim();

            var model = Main.Instance.player;
            model.SaveTowerChoose(towerItemList.Select(f => f.Data).Where(f => f != null).ToList());
        }

        public void DeselectAllTower()
        {
            SelectedTowerItem = null;
            foreach (var towerItem in towerItemList)
            {
                towerItem.Select(false);
            }
        }

        /// <summary>
        /// While the tower panel is open (CanPause false), Close only closes the tower panel, and
        /// the panel itself stays.
        /// </summary>
        public override void Close()
        {
            if (sceneManager.CanPause)
            {
                base.Close();
            }
            else
            {
                CloseTowerPanel();
            }
        }

        #endregion

        /// <summary>
        /// Sums the first-clear drop into four totals by resource type. Other resource types add
        /// nothing.
        /// </summary>
        private void LoadDrop(int levelId)
        {
            var levelData = LevelData.LevelDic[levelId];
            var dropList = Main.Instance.player.Model.GetLevelDrop(levelData);

            var dropHard = 0;
            var dropSoft = 0;
            var dropFragmentsOrder = 0;
            var dropBuffs = 0;

            foreach (var item in dropList)
            {
                switch (item.ResourceType)
                {
                    case ResourceType.Currency:
                        switch (item.TypeId)
                        {
                            // Currency type 2 is counted as hard and type 5 as soft. Other
                            // currency types are ignored.
                            case 2: dropHard += item.Quantity; break;
                            case 5: dropSoft += item.Quantity; break;
                        }
                        break;
                    case ResourceType.Fragment:
                        dropFragmentsOrder += item.Quantity;
                        break;
                    case ResourceType.Buff:
                        dropBuffs += item.Quantity;
                        break;
                }
            }
                
            bottomController.SetDrop(
                hard: dropHard,
                soft: dropSoft,
                fragment: dropFragmentsOrder,
                buff: dropBuffs);
        }

        /// <summary>
        /// For a mode already completed, only type-5 currency is summed as soft. The hard, fragment
        /// and buff totals are shown as zero.
        /// </summary>
        private void LoadSecondDrop(int levelId)
        {
            var levelData = LevelData.LevelDic[levelId];
            var dropList = Main.Instance.player.Model.GetSecondDrop(levelData);

            var dropSoft = 0;

            foreach (var item in dropList)
            {
                if (item.ResourceType == ResourceType.Currency && item.TypeId == 5)
                {
                    dropSoft += item.Quantity;
                }
            }

            bottomController.SetDrop(hard: 0, soft: dropSoft, fragment: 0, buff: 0);
        }

        public void ReloadSelected(TowerTypeData data)
        {
            if (SelectedTowerItem != null)
            {
                SelectedTowerItem.Load(data, this);
            }
        }

        /// <summary>
        /// Adds one item per distinct enemy type, in order of first appearance. For example, an
        /// enemy list A, B, A, C yields A, B, C.
        /// </summary>
        public void LoadEnemyScroll(int levelId)
        {
            enemyScroll.Clear();

            var rectList = new List<RectTransform>();
            var typeList = new List<EnemyTypeData>();

            var levelData = LevelData.LevelDic[levelId];
            foreach (var item in levelData.enemyList)
            {
                if (typeList.Contains(item.typeData))
                {
                    continue;
                }

                var enemyItem = StartLevelEnemyItem.Create();
                enemyItem.Load(item.typeData, this, sceneManager);
                rectList.Add(enemyItem.GetComponent<RectTransform>());
                typeList.Add(item.typeData);
            }

            enemyScroll.Load(rectList);
        }

        /// <summary>
        /// Called only from the OnClose handler that the play button registers, so the scene loads
        /// after the panel closes.
        /// </summary>
        private void Play(int levelId)
        {
            Main.Instance.LoadLevelScene(levelId, LevelModel.PlayMode.GamePlay, Main.Instance.player.Model.currentHeroId);
        }

        /// <summary>
        /// Clears Open on all three tabs before setting it on one, so at most one tab shows as
        /// open.
        /// </summary>
        private void AnimateTabOpen(Animator anim)
        {
            baseAnim.SetBool("Open", false);
            oneHitAnim.SetBool("Open", false);
            presetAnim.SetBool("Open", false);

            anim.SetBool("Open", true);
        }

        /// <summary>
        /// Deferred by one frame. It finds the child "LockedPanel" and the parent's child
        /// "BgDeselect" by name, so both must exist in the prefab. Disabling the Button stops
        /// clicks, but a direct onClick.Invoke still runs its handlers.
        /// </summary>
        private void LockButton(Button btn)
        {
            this.InvokeAfterWaitFrame(() =>
                {
                    btn.transform.Find("LockedPanel").gameObject.SetActive(true);
                    btn.transform.parent.Find("BgDeselect").GetComponent<Image>().material = grayScaleMaterial;
                    btn.enabled = false;
                }, 1);
        }

        #region Hero

        /// <summary>
        /// Gives the bottom part its own override-sorting canvas on the UI layer at order 9,
        /// reusing a canvas that is already there. SetBottomNormal removes it again.
        /// </summary>
        void SetBottomUnderCurtain()
        {
            // The canvas is added only when the bottom part has none yet.
            var canvas = bottomPartPanelTransform.gameObject.GetComponent<Canvas>();
            if (canvas == null)
                canvas = bottomPartPanelTransform.gameObject.AddComponent<Canvas>();
            canvas.overrideSorting = true;
            canvas.sortingLayerName = "UI";
            canvas.sortingOrder = 9;
        }

        void SetBottomNormal()
        {
            var canvas = bottomPartPanelTransform.gameObject.GetComponent<Canvas>();
            if (canvas != null)
                Destroy(canvas);
        }

        /// <summary>
        /// Rebuilds the picker for currentHeroPage and sets the scroll buttons for that page.
        /// </summary>
        void LoadHeroPanel()
        {
            SetBottomUnderCurtain();

            foreach (var item in heroItemList)
            {
                Destroy(item.gameObject);
            }
            heroItemList.Clear();

            // Page 1 covers indices 10 to 19. The loop stops early once the index reaches the
            // dictionary count.
            for (var index = currentHeroPage * MAX_HERO_ON_PAGE; index < (currentHeroPage + 1) * MAX_HERO_ON_PAGE; index++)
            {
                if (HeroTypeData.HeroTypeDic.Count <= index)
                    break;
                var heroData = HeroTypeData.HeroTypeDic.Values.ToList()[index];
                var heroItem = HeroItem.Create(heroParent, "GUI/StartLevelPanelHeroItem");

                // The first callback selects a hero. For an unbought hero, it shows an alert whose
                // confirm action closes this panel and the scene manager, then loads the hero
                // scene on close. For a bought hero, it saves the choice, closes the picker and
                // refreshes the button icon from currentHeroId.
                heroItem.Load(
                    heroData,
                    () =>
                    {
                        if (!Main.Instance.player.Model.boughtHeroList.Contains(heroData.id))
                        {
                            sceneManager.ShowAlert(LocaleData.instance.levelStartHeroAlertTitle, LocaleData.instance.levelStartHeroAlertMessage, () =>
                                {
                                    sceneManager.TryHideOpenedPanel();
                                    OnClose += () =>
                                        {
                                            Main.Instance.LoadHeroScene(heroData.id - 2);
                                        };
                                    PlayCloseAnim();
                                    sceneManager.PlayCloseAnim();
                                }, () =>
                                    {
                                        sceneManager.TryHideOpenedPanel();
                                    });
                            return;
                        }
                        else
                        {
                            Main.Instance.player.SaveHero(heroData.id);

                            CloseHeroPanel();
                            heroBtnIcon.sprite = HeroIconLoader.GetSprite(Main.Instance.player.Model.currentHeroId, HeroIconLoader.Type.small);
                            heroBtnIcon.SetNativeSize();
                        }
                    }, () =>
                    {
                        // While the info panel is open, the navigation canvas is set to order 9
                        // and the curtain moves to sibling index 1. Closing it restores order 12
                        // and first-sibling position.
                        currentHeroItem = heroItem;
                        var p = sceneManager.OpenPanel<HeroInfoPanel>("GUI/HeroInfoPanel");
                        p.Load(this);

                        sceneManager.NavigationPanel.GetComponent<Canvas>().sortingOrder = 9;
                        sceneManager.PanelCurtain.GetComponent<RectTransform>().SetSiblingIndex(1);
                        p.OnClose += () =>
                        {
                            sceneManager.NavigationPanel.GetComponent<Canvas>().sortingOrder = 12;
                            sceneManager.PanelCurtain.GetComponent<RectTransform>().SetAsFirstSibling();
                        };
                    });

                heroItemList.Add(heroItem);
            }



            // On page 0 the left button and its animator are disabled and grayed.
            if (currentHeroPage <= 0)
            {
                heroScrollBtnLeft.GetComponent<Animator>().enabled =
                    heroScrollBtnLeft.enabled = false;

                foreach (var img in heroScrollBtnLeftImage)
                {
                    img.material = grayScaleMaterial;
                }
            }
            else
            {
                heroScrollBtnLeft.GetComponent<Animator>().enabled =
                    heroScrollBtnLeft.enabled = true;

                foreach (var img in heroScrollBtnLeftImage)
                {
                    img.material = null;
                }
            }

            // The last page index is (count - 1) / 10 with integer division. For example, 25
            // heroes give 24 / 10 = 2, so pages 0 to 2 exist. With 0 heroes, -1 / 10 truncates to
            // 0.
            if (currentHeroPage >= (HeroTypeData.HeroTypeDic.Count - 1) / MAX_HERO_ON_PAGE)
            {
                heroScrollBtnRight.GetComponent<Animator>().enabled =
                    heroScrollBtnRight.enabled = false;

                foreach (var img in heroScrollBtnRightImage)
                {
                    img.material = grayScaleMaterial;
                }
            }
            else
            {
                heroScrollBtnRight.GetComponent<Animator>().enabled =
                    heroScrollBtnRight.enabled = true;

                foreach (var img in heroScrollBtnRightImage)
                {
                    img.material = null;
                }
            }
        }

        #endregion

        /// <summary>
        /// isPlay false shows the loading view and locks scene interaction. The lock value is also
        /// reapplied through OnOpen on later opens.
        /// </summary>
        void SetView(bool isPlay, bool isHero)
        {
            sceneManager.IteractionLocked = !isPlay;

            OnOpen += () =>
            {
                sceneManager.IteractionLocked = !isPlay;
            };

            panelPlayView.SetActive(isPlay);
            panelLoadView.SetActive(!isPlay);
            panelHeroView.SetActive(isHero);

            playIcon.gameObject.SetActive(isPlay);
            downloadIcon.gameObject.SetActive(!isPlay);

            playBtnText.gameObject.SetActive(isPlay);
            downloadBtnText.gameObject.SetActive(!isPlay);

            // Each tab button's grandparent is shown only in the play view.
            baseLevelBtn.transform.parent.parent.gameObject.SetActive(isPlay);
            oneHitBtn.transform.parent.parent.gameObject.SetActive(isPlay);
            presetTowerBtn.transform.parent.parent.gameObject.SetActive(isPlay);

            if (isHero)
            {
                LoadHeroPanel();

                // Listeners are replaced each time the picker opens, so each page button keeps a
                // single handler.
                heroScrollBtnLeft.onClick.RemoveAllListeners();
                heroScrollBtnLeft.onClick.AddListener(() =>
                    {
                        if (currentHeroPage > 0)
                            currentHeroPage--;

                        LoadHeroPanel();
                    });

                heroScrollBtnRight.onClick.RemoveAllListeners();
                heroScrollBtnRight.onClick.AddListener(() =>
                    {
                        // Paging is clamped: left stops at 0 and right stops at the last page
                        // computed as in LoadHeroPanel.
                        if (currentHeroPage < (HeroTypeData.HeroTypeDic.Count - 1) / MAX_HERO_ON_PAGE)
                            currentHeroPage++;

                        LoadHeroPanel();
                    });
            }
            else if (isPlay)
            {
                SetBottomNormal();
                // Opens the furthest unlocked mode. Preset opens if mode 1 is complete, else
                // one-hit if mode 0 is complete, else base. For example, flags true, false give
                // one-hit. Without mode tabs, base always opens.
                if (NeedShowModes)
                {
                    if (IsLevelComplete(1))
                    {
                        presetTowerBtn.onClick.Invoke();
                    }
                    else if (IsLevelComplete(0))
                    {
                        oneHitBtn.onClick.Invoke();
                    }
                    else
                    {
                        baseLevelBtn.onClick.Invoke();
                    }
                }
                else
                {
                    baseLevelBtn.onClick.Invoke();
                }
            }
        }

        /// <summary>
        /// Hides only the hero view. The play view set by SetView(true, true) stays visible.
        /// </summary>
        public void CloseHeroPanel()
        {
            panelHeroView.SetActive(false);
            SetBottomNormal();
        }

        #region Load Handling

        /// <summary>
        /// With no bundles for the location, it goes straight to play. Otherwise it shows the
        /// loading view. If no download is running, or the last one finished, it starts a
        /// Wi-Fi-only check. If one is still running, it polls its progress and makes the play
        /// button rerun CheckBundle.
        /// </summary>
        void CheckBundle()
        {
            var bundleArray = ChapterData.GetByLocation(levelLocation);
            if (bundleArray.Length == 0)
            {
                ReadyToPlay();
                return;
            }

            SetView(false, false);

            if (DLCManager.CurrentDownload == null || DLCManager.CurrentDownload.isDone)
            {
                StartBundle(true);
            }
            else
            {
                if (!waitCoroutine)
                {
                    StartCoroutine(WaitBundle());
                }
                UpdateStatus(LocaleData.instance.levelStartLoadMessage);
                playBtn.onClick.RemoveAllListeners();
                playBtn.onClick.AddListener(CheckBundle);
            }
        }

        /// <summary>
        /// Starts the bundle.
        /// </summary>
        /// <param name="wifiOnly">Download over Wi-Fi only if true.</param>
        void StartBundle(bool wifiOnly)
        {
            var bundleArray = ChapterData.GetByLocation(levelLocation);
            StartCoroutine(DLCManager.CheckBundle(bundleArray, wifiOnly, FinishBundle, UpdateStatus));
        }

        /// <summary>
        /// Writes the running download's progress into the status text every 0.25 s until the
        /// download finishes or is gone. It does not start a check itself; pressing play reruns
        /// CheckBundle.
        /// </summary>
        IEnumerator WaitBundle()
        {
            waitCoroutine = true;

            while (DLCManager.CurrentDownload != null && !DLCManager.CurrentDownload.isDone)
            {
                loadStatusText.text = String.Format(LocaleData.instance.loadProgress, DLCManager.CurrentDownload.progress);
                yield return new WaitForSeconds(0.25f);
            }

            waitCoroutine = false;
        }

        void FinishBundle(bool result, bool wifiOnly)
        {
            playIcon.gameObject.SetActive(result);
            downloadIcon.gameObject.SetActive(!result);

            playBtnText.gameObject.SetActive(result);
            downloadBtnText.gameObject.SetActive(!result);

            // On success it makes sure a hero is owned. If none is bought, it buys the entry with
            // key 2 and selects it. The hero button listener is then rebuilt and play is enabled.
            if (result)
            {
                if (Main.Instance.player.Model.boughtHeroList.Count == 0)
                {
                    Main.Instance.player.Buy(HeroTypeData.HeroTypeDic[2], string.Empty);
                    Main.Instance.player.Model.currentHeroId = 2;
                }

                heroBtn.gameObject.SetActive(true);
                heroBtnIcon.sprite = HeroIconLoader.GetSprite(Main.Instance.player.Model.currentHeroId, HeroIconLoader.Type.small);
                heroBtnIcon.SetNativeSize();
                // The hero button's listener is replaced here, so any from Load is not kept
                // alongside it.
                heroBtn.onClick.RemoveAllListeners();
                heroBtn.onClick.AddListener(() =>
                    {
                        if (!sceneManager.IteractionLocked)
                        {
                            SetView(true, true);
                        }
                    });

                ReadyToPlay();
            }
            else
            {
                Debug.LogFormat("FinishBundle {0}", DLCManager.ErrorDownload);
                playBtn.onClick.RemoveAllListeners();
                playBtn.onClick.AddListener(() =>
                    {
                        StartBundle(false);
                    });
                if (!wifiOnly)
                {
                    manager.ShowDialogPanel(85);
                }
            }
        }

        /// <summary>
        /// In the play view, a click is ignored while interaction is locked. A started scenario
        /// takes over the click. Otherwise Play is queued on close, then the panel animates out,
        /// navigation closes and CloseTowerPanel saves the tower choice.
        /// </summary>
        void ReadyToPlay()
        {
            SetView(true, false);
            
            playBtn.onClick.RemoveAllListeners();
            playBtn.onClick.AddListener(() =>
                {
                    if (manager.IteractionLocked)
                    {
                        return;
                    }
                    manager.TryHideOpenedPopup();

                    if (ScenarioFactory.TryStart(sceneManager))
                    {
                        return;
                    }

                    OnClose += () =>
                        {
                            Play(choosedLevel);
                        };
                    PlayCloseAnim();
                    manager.NavigationPanel.Close();
                    CloseTowerPanel();
                });
        }

        void UpdateStatus(string statusText)
        {
            loadStatusText.text = statusText;
        }

        #endregion

        /// <summary>
        /// Moves both part panels left by PANEL_CENTER_SHIFT from their current x, keeping y.
        /// </summary>
        void SetToCenter()
        {
            mainPartPanelTransform.localPosition = new Vector2(mainPartPanelTransform.localPosition.x - PANEL_CENTER_SHIFT, mainPartPanelTransform.localPosition.y);
            bottomPartPanelTransform.localPosition = new Vector2(bottomPartPanelTransform.localPosition.x - PANEL_CENTER_SHIFT, bottomPartPanelTransform.localPosition.y);
        }
    }
}
