/*
 * Drives the top navigation bar: the currency counters, the bank, settings and back buttons, and
 * the bar's open and close animation. Start finds the scene's BaseGUIManager, wires the buttons
 * for the current scene, shows the amounts, opens the bar and subscribes LoadMoney to currency
 * changes, which OnDestroy undoes. An Animator whose Speed parameter records the direction plays
 * the open and close. The end-of-animation callbacks check that sign before firing the one-shot
 * OnOpen or OnClose action. The StartLevelPanel variants raise the canvas above the manager's top
 * canvas and later restore the saved sorting order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UI {
    public class NavigationPanelGUI : MonoBehaviour {
        /// <summary>
        /// Событие, вызывающееся по завершению анимации открытия панели.
        /// </summary>
        public Action OnOpen = null;
        /// <summary>
        /// Событие, вызывающееся по завершению анимации закрытия панели.
        /// </summary>
        public Action OnClose = null;

        /// <summary>
        /// Трансформ левой части панели NavigationPanelGUILeftPart.
        /// </summary>
        [SerializeField]
        private NavigationPanelGUILeftPart leftPart = null;
        /// <summary>
        /// Текст стоимости мягкой валюты.
        /// </summary>
        [SerializeField]
        private Text goldCurrency = null;
        /// <summary>
        /// Текст стоимости жесткой валюты.
        /// </summary>
        [SerializeField]
        private Text gemCurrency = null;
        /// <summary>
        /// Аниматор показа стоимости мягкой валюты.
        /// </summary>
        [SerializeField]
        private Animator goldCurrencyAnimator = null;
        /// <summary>
        /// Аниматор показа стоимости жесткой валюты.
        /// </summary>
        [SerializeField]
        private Animator gemCurrencyAnimator = null;
        /// <summary>
        /// Кнопка вывода окна мягкой валюты.
        /// </summary>
        [SerializeField]
        private Button goldCurrencyBtn = null;
        /// <summary>
        /// Кнопка вывода окна жесткой валюты.
        /// </summary>
        [SerializeField]
        private Button gemCurrencyBtn = null;
        /// <summary>
        /// Кнопка возврата в главное меню.
        /// </summary>
        [SerializeField]
        private Button backBtn = null;
        /// <summary>
        /// Кнопка вывода окна настроек.
        /// </summary>
        [SerializeField]
        private Button settingsBtn = null;
        /// <summary>
        /// Канвас панели.
        /// </summary>
        [SerializeField]
        private Canvas canvas = null;
        /// <summary>
        /// Аниматор открытия / закрытия панели.
        /// </summary>
        [SerializeField]
        private Animator openAnimator = null;

        /// <summary>
        /// Система управления меню.
        /// </summary>
        private BaseGUIManager manager = null;
        /// <summary>
        /// Слой отрисовки панели.
        /// </summary>
        private int defaultSortingOrder = 0;

        /// <summary>
        /// Левая часть панели NavigationPanelGUILeftPart.
        /// </summary>
        public NavigationPanelGUILeftPart LeftPart {
            get {
                return leftPart;
            }
        }
        public Button GoldCurrencyBtn {
            get {
                return goldCurrencyBtn;
            }
        }
        public Button GemCurrencyBtn {
            get {
                return gemCurrencyBtn;
            }
        }
        public Button SettingsBtn {
            get {
                return settingsBtn;
            }
        }
        public Button BackBtn {
            get {
                return backBtn;
            }
        }

        private void Start() {
            Main sceneManager = Main.Instance;
            // Saved so that CloseForStartLevelPanel can put the canvas back after
            // OpenForStartLevelPanel raised it.
            defaultSortingOrder = canvas.sortingOrder;

            // The first BaseGUIManager found in the scene; every button handler and the bank flow
            // go through it.
            manager = FindObjectOfType<BaseGUIManager>();

            backBtn.onClick.AddListener(manager.OnBackClick);

            // On the bank scene the currency buttons are hidden rather than wired.
            if(sceneManager.IsOnBankScene) {
                goldCurrencyBtn.gameObject.SetActive(false);
                gemCurrencyBtn.gameObject.SetActive(false);
            } else {
                goldCurrencyBtn.onClick.AddListener(() => {
                    OnBankOpenClick(Main.BankTabState.soft);
                });

                gemCurrencyBtn.onClick.AddListener(() => {
                    OnBankOpenClick(Main.BankTabState.hard);
                });
            }

            settingsBtn.onClick.AddListener(() => {
                // Clicks are ignored while the manager has interaction locked.
                if(manager.IteractionLocked) {
                    return;
                }

                SoundView.Instance.ButtonClick();

                // On the map the bar closes itself, and the manager's panel also closes unless a
                // start-level panel is open; then the options panel opens.
                if(sceneManager.IsOnMapScene) {
                    MapGUIManager mapManager = (MapGUIManager)manager;

                    if(mapManager.StartLevelPanel == null) {
                        manager.PlayCloseAnim();
                    }

                    PlayCloseAnim();
                }
                
                manager.OpenPanel<OptionsPanel>("GUI/MapOptionsPanel").Load(manager);
            });

            Dictionary<int, int> moneyDict = sceneManager.player.Model.currencyDict;

            // Keys 5 and 2 feed the gold and gem counters, the same keys LoadMoney reads. Setting
            // the text here first means the LoadMoney call inside Open sees no change and triggers
            // no counter animation.
            goldCurrency.text = moneyDict[5].ToString();
            gemCurrency.text = moneyDict[2].ToString();

            Open();

            sceneManager.player.Model.onCurrencyChange += LoadMoney;

            LoadBackBtnText();
        }

        private void OnDestroy() {
            Main.Instance.player.Model.onCurrencyChange -= LoadMoney;
        }

        /// <summary>
        /// Вызывается по окончанию анимации открытия панели.
        /// </summary>
        public void OnOpenAnimFinish() {
            // блок дабл клика
            if(openAnimator.GetFloat("Speed") < 0) {
                // A negative Speed means a close was requested last, so a late open-end event does
                // not fire OnOpen.
                return;
            }

            if(OnOpen != null) {
                OnOpen();
            }

            // The action runs once and is cleared, so handlers added with += apply to a single
            // open; OnClose works the same way.
            OnOpen = null;
        }

        /// <summary>
        /// Вызывается по окончанию анимации закрытия панели.
        /// </summary>
        public void OnCloseAnimFinish() {
            //блок дабл клика
            if(openAnimator.GetFloat("Speed") > 0) {
                // Mirror of the open check: a positive Speed means an open was requested since, so
                // OnClose is held back.
                return;
            }

            if(OnClose != null) {
                OnClose();
            }

            OnClose = null;
        }

        private void OnBankOpenClick(Main.BankTabState defaultTab) {
            if(manager.IteractionLocked) {
                return;
            }

            SoundView.Instance.ButtonClick();
            manager.TryHideOpenedPanel();
            MapGUIManager mapManager = manager as MapGUIManager;

            if(mapManager != null) {
                // With a start-level panel open, both it and the manager get a close handler that
                // loads the bank scene, and both close animations start.
                if(mapManager.StartLevelPanel != null) {
                    leftPart.Close();
                    mapManager.StartLevelPanel.OnClose += () => {
                        Main.Instance.LoadBankScene(defaultTab);
                    };
                    mapManager.StartLevelPanel.PlayCloseAnim();
                }

                manager.OnClose += () => {
                    Main.Instance.LoadBankScene(defaultTab);
                };
                manager.PlayCloseAnim();
            }
            // Сомнительое решение. Открытие Банка в случае отсутствия менеджера...
            else {
                // Without a map manager, the left part closes and the manager's close completion
                // loads the bank.
                leftPart.Close();
                manager.OnClose += () => {
                    Main.Instance.LoadBankScene(defaultTab);
                };
                manager.PlayCloseAnim();
            }
        }

        /// <summary>
        /// Открыть панель.
        /// </summary>
        public void Open() {
            Load();

            // The bar's own animation plays only when Main asks for it, while the left part opens
            // in every case.
            if(Main.Instance.NeedNavigationPanelOpen) {
                PlayOpenAnim();
            }

            LeftPart.Open();
        }

        /// <summary>
        /// Закрыть панель.
        /// </summary>
        public void Close() {
            // The bar animates away only on the level scene; elsewhere only the left part closes.
            if(Main.Instance.IsOnLevelScene) {
                PlayCloseAnim();
            }

            LeftPart.Close();
        }

        /// <summary>
        /// Специальное отображение панели для подменю "Level"
        /// </summary>
        public void OpenForStartLevelPanel(BaseGUIManager manager) {
            // One order above the manager's top canvas, so the bar draws over it while the
            // start-level panel is shown.
            canvas.sortingOrder = manager.TopCanvas.sortingOrder + 1;

            leftPart.Open();

            LoadBackBtnText();
        }

        /// <summary>
        /// Скрыть панель, если закрывается подменю "Level".
        /// </summary>
        public void CloseForStartLevelPanel() {
            // Restoring waits until the left part finishes closing. Then the manager reopens, the
            // sorting order returns to the value saved in Start, and the left part reopens with
            // the map label on the back button. The handler is added before Close so it is in
            // place when the close completes.
            leftPart.OnClose += () => {
                manager.PlayOpenAnim();
                canvas.sortingOrder = defaultSortingOrder;

                leftPart.Open();

                backBtn.GetComponentInChildren<Text>().text = LocaleData.instance.commonMap;
            };

            leftPart.Close();
        }

        /// <summary>
        /// Загрузить панель.
        /// </summary>
        public void Load() {
            LoadMoney();
        }

        private void LoadMoney() {
            Dictionary<int, int> moneyDict = Main.Instance.player.Model.currencyDict;

            string newCurrency = moneyDict[5].ToString();
            // The strings are compared so that the counter animation triggers only when a
            // displayed amount actually changes.
            if(goldCurrency.text != newCurrency) {
                goldCurrency.text = newCurrency;
                goldCurrencyAnimator.SetTrigger("Animate");
            }

            string newGems = moneyDict[2].ToString();
            if(gemCurrency.text != newGems) {
                gemCurrency.text = newGems;
                gemCurrencyAnimator.SetTrigger("Animate");
            }
        }

        private void LoadBackBtnText() {
            // The map label is shown only on the map scene with no start-level panel open; the
            // cast expects the manager there to be a MapGUIManager.
            if(Main.Instance.IsOnMapScene && ((MapGUIManager)manager).StartLevelPanel == null) {
                backBtn.GetComponentInChildren<Text>().text = LocaleData.instance.commonMap;
            } else {
                backBtn.GetComponentInChildren<Text>().text = LocaleData.instance.commonBack;
            }
        }

        /// <summary>
        /// Анимация открытия панели.
        /// </summary>
        public void PlayOpenAnim() {
            // Returns early while the Open state is already playing, so repeated calls don't
            // restart it.
            if(openAnimator.GetCurrentAnimatorStateInfo(0).IsName("Open")) {
                return;
            }

            // Speed +1 marks the open direction that both animation-end callbacks check.
            openAnimator.SetFloat("Speed", 1);
            openAnimator.SetTrigger("Open");
        }

        /// <summary>
        /// Анимация закрытия панели.
        /// </summary>
        public void PlayCloseAnim() {
            if(openAnimator.GetCurrentAnimatorStateInfo(0).IsName("Close")) {
                return;
            }

            // Speed -1 marks a close, which lets OnCloseAnimFinish through and blocks
            // OnOpenAnimFinish.
            openAnimator.SetFloat("Speed", -1);
            openAnimator.SetTrigger("Close");
        }
    }
}
