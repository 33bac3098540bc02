/*
 * Drives the startup scene. On the first start in the process it shows a disclaimer and then runs
 * the loading chain; on later starts it shows the save-slot view instead. The loading chain reads
 * local saves, checks the connection, signs in with GPGS, gets a unique id and compares the server
 * version. It then chooses between a server download, a local save and a new game. The paths that
 * lead into a game pass through ShowWipeAlert, which hands a PlayerModel to Main.Instance.Load
 * with FinishBundle and ProgressBundle as callbacks. Meanwhile a coroutine moves the progress bar
 * forward, capped by whichever load fields are set so far.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Garmerel;
using Garmerel.Native.Crossplatform;
using Garmerel.Server;
using DorbeVans;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    using GameServer = Garmerel.Server.GameServer;

    public class LoadSceneGUIManager : BaseGUIManager
    {
        public const int MAX_STAR_COUNT_FOR_LEVEL = 3;

        public const float LOAD_TEXT_ANIM_INTERVAL = 0.25f;

        public const string POINT = ".";
        public const string WHITE = "#FFFFFFFF";
        public const string INVISIBLE = "#FFFFFF00";

        /// <summary>
        /// Ceilings for the progress bar, one per load stage; LoadingBarCrtn lets the bar climb
        /// only up to the ceiling of the first unfinished stage.
        /// </summary>
        private const float GET_LOCALPROGRESS = 0.1f;
        private const float GET_UNIQUEID = 0.2f;
        private const float GET_INTERNET = 0.3f;
        private const float GET_FACEBOOK = 0.35f;
        private const float GET_SERVERPROGRESS = 0.4f;
        private const float GET_BUNDLE = 0.9f;

        /// <summary>
        /// Seconds the disclaimer stays up on the first start before the load view begins.
        /// </summary>
        private const float DISCLAIMER_TIME = 2f;
        
        /// <summary>
        /// Null until GenerateUniqueId reads local saves; its count decides between the local-save
        /// and server branches.
        /// </summary>
        private List<PlayerModel.SaveType> _saveList;
        private string _uniqueId;
        /// <summary>
        /// 0 before any check and 1 after a successful one; each failed check decrements it, so any
        /// value at or below zero counts as offline.
        /// </summary>
        private int _checkInternet;
        /// <summary>
        /// JSON of the save fetched from the server; once it is non-null, the 0.4 progress ceiling
        /// is lifted.
        /// </summary>
        private string _serverSave;
        private bool _isBundleReady;
        /// <summary>
        /// Status text that LoadTextCrtn shows, updated at each load step.
        /// </summary>
        private string _progressStatus;
        /// <summary>
        /// Dialog to reopen when the quit alert is cancelled; when it is null, cancel just closes
        /// the alert.
        /// </summary>
        private Action _reopenDialog;
        private int _checkVersion;

        [Serializable]
        public class LoadSavePanel
        {
            [SerializeField] private Button loadBtn;
            [SerializeField] private Button deleteBtn;
            [SerializeField] private GameObject panel;

            public Button LoadBtn
            {
                get { return loadBtn; }
            }

            public Button DeleteBtn
            {
                get { return deleteBtn; }
            }

            public GameObject Panel
            {
                get { return panel; }
            }

            /// <summary>
            /// Looks up the first Text under the panel on every access instead of caching it.
            /// </summary>
            public Text Text
            {
                get { return panel.GetComponentInChildren<Text>(); }
            }
        }

        [SerializeField] private List<LoadSavePanel> loadSavePanelList;
        [SerializeField] private Button newGameBtn;
        [SerializeField] private Button settingsBtn;
        [SerializeField] private Text loadText;
        [SerializeField] private GameObject playView;
        [SerializeField] private GameObject loadView;
        [SerializeField] private Animator switchViewAnim;
        [SerializeField] private Slider progressBar;
        [SerializeField] private Text disclaimer;


        private int loadingTextCounter;
        /// <summary>
        /// Static, so it survives scene reloads: only the first Start in the process runs the
        /// loading chain, and later starts go straight to the play view.
        /// </summary>
        private static bool isLoadComplete;

        protected override void Awake()
        {
            DebugLogger.StartTracking("Load");
            base.Awake();
            // Both views start hidden; Start then turns on exactly one of them.
            playView.SetActive(false);
            loadView.SetActive(false);
        }

        protected override void Start()
        {
            base.Start();
            if (isLoadComplete)
            {
                playView.SetActive(true);
                StopAllCoroutines();
                SetPlayView();
            }
            else
            {
                loadView.SetActive(true);
                // Set before loading begins, so coming back to this scene shows the save slots
                // instead of loading again.
                isLoadComplete = true;
                Main.Instance.LibraryManager.LoadData(Main.Instance.CurrentLang);
                Main.Instance.Sprites.CheckSprite();

                disclaimer.text = LocaleData.instance.disclaimerTD;
                disclaimer.transform.parent.gameObject.SetActive(true);
                // The load view is set up only after the disclaimer has been shown for
                // DISCLAIMER_TIME seconds.
                this.Invoke(DISCLAIMER_TIME, () =>
                {
                    disclaimer.transform.parent.gameObject.SetActive(false);
                    SetLoadView();
                });
            }
            Debug.LogFormat("memory {0}/{1}", SystemInfo.graphicsMemorySize, SystemInfo.systemMemorySize);
        }

        private void OnDestroy()
        {
            DebugLogger.FinishTracking("Load");
        }

        public override void OnBackClick()
        {
            ShowQuitAlert();
        }

        public override void OnQuitClick()
        {
            CloseDialog();
            PlayCloseAnim();
            // Application.Quit is attached to the OnClose event rather than called directly.
            OnClose += Application.Quit;
        }
        
        #region LOAD
        
        private void SetLoadView()
        {
            DebugLogger.StepTracking("Load", "1");
            _progressStatus = LocaleData.instance.loading;
            // Once the bar reaches 1, the view-switch animator is enabled.
            progressBar.onValueChanged.AddListener(delegate(float value)
            {
                if (value >= 1)
                {
                    switchViewAnim.enabled = true;
                }
            });

            StartCoroutine(LoadingBarCrtn());
            StartCoroutine(LoadTextCrtn());
            // Starts the async chain that sets the fields both coroutines read.
            GenerateUniqueId();
        }

        /// <summary>
        /// Each frame the bar grows by deltaTime, so with no cap it fills in about one second; it
        /// is then clamped to the current stage ceiling. Example: with local saves and the bundle
        /// not ready, the bar holds at 0.9 until FinishBundle sets _isBundleReady, then climbs to
        /// 1. An empty but non-null unique id matches no branch, so the bar is not capped.
        /// </summary>
        IEnumerator LoadingBarCrtn()
        {
            while (progressBar.gameObject.activeInHierarchy)
            {
                yield return new WaitForEndOfFrame();
                var newValue = progressBar.value + Time.deltaTime;

                // Branch order matters: with local saves present, the bar skips the id, internet
                // and server ceilings entirely.
                if (_saveList == null)
                {
                    newValue = Mathf.Min(newValue, GET_LOCALPROGRESS);
                }
                else if (_saveList.Count > 0)
                {
                    if (!_isBundleReady)
                    {
                        newValue = Mathf.Min(newValue, GET_BUNDLE);
                    }
                }
                else if (_uniqueId == null)
                {
                    newValue = Mathf.Min(newValue, GET_UNIQUEID);
                }
                else if (!string.IsNullOrEmpty(_uniqueId))
                {
                    if (_checkInternet <= 0)
                    {
                        newValue = Mathf.Min(newValue, GET_INTERNET);
                    }
                    else if (_serverSave == null)
                    {
                        newValue = Mathf.Min(newValue, GET_SERVERPROGRESS);
                    }
                    else if (!_isBundleReady)
                    {
                        newValue = Mathf.Min(newValue, GET_BUNDLE);
                    }
                }
                progressBar.value = newValue;
            }
        }

        /// <summary>
        /// Shows 0 to 3 dots after the status, one more every 0.25 s: status, status., status..,
        /// status..., then back to none, so a full cycle takes one second.
        /// </summary>
        IEnumerator LoadTextCrtn()
        {
            while (loadText.gameObject.activeInHierarchy)
            {
                var loadingText = new StringBuilder();
                loadingText.Append(_progressStatus);
                for (var a = 0; a < loadingTextCounter; a++)
                {
                    loadingText.Append(POINT);
                }
                loadText.text = loadingText.ToString();
                loadingTextCounter++;
                
                if (loadingTextCounter > 3)
                {
                    loadingTextCounter = 0;
                }
                
                yield return new WaitForSeconds(LOAD_TEXT_ANIM_INTERVAL);
            }
        }

        /// <summary>
        /// Reading local saves happens at once, so the first status is replaced straight away. The
        /// rest is a chain of nested callbacks, where each step starts only after the previous one
        /// reports back.
        /// </summary>
        private void GenerateUniqueId()
        {
            _progressStatus = LocaleData.instance.loadLocalProgress;
            _saveList = PlayerModel.GetPlayerPrefsList();

            _progressStatus = LocaleData.instance.loadCheckInternet;
            DebugLogger.StepTracking("Load", "Connection");
            // The second argument runs when there is no connection and switches to the offline
            // path.
            DeviceInfo.CheckInternet(() =>
            {
                DebugLogger.StepTracking("Load", "Online");
                _checkInternet = 1;

                InitFB();

                DebugLogger.StepTracking("Load", "GPGS");
                _progressStatus = LocaleData.instance.loadAuthGPGS;
                GPGSWrapper.Init(sucess =>
                {
                    DebugLogger.StepTracking("Load", "GenId");
                    _progressStatus = LocaleData.instance.loadUniqueId;
                    SharedPrefs.GenerateUniqueId(() =>
                    {
                        DebugLogger.StepTracking("Load", "HasId");
                        _progressStatus = LocaleData.instance.loadSendReport;
                        Main.Instance.OnGenerateUniqueId();
                        // Once a non-empty id is read, the bar's ceiling moves on to the internet
                        // and server stages.
                        _uniqueId = SharedPrefs.ReadKey();

                        GameServerAPI.Canvas(res =>
                        {
                        Main.staticUrl = res;
                        _progressStatus = LocaleData.instance.loadServerVersion;
                        GameServerAPI.GetVersion(id =>
                        {
                            DebugLogger.StepTracking("Load", "SvrVerGet");
                            // A newer server version, for example 12 against a device SDK version
                            // of 11, shows the download alert; its callback still continues with
                            // LoadGameOnline.
                            if (id > DeviceInfo.SDKVersion)
                            {
                                DebugLogger.StepTracking("Load", "SrvVerUp");
                                CloseDialog();
                                var downloadPnl = OpenPanel<DownloadAlert>("GUI/DownloadAlert", true, true, true, false, false, false);
                                downloadPnl.Load(LoadGameOnline);
                            }
                            else
                            {
                                LoadGameOnline();
                            }
                        });
                        });
                    });
                });
            }, LoadGameOffline);
        }

        private void LoadGameOnline()
        {
            DebugLogger.StepTracking("Load", "Online");
            CloseDialog();
            // With no local saves the server copy is fetched; with local saves the First slot is
            // loaded and the server is not asked.
            if (_saveList.Count <= 0)
            {
                LoadFromServer();
            }
            else
            {
                DebugLogger.StepTracking("Load", "LocLoad1");
                ShowWipeAlert();
            }
        }

        /// <summary>
        /// If no local and server data - load local new
        /// </summary>
        private void LoadGameOffline()
        {
            DebugLogger.StepTracking("Load", "Offline");
            // Decrementing keeps the value at or below zero, which FinishBundle treats as offline,
            // so the game can start without a successful bundle result.
            _checkInternet -= 1;
            _uniqueId = SharedPrefs.ReadKey();
            if (_saveList.Count <= 0)
            {
                // No local save and no stored id starts a new game; a stored id but no local save
                // shows the internet alert instead.
                if (string.IsNullOrEmpty(_uniqueId))
                {
                    StartNewGame();
                }
                else
                {
                    _progressStatus = LocaleData.instance.loadCheckInternet;
                    ShowInternetAlert();
                }
            }
            else
            {
                DebugLogger.StepTracking("Load", "LocLoad2");
                ShowWipeAlert();
            }
        }

        /// <summary>
        /// Retry path of the internet alert: on success it rejoins LoadGameOnline; on failure it
        /// lowers _checkInternet again and reopens the alert.
        /// </summary>
        private void CheckInternet()
        {
            DebugLogger.StepTracking("Load", "IntCheck");
            _progressStatus = LocaleData.instance.loadCheckInternet;
            CloseDialog();
            DeviceInfo.CheckInternet(() =>
            {
                _checkInternet = 1;
                LoadGameOnline();
            }, () =>
            {
                _checkInternet -= 1;
                ShowInternetAlert();
            });
        }

        /// <summary>
        /// Post data save and save actual data to PlayerPrefs if load complete
        /// </summary>
        private void LoadFromServer()
        {
            DebugLogger.StepTracking("Load", "SrvSend");
            _progressStatus = LocaleData.instance.loadServerProgress;
            // On a Ready status with a response, the response is serialized and written under the
            // First slot key, UserDataFirst, then loaded through ShowWipeAlert; any other result
            // starts a new game.
            GameServerAPI.SaveToServer(null, (status, response) =>
            {
                if (status == GameServer.ResponseStatus.Ready && response != null)
                {
                    DebugLogger.StepTracking("Load", "SrvSav");
                    _serverSave = JsonUtility.ToJson(response);
                    PlayerPrefs.SetString("UserData" + PlayerModel.SaveType.First, _serverSave);
                    ShowWipeAlert();
                }
                else
                {
                    StartNewGame();
                }
            });
        }

        private void ProgressBundle(string status)
        {
            _progressStatus = status;
        }

        /// <summary>
        /// Goes ahead when the bundle succeeded or when offline (_checkInternet at or below zero);
        /// an online failure shows the internet alert instead. The scene change waits one frame. It
        /// then runs through the close animation, unless interaction is locked, in which case the
        /// chapter scene loads directly.
        /// </summary>
        private void FinishBundle(bool result, bool wifiOnly)
        {
            Debug.LogFormat("FinishBundle {0}", result);
            if (result || _checkInternet <= 0)
            {
                DebugLogger.StepTracking("Load", "BundleDone");
                _progressStatus = LocaleData.instance.loadGameScene;
                _isBundleReady = true;
                this.InvokeAfterWaitFrame(() =>
                {
                    if (!IteractionLocked)
                    {
                        OnClose += () => Main.Instance.TryLoadChapterScene(false);
                        PlayCloseAnim();
                    }
                    else
                    {
                        Main.Instance.TryLoadChapterScene(false);
                    }
                });
            }
            else
            { 
                DebugLogger.StepTracking("Load", "BundleFail");
                ShowInternetAlert();
            }
        }

        #endregion

        #region ALERTS

        public override void ShowQuitAlert()
        {
            DebugLogger.StepTracking("Load", "Quit");
            var alertPanel = OpenPanel<AlertPanel>("GUI/AlertPanel", true, true, true, true, false, false);
            // Confirm quits; cancel reopens the dialog stored in _reopenDialog, or just closes the
            // alert when none is stored.
            alertPanel.Load(LocaleData.instance.alertExitTitle, LocaleData.instance.alertExitMessage, OnQuitClick, () => {
                if (_reopenDialog != null)
                {
                    _reopenDialog();
                }
                else
                {
                    CloseDialog();
                }
            });
        }

        private void ShowRemoveSaveAlert(Action callback)
        {
            DebugLogger.StepTracking("Load", "DelSave");
            var alertPanel = OpenPanel<AlertPanel>("GUI/AlertPanel", true, true, true, true, false, false);
            alertPanel.Load(LocaleData.instance.alertRemoveSaveTitle, LocaleData.instance.alertRemoveSaveMessage, callback, CloseDialog);
            _reopenDialog = ShowInternetAlert;
        }

        private void ShowInternetAlert()
        {
            DebugLogger.StepTracking("Load", "Int");
            CloseDialog();
            var alertPanel = OpenPanel<AlertPanel>("GUI/AlertPanel", true, true, true, false, false, false);
            // Confirm retries the connection; cancel offers to skip the server and start a new
            // game.
            alertPanel.Load(LocaleData.instance.alertInternetSaveTitle, LocaleData.instance.alertInternetSaveMessage, 
                CheckInternet, ShowIgnoreServerAlert);
			_reopenDialog = ShowInternetAlert;
        }

        private void ShowIgnoreServerAlert()
        {
            DebugLogger.StepTracking("Load", "Ign");
            CloseDialog();
            var alertPanel = OpenPanel<AlertPanel>("GUI/AlertPanel", true, true, true, false, false, false);
            // Confirm starts a new game; cancel goes back to the internet alert.
            alertPanel.Load(LocaleData.instance.alertRemoveSaveTitle, LocaleData.instance.alertRemoveSaveMessage, StartNewGame, ShowInternetAlert);
			_reopenDialog = ShowInternetAlert;
        }

        private void ShowWipeAlert(PlayerModel.SaveType saveType = PlayerModel.SaveType.First)
        {
            _progressStatus = LocaleData.instance.loadLocalProgress;
            PlayerModel playerModel = new PlayerModel(saveType);
            // A save from an old SDK is not loaded: the alert's only action deletes that slot and
            // starts a new game.
            if (playerModel.IsOldSdk)
            {
                var wipeAlert = OpenPanel<WipeAlert>("GUI/WipeAlert", true, true, true, false, false, false);
                wipeAlert.Load(() =>
                {
                    CloseDialog();
                    PlayerModel.RemovePlayerPrefs(saveType);
                    StartNewGame();
                });
            }
            else
            {
                // Main loads the model, reporting status text through ProgressBundle and the
                // outcome through FinishBundle.
                Main.Instance.Load(playerModel, FinishBundle, ProgressBundle);
            }
        }

        private void CloseDialog()
        {
            TryHideOpenedPanel();
        }
        #endregion

        #region PlayView
        /// <summary>
        /// Shows one panel per stored save, matched by position, so loadSavePanelList needs at
        /// least as many entries as there are saves.
        /// </summary>
        private void SetPlayView()
        {
            foreach (var savePanel in loadSavePanelList)
            {
                savePanel.Panel.SetActive(false);
            }
            newGameBtn.gameObject.SetActive(false);
            
            var saveList = PlayerModel.GetPlayerPrefsList();
            for (var i = 0; i < saveList.Count; i++)
            {
                // saveType and savePanel are locals of each iteration, so each button's handlers
                // act on their own slot.
                var savePanel = loadSavePanelList[i];
                var saveType = saveList[i];
                savePanel.Panel.SetActive(true);
                savePanel.LoadBtn.onClick.AddListener(() =>
                {
                    ShowWipeAlert(saveType);
                });

                savePanel.DeleteBtn.onClick.AddListener(() =>
                {
                    ShowRemoveSaveAlert(() =>
                    {
                        CloseDialog();
                        PlayerModel.RemovePlayerPrefs(saveType);
                        savePanel.Panel.SetActive(false);
                        LoadNewGameBtn();
                    });
                });
                
                var save = PlayerModel.LoadFromPlayerPrefs(saveType);
                // The label uses the highest completed level id, or the id from
                // LocationData.GetLocationByLevel(32) when no level is completed; if IconDic has
                // no entry for it, the label keeps its old text.
                var levelId = save.levelComplete.Count > 0
                    ? save.levelComplete.Max(l => l.id)
                    : LocationData.GetLocationByLevel(32).id;

                LocationData location;
                if (LocationData.IconDic.TryGetValue(levelId, out location))
                {
                    savePanel.Text.text = location.title;
                }
            }

            // With no saves, the new-game button is the only way to start playing.
            if (saveList.Count <= 0)
            {
                LoadNewGameBtn();
            }
            
            settingsBtn.onClick.AddListener(() =>
            {
                SoundView.Instance.ButtonClick();
                OpenPanel<OptionsPanel>("GUI/MapOptionsPanel", true, false, true, true, false, false).Load(this);
            });
        }

        private void LoadNewGameBtn()
        {
            newGameBtn.gameObject.SetActive(true);
            // Clearing first keeps a single StartNewGame handler when the button is shown again
            // after each deletion.
            newGameBtn.onClick.RemoveAllListeners();
            newGameBtn.onClick.AddListener(StartNewGame);
        }

        private void StartNewGame()
        {
            DebugLogger.StepTracking("Load", "New");
            _progressStatus = LocaleData.instance.loadBundle;
            // A new game also goes through ShowWipeAlert, using the slot returned by
            // GetEmptyPlayerPrefs.
            var saveType = PlayerModel.GetEmptyPlayerPrefs();
            ShowWipeAlert(saveType);
        }
        #endregion

        private void InitFB()
        {
        }
    }
}
