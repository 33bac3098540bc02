/*
 * Fills the hero details view from the hero selected in the start panel: icon, title, description
 * and every progress bar. It also fills the ability buttons, each of which opens an ability popup.
 * Ability buttons are matched to abilities by list position. The ability area stays hidden unless
 * at least one button is shown.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class HeroInfoPanel : BasePanel
    {
        [SerializeField] private Image icon;
        [SerializeField] private Text title;
        [SerializeField] private Text description;
        [SerializeField] private List<Button> abilityBtnList;
        [SerializeField] private GameObject abilityPanel;
        [SerializeField] private List<HeroGUIProgressBar> progressBarList;
        [SerializeField] private Button closeBtn;

        public void Load(StartLevelPanel startPanel)
        {
            var heroData = startPanel.currentHeroItem.Data;
            icon.sprite = HeroIconLoader.GetSprite(heroData.id, HeroIconLoader.Type.small);
            icon.SetNativeSize();
            title.text = heroData.title;
            description.text = heroData.description;

            closeBtn.onClick.AddListener(() =>
            {
                startPanel.sceneManager.TryHideOpenedPanel();
            });

            foreach (var progressBar in progressBarList)
            {
                progressBar.Load(heroData.id);
            }

            // All ability buttons start hidden, so slots with no matching ability or no icon stay
            // off.
            foreach (var abilityBtn in abilityBtnList)
            {
                abilityBtn.gameObject.SetActive(false);
            }

            var specialList = heroData.abilityList;
            abilityPanel.SetActive(false);
            foreach (var data in specialList)
            {
                // The button slot comes from the ability's position; with 4 abilities and 3
                // buttons, the fourth finds no button and the loop stops.
                var index = specialList.IndexOf(data);
                if (abilityBtnList.Count < index + 1)
                {
                    break;
                }

                // Abilities whose first modificator has no icon are skipped and their slot stays
                // hidden; each ability needs at least one modificator here.
                if (SpecialIconLoader.GetSprite(data.modificatorList[0].id) == null)
                {
                    continue;
                }

                abilityPanel.SetActive(true);
                var abilityBtn = abilityBtnList[index];
                abilityBtn.gameObject.SetActive(true);
                abilityBtn.transform.GetChild(0).GetComponent<Image>().sprite = 
                    SpecialIconLoader.GetSprite(data.modificatorList[0].id);
                
                abilityBtn.onClick.RemoveAllListeners();
                // Captured by the click handler, so each button opens the popup for its own
                // ability, anchored at that button's transform.
                var ability = data;
                abilityBtn.onClick.AddListener(() =>
                {
                    SoundView.Instance.ButtonClick();
                    startPanel.sceneManager
                        .OpenPopup<PopupManager>("GUI/AbilityPopup", false, true)
                        .Load(abilityBtn.transform, ability, 21, true);
                });
            }
        }
    }
}
