/*
 * Shows a hero's abilities as a row of items plus a detail area for the selected one, where the
 * player can open a locked ability or raise an opened one with hero points. Load resets the
 * selection to the first item. UpdateView then reloads every item, rebinds its click and fires the
 * selected item's click, so the detail area is drawn by LoadOpen or LoadUpgrade. After a
 * successful open or upgrade, UpdateView runs again and keeps the current selection.
 * SetNotBoughtView swaps the points line for a buy button that closes the tab manager and then
 * loads the hero scene for the panel's selected hero.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace UI.ScreenWithTabAndScrollablePages.Hero
{
    public class AbilityPanel : MonoBehaviour
    {
        [SerializeField] private PanelHeader panelTitle;
        [SerializeField] private Text title;
        [SerializeField] private Text level;
        [SerializeField] private Text description;
        [SerializeField] private Text upgradeText;
        [SerializeField] private Button upgradeBtn;
        [SerializeField] private Button openBtn;
        [SerializeField] private GameObject characteristicPanel;
        [SerializeField] private Text abilityTitle;
        [SerializeField] private Text abilityValue;
        [SerializeField] private Button buyBtn;
        [SerializeField] private GameObject completePanel;

        public Button OpenBtn => openBtn;

        /// <summary>
        /// One ability slot. Modificator holds the player's current modifier for the ability, or
        /// null when the ability is not opened.
        /// </summary>
        [System.Serializable]
        public class Item
        {
            [SerializeField] private Image icon;
            [SerializeField] private Text level;
            [SerializeField] private Button btn;
            [SerializeField] private Image selected;

            public ModificatorTypeData Modificator { get; set; }
            public Button Btn => btn;
            public Image Selected => selected;

            public void Load(HeroTypeData heroData, AbilityData data)
            {
                // With a null Modificator, the icon comes from the ability's first modifier and
                // the level label is hidden.
                Modificator = Main.Instance.player.Model.GetHeroUpgradeModificator(heroData, data);
                if (Modificator == null)
                {
                    icon.sprite = SpecialIconLoader.GetSprite(data.modificatorList[0].id);
                    icon.SetNativeSize();
                    level.gameObject.SetActive(false);
                } else
                {
                    icon.sprite = SpecialIconLoader.GetSprite(Modificator.id);
                    icon.SetNativeSize();
                    level.gameObject.SetActive(true);
                    level.text = Modificator.level.ToString();
                }
            }
        }

        [SerializeField] private List<Item> itemList = new List<Item>();
        public List<Item> ItemList => itemList;

        private Panel panel;
        /// <summary>
        /// Index into itemList of the highlighted slot. Load resets it to 0, and it is kept across
        /// UpdateView calls.
        /// </summary>
        private int selected;

        public void Load(HeroTypeData heroData, Panel panel, bool isBought)
        {
            this.panel = panel;
            selected = 0;
            UpdateView(heroData, isBought);
        }

        private void UpdateView(HeroTypeData heroData, bool isBought)
        {
            panelTitle.Load(LocaleData.instance.commonAbility);
            var abilityList = heroData.abilityList;
            // Only as many abilities as there are items are shown. Extra abilities are ignored,
            // and unused items keep their earlier content.
            for (var i = 0; i < abilityList.Count; i++)
            {
                if (itemList.Count <= i)
                    break;
                var item = itemList[i];
                var ability = abilityList[i];
                item.Load(heroData, ability);
                item.Btn.onClick.RemoveAllListeners();
                // The for variable is shared by every closure, so each iteration copies the index
                // for its own listener.
                var _index = i;
                item.Btn.onClick.AddListener(() =>
                {
                    selected = _index;
                    // Clears every highlight, then enables only the clicked one.
                    foreach (var v in itemList)
                        v.Selected.enabled = false;
                    item.Selected.enabled = true;
                    if (item.Modificator == null)
                    {
                        LoadOpen(heroData, ability.modificatorList[0], isBought);
                        return;
                    }
                    LoadUpgrade(heroData, item.Modificator, isBought);

                });
            }
            // Invoking the stored click draws the detail area for the selected slot. An empty
            // itemList makes this index throw.
            itemList[selected].Btn.onClick.Invoke();
        }

        private void LoadUpgrade(HeroTypeData heroData, ModificatorTypeData modificator, bool isBought)
        {
            // The level and characteristics are shown, while the points line and upgrade button
            // depend on isBought.
            level.gameObject.SetActive(true);
            characteristicPanel.gameObject.SetActive(true);
            upgradeText.transform.parent.gameObject.SetActive(isBought);
            completePanel.SetActive(false);
            title.text = modificator.title;
            level.text = $"{LocaleData.instance.commonLevel} {modificator.level}";
            description.text = modificator.description;
            openBtn.gameObject.SetActive(false);
            upgradeBtn.gameObject.SetActive(isBought);
            // Points default to 0 when the player has no upgrade record for this hero.
            var availablePoints = Main.Instance.player.Model.heroUpgrade.ContainsKey(heroData.id) ? Main.Instance.player.Model.heroUpgrade[heroData.id].point : 0;
            abilityTitle.text = modificator.abilityuptxt;
            var value = modificator.value;
            var delta = modificator.delta;
            // The delta is shown in green with an explicit sign: value 10 with delta 2 gives "10
            // (+2)", and with delta -2 gives "10 (-2)".
            if (delta == 0)
                abilityValue.text = value.ToString();
            else abilityValue.text = $"{value}<color=#1F8611FF> ({(delta >= 0 ? "+" + delta : delta.ToString())})</color>";
            // A null next means there is no further level, so the cost line and button are hidden
            // and completePanel is shown.
            if (modificator.next == null)
            {
                upgradeText.transform.parent.gameObject.SetActive(false);
                upgradeBtn.gameObject.SetActive(false);
                completePanel.SetActive(true);
                return;
            }
            // Shown as the next level's cost over available points, for example "3/5".
            upgradeText.text = $"{modificator.next.cost}/{availablePoints}";
            upgradeBtn.gameObject.SetActive(isBought);
            // When points are short, the button opens an UpgradeAlert for the next modifier
            // instead of upgrading.
            if(modificator.next.cost > availablePoints)
            {
                upgradeBtn.onClick.RemoveAllListeners();
                upgradeBtn.onClick.AddListener(() => panel.tab.Manager.OpenPanel<UpgradeAlert>("GUI/UpgradeAlert").Load(new UpgradeData(heroData, modificator.next), panel.tab.Manager));
                return;
            }
            upgradeBtn.enabled = true;
            upgradeBtn.onClick.RemoveAllListeners();
            // The upgrade spends through UpgradeHeroModificator, then redraws with the same
            // selection so the item shows its new level.
            upgradeBtn.onClick.AddListener(() =>
            {
                Main.Instance.player.UpgradeHeroModificator(heroData.id, modificator.next);
                UpdateView(heroData, isBought);
            });
        }

        /// <summary>
        /// Detail view for a locked ability. It hides the level and characteristics and shows the
        /// open button only when the hero is bought. It applies the same cost check as LoadUpgrade,
        /// but against the ability's first modifier.
        /// </summary>
        private void LoadOpen(HeroTypeData heroData, ModificatorTypeData modificator, bool isBought)
        {
            title.text = modificator.title;
            description.text = modificator.description;
            level.gameObject.SetActive(false);
            characteristicPanel.gameObject.SetActive(false);
            openBtn.gameObject.SetActive(isBought);
            upgradeBtn.gameObject.SetActive(false);
            upgradeText.transform.parent.gameObject.SetActive(isBought);
            completePanel.SetActive(false);
            var availablePoints = Main.Instance.player.Model.heroUpgrade.ContainsKey(heroData.id) ? Main.Instance.player.Model.heroUpgrade[heroData.id].point : 0;
            upgradeText.text = $"{modificator.cost}/{availablePoints}";
            if (modificator.cost > availablePoints)
            {
                openBtn.onClick.RemoveAllListeners();
                openBtn.onClick.AddListener(() => panel.tab.Manager.OpenPanel<UpgradeAlert>("GUI/UpgradeAlert").Load(new UpgradeData(heroData, modificator), panel.tab.Manager));
                return;
            }
            openBtn.enabled = true;
            openBtn.onClick.RemoveAllListeners();
            openBtn.onClick.AddListener(() =>
            {
                Main.Instance.player.UpgradeHeroModificator(heroData.id, modificator);
                UpdateView(heroData, isBought);
            });
        }

        public void SetNotBoughtView(bool value)
        {
            buyBtn.gameObject.SetActive(value);
            upgradeText.transform.parent.gameObject.SetActive(!value);
            if (value)
            {
                buyBtn.onClick.RemoveAllListeners();
                buyBtn.onClick.AddListener(() =>
                {
                    // The scene load is queued on the manager's OnClose before PlayCloseAnim
                    // starts, so it runs when the manager closes.
                    panel.tab.Manager.OnClose += () => Main.Instance.LoadHeroScene(panel.Selected);
                    panel.tab.Manager.PlayCloseAnim();
                });
            }
        }
    }
}
