/*
 * Tower info panel. Load fills the title, the root tower's recommendation and description, and the
 * fragment icon. LoadFull fills the same fields and adds stats and ability buttons. The stats show
 * the base value alone when it equals the Stage3 value, and otherwise a "base-Stage3" range.
 * Towers that spawn soldiers show their soldier's stats in place of the tower's own.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class TowerInfoPanel : BasePanel
    {
        [SerializeField]
        private Button closeBtn;
        [SerializeField]
        private Text titleTxt;
        [SerializeField]
        private Text recommendTxt;
        [SerializeField]
        private Text descriptionTxt;
        [SerializeField]
        private Image fragmentIcon;

        [SerializeField]
        private Text attackText;
        [SerializeField]
        private Text damageText;
        [SerializeField]
        private Text rangeText;
        [SerializeField]
        private Text slowText;

        [SerializeField]
        private List<Button> abilityBtnList;
        [SerializeField]
        private GameObject abilityPanel;

        /// <summary>
        /// Returns false for the salt catapult, organ and light tower ids, and true for every other
        /// id. LoadDataAbility uses it to decide whether a tower with one ability still gets an
        /// ability button.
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

        public void Load(BaseGUIManager guiManager, TowerTypeData data)
        {
           
            closeBtn.onClick.AddListener(() => guiManager.TryHideOpenedPanel());

            titleTxt.text = data.Title;
            TowerTypeData root;
            // Recommendation and description come from the root generation entry; if none is
            // found, those texts are left as they were.
            TowerTypeData.itemDic.TryGetValue(data.rootGenId, out root);
            if (root != null)
            {
                recommendTxt.text = root.recommend;
                descriptionTxt.text = root.Description;
            }

            fragmentIcon.sprite = FragmentTypeData.GetSprite(data.FragmentId);
            // Only the short Load sizes the icon to its sprite; LoadFull keeps the layout's icon
            // size.
            fragmentIcon.SetNativeSize();

            
        }

        public void LoadFull(BaseGUIManager guiManager, TowerTypeData data)
        {
           
            closeBtn.onClick.AddListener(() => guiManager.TryHideOpenedPanel());

            titleTxt.text = data.Title;
            TowerTypeData root;
            TowerTypeData.itemDic.TryGetValue(data.rootGenId, out root);
            if (root != null)
            {
                recommendTxt.text = root.recommend;
                descriptionTxt.text = root.Description;
            }

            fragmentIcon.sprite = FragmentTypeData.GetSprite(data.FragmentId);
           
            LoadDataStats(data);

            LoadDataAbility(data);
        }

        private void LoadDataStats(TowerTypeData data)
        {
            // Only the first ability drives the stats. Cooldown is divided by 10 and shown with
            // one decimal, so a Cooldown of 15 reads "1.5". Stage damage and cooldown are
            // multiplied by the stage modifiers, and stage range adds a fixed amount.
            string attackStr = data.abilityList[0].Damage.ToString();
            int baseRange = data.abilityList[0].Range;
            string cooldownStr = string.Format("{0:0.0}", (float)data.abilityList[0].Cooldown / 10);
            string attackStrMedium = Mathf.RoundToInt(data.abilityList[0].Damage * data.stageData.GetDamageMod(StageLevel.Stage2)).ToString();
            int rangeMedium = data.abilityList[0].Range + data.stageData.GetRangeAdd(StageLevel.Stage2);
            string cooldownStrMedium = string.Format("{0:0.0}", (float)(data.abilityList[0].Cooldown * data.stageData.GetCooldownMod(StageLevel.Stage2)) / 10);
            string attackStrHigh = Mathf.RoundToInt(data.abilityList[0].Damage * data.stageData.GetDamageMod(StageLevel.Stage3)).ToString();
            int rangeHigh = data.abilityList[0].Range + data.stageData.GetRangeAdd(StageLevel.Stage3);
            string cooldownStrHigh = string.Format("{0:0.0}", (float)(data.abilityList[0].Cooldown * data.stageData.GetCooldownMod(StageLevel.Stage3)) / 10);


            // For spawners, damage reads "damage xcount", such as "20 x3", using the soldier's
            // first ability. Range and cooldown are taken from the soldier unchanged at every
            // stage, so only damage varies with stage.
            if (data.abilityList[0].CanSpawn)
            {
                var spawnType = data.abilityList[0].SpawnId;
               
                SoldierTypeData spawnData;
                if (SoldierTypeData.SoldierTypeDic.TryGetValue(spawnType, out spawnData))
                {
                    baseRange = spawnData.abilityList[0].Range;
                    attackStr = string.Format("{0} x{1}", spawnData.abilityList[0].Damage, data.abilityList[0].SpawnCount);
                    cooldownStr = string.Format("{0:0.0}", (float)spawnData.abilityList[0].Cooldown / 10);
                    rangeMedium = spawnData.abilityList[0].Range;
                    attackStrMedium = string.Format("{0} x{1}", Mathf.RoundToInt(spawnData.abilityList[0].Damage * data.stageData.GetDamageMod(StageLevel.Stage2)), data.abilityList[0].SpawnCount);
                    cooldownStrMedium = string.Format("{0:0.0}", (float)spawnData.abilityList[0].Cooldown / 10);
                    rangeHigh = spawnData.abilityList[0].Range;
                    attackStrHigh = string.Format("{0} x{1}", Mathf.RoundToInt(spawnData.abilityList[0].Damage * data.stageData.GetDamageMod(StageLevel.Stage3)), data.abilityList[0].SpawnCount);
                    cooldownStrHigh = string.Format("{0:0.0}", (float)spawnData.abilityList[0].Cooldown / 10);
                }
            }

            // attackText holds the cooldown. With a base of "1.5" and a Stage3 value of "1.2" it
            // reads "1.5-1.2"; equal values show once.
            if (cooldownStr == cooldownStrHigh)
            {
                attackText.text = string.Format("{0}", cooldownStr);
            }
            else
            {
                attackText.text = string.Format("{0}-{1}", cooldownStr, cooldownStrHigh);
            }

            // The slowdown row is hidden by default and shown only for BURP and BELL towers; for
            // BELL the damage row is hidden instead of filled.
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
            else if (attackStr == attackStrHigh)
            {
                damageText.text = string.Format("{0}", attackStr);
            }
            else
            {
                damageText.text = string.Format("{0}-{1}", attackStr, attackStrHigh);
            }

            // Range is shown at its Stage3 value, formatted by ControlData, and the row is hidden
            // for HOLY_POST_FIRST towers.
            if (!TowerTypeData.HOLY_POST_FIRST.Contains(data.rootTypeId))
            {
                rangeText.text = string.Format("{0}", ControlData.instance.GetTowerRangeStr(rangeHigh));
            }
            else
            {
                rangeText.transform.parent.gameObject.SetActive(false);
            }
        }

        private void LoadDataAbility(TowerTypeData data)
        {
            // All buttons and the panel are hidden first. The panel stays hidden when the tower
            // has at most one ability and is one of the ids TowerWithSpecial rejects.
            if (abilityBtnList.Count <= 0)
            {
                return;
            }

            foreach (var button in abilityBtnList)
            {
                button.gameObject.SetActive(false);
            }

            abilityPanel.SetActive(false);

            if (data.abilityList.Count <= 1 && !TowerWithSpecial(data))
            {
                return;
            }

            var index = 0;
            List<Sprite> spriteList = new List<Sprite>();
            foreach (var ability in data.abilityList)
            {
                if (index >= abilityBtnList.Count)
                {
                    break;
                }

                // Each ability's icon comes from its first modificator. Abilities without an icon,
                // or with one already shown, are skipped without using up a button, and the loop
                // stops when the buttons run out.
                var sprite = SpecialIconLoader.GetSprite(ability.modificatorList[0].id);

                if (spriteList.Contains(sprite) || sprite == null)
                {
                    continue;
                }

                spriteList.Add(sprite);

                abilityPanel.SetActive(true);
                var abilityBtn = abilityBtnList[index];
                index++;

                abilityBtn.gameObject.SetActive(true);
                abilityBtn.transform.GetChild(0).GetComponent<Image>().sprite = sprite;
                abilityBtn.onClick.RemoveAllListeners();
                var ab = ability;
                // Clicking opens the ability popup through the panel's manager, anchored at the
                // button, for the ability captured in ab.
                abilityBtn.onClick.AddListener(() => manager.OpenPopup<PopupManager>("GUI/AbilityPopup", true, true).Load(abilityBtn.transform, ab, -1, false));
            }
        }
    }
}
