/*
 * Shows one tower's book entry: title, description, preview icon and one button per distinct
 * ability icon, each opening an ability popup. Load either fires the animator's "Animate" trigger
 * or fills the view at once. The first Load after the object is enabled fills immediately. Later
 * calls only animate, and the contents refresh when OnUpgradeAnimFinish is called.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;


namespace UI.ScreenWithTabAndScrollablePages.Book.Tower
{
    public class Panel : BasePanel
    {
        [SerializeField] private PanelHeader title;
        [SerializeField] private Text description;
        [SerializeField] private Image icon;
        [SerializeField] private Animator upgradeAnimator;
        [SerializeField] private GameObject abilityPanel;
        [SerializeField] private List<Button> abilityBtnList;
        
        private int dataId;
        private BaseTab tab;
        private bool needUpgradeAnim;

        /// <summary>
        /// False for ids in the SALT_CATAPULT, ORGAN or LIGHT groups, true for any other id.
        /// </summary>
        private bool TowerWithSpecial
        {
            get
            {
                if (TowerTypeData.SALT_CATAPULT.Contains(dataId))
                    return false;
                if(TowerTypeData.ORGAN.Contains(dataId))
                    return false;
                if (TowerTypeData.LIGHT.Contains(dataId))
                    return false;
                return true;
            }
        }
        
        public override void Load(int dataId, BaseTab tab)
        {
            this.dataId = dataId;
            this.tab = tab;
            // needUpgradeAnim turns true after the first Load and is reset by OnDisable, so each
            // enable starts with an immediate fill.
            if (needUpgradeAnim)
            {
                upgradeAnimator.SetTrigger("Animate");
            }
            else
            {
                OnUpgradeAnimFinish();
            }
            needUpgradeAnim = true;
        }

        private void OnDisable()
        {
            needUpgradeAnim = false;
        }
        
        public void OnUpgradeAnimFinish()
        {
            var data = TowerTypeData.itemDic[dataId];
            title.Load(data.Title);
            description.text = data.Description;
            icon.sprite = TowerIconLoader.GetSprite(dataId, TowerIconLoader.Type.preview);
            icon.SetNativeSize();
            UpdateAbility(data);
        }

        /// <summary>
        /// Hides every button and the panel, then walks the abilities in order, keying each one by
        /// the icon of its first modifier. Abilities whose icon is null or already shown are
        /// skipped, and the loop stops when the buttons run out. The panel appears only if at least
        /// one button is used.
        /// </summary>
        private void UpdateAbility(TowerTypeData data)
        {
            foreach (var btn in abilityBtnList)
                btn.gameObject.SetActive(false);
            abilityPanel.SetActive(false);
            var idx = 0;
            var spriteList = new List<Sprite>();
            foreach (var ability in data.abilityList)
            {
                if (idx >= abilityBtnList.Count)
                    break;
                var sprite = SpecialIconLoader.GetSprite(ability.modificatorList[0].id);
                if (spriteList.Contains(sprite) || sprite == null)
                    continue;
                abilityPanel.SetActive(true);
                spriteList.Add(sprite);
                var abilityBtn = abilityBtnList[idx];
                idx++;
                abilityBtn.gameObject.SetActive(true);
                abilityBtn.transform.GetChild(0).GetComponent<Image>().sprite = sprite;
                abilityBtn.onClick.RemoveAllListeners();
                var selectedAbility = ability;
                abilityBtn.onClick.AddListener(() =>
                {
                    // The popup is given the clicked button's transform along with the ability
                    // captured for this button.
                    tab.Manager.OpenPopup<PopupManager>("GUI/AbilityPopup", false, true)
                        .Load(abilityBtn.transform, selectedAbility);
                });
            }
        }
    }
}
