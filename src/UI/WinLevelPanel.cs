/*
 * Shows the result panel after a won level. It is used either on the map, holding a map GUI
 * manager, or in the level scene, holding a level GUI manager. Load reads the game's chest drop
 * list and shows either a chest to open, a row of dropped items, or a plain win with buttons. It
 * also wires the replay and next buttons to scene loads that run from OnClose once the close
 * animation plays. The ads variant additionally offers to double a gold drop after a rewarded
 * video.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class AdsWinLevelPanel : WinLevelPanel
    {
        [SerializeField] public Text goldCount;
        [SerializeField] public Button adsBtn;
        [SerializeField] public GameObject adsShownMessage;

        /// <summary>
        /// The first gold currency entry found in the drop list. OnAdsFinished relies on it being
        /// set, and it is only wired to the button when non-null.
        /// </summary>
        private IResourceItem adsDrop;

        public override void Load(BaseGUIManager gui = null)
        {
            // In the level scene the base Load clears the drop list, so the coin drop is taken
            // first.
            LoadAdsPanel();

            base.Load(gui);
        }

        private void LoadAdsPanel()
        {
            // The foreach with break picks the first matching gold drop and ignores any later
            // ones.
            foreach (var item in Main.Instance.ChestDropList.Where(item =>
                item.ResourceType == ResourceType.Currency 
                && item.TypeId == (int)CurrencyTypeData.Type.Gold))
            {
                adsDrop = item;
                break;
            }
            if (adsDrop != null)
            {
                goldCount.text = string.Format("x{0}", adsDrop.Quantity);

                // Clearing listeners first keeps repeated loads from stacking several video
                // requests on one click.
                adsBtn.onClick.RemoveAllListeners();
                adsBtn.onClick.AddListener(() =>
                {
                    Main.Instance.appodealRewardedVideoAdListener.ShowVideo(OnAdsFinished);
                });
            }
        }
        
        public void OnAdsFinished()
        {
            // The drop's type and quantity go to ManualApplyCurrencyDrop once more. The label and
            // the matching item are then shown as doubled: a quantity of 50 displays as x100.
            Main.Instance.player.ManualApplyCurrencyDrop(adsDrop.TypeId, adsDrop.Quantity);

            // Items are matched by reference to the same drop data object, and only the first
            // match is updated.
            foreach (var item in dropParent.GetComponentsInChildren<LevelDropItem>().Where(item => item.Data == adsDrop))
            {
                item.SetX2Count();
                break;
            }

            goldCount.text = string.Format("x{0}", adsDrop.Quantity*2);

            adsBtn.gameObject.SetActive(false);

            adsShownMessage.SetActive(true);
            
            Main.Instance.player.OnWinLevelPanelAdsFinished();
        }
    }

    public class WinLevelPanel : BasePanel
    {
        [SerializeField]
        Text killedText;
        [SerializeField]
        Text savedText;
        [SerializeField]
        protected Button nextBtn;
        [SerializeField]
        protected Button replayBtn;
        [SerializeField]
        protected Transform dropChest;
        [SerializeField]
        protected RectTransform dropParent;
        protected MapGUIManager mapGUI;
        protected LevelGUIManager levelGUI;
        /// <summary>
        /// The gui argument is cast to both manager types, and at most one of them can be non-null.
        /// If it is neither type, the button handlers and the final OnClose handler do nothing.
        /// </summary>
        public virtual void Load(BaseGUIManager gui)
        {
            mapGUI = gui as MapGUIManager;
            levelGUI = gui as LevelGUIManager;
            replayBtn.onClick.AddListener(() =>
            {
                if (levelGUI != null)
                {
                    levelGUI.LevelView.Hide();
                    OnClose += Main.Instance.RestartLevelScene;
                    PlayCloseAnim();
                }
                if (mapGUI != null)
                {
                    // This assignment replaces every handler already in OnClose, including the one
                    // added at the end of Load. The level branch appends with += instead.
                    OnClose = () =>
                    {
                        Main.Instance.LoadMapScene();
						// The break leaves only the inner loop, so all chapters are scanned and a
						// later matching icon overwrites an earlier one.
						foreach(ChapterData data in ChapterData.ChapterDic.Values)
						{
							foreach(ChapterData.LocationIcon icon in data.LocationList)
							{
								if(Main.Instance.lastPlayedLocationId == icon.IconId)
								{
									Main.Instance.startLevelPanelInfo = icon;
									break;
								}
							}
						}
                    } ;
                    PlayCloseAnim();
                }
            });
            nextBtn.onClick.AddListener(() =>
            {
                if (mapGUI != null)
                {
                    mapGUI.TryHideOpenedPanel();
                }
                else if (levelGUI != null)
                {
                    levelGUI.LevelView.Hide();
                    OnClose += Main.Instance.LoadMapScene;
                    PlayCloseAnim();
                }
                
            });
            killedText.text = Main.Instance.KilledLastWin;
            savedText.text = Main.Instance.SavedLastWin;
            // Every result element starts hidden. ShowDropPanel and ShowEmptyWin reveal the
            // buttons, but the chest path does not, so the chest itself is the only way out.
            if (dropChest != null)
            {
                dropChest.gameObject.SetActive(false);
            }
            dropParent.gameObject.SetActive(false);
            replayBtn.gameObject.SetActive(false);
            nextBtn.gameObject.SetActive(false);
            if (mapGUI != null)
            {
                ShowDropPanel();
                // The curtain's click is disabled on the map so the panel can only be left through
                // its buttons.
                mapGUI.PanelCurtain.GetComponent<Button>().enabled = false;
            }
            else
            {
                if (Main.Instance.ChestDropList.Count > 0)
                {
                    
                    // When several chests dropped, only the last one is shown.
                    var dropItem = Main.Instance.ChestDropList.LastOrDefault(item => item.ResourceType == ResourceType.Chest)
                        as ChestDropData;
                    if (dropItem != null)
                    {
                        ShowDropChest(dropItem);
                    }
                    else
                    {
                        ShowDropPanel();
                        // Once the non-chest drops are displayed, the drop list and kill text are
                        // cleared so they are not shown again.
                        Main.Instance.ChestDropList.Clear();
                        Main.Instance.KilledLastWin = string.Empty;
                    }
                }
                else
                {
                    ShowEmptyWin();
                }
            }
            // This runs only on the map. It queues a one-off check for when the map opens: the
            // rate panel appears if the flag is still unset and at least three locations exist in
            // the player's location dictionary.
            OnClose += () =>
            {
                if (mapGUI == null)
                {
                    return;
                }
                mapGUI.OnOpen += () =>
                {
                    if (!Main.Instance.player.Model.showRatePanelAfterThirdLevel &&
                        Main.Instance.player.Model.LocationDict.Count >= 3)
                    {
                        mapGUI.OpenRatePanel();
                        Main.Instance.player.SaveShowRatePanelAfterThirdLevel();
                    }
                };
                mapGUI.PlayOpenAnim();
            };
        }
        
        /// <summary>
        /// Builds one prefab per displayable drop and widens the layout group by hand. The start
        /// width, each item's preferred width and both paddings are added up. For example, a start
        /// width of 0, two 80-wide items and padding of 10 and 10 give 180. Layout spacing is not
        /// added.
        /// </summary>
        void ShowDropPanel()
        {
            dropParent.gameObject.SetActive(true);
            HorizontalLayoutGroup currenciesDropP = dropParent.GetComponentInChildren<HorizontalLayoutGroup>();
            Vector2 currenciesDropSize = currenciesDropP.GetComponent<RectTransform>().sizeDelta;

            foreach (var dropItem in Main.Instance.ChestDropList)
            {
                // Chests are shown through ShowDropChest instead, and drops without a sprite are
                // skipped.
                if (dropItem.ResourceType == ResourceType.Chest
                    || dropItem.Sprite == null)
                {
                    continue;
                }

                GameObject go = Instantiate(
                    Main.Instance.Prefabs.GetGui(dropItem.ResourceType == ResourceType.Currency
                        ? "GUI/LevelCurrencyDropItem"
                        : "GUI/LevelFragmentDropItem"));

                if (go != null)
                {
                    go.transform.SetParent(currenciesDropP.transform, false);
                    LevelDropItem itemGui = go.GetComponent<LevelDropItem>();

                    itemGui.Load(dropItem);

                    currenciesDropSize.x += go.GetComponent<LayoutElement>().preferredWidth;
                    // Buff icons take their sprite's native size instead of the prefab's image
                    // size.
                    if (dropItem.ResourceType == ResourceType.Buff)
                    {
                        var image = go.GetComponentInChildren<Image>();
                        image.SetNativeSize();
                    }
                }
            }

           
            
            currenciesDropSize.x +=
                currenciesDropP.padding.left +
                currenciesDropP.padding.right;
            currenciesDropP.GetComponent<RectTransform>().sizeDelta = currenciesDropSize;
            
            replayBtn.gameObject.SetActive(true);
            nextBtn.gameObject.SetActive(true);
        }
        void ShowDropChest(ChestDropData dropItem)
        {
            dropChest.gameObject.SetActive(true);
            Transform dropChestHolder = dropChest.Find("chestHolder");
            // This falls back to a default chest prefab path when no drop data is given, though
            // Load only calls it with a non-null drop.
            var chestPrefabPath = dropItem != null ? dropItem.PrefabPath : "Chest/chest1";
            GameObject drop = Instantiate(
                Main.Instance.Prefabs.GetChest(chestPrefabPath),
                dropChestHolder);
            if (drop != null)
            {
                // Clicking the chest hides the level view and plays the close animation. OnClose
                // then calls TryLoadChestScene.
                dropChest.GetComponent<Button>().onClick.AddListener(() =>
                {
                    if (levelGUI != null)
                    {
                        levelGUI.LevelView.Hide();
                    }
                    OnClose += () => Main.Instance.TryLoadChestScene();
                    PlayCloseAnim();
                });
            }
            SoundView.Instance.LevelWin();
        }
        void ShowEmptyWin()
        {
            replayBtn.gameObject.SetActive(true);
            nextBtn.gameObject.SetActive(true);

            SoundView.Instance.LevelWin();
        }
    }
}
