/*
 * Fills an enemy info panel from the static enemy type table. Load copies the title, description,
 * icon and stats, and turns raw speed and attack range into localized labels by comparing them
 * with thresholds from ControlData. UpdateAbility then fills the ability buttons with distinct
 * icons, each button opening an ability popup. The close button hides the panel through the GUI
 * manager.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UI {
    public class EnemyInfoPanel : BasePanel  {
        [SerializeField]
        private Text title = null;
        [SerializeField]
        private Text description = null;
        [SerializeField]
        private Image icon = null;
        [SerializeField]
        private GameObject abilityPanel = null;
        [SerializeField]
        private List<Button> abilityBtnList = null;
        [SerializeField]
        private Text health = null;
        [SerializeField]
        private Text attack = null;
        [SerializeField]
        private Text destroy = null;
        [SerializeField]
        private Text speed = null;
        [SerializeField]
        private Text range = null;
        [SerializeField]
        private Button closeBtn = null;

        private int dataId = 0;

        /// <summary>
        /// Enemy ids whose first ability is not skipped in UpdateAbility and is shown as an icon
        /// like the rest.
        /// </summary>
        private bool EnemyWithoutDmgModificator {
            get {
                return dataId == EnemyTypeData.Cerber
                    || dataId == EnemyTypeData.Giant
                    || dataId == EnemyTypeData.Baloon
                    || dataId == EnemyTypeData.BoomImp
                    || dataId == EnemyTypeData.Undead;
            }
        }

        public void Load(int dataId, BaseGUIManager manager) {
            this.dataId = dataId;
            this.manager = manager;

            EnemyTypeData data = EnemyTypeData.EnemyTypeDic[dataId];

            title.text = data.title;
            description.text = data.description;
            icon.sprite = EnemyIconLoader.GetSprite(dataId, EnemyIconLoader.Type.preview);
            icon.SetNativeSize();
            health.text = data.hp.ToString();
            // Attack and range both come from the first modifier of the first ability, so the
            // enemy data needs at least one ability with one modifier.
            attack.text = data.abilityList[0].modificatorList[0].damage.ToString();
            destroy.text = data.damageBase.ToString();

            Debug.LogFormat("data.speed: {0} very fast: {1} fast: {2} slow: {3}", data.speed, ControlData.instance.enemyVeryFastSpeed, ControlData.instance.enemyFastSpeed, ControlData.instance.enemySlowSpeed);
            // Thresholds are checked from fastest down. For example, a speed at or above
            // enemyFastSpeed but below enemyVeryFastSpeed shows enemyFast, and anything below
            // enemySlowSpeed shows enemyVerySlow.
            speed.text = data.speed >= ControlData.instance.enemyVeryFastSpeed ? LocaleData.instance.enemyVeryFast :
                (data.speed >= ControlData.instance.enemyFastSpeed ? LocaleData.instance.enemyFast :
                (data.speed >= ControlData.instance.enemySlowSpeed ? LocaleData.instance.enemySlow :
                LocaleData.instance.enemyVerySlow));

            Debug.LogFormat("range {0} far: {1}", data.abilityList[0].modificatorList[0].range, ControlData.instance.enemyFarAttack);
            // Only a range strictly greater than enemyFarAttack counts as far; a range equal to it
            // shows the near label.
            range.text = data.abilityList[0].modificatorList[0].range > ControlData.instance.enemyFarAttack ?
                LocaleData.instance.enemyFarAttack : LocaleData.instance.enemyNearAttack;

            UpdateAbility(data);

            closeBtn.onClick.AddListener(() => {
                manager.TryHideOpenedPanel();
            });
        }

        private void UpdateAbility(EnemyTypeData data) {
            // All buttons and the panel start hidden, and the panel is shown again only once an
            // icon is actually placed.
            foreach(Button item in abilityBtnList) {
                item.gameObject.SetActive(false);
            }

            abilityPanel.SetActive(false);

            int index = 0;
            List<Sprite> spriteList = new List<Sprite>();

            foreach(var item in data.abilityList) {
                //первый абилити игн. если его тип dmg модификатор
                if(data.abilityList.IndexOf(item) == 0 && !EnemyWithoutDmgModificator) {
                    continue;
                }

                //не более 3х специальных абилити
                if(index >= abilityBtnList.Count) {
                    break;
                }

                Sprite icon = SpecialIconLoader.GetSprite(item.modificatorList[0].id);

                //проверка на null и повторяющиеся иконки
                if(spriteList.Contains(icon) || icon == null) {
                    continue;
                }

                spriteList.Add(icon);

                abilityPanel.SetActive(true);

                Button abilityBtn = abilityBtnList[index];
                index++;

                abilityBtn.gameObject.SetActive(true);
                abilityBtn.transform.GetChild(0).GetComponent<Image>().sprite = icon;

                // Clearing old listeners keeps a repeated Load from stacking several popups on one
                // button.
                abilityBtn.onClick.RemoveAllListeners();

                // The listener captures this local, so each button opens the popup for its own
                // ability, anchored at that button.
                AbilityData ability = item;

                abilityBtn.onClick.AddListener(() => {
                    manager.OpenPopup<PopupManager>("GUI/AbilityPopup", true, true).Load(abilityBtn.transform, ability);
                });
            }
        }
    }
}
