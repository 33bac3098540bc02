/*
 * Shows what a hero gained at its current level: the level, the stat changes between the previous
 * and current property entries, a "+1" upgrade-points line and the hero's big icon. Load reads the
 * level from the player's hero upgrade record and defaults to 1 when there is none. It clamps both
 * property indices into the hero's property list and formats each stat with ConcatPropertyStr. The
 * get button only hides the opened panel.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class HeroRewardPanel : BasePanel
    {
        [SerializeField] private Text level;
        [SerializeField] private Text points;
        [SerializeField] private Text damage;
        [SerializeField] private Text cooldown;
        [SerializeField] private Text hp;
        [SerializeField] private Text range;
        [SerializeField] private Button getBtn;
        [SerializeField] private Image preview;

        private int dataId;

        public void Load(int dataId, BaseGUIManager guiManager)
        {
            this.dataId = dataId;
            var heroData = HeroTypeData.HeroTypeDic[dataId];
            var currentLevel = 1;
            if (Main.Instance.player.Model.heroUpgrade.ContainsKey(dataId))
                currentLevel = Main.Instance.player.Model.heroUpgrade[dataId].Level;
            level.text = currentLevel.ToString();
            HeroTypeData.Property prevProperty;
            // Previous stats use index level-2, clamped to the list. Levels 1 and 2 give entry 0,
            // level 5 gives entry 3, and any index past the end gives the last entry.
            if (currentLevel - 2 <= 0)
                prevProperty = heroData.propertyList[0];
            else
            if (currentLevel - 2 >= heroData.propertyList.Count)
                prevProperty = heroData.propertyList.Last();
            else prevProperty = heroData.propertyList[currentLevel - 2];
            HeroTypeData.Property nextProperty;
            // Current stats use index level-1. Level 1 gives entry 0, and the last entry is used
            // once the index reaches Count-1. With 4 entries, level 3 gives entry 2 and level 4
            // gives the last one.
            if (currentLevel - 1 <= 0)
                nextProperty = heroData.propertyList[0];
            else
            if (currentLevel - 1 >= heroData.propertyList.Count - 1)
                nextProperty = heroData.propertyList.Last();
            else nextProperty = heroData.propertyList[currentLevel - 1];
            damage.text = $"{LocaleData.instance.Dmg} <color=#4D341BFF>{ConcatPropertyStr(prevProperty.Damage, nextProperty.Damage)}</color>";
            // Cooldown is stored in tenths, so it is divided by 10 and shown with one decimal.
            cooldown.text = $"{LocaleData.instance.Spd} <color=#4D341BFF>{ConcatPropertyStr(prevProperty.Cooldown / 10f, nextProperty.Cooldown / 10f)}</color>";
            // Range shows only the previous value, with no delta.
            range.text = $"{LocaleData.instance.Rng} <color=#4D341BFF>{ControlData.instance.GetHeroRangeStr(prevProperty.Range)}</color>";
            hp.text = $"{LocaleData.instance.Hp} <color=#4D341BFF>{ConcatPropertyStr(prevProperty.Hp, nextProperty.Hp)}</color>";
            points.text = "+1 " + LocaleData.instance.upgradeHeroPoints;
            getBtn.onClick.AddListener(() => guiManager.TryHideOpenedPanel());
            preview.sprite = HeroIconLoader.GetSprite(dataId, HeroIconLoader.Type.big);
            preview.SetNativeSize();
        }

        /// <summary>
        /// Returns only the current value when the two are equal, otherwise "current (delta)" with
        /// the delta in green and signed. For example, 40 and 45 give "40 (+5)", and 45 and 40 give
        /// "45 (-5)".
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
        /// Both values get one decimal in the delta case, so 1.2 and 1.5 give "1.2 (+0.3)". When
        /// they are equal, current uses the default ToString, so 1.0 shows as "1".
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
