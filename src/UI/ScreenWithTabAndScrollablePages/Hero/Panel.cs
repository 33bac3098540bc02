/*
 * Shows one hero's stats, experience bar, abilities and animated preview, with arrow buttons that
 * step through all heroes. Load fills the view from HeroTypeData and the player model, then
 * rebinds every button because it is called again on each scroll. Each Load creates a new preview
 * page. If a page is already on screen, Load locks the tab manager's interaction and triggers the
 * old page's Hide animation. OnScrollAnimFinish then destroys the old page, promotes the new one
 * and unlocks input, so scroll clicks are ignored while a swap is pending.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace UI.ScreenWithTabAndScrollablePages.Hero {
    public class Panel : BasePanel {
        /// <summary>
        /// Moved down or up by one by the left and right arrows, before the scroll itself is
        /// attempted.
        /// </summary>
        public int Selected { get; private set; }

        #region UI
        [SerializeField]
        private PanelHeader title;

        [SerializeField]
        private Text level, damage, cooldown, hp, range, experience;

        [SerializeField]
        private Button leftBtn, rightBtn;
        [SerializeField]
        private List<Image> leftBtnImageList, rightBtnImageList;
        [SerializeField]
        private Transform heroPreviewParent;
        [SerializeField]
        private Material greyScale;
        [SerializeField]
        private Image expProgressBar;

        [SerializeField]
        private Button infoBtn;
        [SerializeField]
        private AbilityPanel abilityPanel;
        [SerializeField]
        private Button upgradeBtn;

        [SerializeField]
        private GameObject notBoughtObject;
        #endregion


        /// <summary>
        /// currentPage is the preview on screen and nextPage the one most recently created; they
        /// are different objects only while a swap animation is pending.
        /// </summary>
        private HeroGUIPage currentPage, nextPage;

        public BaseTab tab;
        /// <summary>
        /// Key into HeroTypeData.HeroTypeDic for the hero shown; UpdateView, SetButtons and
        /// OnScrollClick all read it, so Load sets it before calling them.
        /// </summary>
        int dataId;
        public override void Load(int dataId, BaseTab tab) {
            this.tab = tab;
            this.dataId = dataId;

            HeroTypeData data = HeroTypeData.HeroTypeDic[dataId];

            title.Load(data.title);

            // Load runs again on every scroll, so each button's listeners are cleared before
            // rebinding; otherwise one click would fire the handlers of every earlier Load.
            leftBtn.onClick.RemoveAllListeners();
            leftBtn.onClick.AddListener(delegate {
                Selected--;
                OnScrollClick(-1);
            });
            rightBtn.onClick.RemoveAllListeners();
            rightBtn.onClick.AddListener(delegate {
                Selected++;
                OnScrollClick(1);
            });

            LoadPreview(dataId);

            SetButtons();

            infoBtn.onClick.RemoveAllListeners();
            infoBtn.onClick.AddListener(() => tab.Manager.OpenPanel<InfoPanel>("GUI/UpgradePanelHeroInfo").Load(data, tab.Manager));

            upgradeBtn.onClick.RemoveAllListeners();
            upgradeBtn.onClick.AddListener(() => tab.Manager.OpenPanel<HeroUpgradePanel>("GUI/HeroUpgradePanel").Load(data.id, this));

            // Heroes missing from boughtHeroList hide the experience row and show the not-bought
            // marker instead.
            SetNotBoughtView(!Main.Instance.player.Model.boughtHeroList.Contains(data.id));

            UpdateView(data, Main.Instance.player.Model.boughtHeroList.Contains(data.id));
        }

        private void SetNotBoughtView(bool value) {
            experience.transform.parent.gameObject.SetActive(!value);
            abilityPanel.SetNotBoughtView(value);
            notBoughtObject.SetActive(value);
        }

        public void UpdateView(HeroTypeData data, bool isBought) {
            // A hero with no heroUpgrade entry is treated as level 1 with 0 experience.
            int heroLevel = 1;
            if (Main.Instance.player.Model.heroUpgrade.ContainsKey(dataId)) {
                heroLevel = Main.Instance.player.Model.heroUpgrade[dataId].Level;
            }

            level.text = string.Format("{0} {1}", LocaleData.instance.commonLevel, heroLevel);

            HeroTypeData.Property current;
            // Level L uses propertyList[L - 1], clamped to the list bounds; for example, level 3
            // reads index 2 and level 0 reads index 0.
            if (heroLevel - 1 <= 0) {
                current = data.propertyList[0];
            } else if (heroLevel - 1 >= data.propertyList.Count) {
                current = data.propertyList.Last();
            } else {
                current = data.propertyList[heroLevel - 1];
            }
            // The upgrade button's parent is hidden once the level reaches the number of property
            // entries, which is the top level.
            upgradeBtn.transform.parent.gameObject.SetActive(heroLevel < data.propertyList.Count);
            HeroTypeData.Property next;
            // next is the entry one above current, clamped to the list, so at the top level next
            // and current are the same entry and every stat delta is zero.
            if (heroLevel <= 0) {
                next = data.propertyList[0];
            } else if (heroLevel >= data.propertyList.Count) {
                next = data.propertyList.Last();
            } else {
                next = data.propertyList[heroLevel];
            }

            int exp = 0;
            if (Main.Instance.player.Model.heroUpgrade.ContainsKey(this.dataId)) {
                exp = Main.Instance.player.Model.heroUpgrade[this.dataId].exp;
            }
            // Experience is shown relative to the current level's threshold; with thresholds 100
            // and 250 and exp 160, the text is "60/150" and the bar fill is 0.4.
            experience.text = string.Format("{0}/{1}", exp - current.experience, next.experience - current.experience);
            expProgressBar.fillAmount = (exp - current.experience) / (float)(next.experience - current.experience);

            damage.text = string.Format("{0} <color=#4D341BFF>{1}</color>", LocaleData.instance.DmgShort, ConcatPropertyStr(current.Damage, next.Damage));
            // Cooldown is stored in tenths, so 15 is shown as 1.5.
            cooldown.text = string.Format("{0} <color=#4D341BFF>{1}</color>", LocaleData.instance.SpdShort, ConcatPropertyStr(current.Cooldown / 10f, next.Cooldown / 10f));
            // Range shows only the current value, formatted by ControlData, with no change against
            // the next level.
            range.text = string.Format("{0} <color=#4D341BFF>{1}</color>", LocaleData.instance.RngShort, ControlData.instance.GetHeroRangeStr(current.Range));
            hp.text = string.Format("{0} <color=#4D341BFF>{1}</color>", LocaleData.instance.HpShort, ConcatPropertyStr(current.Hp, next.Hp));
            abilityPanel.Load(data, this, isBought);
        }

        private void OnScrollClick(int delta) {
            // Set by LoadPreview while the old preview hides, so clicks during a swap do nothing.
            if (tab.Manager.IteractionLocked)
                return;

            // The key order of HeroTypeDic defines the scroll order; SetButtons uses the same list
            // to disable the arrows at either end.
            var list = HeroTypeData.HeroTypeDic.Keys.ToList();
            int newId = list[list.IndexOf(dataId) + delta];
            Load(newId, tab);
        }

        private void SetButtons() {
            var list = HeroTypeData.HeroTypeDic.Keys.ToList();

            // On the first hero the left arrow and its animator are switched off and its images
            // turn grey; otherwise the material is reset to null, which restores the default look.
            if (list.IndexOf(dataId) == 0) {
                leftBtn.animator.enabled = leftBtn.enabled = false;
                foreach (var img in leftBtnImageList) {
                    img.material = greyScale;
                }
            } else {
                leftBtn.animator.enabled = leftBtn.enabled = true;
                foreach (var img in leftBtnImageList) {
                    img.material = null;
                }
            }
            if (list.IndexOf(dataId) == list.Count - 1) {
                rightBtn.animator.enabled = rightBtn.enabled = false;
                foreach (var img in rightBtnImageList) {
                    img.material = greyScale;
                }
            } else {
                rightBtn.animator.enabled = rightBtn.enabled = true;
                foreach (var img in rightBtnImageList) {
                    img.material = null;
                }
            }
        }

        private string ConcatPropertyStr(int current, int next) {
            int delta = next - current;
            // An unchanged value prints alone; 10 going to 12 prints "10 (+2)" in green, and 12
            // going to 10 prints "12 (-2)".
            if (Math.Abs(delta) <= 0) {
                return current.ToString();
            }
            return string.Format("{0} <color=#1F8611FF>({1}{2})</color>", current, delta >= 0 ? "+" : string.Empty, delta);
        }
        private string ConcatPropertyStr(float current, float next) {
            float delta = next - current;
            if (Math.Abs(delta) <= 0f) {
                return current.ToString();
            }
            // The float version prints one decimal place, so 1.5 going to 1.2 prints "1.5 (-0.3)".
            return string.Format("{0:0.0} <color=#1F8611FF>({1}{2:0.0})</color>", current, delta >= 0 ? "+" : string.Empty, delta);
        }

        private void LoadPreview(int id) {
            // A fresh preview is built on every Load, including scrolls; the old one is destroyed
            // only in OnScrollAnimFinish.
            nextPage = Instantiate(Main.Instance.Prefabs.GetGui("GUI/HeroPreview")).GetComponent<HeroGUIPage>();
            nextPage.Load(this);
            nextPage.transform.SetParent(heroPreviewParent, false);
            // Putting the new page first among its siblings draws it behind the page still on
            // screen while that page hides.
            nextPage.transform.SetAsFirstSibling();
            nextPage.Preview.sprite = HeroIconLoader.GetSprite(id, HeroIconLoader.Type.big);
            nextPage.Preview.SetNativeSize();
            nextPage.Animator.SetTrigger("Show");

            if (!Main.Instance.player.Model.boughtHeroList.Contains(id)) {
                nextPage.Preview.material = greyScale;
            }

            // On the first Load there is nothing to hide, so the new page becomes current at once
            // and input stays unlocked.
            if (currentPage != null) {
                tab.Manager.IteractionLocked = true;
                currentPage.Animator.SetTrigger("Hide");
            } else {
                currentPage = nextPage;
            }
        }

        /// <summary>
        /// Completes the swap started by LoadPreview: unlocks input, destroys the page that was
        /// hiding and makes the new page current.
        /// </summary>
        public void OnScrollAnimFinish() {
            tab.Manager.IteractionLocked = false;
            Destroy(currentPage.gameObject);
            currentPage = nextPage;
        }
    }
}
