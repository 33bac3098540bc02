/*
 * Popup that shows what an upgrade costs, how much of each cost the player holds, and a button
 * leading to where the missing resource can be obtained. Load picks the preview icon, fills the
 * fragment and currency counters, and chooses one action view by priority. The action view sets
 * the message and rebinds the chest button. The play button finds the chapter of the last opened
 * location and sends the player to the map. Each navigation registers a scene load on the
 * manager's OnClose, then hides the panel and plays the close animation.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace UI {
    public class UpgradeAlert : BasePanel {
        #region UI
        [SerializeField]
        private PanelHeader title;
        [SerializeField]
        private Image previewIcon;
        [SerializeField]
        private Text currencyCount;
        [SerializeField]
        private Text fragmentCount;
        [SerializeField]
        private Text heroAbilityCount;

        [SerializeField]
        private Image heroAbilityIcon;
        [SerializeField]
        private Image fragmentIcon;
        [SerializeField]
        private CurrencyIconLoader currencyIcon;

        [SerializeField]
        private Button closeBtn;

        [SerializeField]
        private Button chestBtn;

        [SerializeField]
        private Button playBtn;
        [SerializeField]
        private Text message;

        [SerializeField]
        private Text bankBtnText;
        #endregion

        /// <summary>
        /// Counter colours: green when the player holds enough of a cost and red when not.
        /// </summary>
        private string redHex = "#B62C11FF";
        private string greenHex = "#2E9900FF";

        public void Load(UpgradeData data, BaseGUIManager manager) {
            title.Load(data.title);

            // Icon priority: a hero-ability upgrade uses its own big sprite, then the tower icon,
            // then the buff icon looked up by id.
            if (data.modificatorData != null) {
                previewIcon.sprite = data.bigSprite;
            } else if (data.towerData != null) {
                previewIcon.sprite = TowerIconLoader.GetSprite(data.towerData.Id, TowerIconLoader.Type.preview);
            } else {
                previewIcon.sprite = BuffIconLoader.GetSprite(data.id, BuffIconLoader.Type.preview);
            }
            previewIcon.SetNativeSize();

            PlayerController player = Main.Instance.player;

            // Only the first fragment entry of the price is shown; the counter reads
            // "held/needed", with held counted as 0 when the fragment type is absent.
            if (data.technologyPrice != null && data.technologyPrice.Fragment.Any()) {
                fragmentCount.gameObject.SetActive(true);
                fragmentIcon.gameObject.SetActive(true);
                var item = data.technologyPrice.Fragment.First();

                bool enought = player.Model.fragmentDict.ContainsKey(item.TypeId) && player.Model.fragmentDict[item.TypeId] >= item.Quantity;
                int hasFragment = player.Model.fragmentDict.ContainsKey(item.TypeId) ? player.Model.fragmentDict[item.TypeId] : 0;
                int needFragment = item.Quantity;

                string hasCountText = FormatDigits(hasFragment);
                string needCountText = FormatDigits(needFragment);

                fragmentCount.text = string.Format("<color=" + (enought ? this.greenHex : this.redHex) + ">{0}</color>/{1}", hasCountText, needCountText);
                fragmentIcon.sprite = FragmentIconLoader.GetSprite(item.TypeId);
                fragmentIcon.SetNativeSize();
            } else {
                fragmentCount.gameObject.SetActive(false);
                fragmentIcon.gameObject.SetActive(false);
            }

            // A positive leftedTimestamp means an upgrade is already running; the currency row
            // then shows the cost to finish it, in currency type 2, instead of the technology
            // price.
            if (data.leftedTimestamp > 0) {
                currencyCount.gameObject.SetActive(true);
                currencyIcon.gameObject.SetActive(true);
                int completeUpgradePrice = data.upgradeHardCount;

                bool hard = player.Model.currencyDict.ContainsKey(2) && player.Model.currencyDict[2] >= completeUpgradePrice;
                int hasCurrency = player.Model.currencyDict.ContainsKey(2) ? player.Model.currencyDict[2] : 0;
                int needCurrency = completeUpgradePrice;

                string hasCountText = FormatDigits(hasCurrency);
                string needCountText = FormatDigits(needCurrency);

                currencyCount.text = string.Format("<color=" + (hard ? this.greenHex : this.redHex) + ">{0}</color>/{1}", hasCountText, needCountText);
                currencyIcon.Load(2);
            } else if (data.technologyPrice != null && data.technologyPrice.Currency.Any()) {
                currencyCount.gameObject.SetActive(true);
                currencyIcon.gameObject.SetActive(true);
                // The first currency entry of the price is used, the same way as for fragments.
                var item = data.technologyPrice.Currency.FirstOrDefault();

                bool hard = player.Model.currencyDict.ContainsKey(item.TypeId) && player.Model.currencyDict[item.TypeId] >= item.Quantity;
                int hasCurrency = player.Model.currencyDict.ContainsKey(item.TypeId) ? player.Model.currencyDict[item.TypeId] : 0;
                int needCurrency = item.Quantity;

                string hasCountText = FormatDigits(hasCurrency);
                string needCountText = FormatDigits(needCurrency);

                currencyCount.text = string.Format("<color=" + (hard ? this.greenHex : this.redHex) + ">{0}</color>/{1}", hasCountText, needCountText);
                currencyIcon.Load(item.TypeId);
            } else {
                currencyCount.gameObject.SetActive(false);
                currencyIcon.gameObject.SetActive(false);
            }

            closeBtn.onClick.RemoveAllListeners();
            closeBtn.onClick.AddListener(() => manager.TryHideOpenedPanel());



            // Checked in this order; the hero-ability case comes first because UpgradeData's hero
            // constructor leaves technologyPrice unset and the later checks read it. If no check
            // matches, the message and chest button keep whatever they already held.
            if (data.heroData != null && data.modificatorData != null) {
                SetHeroAbilityView(data.heroData, data.modificatorData);
            } else if (data.leftedTimestamp > 0 && !Main.Instance.player.Model.EnougthHard(data.upgradeHardCount)) {
                SetRubyView();
            } else if (!Main.Instance.player.Model.HasFragment(data.technologyPrice.ResourceList)) {
                SetChestView();
            } else if (!Main.Instance.player.Model.HasGold(data.technologyPrice.ResourceList)) {
                SetGoldView();
            } else if (!Main.Instance.player.Model.HasRuby(data.technologyPrice.ResourceList)) {
                SetRubyView();
            }

            playBtn.onClick.RemoveAllListeners();
            playBtn.onClick.AddListener(() => {
                // break leaves only the inner loop, so scanning continues through the remaining
                // chapters, and the last chapter holding the id is the one stored in Main.
                int lastId = player.Model.GetLastOpenedLocation();
                foreach (var chapter in ChapterData.ChapterDic.Values) {
                    foreach (ChapterData.LocationIcon icon in chapter.LocationList) {
                        if (lastId == icon.IconId) {
                            Main.Instance.ChapterId = chapter.Id;
                            Main.Instance.startLevelPanelInfo = icon;
                            break;
                        }
                    }
                }

                // The scene change is queued on OnClose so it runs after the close sequence that
                // the next two calls start.
                manager.OnClose += () => { Main.Instance.LoadMapScene(); };

                manager.TryHideOpenedPanel();
                manager.PlayCloseAnim();
            });
        }

        /// <summary>
        /// Values up to 999 print as they are; larger ones are divided by 1000 and keep at most one
        /// decimal. For example, 12345 gives "12.3", 5000 gives "5", and 150000 gives "150" because
        /// whole parts of three or more digits drop the decimal. The localized thousand suffix is
        /// appended to each of these.
        /// </summary>
        private string FormatDigits(int value) {
            if (value <= 999) {
                return value.ToString();
            } else {
                var str = (value / 1000.0f).ToString();
                if (str.Contains(".")) {
                    var parts = str.Split(".".ToCharArray());
                    if (parts.Length > 1) {
                        parts[1] = parts[1].Substring(0, 1);
                        // A decimal that is 0 after truncation is dropped, so 2040 prints as "2"
                        // rather than "2.0".
                        if (parts[1] == "0" || parts[0].Length > 2) {
                            str = parts[0];
                        } else {
                            str = parts[0] + "." + parts[1];
                        }
                    }
                }
                return string.Format("{0}" + LocaleData.instance.commonThousand, str);
            }
        }

        private void SetChestView() {
            message.text = LocaleData.instance.upgradeAlertMessage;
            bankBtnText.text = LocaleData.instance.upgradeAlertChestBtn;
            chestBtn.onClick.RemoveAllListeners();
            chestBtn.onClick.AddListener(() => {
                this.manager.OnClose += () => { Main.Instance.LoadBankScene(Main.BankTabState.chest); };
                manager.TryHideOpenedPanel();
                manager.PlayCloseAnim();
            });
        }

        /// <summary>
        /// Hides the chest button and shows the ability counter as "cost/current points", with
        /// points counted as 0 for a hero that has no upgrade entry.
        /// </summary>
        private void SetHeroAbilityView(HeroTypeData heroData, ModificatorTypeData modificator) {
            message.text = LocaleData.instance.upgradeAlertFastHeroAbility;
            chestBtn.gameObject.SetActive(false);
            heroAbilityCount.gameObject.SetActive(true);
            heroAbilityIcon.gameObject.SetActive(true);

            int currentPoints = Main.Instance.player.Model.heroUpgrade.ContainsKey(heroData.id) ? Main.Instance.player.Model.heroUpgrade[heroData.id].point : 0;
            heroAbilityCount.text = string.Format("{0}/{1}", modificator.cost, currentPoints);
        }

        /// <summary>
        /// Same flow as SetChestView, but it opens the bank on the soft-currency tab.
        /// </summary>
        private void SetGoldView() {
            message.text = LocaleData.instance.upgradeAlertFastGold;
            bankBtnText.text = LocaleData.instance.upgradeAlertBankBtn;
            chestBtn.onClick.RemoveAllListeners();
            chestBtn.onClick.AddListener(() => {
                this.manager.OnClose += () => { Main.Instance.LoadBankScene(Main.BankTabState.soft); };

                manager.TryHideOpenedPanel();
                manager.PlayCloseAnim();
            });
        }

        /// <summary>
        /// Used both when an upgrade rush is unaffordable and when the price's ruby check fails; it
        /// opens the bank on the hard-currency tab.
        /// </summary>
        private void SetRubyView() {
            message.text = LocaleData.instance.upgradeAlertFastRuby;
            bankBtnText.text = LocaleData.instance.upgradeAlertBankBtn;
            chestBtn.onClick.RemoveAllListeners();
            chestBtn.onClick.AddListener(() => {
                this.manager.OnClose += () => { Main.Instance.LoadBankScene(Main.BankTabState.hard); };

                manager.TryHideOpenedPanel();
                manager.PlayCloseAnim();
            });
        }
    }
}
