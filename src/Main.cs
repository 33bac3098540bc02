/*
 * Acts as the one scene-spanning controller that survives scene loads: it sets up device and
 * service state, keeps global settings and session and payment counters in a JSON blob in
 * PlayerPrefs, and moves the app between named scenes. Pause and quit events close a session, and
 * a resume either drops the pending session or sends the logs and starts a new one. Scene loads go
 * through LoadScene, which keeps a back-stack of scene names that LoadPrevScene pops. Load builds
 * the player and the purchase wrapper, and purchase results are routed by pack id to the fortune
 * screen, the hero screen or bank drops.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorbeVans;
using Garmerel.Server;
using Garmerel.Native.Crossplatform;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UI;
using UI.Tutorial;

public class Main : MonoBehaviour
{
    /// <summary>
    /// Cast to int and stored in BankTab by LoadBankScene, so a tab is read back as 0, 1 or 2.
    /// </summary>
    public enum BankTabState
    {
        soft = 0,
        hard = 1,
        chest = 2
    }

    /// <summary>
    /// Serialized with JsonUtility under PREFS_KEY; the two sound flags start true, so a missing or
    /// unreadable save gives sound on.
    /// </summary>
    [Serializable]
    public class GlobalSceneSave
    {
        public int sessionId;
        public int finishLastSessionStamp;
        public int registerStamp;
        public int paymentAmount;
        public int paymentCount;
        public bool regLogSended;
        public int lang;

        public bool IsMusicOn = true;
        public bool IsEffectsOn = true;
    }

    public enum LangType
    {
        ru = 0,
        en = 1
    }

    /// <summary>
    /// One-shot listener: LoadScene calls it with true only when the level scene is the target,
    /// then sets it to null, so it has to be assigned again before each load.
    /// </summary>
    public Action<bool> onSceneLoadStart;

    private const string PREFS_KEY = "GlobalData";
    private const string LEVEL_SCENE_NAME = "LevelScene";
    private const string CHEST_SCENE_NAME = "ChestScene";
    private const string MAP_SCENE_NAME = "MapScene";
    private const string CHAPTER_SCENE_NAME = "ChapterScene";
    private const string UPGRADE_SCENE_NAME = "UpgradeScene";
    private const string MARKET_SCENE_NAME = "MarketScene";
    private const string BANK_SCENE_NAME = "BankScene";
    private const string HERO_SCENE_NAME = "HeroScene";
    private const string BOOK_SCENE_NAME = "BookScene";
    private const string ACHIEVE_SCENE_NAME = "AchieveScene";
    private const string DAILY_BONUS_SCENE_NAME = "BonusScene";
    private const string LOAD_SCENE_NAME = "LoadScene";
    private const string UPDATE_SCENE_NAME = "UpdateScene";
    private const string FORTUNE_SCENE_NAME = "FortuneScene";

    private const int PAUSE_TIME = 180; //сессия более 3х минут

    public static Main Instance { get; private set; }
    public PlayerController player;
    public PurchasingWrapper purchaser;

    public string KilledLastWin;
    public string SavedLastWin;
    public LocationProgress oldLocationProgress;
    public int lastPlayedLevelId;
    public int lastPlayedLocationId;

    #region PLAYER_PREFS
    [SerializeField]
    private GlobalSceneSave globalSceneSave;
    #endregion

    #region TOP_MANAGERS
    [SerializeField]
    private Log.LogManager logManager;
    [SerializeField]
    private DebugLogger debugLogger;
    [SerializeField]
    private SpriteManager sprites;
    [SerializeField]
    private PrefabManager prefabs;
    [SerializeField]
    private LibraryManager libraryManager;
    [SerializeField]
    private SoundView sound;
    [SerializeField]
    private FadingScene fade;
    #endregion

    public bool StockPurchase;

    #region SESSION_DATA
    public int sessionCount;
    public int startSessionStamp;
    public int finishLastSessionStamp;
    public int inactivitySessionStamp;

    public int registerStamp;
    public int paymentAmount;
    public int paymentCount;
    //аудио параметры

    private bool regLogSended;

    /// <summary>
    /// Seconds since StartSession stamped the start, e.g. a start of 1000 and a current stamp of
    /// 1300 give 300.
    /// </summary>
    public int DuratioSessionStamp { get { return DorbeVan.GetTimestamp() - startSessionStamp; } }

    public bool IsMusicOn;
    public bool IsEffectsOn;
    #endregion
    /// <summary>
    /// Back-stack of scene names: LoadScene pushes the active scene before leaving it and
    /// LoadPrevScene pops it, so the last entry is the scene to return to.
    /// </summary>
    private List<string> sceneChainList = new List<string>();

    //information
    public LangType CurrentLang { get; private set; }
    public Log.LogManager LogManager { get { return logManager; } }
    public SpriteManager Sprites { get { return sprites; } }
    public PrefabManager Prefabs { get { return prefabs; } }
    public SoundView Sound { get { return sound; } }
    public LibraryManager LibraryManager { get { return libraryManager; } }
    public FadingScene Fade { get { return fade; } }
    public int ChapterId { get; set; }  //открыта в мапах и панельках

    public string ReplayTitle { get; private set; }
    public int LevelId { get; private set; }
    public int HeroId { get; private set; }
    public LevelModel.PlayMode LevelMode { get; private set; }
    public ChapterData.LocationIcon startLevelPanelInfo { get; set; }

    //Scene Loading control
    public bool IsPrevWasMapScene { get { return sceneChainList.Count > 0 && sceneChainList.Last() == MAP_SCENE_NAME; } }
    public bool IsPrevWasLoadScene { get { return sceneChainList.Count > 0 && sceneChainList.Last() == LOAD_SCENE_NAME; } }
    public bool IsPrevWasLevelScene { get { return sceneChainList.Count > 0 && sceneChainList.Last() == LEVEL_SCENE_NAME; } }
    public bool IsPrevWasChestScene { get { return sceneChainList.Count > 0 && sceneChainList.Last() == CHEST_SCENE_NAME; } }
    public bool IsPrevWasMainScene { get { return sceneChainList.Count > 0 && sceneChainList.Last() == LOAD_SCENE_NAME; } }
    public bool IsOnLoadScene { get { return SceneManager.GetActiveScene().name == LOAD_SCENE_NAME; } }
    public bool IsOnMapScene { get { return SceneManager.GetActiveScene().name == MAP_SCENE_NAME; } }
    public bool IsOnLevelScene { get { return SceneManager.GetActiveScene().name == LEVEL_SCENE_NAME; } }
    public bool IsOnBonusScene { get { return SceneManager.GetActiveScene().name == DAILY_BONUS_SCENE_NAME; } }
    public bool IsOnBankScene { get { return SceneManager.GetActiveScene().name == BANK_SCENE_NAME; } }
    public bool IsOnHeroScene { get { return SceneManager.GetActiveScene().name == HERO_SCENE_NAME; } }
    public bool IsOnUpgradeScene { get { return SceneManager.GetActiveScene().name == UPGRADE_SCENE_NAME; } }
    public bool IsOnBookScene { get { return SceneManager.GetActiveScene().name == BOOK_SCENE_NAME; } }
    public bool IsOnChestScene { get { return SceneManager.GetActiveScene().name == CHEST_SCENE_NAME; } }

    public int LastCompleteLevel { get; set; }
    public int BankTab { get; private set; }
    public int HeroTab { get; private set; }
    public int TowerId { get; private set; }

    /// <summary>
    /// Looked up again on every read from the current LevelId, so it follows LevelId once
    /// LoadLevelScene sets it.
    /// </summary>
    public LocationData Location { get { return LocationData.GetLocationByLevel(LevelId); } }
    public LocationData LastCompleteLocation { get { return LocationData.GetLocationByLevel(LastCompleteLevel); } }

    /// <summary>
    /// Filled by bank purchases that contain chests, and read by TryLoadChestScene to decide
    /// whether the chest scene has anything to show.
    /// </summary>
    public readonly List<IResourceItem> ChestDropList = new List<IResourceItem>();
    public List<int> lastClosedLocations = new List<int>();
    public static string staticUrl = "https://static.example/td/";

    public bool NeedNavigationPanelOpen { get; set; }
    public bool NeedNavigationPanelLeftPartOpen { get; private set; }
    public bool NeedNavigationPanelClose { get; set; }
    public bool NeedNavigationPanelLeftPartClose { get; set; }

    public AppodealRewardedVideoAdListener appodealRewardedVideoAdListener = new AppodealRewardedVideoAdListener();
    public ChapterPreviewManager chapterPreviewManager = new ChapterPreviewManager();


    #region ScenesManagment
    /// <summary>
    /// A second instance destroys its own object and returns before claiming Instance, so the first
    /// Main is kept along with its managers; the screen settings above still run for the copy.
    /// </summary>
    private void Awake()
    {
        DebugLogger.StartTracking("Load");
        Screen.orientation = ScreenOrientation.AutoRotation;
        Screen.autorotateToLandscapeLeft = true;
        Screen.autorotateToLandscapeRight = true;
        if (Instance != null)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        // Keeps this component across the asynchronous scene loads that LoadScene starts.
        DontDestroyOnLoad(this);

        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        UnityEngine.Random.InitState(DateTime.Now.Millisecond);
        Input.multiTouchEnabled = false;
        Application.targetFrameRate = 60;

        DeviceInfo.Init();
        SharedPrefs.Init();
        LocalNotification.Init();

        // The stored settings replace the scene's defaults before anything saves them back.
        globalSceneSave = LoadFromPlayerPrefs();
        IsMusicOn = globalSceneSave.IsMusicOn;
        IsEffectsOn = globalSceneSave.IsEffectsOn;

        sound.Load();
        StartCoroutine(NotificationController.NotificationGuard());
    }

    /// <summary>
    /// Resume and pause share _timeInPause: a resume within PAUSE_TIME seconds of the last pause,
    /// e.g. 100 s, drops the session closed at pause so play counts as one session, while 200 s
    /// sends the logs and starts a new one.
    /// </summary>
    void OnApplicationPause(bool pauseState)
    {
        if (!pauseState)
        {
            FacebookEventManager.ActivateApp();

            // _timeInPause starts at 0, so a resume before any pause gives a large difference and
            // takes the new-session branch.
            if (DorbeVan.GetTimestamp() - _timeInPause < PAUSE_TIME)
            {
                logManager.RemoveSession();
            }
            else
            {
                logManager.SendToServer();
                StartSession();
            }
        }
        else
        {
            // The pause stamp is taken first so the next resume can measure the pause length, then
            // the session is closed and its log processed under the current sessionCount.
            _timeInPause = DorbeVan.GetTimestamp();
            FinishSession();
            logManager.ProcessSessionLog(sessionCount);
        }
    }

    void OnApplicationQuit()
    {
        FinishSession();
        logManager.ProcessSessionLog(sessionCount);
    }

    public void OnGenerateUniqueId()
    {
        logManager.Load();
        debugLogger.Load();
        AppsFlyerHelper.Initialize();
        appodealRewardedVideoAdListener.Init();
    }

    /// <summary>
    /// Builds the PlayerController, registers every purchasable product, then checks the asset
    /// bundles for the chapter of the last opened location; finishBundle receives the result of the
    /// bundle check.
    /// </summary>
    public void Load(PlayerModel model, Action<bool, bool> finishBundle = null, Action<string> progress = null)
    {
        player = new PlayerController(model);
        player.Model.Save();
        player.Notification.Refresh();
        player.SetHasLowMemory();

        // The product list is every bank pack, every hero with a non-empty packId and the fortune
        // spin pack, which OnPurchaseSucess handles separately by the same id.
        List<string> productCode = BankTypeData.itemDic.Values.Select(f => f.packId).ToList();
        productCode.AddRange(HeroTypeData.HeroTypeDic.Where(item => !String.IsNullOrEmpty(item.Value.packId)).Select(item => item.Value.packId));
        productCode.Add("paid_spin_1");

        purchaser = new PurchasingWrapper(productCode.ToArray());
        purchaser.onSucces += OnPurchaseSucess;

        //получаем название бандла по номеру его сохраненной локации
        //загрузить главу с первым уровнем, если он не загружен
        var LastOpenedLocationId = player.Model.GetLastOpenedLocation();
        ChapterId = ChapterData.GetChapterByLocation(LastOpenedLocationId);

        ChapterData.LocationIcon locationIcon = ChapterData.GetLocationByIconId(LastOpenedLocationId);
        string[] bundle = ChapterData.GetByLocation(locationIcon);

        // With no bundle for the saved location, the first entries of the chapter and location
        // dictionaries are checked without callbacks, and finishBundle is called straight away
        // with (true, false) instead of waiting for that check.
        if (bundle.Length <= 0)
        {
            Debug.LogFormat("Check first bundle");
            bundle = new string[2];
            bundle[0] = ChapterData.ChapterDic.First().Value.BundleLink;
            bundle[1] = LocationData.IconDic.First().Value.BundleLink;
            StartCoroutine(DLCManager.CheckBundle(bundle));
            if (finishBundle != null)
            {
                finishBundle(true, false);
            }
        }
        else StartCoroutine(DLCManager.CheckBundle(bundle, false, finishBundle, progress));

        player.SaveCompleteScenario("Finish");
    }

    public void SetMusicOn(bool value)
    {
        IsMusicOn = value;
        SaveSound();
    }

    public void SetEffectsOn(bool value)
    {
        IsEffectsOn = value;
        SaveSound();
    }

    /// <summary>
    /// Copies both flags into the save object and writes the whole blob, so the other saved fields
    /// are stored again with whatever values they hold in memory.
    /// </summary>
    private void SaveSound()
    {
        globalSceneSave.IsMusicOn = IsMusicOn;
        globalSceneSave.IsEffectsOn = IsEffectsOn;
        SaveToPlayerPrefs();
    }

    /// <summary>
    /// Routes a completed purchase by its pack id: the spin pack goes to an open fortune screen,
    /// the hero scene resolves a hero pack, and any other pack is treated as a bank item whose
    /// drops, payment totals and stock offer are applied here.
    /// </summary>
    public void OnPurchaseSucess(string packId)
    {
        if (packId == "paid_spin_1")
        {
            FortuneGuiManager man = FindObjectOfType<FortuneGuiManager>();

            if (man != null)
                man.OnPurchaseSucces();
            return;
        }
        else if (IsOnHeroScene)
        {
            // An id of 0 or less means no hero has this pack id, so the purchase is only logged.
            int id = HeroTypeData.GetByPackId(packId);

            if (id <= 0)
            {
                Debug.LogErrorFormat("Не получается найти героя с packId {0}", packId);
                return;
            }
            HeroTypeData hero = HeroTypeData.HeroTypeDic[id];
            HeroGUIManager man = FindObjectOfType<HeroGUIManager>();

            if (man != null)
                man.OnPurchaseSucces(hero);
        }
        else
        {
            // As for heroes, an id of 0 or less means no bank item matches and nothing is granted
            // or counted.
            int id = BankTypeData.GetByPackId(packId);

            if (id <= 0)
            {
                Debug.LogErrorFormat("Не получается найти банк итем с packId {0}", packId);
                return;
            }
            //дропы из сундуков
            BankTypeData bankTypeData = BankTypeData.itemDic[id];
            // Cleared for each bank purchase, so the list holds only the chests of this purchase;
            // for each chest whose type is known, a chest list entry is added followed by the
            // items the player gets from opening it.
            ChestDropList.Clear();

            List<IResourceItem> chestList = bankTypeData.drop.ChestTypeList;

            int count = 0;
            if (chestList.Count > 0)
            {
                foreach (var item in chestList)
                {
                    ChestTypeData chestTypeData;
                    if (ChestTypeData.chestDic.TryGetValue(item.TypeId, out chestTypeData))
                    {
                        if (chestList.Count > count)
                        {
                            ChestDropList.Add(chestList[count]);
                            ChestDropList.AddRange(player.OpenChest(chestTypeData));
                            count++;
                        }
                    }
                }
                KilledLastWin = string.Empty;
            }
            else
            {
                // Packs without chests grant their currency amount directly instead.
                player.ManualApplyCurrencyDrop(bankTypeData.currency.id, bankTypeData.amount);
            }

            //платежи
            int priceCount = this.purchaser.GetPriceInt(bankTypeData.packId);
            paymentAmount += priceCount;
            paymentCount++;

            SavePayments();

            //сток пак который ограничен по времени
            if (bankTypeData.type != BankTypeData.NOT_STOCK_TYPE)
            {
                BankActionData actionData = BankActionData.GetByBankType(bankTypeData);

                if (actionData != null)
                {
                    player.Model.BankAction.OnPurchaseSucess(actionData);
                    var stockManager = FindObjectOfType<StockPanel>();

                    if (stockManager)
                        stockManager.OnPurchaseSuccess(packId);
                }
                player.ApplyDrops(bankTypeData.drop.ResourceList, 1);
                StockPurchase = true;
            }
        }
    }

    /// <summary>
    /// Clears the movie clip context cache and forces a garbage collection; the level load and
    /// restart call it before switching scenes.
    /// </summary>
    private static void ClearCache()
    {
        pumpkin.swf.MovieClipPlayer.clearContextCache(true);
        GC.Collect();
    }

    /// <summary>
    /// LevelId has to be set before Location is read, because Location resolves the location from
    /// LevelId.
    /// </summary>
    public void LoadLevelScene(int levelId, LevelModel.PlayMode type, int heroId = -1)
    {
        NeedNavigationPanelOpen = true;
        NeedNavigationPanelLeftPartOpen = false;
        NeedNavigationPanelClose = true;
        NeedNavigationPanelLeftPartClose = false;

        startLevelPanelInfo = null;
        LevelId = levelId;
        // When the player already has progress in this location, a new LocationProgress built from
        // it is kept in oldLocationProgress before the level changes it.
        if (player.Model.LocationDict.ContainsKey(Location.id))
        {
            LocationProgress location = player.Model.LocationDict[Location.id];
            oldLocationProgress = new LocationProgress(location);
        }
        LevelMode = type;
        HeroId = heroId;
        ClearCache();
        // The last played level and location are recorded after the async load is started, so they
        // hold the new level by the time the scene finishes loading.
        LoadScene(LEVEL_SCENE_NAME, true);
        lastPlayedLevelId = levelId;
        lastPlayedLocationId = LocationData.GetLocationByLevel(levelId).id;
    }

    public void LoadReplayScene(int levelId, String replayTitle, int heroId = -1)
    {
        ReplayTitle = replayTitle;
        LoadLevelScene(levelId, LevelModel.PlayMode.Replay, heroId);
    }

    /// <summary>
    /// Reuses LevelId, LevelMode and HeroId from the last LoadLevelScene and pushes the level scene
    /// onto the back-stack, so going back after a restart returns to the level scene.
    /// </summary>
    public void RestartLevelScene()
    {
        DebugLogger.StartTracking("Level");
        ClearCache();
        LoadScene(LEVEL_SCENE_NAME, true);
    }

    /// <summary>
    /// Reloads without pushing, so the back-stack is left as it was.
    /// </summary>
    public void ReloadCurrentScene()
    {
        LoadScene(SceneManager.GetActiveScene().name, false);
    }

    /// <summary>
    /// A chest view entry is preferred over a plain chest entry; with neither, the map is loaded
    /// only when needLoadMap is true, otherwise nothing happens.
    /// </summary>
    public void TryLoadChestScene(bool needLoadMap = true)
    {
        IResourceItem content = ChestDropList.FirstOrDefault(item => item.ResourceType == ResourceType.ChestView);

        if (content == null)
            content = ChestDropList.FirstOrDefault(item => item.ResourceType == ResourceType.Chest);

        if (content != null)
        {
            DebugLogger.StartTracking("Chest");
            LoadScene(CHEST_SCENE_NAME);
        }
        else if (needLoadMap)
        {
            LoadMapScene();
        }
    }

    public void LoadMapScene()
    {
        NeedNavigationPanelOpen = false;
        NeedNavigationPanelLeftPartOpen = true;
        DebugLogger.StartTracking("Map");
        LoadScene(MAP_SCENE_NAME);
    }

    /// <summary>
    /// From the map the chapter scene always opens; otherwise it opens only if the player has
    /// progress in the location that holds level 35, and the map is loaded in its place.
    /// </summary>
    public void TryLoadChapterScene(bool fromMap = false)
    {
        if (fromMap)
        {
            NeedNavigationPanelOpen = false;
            NeedNavigationPanelLeftPartOpen = true;
            DebugLogger.StartTracking("Chapter");
            LoadScene(CHAPTER_SCENE_NAME);
        }
        else
        {
            NeedNavigationPanelOpen = true;
            NeedNavigationPanelLeftPartOpen = false;
            if (player.Model.LocationDict.ContainsKey(LocationData.GetLocationByLevel(35).id))
            {
                DebugLogger.StartTracking("Chapter");
                LoadScene(CHAPTER_SCENE_NAME);
            }
            else
            {
                LoadMapScene();
            }
        }
    }

    public void LoadMainScene()
    {
        NeedNavigationPanelOpen = true;
        NeedNavigationPanelLeftPartOpen = false;
        startLevelPanelInfo = null;
        DebugLogger.StartTracking("Load");
        LoadScene(LOAD_SCENE_NAME);
    }

    public void LoadUpgradeScene(bool needAddToChain = true)
    {
        LoadScene(UPGRADE_SCENE_NAME, needAddToChain);
    }

    public void LoadUpdateScene(int towerId)
    {
        TowerId = towerId;
        LoadScene(UPDATE_SCENE_NAME);
    }

    public void LoadMarketScene()
    {
        LoadScene(MARKET_SCENE_NAME);
    }

    public void LoadBankScene(BankTabState tab)
    {
        NeedNavigationPanelOpen = false;
        NeedNavigationPanelLeftPartOpen = true;
        BankTab = (int)tab;
        LoadScene(BANK_SCENE_NAME);
    }

    public void LoadHeroScene(int tab)
    {
        DebugLogger.StartTracking("Hero");
        HeroTab = tab;
        LoadScene(HERO_SCENE_NAME);
    }

    public void LoadBookScene()
    {
        LoadScene(BOOK_SCENE_NAME);
    }

    public void LoadAchieveScene()
    {
        DebugLogger.StartTracking("Achieve");
        LoadScene(ACHIEVE_SCENE_NAME);
    }

    public void LoadFortuneScene()
    {
        DebugLogger.StartTracking("Fortune");
        LoadScene(FORTUNE_SCENE_NAME);
    }

    public void LoadDailyBonusScene(bool needAddToChain = true)
    {
        DebugLogger.StartTracking("Bonus");
        LoadScene(DAILY_BONUS_SCENE_NAME, needAddToChain);
    }

    /// <summary>
    /// With an empty back-stack the map is the fallback; otherwise the last name is popped before
    /// loading it without pushing, e.g. Map then Bank then Hero leaves [Map, Bank], and going back
    /// loads Bank and leaves [Map].
    /// </summary>
    public void LoadPrevScene()
    {
        if (sceneChainList.Count == 0)
        {
            LoadMapScene();
            return;
        }

        string scene = sceneChainList.Last();
        sceneChainList.RemoveAt(sceneChainList.Count - 1);

        LoadScene(scene, false);
    }

    private void LoadScene(string name, bool needAddToChain = true)
    {
        // Leaving the chapter scene empties the back-stack, so the chapter scene is the first
        // entry that can be returned to.
        if (SceneManager.GetActiveScene().name == CHAPTER_SCENE_NAME)
            sceneChainList.Clear();

        if (needAddToChain)
            sceneChainList.Add(SceneManager.GetActiveScene().name);
        if (onSceneLoadStart != null)
            onSceneLoadStart(name == LEVEL_SCENE_NAME);
        onSceneLoadStart = null;
        SceneManager.LoadSceneAsync(name);
    }

    #endregion
    #region ManageStatistics
    private long _timeInPause;

    /// <summary>
    /// Reloads the saved blob and rebuilds the counters from it, raising the stored session id by
    /// one, so two sessions that start without a FinishSession between them get the same number.
    /// </summary>
    private void StartSession()
    {
        globalSceneSave = LoadFromPlayerPrefs();
        sessionCount = globalSceneSave.sessionId;
        sessionCount++;
        registerStamp = globalSceneSave.registerStamp;
        paymentAmount = globalSceneSave.paymentAmount;
        paymentCount = globalSceneSave.paymentCount;
        regLogSended = globalSceneSave.regLogSended;

        startSessionStamp = DorbeVan.GetTimestamp();

        // A registerStamp of 0 means no registration time was stored yet, so the first session
        // start becomes the registration time and is saved straight away.
        if (registerStamp == 0)
        {
            registerStamp = startSessionStamp;
            SaveRegisterStamp(registerStamp);
        }

        finishLastSessionStamp = globalSceneSave.finishLastSessionStamp;
        // On a first run finishLastSessionStamp is 0, so the inactivity time equals the start
        // stamp itself.
        inactivitySessionStamp = startSessionStamp - finishLastSessionStamp;
        CurrentLang = (LangType)globalSceneSave.lang;

        // Only the first session picks a language: the listed device locales map to ru and any
        // other locale to en, and an en result is changed to ru when the engine reports Russian,
        // Belarusian or Ukrainian.
        if (sessionCount == 1)
        {
            string sysL = DeviceInfo.SystemLanguage;

            switch (sysL)
            {
                case "ru_RU":
                case "be_BY":
                case "kk_KZ":
                case "uk_UA": CurrentLang = LangType.ru; break;
                default: CurrentLang = LangType.en; break;
            }

            if (CurrentLang == LangType.en)
            {
                if (Application.systemLanguage == SystemLanguage.Russian)
                    CurrentLang = LangType.ru;

                else if (Application.systemLanguage == SystemLanguage.Belarusian)
                    CurrentLang = LangType.ru;

                else if (Application.systemLanguage == SystemLanguage.Ukrainian)
                    CurrentLang = LangType.ru;
            }

            Debug.LogFormat("System Language: {0}/{1}->{2}", sysL, DeviceInfo.SystemLanguage, CurrentLang);
            // Only the in-memory save gets the language here; it reaches PlayerPrefs with the next
            // SaveToPlayerPrefs call, such as the one in FinishSession.
            globalSceneSave.lang = (int)CurrentLang;
        }

        logManager.CheckStartFromNotification();
    }

    /// <summary>
    /// Writes the session number and then the finish time as two separate saves; the finish time is
    /// what the next StartSession subtracts to get the inactivity time.
    /// </summary>
    private void FinishSession()
    {
        SaveSessionId(sessionCount);

        finishLastSessionStamp = DorbeVan.GetTimestamp();
        SaveLastSessionStamp(finishLastSessionStamp);
    }

    /// <summary>
    /// The flag is set before FinishSession so that SaveSessionId stores it, which makes the
    /// registration log go out at most once across launches.
    /// </summary>
    public void TrySendRegLog()
    {
        if (regLogSended)
            return;
        //отправляем регистрационный лог
        regLogSended = true;
        FinishSession();
        logManager.ProcessRegLog();
    }

    private void SaveSessionId(int id)
    {
        globalSceneSave.sessionId = id;
        globalSceneSave.regLogSended = regLogSended;
        SaveToPlayerPrefs();
    }

    private void SaveLastSessionStamp(int stamp)
    {
        globalSceneSave.finishLastSessionStamp = stamp;
        SaveToPlayerPrefs();
    }

    private void SaveRegisterStamp(int stamp)
    {
        globalSceneSave.registerStamp = stamp;
        SaveToPlayerPrefs();
    }

    private void SavePayments()
    {
        globalSceneSave.paymentAmount = paymentAmount;
        globalSceneSave.paymentCount = paymentCount;
        //записываем в префы, чтобы если произошел сбой, то отправить данные при сейв на сервер
        SaveToPlayerPrefs();
        // The server save uses player, so this runs only after Load has created it.
        GameServerAPI.SaveToServer(player.Model.currentData);
    }

    public void CheckBundle(int locationId)
    {
        ChapterData.LocationIcon _location = ChapterData.GetLocationByIconId(locationId);
        string[] bundle = ChapterData.GetByLocation(_location);

        StartCoroutine(DLCManager.CheckBundle(bundle));
    }
    #endregion

    #region Helper
    /// <summary>
    /// A missing key or a blob JsonUtility cannot turn into an object gives a null result, which is
    /// replaced by a new object holding the default values.
    /// </summary>
    private GlobalSceneSave LoadFromPlayerPrefs()
    {
        GlobalSceneSave saveData = JsonUtility.FromJson<GlobalSceneSave>(PlayerPrefs.GetString(PREFS_KEY, string.Empty));

        if (saveData == null)
            saveData = new GlobalSceneSave();

        return saveData;
    }

    private void SaveToPlayerPrefs()
    {
        PlayerPrefs.SetString(PREFS_KEY, JsonUtility.ToJson(globalSceneSave));
    }

    /// <summary>
    /// Only the stored blob is reset; globalSceneSave in memory keeps its values, and the next save
    /// writes them back.
    /// </summary>
    public void ClearPlayerPrefs()
    {
        PlayerPrefs.SetString(PREFS_KEY, JsonUtility.ToJson(new GlobalSceneSave()));
    }

    /// <summary>
    /// Builds a support request URL from the current language, a fixed platform tag, a platform id
    /// of the form "tag.uniqueId", the device model and the bundle version, and opens it in the
    /// in-app web view.
    /// </summary>
    public void OpenSupportWebView()
    {
        const string platform = "and";
        const string projectName = "holyTd";
        OmnideskBuilder builder = new OmnideskBuilder();
        string lang = CurrentLang == LangType.ru ? "ru" : "en";
        Omnidesk omnidesk = (Omnidesk)builder
            .SetLocale(lang)
            .SetPlatform(platform)
            .SetPlatformID(string.Format("{0}.{1}", platform, SharedPrefs.UniqueId))
            .SetProjectName(projectName)
            .SetDevice(SystemInfo.deviceModel)
            .SetBuild(DeviceInfo.BundleVersion);

        Debug.Log("Omni desk url : " + omnidesk.GetRequestURL());
        WebView.Instance.OpenUrl(omnidesk.GetRequestURL());
    }

    /// <summary>
    /// Toggles between the two languages, saves the choice, reloads the text library for it and
    /// reloads the active scene without touching the back-stack.
    /// </summary>
    public void SwitchLang()
    {
        CurrentLang = CurrentLang == LangType.en ? LangType.ru : LangType.en;
        globalSceneSave.lang = (int)CurrentLang;
        SaveToPlayerPrefs();
        libraryManager.LoadData(CurrentLang);
        ReloadCurrentScene();
    }
    #endregion
}
