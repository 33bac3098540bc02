/*
 * Fills a small popup with a buff's or an ability's text and wires up its buy and close buttons,
 * with one buff variant for the map screen and one for the level screen. Each buff overload
 * replaces the button listeners. After a successful Buy it calls itself again with the same
 * arguments, which refreshes the shown values and rebinds the same handlers, and then runs the
 * caller's callback. On the map, an unaffordable price closes the start-level panel and opens the
 * bank; inside a level, the click does nothing further.
 */
using System;
using GameServer;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace UI
{
    public class SmallPanel : BasePanel
	{
        [SerializeField] private Text title;
        [SerializeField] private Text currentCount;
        [SerializeField] private Text currentCurrency;
        [SerializeField] private CurrencyIconLoader currentCurrencyIcon;
        [SerializeField] private Text description;
        [SerializeField] private Text currency;
        [SerializeField] private CurrencyIconLoader currencyIcon;
        [SerializeField] private Button buyBtn;
        [SerializeField] private Button closeBtn;
        [SerializeField] private Text time;

        /// <summary>
        /// Sets only the title and description; the caller is responsible for activating the panel.
        /// </summary>
        public void Load(AbilityData ability)
        {
            title.text = ability.title;
            description.text = ability.description;
        }

        public void Load(string timeStr)
        {
            time.text = timeStr;
        }

        public void Load(BuffTypeData data, SmallPanelManager manager, MapGUIManager guiManager, Action callback = null)
        {
            guiManager.UpdateView();
            
            currencyIcon.ShowFirst(data.technologyPrice, currency);
            
            gameObject.SetActive(true);
            
            title.text = data.title;
            description.text = data.description;
            // buffDict is indexed directly, so a buff id missing from the player's dictionary
            // throws KeyNotFoundException here.
            currentCount.text = $"{LocaleData.instance.marketYouHave}: <color=#462E14FF>{Main.Instance.player.model.buffDict[data.id]}</color>";

            // Listeners are cleared before binding, so repeated loads, including the reload after
            // a purchase, leave exactly one handler and a click buys once.
            buyBtn.onClick.RemoveAllListeners();
            buyBtn.onClick.AddListener(
                () =>
                {
                    SoundView.Instance.ButtonClick();
                    
                    if (!Main.Instance.player.model.HasPrice(data.technologyPrice.ResourceList))
                    {
                        // The Hard tab is chosen whenever the price has any hard amount; for
                        // example Hard = 5 opens Hard, and Hard = 0 opens Gold.
                        Main.BankTabState bankTab = data.technologyPrice.Hard > 0
                            ? Main.BankTabState.Hard
                            : Main.BankTabState.Gold;

                        // The bank scene loads only once the start-level panel's close animation
                        // reports OnClose, so the handler is attached before PlayCloseAnim starts.
                        guiManager.StartLevelPanel.OnClose += () =>
                        {
                            Main.Instance.LoadBankScene(bankTab);
                        };
                        guiManager.StartLevelPanel.PlayCloseAnim();
                        guiManager.TryHideOpenedInfoPanel();
                        guiManager.NavigationPanel.AnimateCloseLeft();

                        return;
                    }

                    Main.Instance.player.Buy(data, "MapScene/StartLevel");
                    // Reloading with the same arguments refreshes the owned-count text and rebinds
                    // the buttons after the purchase.
                    Load(data, manager, guiManager, callback);

                    // The callback runs only after a successful purchase and the refresh; a null
                    // callback is skipped.
                    callback?.Invoke();
                }
            );

            closeBtn.onClick.RemoveAllListeners();
            closeBtn.onClick.AddListener(
                () =>
                {
                    guiManager.TryHideOpenedInfoPanel();
                }
            );
        }

        public void Load(BuffTypeData data, SmallPanelManager manager, LevelGUIManager guiManager, Action callback = null)
        {
            // Shows the player's balance for currency id 2; currencyDict must contain that key, or
            // the indexer throws.
            currentCurrencyIcon.Show(2, Main.Instance.player.model.currencyDict[2].ToString(), currentCurrency);
            currencyIcon.ShowFirst(data.technologyPrice, currency);

            // The game is paused before the panel is shown.
            guiManager.LevelView.PauseGame();
            
            gameObject.SetActive(true);
            
            title.text = data.title;
            description.text = data.description;

            buyBtn.onClick.RemoveAllListeners();
            buyBtn.onClick.AddListener(
                () =>
                {
                    SoundView.Instance.ButtonClick();
                    
                    // Inside a level, an unaffordable click only plays the sound and returns,
                    // without redirecting anywhere.
                    if (!Main.Instance.player.model.HasPrice(data.technologyPrice.ResourceList))
                    {
                        return;
                    }
                    
                    Main.Instance.player.Buy(data, "LevelScene");
                    // This reload pauses again and re-reads the currency 2 balance, so the shown
                    // balance reflects the purchase.
                    Load(data, manager, guiManager, callback);

                    callback?.Invoke();
                }
            );

            closeBtn.onClick.RemoveAllListeners();
            closeBtn.onClick.AddListener(
                () =>
                {
                    guiManager.TryHideOpenedInfoPanel();
                }
            );
        }
	}
}
