/*
 * Shows the details of the hero selected in HeroGUIManager. Load stores the manager and starts the
 * two upgrade animations; OnUpdateAnimFinish then fills title, description, stats and ability
 * buttons from manager.CurrentItem.Data and picks the buy, select or deselect panel. Button
 * handlers buy with game currency or start a store purchase, save or clear the chosen hero, and
 * call manager.UpdateView, which reloads this panel. onUpdateAnim is a one-shot callback run after
 * the refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UI
{
    public class HeroGUIPanel : MonoBehaviour
    {
        /// <summary>
        /// Cleared after each OnUpdateAnimFinish, so a listener fires once and must be set again
        /// for the next refresh.
        /// </summary>
        public Action onUpdateAnim;

        [SerializeField] PanelHeader title;
        [SerializeField] Text description;
        [SerializeField] Text currency;
        [SerializeField] Button buyBtn;
        [SerializeField] Button selectBtn;
        [SerializeField] Button deselectBtn;
        [SerializeField] CurrencyIconLoader currencyIcon;

        [SerializeField] GameObject buyPanel;
        [SerializeField] GameObject selectPanel;
        [SerializeField] GameObject deselectPanel;

        [SerializeField] List<Button> abilityBtnList;
        [SerializeField] Animator upgradeAnimator;
        [SerializeField] Animator bottomUpgradeAnimator;
        [SerializeField] GameObject abilityPanel;
        [SerializeField] Text damage;
        [SerializeField] Text cooldown;
        [SerializeField] Text hp;
        [SerializeField] Text range;
        [SerializeField] GameObject buyForHard;
        [SerializeField] GameObject buyForMoney;
        [SerializeField] Text money;

        HeroGUIManager manager;

        public Button BuyBtn
        {
            get
            {
                return buyBtn;
            }
        }

        public Button SelectBtn
        {
            get
            {
                return selectBtn;
            }
        }

        public void Load(HeroGUIManager manager)
        {
            this.manager = manager;
            // Only the animations start here; the shown details change when OnUpdateAnimFinish
            // runs.
            upgradeAnimator.SetTrigger("Animate");
            bottomUpgradeAnimator.SetTrigger("Animate");
        }

        public void OnUpdateAnimFinish()
        {
            var d = manager.CurrentItem.Data;

            title.Load(d.title);
            description.text = d.description;

            UpdateView(d);

            // All ability buttons are hidden first and only those with an icon are shown again, so
            // buttons left from a previous hero disappear.
            foreach (var btn in abilityBtnList)
                btn.gameObject.SetActive(false);

            var abilities = d.abilityList;
            abilityPanel.SetActive(false);

            // The buy view is set first and replaced below when the hero is selected or bought. An
            // empty packId means a game-currency price; otherwise the hero is a store product.
            SetBuyView(manager, string.IsNullOrEmpty(d.packId), d);

            foreach (var a in abilities)
            {
                var i = abilities.IndexOf(a);

                // Abilities beyond the number of buttons are dropped. Example: three buttons and
                // five abilities show at most the first three.
                if (abilityBtnList.Count < i + 1)
                    break;

                // Only the first modificator's id picks the icon; an ability without one gets no
                // button, and the ability panel stays hidden if none have one.
                var m = a.modificatorList[0];

                if (SpecialIconLoader.GetSprite(m.id) == null)
                    continue;

                abilityPanel.SetActive(true);
                var abilityBtn = abilityBtnList[i];
                abilityBtn.gameObject.SetActive(true);
                abilityBtn.transform.GetChild(0).GetComponent<Image>().sprite = SpecialIconLoader.GetSprite(m.id);
                abilityBtn.onClick.RemoveAllListeners();

                var ability = a;

                abilityBtn.onClick.AddListener(() =>
                {
                    SoundView.Instance.ButtonClick();
                    manager.OpenPopup<PopupManager>("GUI/AbilityPopup", false, true)
                        .Load(abilityBtn.transform, ability, -1, true);
                });
            }

            if (manager.CurrentItem.IsSelected)
                SetSelectedView(manager);
            else if (manager.CurrentItem.IsBought)
                SetBoughtView(manager);

            if (onUpdateAnim != null)
                onUpdateAnim();

            onUpdateAnim = null;
        }

        void SetBuyView(HeroGUIManager manager, bool forHard, HeroTypeData data)
        {
            buyPanel.SetActive(true);
            selectPanel.SetActive(false);
            deselectPanel.SetActive(false);

            buyForHard.SetActive(forHard);
            buyForMoney.SetActive(!forHard);

            if (forHard)
            {
                currencyIcon.ShowFirst(manager.CurrentItem.Data.price, currency);

                buyBtn.onClick.RemoveAllListeners();
                buyBtn.onClick.AddListener(() =>
                {
                    SoundView.Instance.ButtonClick();

                    // If the player cannot pay, the screen closes and, once closed, the bank scene
                    // opens on its hard-currency tab.
                    if (Main.Instance.player.Model.HasPrice(manager.CurrentItem.Data.price.Currency))
                    {
                        Main.Instance.player.Buy(manager.CurrentItem.Data, "HeroScene");
                        manager.UpdateView();
                    }
                    else
                    {
                        manager.OnClose += () => Main.Instance.LoadBankScene(Main.BankTabState.hard);
                        manager.PlayCloseAnim();
                    }
                });
            }
            else
            {
                // Store heroes show the price string the purchaser returns for packId.
                money.text = Main.Instance.purchaser.GetPriceString(data.packId);
                buyBtn.onClick.RemoveAllListeners();
                buyBtn.onClick.AddListener(() =>
                {
                    SoundView.Instance.ButtonClick();
                    Main.Instance.purchaser.BuyProductID(data.packId);
                });
            }
        }

        void SetBoughtView(HeroGUIManager manager)
        {
            buyPanel.SetActive(false);
            selectPanel.SetActive(true);
            deselectPanel.SetActive(false);

            selectBtn.onClick.RemoveAllListeners();
            selectBtn.onClick.AddListener(() =>
            {
                SoundView.Instance.ButtonClick();
                Main.Instance.player.SaveHero(manager.CurrentItem.Data.id);
                manager.UpdateView();
            });
        }

        void SetSelectedView(HeroGUIManager manager)
        {
            buyPanel.SetActive(false);
            selectPanel.SetActive(false);
            deselectPanel.SetActive(true);

            deselectBtn.onClick.RemoveAllListeners();
            deselectBtn.onClick.AddListener(() =>
            {
                SoundView.Instance.ButtonClick();
                // Saving -1 clears the chosen hero, so none is selected.
                Main.Instance.player.SaveHero(-1);
                manager.UpdateView();
            });
        }

        void UpdateView(HeroTypeData data)
        {
            // Heroes without an upgrade entry count as level 1. Level 1 or lower uses the first
            // property row, levels past the list use the last. Example: three rows and level 5
            // give the third row; level 2 gives the second.
            int lvl = 1;

            if (Main.Instance.player.Model.heroUpgrade.ContainsKey(data.id))
                lvl = Main.Instance.player.Model.heroUpgrade[data.id].Level;

            HeroTypeData.Property p;

            if (lvl - 1 <= 0)
                p = data.propertyList[0];
            else if (lvl - 1 >= data.propertyList.Count)
                p = data.propertyList.Last<HeroTypeData.Property>();
            else
                p = data.propertyList[lvl - 1];

            damage.text = p.Damage.ToString();
            // Cooldown is stored in tenths; 25 shows as 2.5.
            cooldown.text = string.Format("{0:0.0}", p.Cooldown / 10f);
            range.text = ControlData.instance.GetHeroRangeStr(p.Range);
            hp.text = p.Hp.ToString();
        }
    }
}
