/*
 * Fills an enemy info popup with the enemy's title and base stats, and with a row of distinct
 * ability icons. Each icon button opens an AbilityPopup positioned at the button through the GUI
 * manager. The icon row and background height are reset each time and grow only when an icon is
 * placed.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class StartLevelEnemyPopup : BasePanel
    {
        [SerializeField] private Text title;

        [SerializeField] private Text health;
        [SerializeField] private Text attack;
        [SerializeField] private Text destroy;
        [SerializeField] private Text speed;
        [SerializeField] private Text range;
        [SerializeField] private GameObject abilityPanel;
        [SerializeField] private List<Button> abilityBtnList;
        [SerializeField] private RectTransform bgRect;

        public void Load(EnemyTypeData data, BaseGUIManager manager)
        {
            LoadDataStats(data);
            LoadDataAbility(data, manager);
        }

        private void LoadDataStats(EnemyTypeData data)
        {
            title.text = data.title;

            // "0.#" keeps at most one decimal and drops a trailing zero; for example, 12.34 shows
            // "12.3" and 12 shows "12".
            health.text = data.hp.ToString("0.#");
            // Attack and range come from the first modificator of the first ability, so both lists
            // must be non-empty.
            attack.text = data.abilityList[0].modificatorList[0].damage.ToString("0.#");
            destroy.text = data.damageBase.ToString("0.#");
            speed.text = data.speed.ToString("0.#");
            range.text = data.abilityList[0].modificatorList[0].range.ToString("0.#");
        }

        private void LoadDataAbility(EnemyTypeData data, BaseGUIManager manager)
        {
            foreach (var btn in abilityBtnList)
            {
                btn.gameObject.SetActive(false);
            }

            abilityPanel.SetActive(false);
            // The background is 350 units high with no icons and becomes 540 once any icon is
            // shown.
            bgRect.sizeDelta = new Vector2(bgRect.sizeDelta.x, 350);

            int i = 0;
            var icons = new List<Sprite>();
            foreach (var ability in data.abilityList)
            {
                // The first ability normally holds the base attack shown in the stats, so it is
                // skipped. Enemies listed in EnemyWithoutDmgModificator keep it as an icon.
                if (data.abilityList.IndexOf(ability) == 0 && !EnemyWithoutDmgModificator(data.id))
                {
                    continue;
                }

                if (i >= abilityBtnList.Count)
                {
                    break;
                }

                var sprite = SpecialIconLoader.GetSprite(ability.modificatorList[0].id);
                // Abilities without an icon, or whose icon is already shown, are skipped; i
                // advances only for placed buttons, so they fill in order without gaps.
                if (icons.Contains(sprite) || sprite == null)
                {
                    continue;
                }

                icons.Add(sprite);
                abilityPanel.SetActive(true);
                bgRect.sizeDelta = new Vector2(bgRect.sizeDelta.x, 540);
                var abilityBtn = abilityBtnList[i];
                i++;

                abilityBtn.gameObject.SetActive(true);
                abilityBtn.transform.GetChild(0).GetComponent<Image>().sprite = sprite;

                abilityBtn.onClick.RemoveAllListeners();
                var ability1 = ability;
                // The click opens a new AbilityPopup through the manager and anchors it at this
                // button's transform, using the ability captured for this button.
                abilityBtn.onClick.AddListener(() => { manager.OpenPopup<PopupManager>("GUI/AbilityPopup").Load(abilityBtn.transform, ability1); });
            }
        }

        /// <summary>
        /// True only for the Cerber, Giant, Baloon, BoomImp and Undead enemy ids.
        /// </summary>
        private bool EnemyWithoutDmgModificator(int dataId)
        {
            return dataId == EnemyTypeData.Cerber || dataId == EnemyTypeData.Giant || dataId == EnemyTypeData.Baloon || dataId == EnemyTypeData.BoomImp || dataId == EnemyTypeData.Undead;
        }
    }
}
