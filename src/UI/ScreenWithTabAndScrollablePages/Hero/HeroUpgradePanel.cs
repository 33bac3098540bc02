/*
 * Shows a hero's level-up dialog: "level N > level N+1", an experience bar between the current and
 * next thresholds, the stat changes, and a price paid in currency 7. Level and experience come
 * from the player's hero upgrade record, defaulting to level 1 and 0 experience. The upgrade
 * button does nothing when too little currency is held. Otherwise it applies the cost as hero
 * experience, queues the hero reward panel to open on close, hides this panel and refreshes the
 * owning hero Panel.
 */
using System.Linq;
using UI;
using UnityEngine;
using UnityEngine.UI;

namespace UI.ScreenWithTabAndScrollablePages.Hero
{
    public class HeroUpgradePanel : BasePanel
    {
        [SerializeField] private Text title;
        [SerializeField] private Button closeBtn;
        [SerializeField] private Text level;
        [SerializeField] private Text points;
        [SerializeField] private Text costValue;
        [SerializeField] private RectTransform expProgressBar;
        [SerializeField] private Text experience;
        [SerializeField] private Image icon;
        [SerializeField] private Text damage;
        [SerializeField] private Text cooldown;
        [SerializeField] private Text hp;
        [SerializeField] private Text range;
        [SerializeField] private Text price;
        [SerializeField] private Button upgradeBtn;

        private int dataId;

        public void Load(int dataId, Panel panel)
        {
            this.dataId = dataId;
            var data = HeroTypeData.HeroTypeDic[dataId];
            closeBtn.onClick.AddListener(() => panel.tab.Manager.TryHideOpenedPanel());
            var currentLevel = 1;
            if (Main.Instance.player.Model.heroUpgrade.ContainsKey(dataId))
                currentLevel = Main.Instance.player.Model.heroUpgrade[dataId].Level;
            title.text = data.title;
            level.text = $"{LocaleData.instance.commonLevel} {currentLevel} > {LocaleData.instance.commonLevel} {currentLevel + 1}";
            HeroTypeData.Property prevProperty;
            // The previous threshold is entry level-1, clamped: level 1 gives entry 0, and an
            // index past the end gives the last entry.
            if (currentLevel - 1 <= 0)
                prevProperty = data.propertyList[0];
            else
                if (currentLevel - 1 >= data.propertyList.Count)
                    prevProperty = data.propertyList.Last();
                else prevProperty = data.propertyList[currentLevel - 1];
            HeroTypeData.Property nextProperty;
            // The next threshold is entry level, and the last entry is used once the index reaches
            // Count-1. With 5 entries, level 2 gives entry 2 and level 4 gives the last one.
            if (currentLevel <= 0)
                nextProperty = data.propertyList[0];
            else
                if (currentLevel >= data.propertyList.Count - 1)
                    nextProperty = data.propertyList.Last();
                else nextProperty = data.propertyList[currentLevel];
            var availableExp = 0;
            if (Main.Instance.player.Model.heroUpgrade.ContainsKey(dataId))
                availableExp = Main.Instance.player.Model.heroUpgrade[dataId].exp;
            // Experience is shown relative to the previous threshold. Thresholds 100 and 300 with
            // 180 exp give "80/200".
            experience.text = $"{availableExp - prevProperty.experience}/{nextProperty.experience - prevProperty.experience}";
            // The bar width scales the same fraction to 430, so 80/200 gives 172.
            expProgressBar.sizeDelta = new Vector2(430f * (availableExp - (float)prevProperty.experience) / (nextProperty.experience - prevProperty.experience), expProgressBar.sizeDelta.y);
            damage.text = ConcatPropertyStr(prevProperty.Damage, nextProperty.Damage);
            cooldown.text = ConcatPropertyStr(prevProperty.Cooldown / 10f, nextProperty.Cooldown / 10f);
            range.text = ControlData.instance.GetHeroRangeStr(prevProperty.Range);
            hp.text = ConcatPropertyStr(prevProperty.Hp, nextProperty.Hp);
            icon.sprite = HeroIconLoader.GetSprite(dataId, HeroIconLoader.Type.small);
            icon.SetNativeSize();
            int bookCount = 0;
            // TryGetValue leaves bookCount at 0 when the player has no entry for key 7.
            Main.Instance.player.Model.currencyDict.TryGetValue(7, out bookCount);
            // Missing experience is divided by 600 and rounded up. 120 missing needs 1, and 1250
            // missing needs 3.
            int goalBookCount = (int)Mathf.Ceil((nextProperty.experience - availableExp) / 600f);
            price.text = $"{goalBookCount}/{bookCount}";
            points.text = "+1 " + LocaleData.instance.upgradeHeroPoints;
            upgradeBtn.onClick.AddListener(() =>
            {
                // Compares the counts captured at Load; they are not re-read at click time.
                if (bookCount < goalBookCount)
                    return;
                Main.Instance.player.ApplyHeroExp(data.id, goalBookCount);
                // Queued on OnClose so the reward panel opens after the next line hides this one.
                OnClose += () => panel.tab.Manager.OpenHeroRewardPanel(dataId);
                panel.tab.Manager.TryHideOpenedPanel();
                panel.UpdateView(data, Main.Instance.player.Model.boughtHeroList.Contains(dataId));
            });
        }

        /// <summary>
        /// Same int formatting as the reward panel: 40 and 45 give "40 (+5)".
        /// </summary>
        private string ConcatPropertyStr(int current, int next)
        {
            var delta = next - current;
            if (System.Math.Abs(delta) <= 0)
                return current.ToString();
            else
                return $"{current} <color=#1F8611FF>({(delta >= 0 ? "+" : string.Empty)}{delta})</color>";
        }

        /// <summary>
        /// One decimal in the delta case, with plain ToString when the values are equal.
        /// </summary>
        private string ConcatPropertyStr(float current, float next)
        {
            var delta = next - current;
            if (System.Math.Abs(delta) <= 0.0f)
                return current.ToString();
            else
                return $"{current:0.0} <color=#1F8611FF>({(delta >= 0 ? "+" : string.Empty)}{delta:0.0})</color>";
        }
    }
}
