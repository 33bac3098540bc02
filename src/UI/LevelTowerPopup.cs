/*
 * Fills a tower info popup with the tower's attack cooldown, damage, range and, for some tower
 * families, slowdown, and with a row of icons for its special abilities. Stats come from the first
 * ability, scaled by the stage modifiers for stages 2 and 3. For a tower that spawns soldiers,
 * they come from the spawned soldier's first ability instead. Which rows are visible depends on
 * the tower's root type. The ability row and the background height are reset on every Load and
 * grow only when at least one distinct icon is found.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;


namespace UI
{
    public class LevelTowerPopup : BasePanel
    {
        [SerializeField] private Text title;
        [SerializeField] private Text attackText;
        [SerializeField] private Text damageText;
        [SerializeField] private Text rangeText;
        [SerializeField] private Text slowText;
        [SerializeField] private List<Button> abilityBtnList;
        [SerializeField] private GameObject abilityPanel;
        [SerializeField] private RectTransform bgRect;

        public void Load(TowerTypeData data)
        {
            LoadDataStats(data);
            LoadDataAbility(data);
        }

        /// <summary>
        /// Reports whether a tower may show its ability icons even when it has a single ability:
        /// false for ids in the SALT_CATAPULT, ORGAN or LIGHT sets, true for every other id.
        /// </summary>
        private bool TowerWithSpecial(TowerTypeData data)
        {
            if (TowerTypeData.SALT_CATAPULT.Contains(data.Id))
            {
                return false;
            }

            if (TowerTypeData.ORGAN.Contains(data.Id))
            {
                return false;
            }

            if (TowerTypeData.LIGHT.Contains(data.Id))
            {
                return false;
            }

            return true;
        }

        private void LoadDataStats(TowerTypeData data)
        {
            // Every value here comes from abilityList[0], so a tower data with an empty ability
            // list throws.
            string damage1 = data.abilityList[0].Damage.ToString();
            int range1 = data.abilityList[0].Range;
            // Cooldown is stored in tenths and shown with one decimal; for example, Cooldown 15
            // gives "1.5".
            string cooldown1 = $"{data.abilityList[0].Cooldown / 10f:0.0}";

            // Stage values multiply the base damage by the stage's modifier and round; for
            // example, Damage 10 with GetDamageMod(2) of 1.5 gives "15". Range adds a flat amount
            // instead.
            string damage2 = Mathf.RoundToInt(data.abilityList[0].Damage * data.stageData.GetDamageMod(2)).ToString();
            int range2 = data.abilityList[0].Range + data.stageData.GetRangeAdd(2);
            string cooldown2 = $"{data.abilityList[0].Cooldown * data.stageData.GetCooldownMod(2) / 10f:0.0}";

            string damage3 = Mathf.RoundToInt(data.abilityList[0].Damage * data.stageData.GetDamageMod(3)).ToString();
            int range3 = data.abilityList[0].Range + data.stageData.GetRangeAdd(3);
            string cooldown3 = $"{data.abilityList[0].Cooldown * data.stageData.GetCooldownMod(3) / 10f:0.0}";

            // A spawning tower reports its soldier's stats, and the damage string carries the
            // spawn count; for example, soldier damage 12 with SpawnCount 3 gives "12 x3". Range
            // and cooldown are the soldier's for every stage, and only damage is scaled. If the
            // soldier id is not in the dictionary, the tower's own values stay.
            if (data.abilityList[0].CanSpawn)
            {

                int type = data.abilityList[0].SpawnId;
                SoldierTypeData npcData;
                if (SoldierTypeData.SoldierTypeDic.TryGetValue(type, out npcData))
                {
                    range1 = npcData.abilityList[0].Range;
                    damage1 =
                        $"{npcData.abilityList[0].Damage} x{data.abilityList[0].SpawnCount}";
                    cooldown1 = $"{npcData.abilityList[0].Cooldown / 10f:0.0}";

                    range2 = npcData.abilityList[0].Range;
                    damage2 =
                        $"{Mathf.RoundToInt(npcData.abilityList[0].Damage * data.stageData.GetDamageMod(2))} x{data.abilityList[0].SpawnCount}";
                    cooldown2 = $"{npcData.abilityList[0].Cooldown / 10f:0.0}";

                    range3 = npcData.abilityList[0].Range;
                    damage3 =
                        $"{Mathf.RoundToInt(npcData.abilityList[0].Damage * data.stageData.GetDamageMod(3))} x{data.abilityList[0].SpawnCount}";
                    cooldown3 = $"{npcData.abilityList[0].Cooldown / 10f:0.0}";
                }
            }

            // Of the nine computed values, the popup shows the stage 1 cooldown and damage and the
            // stage 3 range.
            title.text = data.Title;
            attackText.text = string.Format("{0}", cooldown1);

            // The slow row is hidden by default and turned on only for BURP or BELL root types;
            // BELL towers also hide the damage row.
            slowText.transform.parent.gameObject.SetActive(false);
            if (TowerTypeData.BURP.Contains(data.rootTypeId))
            {
                slowText.text = data.Slowdown.ToString();
                slowText.transform.parent.gameObject.SetActive(true);
            }
            if (TowerTypeData.BELL.Contains(data.rootTypeId))
            {
                slowText.text = data.Slowdown.ToString();
                slowText.transform.parent.gameObject.SetActive(true);
                damageText.transform.parent.gameObject.SetActive(false);
            }
            else
            {


                damageText.transform.parent.gameObject.SetActive(true);
                damageText.text = string.Format("{0}", damage1);
            }

            // Towers of the HOLY_POST_FIRST root types show no range row; every other tower shows
            // the stage 3 range, formatted by ControlData.
            if (!TowerTypeData.HOLY_POST_FIRST.Contains(data.rootTypeId))
            {
                rangeText.transform.parent.gameObject.SetActive(true);
                rangeText.text = string.Format("{0}", ControlData.instance.GetTowerRangeStr(range3));
            }
            else
            {
                rangeText.transform.parent.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Resets the ability row to hidden with a 320-unit background, then fills buttons in order
        /// with the distinct icons of the tower's abilities. If any icon is placed, the panel is
        /// shown and the background height becomes 480.
        /// </summary>
        private void LoadDataAbility(TowerTypeData data)
        {
            // Prefabs without ability buttons skip this section entirely and keep their layout.
            if (abilityBtnList.Count <= 0)
            {
                return;
            }

            foreach (var btn in abilityBtnList)
            {
                btn.gameObject.SetActive(false);
            }

            abilityPanel.SetActive(false);
            bgRect.sizeDelta = new Vector2(bgRect.sizeDelta.x, 320f);

            // A tower with at most one ability shows no icons when it is in one of the sets
            // TowerWithSpecial excludes.
            if (data.abilityList.Count <= 1 && !TowerWithSpecial(data))
            {
                return;
            }

            // i counts only the buttons actually used, so skipped abilities leave no gaps, and the
            // loop stops once every button is filled.
            int i = 0;
            var icons = new List<Sprite>();
            foreach (var ability in data.abilityList)
            {
                if (i >= abilityBtnList.Count)
                {
                    break;
                }

                // Each ability must have at least one modificator, since the icon is looked up by
                // the first modificator's id.
                var sprite = SpecialIconLoader.GetSprite(ability.modificatorList[0].id);
                // Abilities with no icon, or whose icon is already shown, are skipped, so each
                // sprite appears once.
                if (icons.Contains(sprite) || sprite == null)
                {
                    continue;
                }

                icons.Add(sprite);
                abilityPanel.SetActive(true);
                bgRect.sizeDelta = new Vector2(bgRect.sizeDelta.x, 480f);
                var btn = abilityBtnList[i];
                i++;

                btn.gameObject.SetActive(true);
                btn.transform.GetChild(0).GetComponent<Image>().sprite = sprite;

                btn.onClick.RemoveAllListeners();
                var ability1 = ability;
                btn.onClick.AddListener(() => { });
            }
        }
    }
}
