/*
 * Base controller for a scene's GUI: it keeps a stack of opened panels and a stack of popups,
 * drives its own open and close animation, and routes back, quit and curtain taps. OpenPanel and
 * OpenPopup instantiate prefabs and push them, while TryHideOpenedPanel and TryHideOpenedPopup
 * close the top entry, pop it and reveal the one below. IteractionLocked is shared with every
 * BasePanel, which sets it while an animation plays and clears it when the animation ends. Several
 * entry points do nothing while it is set. OnOpen and OnClose are one-shot: callers add a handler,
 * such as a scene load, before starting the animation, and the handler is cleared once it has run.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UI.Tutorial;

namespace UI
{
	public abstract class BaseGUIManager : MonoBehaviour
	{
        //Events for base actions calls from Animator
        public Action OnOpen;
        public Action OnClose;

        protected NavigationPanelGUI navigationPanel;
	    [SerializeField]
	    protected Animator openAnimator;
	    [SerializeField]
        protected GameObject panelCurtain;
        [SerializeField]
        protected RectTransform topCanvasTransform;                //For panels that should be show above all
        [SerializeField]
        private NotificationPanel notificationPanel;

        /// <summary>
        /// Stack of open panels; the last entry is the top one, which back, curtain taps and
        /// TryHideOpenedPanel act on.
        /// </summary>
        protected List<BasePanel> openedPanel = new List<BasePanel>();
        /// <summary>
        /// Stack of open popups; only the last one is closed by an outside touch or by
        /// TryHideOpenedPopup.
        /// </summary>
        protected List<PopupManager> OpenedPopupManager = new List<PopupManager>();
        public bool IsOpened { get; private set; }
        public Canvas TopCanvas {get{return topCanvasTransform.GetComponent<Canvas>();}} 

        public bool IteractionLocked { get; set; }                          //True until running opening/closing animations
		public BaseScenario TutorialScenarios {get;set;}
        public NavigationPanelGUI NavigationPanel { get { return navigationPanel; } }
        public GameObject PanelCurtain { get { return panelCurtain; } }
        public bool CanPause { get; set; }
        //OVVERIDED
        protected virtual void Awake()
	    {
            Main.Instance.Fade.Hide();
	    
	    }

        protected virtual void Start()
        {
            navigationPanel = FindObjectOfType<NavigationPanelGUI>();

                   // The curtain starts hidden, and its click closes the top panel; listeners are
                   // cleared first so the handler is registered once.
                   if (panelCurtain != null)
            {
                panelCurtain.SetActive(false);
                panelCurtain.GetComponent<Button>().onClick.RemoveAllListeners();
                panelCurtain.GetComponent<Button>().onClick.AddListener(()=> { TryHideOpenedPanel(); });
            }

            // Any later scene load shows the fade again; Awake hid it when this GUI came up.
            Main.Instance.onSceneLoadStart = (forLevel) =>
                                             {
                                                 Main.Instance.Fade.Show(forLevel);
                                             };
            PlayOpenAnim();
            CanPause = true;
        }


        //------------------------- Animator Events
        public void OnOpenAnimFinish()
		{
		    // Speed is 1 after PlayOpenAnim and -1 after PlayCloseAnim; a negative value means a
		    // close is running, so this open-finish event is ignored.
		    if (openAnimator.GetFloat("Speed") < 0f)

		        return;
			
			IteractionLocked = false;					//Can interact with panel elements after opening animation
            IsOpened = true;
            if (OnOpen != null)
                OnOpen();

            OnOpen = null;
		}

        public void OnCloseAnimFinish()
        {
            // Mirror of the check above: with a positive Speed an open is running, so a
            // close-finish event is ignored.
            if (openAnimator.GetFloat("Speed") > 0f)
                return;
            IteractionLocked = false;
            if (OnClose != null)
                OnClose();

            // Cleared so a scene-load handler added before PlayCloseAnim runs only once.
            OnClose = null;
        }
        //--------------------------
        //------------------------- TAP CONTROLS
        /// <summary>
        /// Back while pausing is off: StartLevelPanel.Close then only leaves its tower-change mode,
        /// so it stays on the stack; any other top panel is closed and taken off it.
        /// </summary>
        protected void CloseTopPanelWhilePauseIsOff()
        {
            if (IteractionLocked || !openedPanel.Any())
                return;
            if (openedPanel.Last() is StartLevelPanel)
                openedPanel.Last().Close();
            else
                TryHideOpenedPanel();
        }

        public virtual void OnBackClick()
        {
            // With pausing off, back only closes the top panel and never leaves the scene.
            if (!CanPause)
            {
                CloseTopPanelWhilePauseIsOff();
                return;
            }

            // While a tutorial scenario runs, back can close only a top DialogPanel.
            if (TutorialScenarios != null)
            {
                if (openedPanel.Count > 0 && openedPanel.Last() is DialogPanel)
                {
                    TryHideOpenedPanel();
                }
                return;
            }

            // Order matters: the lock is tested first, so no panel is closed mid-animation, and
            // TryHideOpenedPanel comes before the chest-scene test, so on that scene back still
            // closes a panel but never leaves. TryHideOpenedPanel returns true only when a panel
            // was closed, so a popup closed on the way lets back go on and leave.
            if (IteractionLocked || TryHideOpenedPanel() || Main.Instance.IsOnChestScene)
                return;

	        SoundView.Instance.ButtonClick();
	        // Added before the close animation starts, so OnCloseAnimFinish loads the previous
	        // scene once that animation is done.
	        OnClose += Main.Instance.LoadPrevScene;
            PlayCloseAnim();

            if(navigationPanel != null)
                navigationPanel.Close();
		}
	    public virtual void OnQuitClick()
        {
			if(IteractionLocked)
			    return;

            SoundView.Instance.ButtonClick();

            // Closes only the top popup and top panel; loading the main scene runs from OnClose
            // when the GUI's close animation ends.
            TryHideOpenedPanel();
            OnClose += Main.Instance.LoadMainScene;
            PlayCloseAnim();

            if (navigationPanel != null)
                navigationPanel.Close();
        }
	    protected virtual void Update()
        {
            if (InputHelper.BackPressed())
            {
                OnBackClick();
            }

            // Each frame, a touch outside the top popup's current panel closes that popup.
            if (OpenedPopupManager.Count > 0 && OpenedPopupManager.Last().CurrentPanel != null)
            {
                CheckIfClickedOutside(OpenedPopupManager.Last().CurrentPanel.RectTransform, () => { TryHideOpenedPopup(); });
            }
        }
        //--------------------------

        public virtual void UpdateView()
	    {
	        
	    }

        public void Pause()
        {
            
        }
        //------------------------- ANIMATION CONTROLS
        public virtual void PlayOpenAnim()
		{
			// Already in the Open state: the animation isn't retriggered and no lock is taken.
			if(openAnimator.GetCurrentAnimatorStateInfo(0).IsName("Open"))
				return;

			openAnimator.SetFloat("Speed",  1f);
			openAnimator.SetTrigger("Open");
			IteractionLocked = true;							//No interactions until panel is opened
		}

        public virtual void PlayCloseAnim()
		{
			if(openAnimator.GetCurrentAnimatorStateInfo(0).IsName("Close"))
				return;
            
            if (NavigationPanel != null)
                NavigationPanel.Close();
			
			openAnimator.SetFloat("Speed",  -1f);
			openAnimator.SetTrigger("Close");
			IteractionLocked = true;							//No interactions until panel is closed
		}


        public T OpenPopup<T>(string path, bool onTop=false, bool closePrev=true) where T : PopupManager
        {
            // closePrev replaces the top popup; without it, the new popup stacks above the
            // existing ones.
            if (closePrev)
                TryHideOpenedPopup();

            var panel = CreatePanel<T>(path, onTop);

            OpenedPopupManager.Add(panel);
            return panel;
        }

        public T OpenPanel<T>(string path, bool needCurtain=true, bool closePrev = true, bool onTop = true, bool canCloseByClickOnCurtain=true, bool onTopPrev=false, bool onTopStartLevelPanel = false) where T : BasePanel
        {
            // closePrev closes and pops the current top panel. Otherwise, unless onTopPrev, the
            // top panel only plays its close animation and stays on the stack, so
            // TryHideOpenedPanel brings it back later. With onTopPrev it stays visible under the
            // new panel.
            if (closePrev)
            {
                TryHideOpenedPanel();
            }
            else if (!onTopPrev)
            {
                if(openedPanel.Count > 0)
                    openedPanel.Last().PlayCloseAnim();
            }

            if (needCurtain && panelCurtain != null)
            {
                panelCurtain.SetActive(true);
                // canCloseByClickOnCurtain switches the curtain's button, which is what lets a
                // click on it close the top panel.
                panelCurtain.GetComponent<Button>().enabled = canCloseByClickOnCurtain;
            }

            // Stays locked until the new panel's OnOpenAnimFinish clears it.
            IteractionLocked = true;
            var panel = CreatePanel<T>(path, onTop);

            openedPanel.Add(panel);

            // While this panel is open, the navigation canvas' sortingOrder drops to 9 and the
            // curtain moves to sibling index 1; the panel's OnClose restores 12 and the first
            // sibling.
            if (onTopStartLevelPanel && NavigationPanel != null)
            {
                NavigationPanel.GetComponent<Canvas>().sortingOrder = 9;
                PanelCurtain.GetComponent<RectTransform>().SetSiblingIndex(1);
                panel.OnClose += () => {
                                    NavigationPanel.GetComponent<Canvas>().sortingOrder = 12;
                                    PanelCurtain.GetComponent<RectTransform>().SetAsFirstSibling();
                                    };
            }
            return panel;
        }

        public T CreatePanel<T>(string path, bool onTop=false) where T : MonoBehaviour
        {
            var prefabResource = Main.Instance.Prefabs.GetGui(path);
			if (prefabResource != null)
			{
				var panelClone = Instantiate (prefabResource).GetComponent<T>();
		        // onTop picks the top canvas when one is assigned, otherwise this GUI's own
		        // transform; worldPositionStays false keeps the prefab's local layout under the
		        // new parent.
		        panelClone.transform.SetParent(onTop && topCanvasTransform != null ? topCanvasTransform : transform, worldPositionStays:false);
                var panel = panelClone.GetComponent<T>();
                return panel;
			}
			else
			{
                Debug.LogErrorFormat("Can't create panel: {0}", path);
				return null;
			}
        }

        public virtual bool TryHideOpenedPanel()
	    {
            Debug.Log("TryHideOpenedPanel()");

            // The top popup is closed first, even when locked or when no panel is open.
            TryHideOpenedPopup();
            if (!IteractionLocked && openedPanel.Count > 0)
            {
                SoundView.Instance.ButtonClick();

                // Hooked before Close, which appends its own Destroy after it. After an animated
                // close the panel is already off the stack when this runs, so the curtain hides
                // only when no panel is left. Example: with [A, B], B closes and is removed, A
                // replays its open animation, and when B finishes the count is 1, so the curtain
                // stays.
                openedPanel.Last().OnClose += () =>
                {
                    if (openedPanel.Count == 0 && panelCurtain != null)
                        panelCurtain.SetActive(false);
                };
                openedPanel.Last().Close();
                openedPanel.Remove(openedPanel.Last());
                // The new top panel replays its open animation, which also brings back a panel
                // that OpenPanel only animated away.
                if (openedPanel.Count > 0)
                    openedPanel.Last().PlayOpenAnim();

                return true;
            }

            return false;
	    }


        /// <summary>
        /// Hides currently openned popup
        /// </summary>
        /// <returns>True, if was opened</returns>
        public virtual bool TryHideOpenedPopup()
        {
            if (OpenedPopupManager.Count > 0)
            {
                SoundView.Instance.ButtonClick();

                var endPanel = OpenedPopupManager.Last();
                endPanel.Close();
                OpenedPopupManager.Remove(endPanel);
                return true;
            }

            return false;
        }

        public void HideAllOpenedPanel()
        {
            TryHideOpenedPopup();
            // One try per panel open at the start; a locked state closes none.
            for (int i = openedPanel.Count; i > 0; i--)
            {
                TryHideOpenedPanel();
            }
        }

        private void CheckIfClickedOutside(RectTransform rectTransform, Action callback)
        {
            // Reacts only on the frame a touch starts; a touch inside the rectangle, tested
            // against Camera.main, does nothing.
            if (!InputHelper.TouchDown())
                return;
            
            if (RectTransformUtility.RectangleContainsScreenPoint(rectTransform, InputHelper.TouchPosition(), Camera.main))
                return;

            if (callback != null)
                callback();
        }

        public virtual DialogPanel ShowDialogPanel(int id, bool closePrev = true, bool needSkipBtn = true, bool onTopPrev = false, bool onTopStartLevelPanel = false)
        {
            DialogData data;
            if (!DialogData.itemDic.TryGetValue(id, out data))
            {
                Debug.LogErrorFormat("Can't find dialog id {0}", id);
                // An unknown id is logged and falls back to the first dialog in the table; with an
                // empty table, First throws.
                data = DialogData.itemDic.Values.First();
            }

            var panel = OpenPanel<DialogPanel>("GUI/DialogPanel", true, closePrev, true, true, onTopPrev: onTopPrev, onTopStartLevelPanel: onTopStartLevelPanel);
            panel.Load(data, this, needSkipBtn);
            return panel;
        }

        public NotificationPanel ShowNotification(int achieveId)
        {
            // With no notification panel assigned, nothing is shown and null is returned.
            if (notificationPanel == null)
                return null;

            notificationPanel.notification.Load(achieveId);
            notificationPanel.PlayOpenAnim();
            // The notification is never pushed onto openedPanel, so back and curtain taps leave it
            // alone; closing is handed to the Invoke helper with 2f.
            this.Invoke(2f, notificationPanel.PlayCloseAnim);
            return notificationPanel;
        }
	    public void OpenRatePanel()
	    {
	        if (IteractionLocked)
	            return;


            // closePrev false: the current top panel plays its close animation but stays on the
            // stack underneath.
            var panel = OpenPanel<RatePanel>("GUI/RatePanel", true, false, true);
            panel.Load(this);
	    }

        public void ShowQualityAlert(string message, Action onSucces, Action onFail)
        {
            var panel = OpenPanel<AlertPanel>("GUI/AlertBigPanel", true, false, true);
            panel.Load(LocaleData.instance.qualityAlertTitle, message, onSucces, onFail);
        }
        public void ShowAlert(string title, string message, Action onSucces, Action onFail)
        {
            // All flags set: the previous panel stays visible beneath, and the navigation and
            // curtain reordering of onTopStartLevelPanel applies.
            var panel = OpenPanel<AlertPanel>("GUI/AlertPanel", true, false, true, true, true, true);
            panel.Load(title, message, onSucces, onFail);
        }

	    public virtual void OpenChapterUnlockPanel(int id)
        {
            var panel = OpenPanel<ChapterUnlockPanel>("GUI/ChapterUnlockPanel", true, true, true);
            panel.Load(id, this);
        }

        public void ShowInternetAlert(bool onTop, Action onYesClick = null, Action onNoClick = null, Action onStartCloseAnim = null)
        {
            // The onTop argument fills OpenPanel's onTopPrev slot, so it decides whether the
            // previous panel stays visible; the alert itself always goes on the top canvas.
            var panel = OpenPanel<AlertPanel>("GUI/AlertPanel", true, false, true, true, onTop);
            panel.Load(LocaleData.instance.alertNoInternetTitle, LocaleData.instance.alertNoInternetMessage, onYesClick, onNoClick, onStartCloseAnim);
        }

        public void ShowBundleRestartDownloadPanel(bool onTop, Action onYesClick = null)
        {
            // Here OpenPanel's onTop is false, so the panel is parented to this GUI's own
            // transform; null texts keep the prefab's own.
            var panel = OpenPanel<AlertPanel>("GUI/InternetFailAlert", true, false, false, true, onTop);
            panel.Load(null, null, onYesClick);
        }

        public virtual void OpenTowerInfoPanel(TowerTypeData data, bool onTop = false, bool isFull = false)
        {
            // isFull appends "Full" to the path, giving GUI/TowerInfoPanelFull; onTop feeds both
            // onTopPrev and onTopStartLevelPanel.
            var panel = OpenPanel<TowerInfoPanel>("GUI/TowerInfoPanel"+(isFull ? "Full" : string.Empty), true, false, true, true, onTop, onTop);

            if (isFull)
                panel.LoadFull(this, data);
            else
                panel.Load(this, data);
        }

        public virtual AdX2Panel OpenAdX2Panel(IResourceItem drop)
        {
            var panel = OpenPanel<AdX2Panel>("GUI/AdX2Panel", true, true);
            panel.Load(drop, this);
            return panel;
        }

        public virtual void OpenEnemyInfoPanel(int id)
        {
            var panel = OpenPanel<EnemyInfoPanel>("GUI/EnemyInfoPanel", true, false, true, true, true, true);
            panel.Load(id, this);
        }

        public virtual AdX2DropPanel OpenAdX2DropPanel(IResourceItem drop, int multiply)
        {
            var panel = OpenPanel<AdX2DropPanel>("GUI/AdX2DropPanel", true, true);
            panel.Load(drop, multiply, this);
            return panel;
        }

        public virtual AdX2DropPanel OpenAdX2DropPanel(List<IResourceItem> drop)
        {
            var panel = OpenPanel<AdX2DropPanel>("GUI/AdX2DropPanel", true, true);
            panel.Load(drop, this);
            return panel;
        }
        
        public HeroRewardPanel OpenHeroRewardPanel(int dataId)
        {
            // The curtain click is disabled, so tapping outside this panel doesn't dismiss it.
            var panel = OpenPanel<HeroRewardPanel>("GUI/HeroRewardPanel", true, true, true, false);
            panel.Load(dataId, this);
            return panel;
        }

        public SmallAlertPanel OpenSmallAlert(string title, string message)
        {
            var panel = OpenPanel<SmallAlertPanel>("GUI/SmallAlert", true, true);
            panel.Load(title, message, this);
            return panel;
        }

	    public virtual void ShowQuitAlert()
	    {
	        var panel = OpenPanel<AlertPanel>("GUI/AlertPanel", true, true, true, true);
            // Yes quits the application; no closes this alert as the top panel.
            panel.Load(LocaleData.instance.alertExitTitle, LocaleData.instance.alertExitMessage, Application.Quit, () => TryHideOpenedPanel());
	    }
    }

}
