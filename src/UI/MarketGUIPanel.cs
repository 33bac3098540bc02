/*
 * Shows the chosen buff's price with buy and close buttons. Load rebinds both buttons for the
 * given buff. Buying checks affordability first; if the player is short, it closes the market and
 * heads to the bank instead. A successful buy updates the player, trader and views, then invokes
 * onBuy. Closing returns the panel to its empty state and clears the manager's selection.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
	public class MarketGUIPanel : MonoBehaviour
	{
		[SerializeField]
		GameObject emtpyPanel;
		[SerializeField]
		GameObject fullPanel;
        [SerializeField]
        Text currency;
        [SerializeField]
        CurrencyIconLoader currencyIcon;
        [SerializeField]
		Button buyBtn;
		[SerializeField]
		Button closeBtn;
		[SerializeField]
		MarketGUIManager manager;
        public Button BuyBtn
        {
            get
            {
                return buyBtn;
            }
        }
        public void Load(BuffTypeData data, System.Action onBuy)
		{
            currencyIcon.ShowFirst(data.technologyPrice, currency, 1);
            // During the market tutorial the price label reads 0, and the same flag is passed on
            // to Buy.
            var isTutorial = manager.TutorialScenarios is UI.Tutorial.MarketSceneScenario;
            if (isTutorial)
            {
                currency.text = "0";
            }
            emtpyPanel.SetActive(false);
			fullPanel.SetActive(true);
			manager.Trader.SetBuffInfo(data);

			// Clearing first leaves only the handler for the latest buff, since Load runs on every
			// item click.
			buyBtn.onClick.RemoveAllListeners();
			buyBtn.onClick.AddListener(delegate
            {
                if (!Main.Instance.player.Model.HasPrice(data.technologyPrice.Currency, 1))
                {
                    // Loading the bank scene is hooked to the manager's OnClose before the close
                    // animation is started.
                    manager.OnClose += () => {
                        Main.Instance.LoadBankScene(Main.BankTabState.hard);
                    };
                    manager.PlayCloseAnim();
                    FindObjectOfType<NavigationPanelGUI>().Close();
                    return;
                }
                Main.Instance.player.Buy(data, "MarketScene", 1, isTutorial);
                manager.Trader.HideBuffInfo(false);
                manager.Trader.Play(Trader.CharAnimAction.OnBuy);
                manager.UpdateView();
                manager.Trader.SetBuffCount(data);
                if (onBuy != null)
                {
                    onBuy();
                }
            });
			closeBtn.onClick.RemoveAllListeners();
			closeBtn.onClick.AddListener(delegate
			{
				emtpyPanel.SetActive(true);
				fullPanel.SetActive(false);
				manager.SelectedItem.SetSelected(false);
				manager.SelectedItem = null;
				manager.Trader.HideBuffInfo(true);
				manager.Trader.Play(Trader.CharAnimAction.Sad);
			});
		}

	}
}
