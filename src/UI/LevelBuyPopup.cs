/*
 * Shows a buy popup for a buff during a level and pauses the level while it is open. It displays
 * the player's balance under currency key 2, the buff's technology price, and its title and
 * description. The buy button checks that the player can pay, buys, then calls Load again so the
 * shown balance refreshes, and finally runs the optional callback.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace UI
{
    public class LevelBuyPopup : BasePanel
    {
        [SerializeField] private Text title;
        [SerializeField] private Text description;

        [SerializeField] private Text currentCurrency;
        [SerializeField] private CurrencyIconLoader currentCurrencyIcon;
        [SerializeField] private Text currency;
        [SerializeField] private CurrencyIconLoader currencyIcon;
        [SerializeField] private Button buyBtn;
        [SerializeField] private Button closeBtn;

        public void Load(BuffTypeData data, PopupManager manager, LevelGUIManager guiManager, Action callback = null)
        {
            // The balance is read from the player's currency dictionary at key 2, so that key must
            // exist or the lookup throws.
            currentCurrencyIcon.Show(2, Main.Instance.player.Model.currencyDict[2].ToString(), currentCurrency);
            currencyIcon.ShowFirst(data.technologyPrice, currency, 1);
            guiManager.LevelView.PauseGame();

            gameObject.SetActive(true);
            title.text = data.title;
            description.text = data.description;

            // Listeners are cleared first because a successful buy calls Load again; without this,
            // each purchase would stack another handler and one later click would buy several
            // times.
            buyBtn.onClick.RemoveAllListeners();
            buyBtn.onClick.AddListener(() =>
            {
                SoundView.Instance.ButtonClick();
                // If the player cannot pay the price, the click only plays the sound and the popup
                // stays as it is.
                if (!Main.Instance.player.Model.HasPrice(data.technologyPrice.ResourceList, 1))
                {
                    return;
                }

                Main.Instance.player.Buy(data, "LevelScene", 1);
                Load(data, manager, guiManager, callback);
                if (callback != null)
                {
                    callback();
                }
            });

            closeBtn.onClick.RemoveAllListeners();
            // Closing goes through the level GUI manager rather than deactivating this object
            // directly.
            closeBtn.onClick.AddListener(() => { guiManager.TryHideOpenedPopup(); });
        }
    }
}
