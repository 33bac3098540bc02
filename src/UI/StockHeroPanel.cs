/*
 * Fills a hero panel: every progress bar loads the hero's id, and each ability with an icon gets
 * the button at the same list position, which opens an ability popup when clicked. The ability
 * panel is shown only when at least one ability has an icon.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
	public class StockHeroPanel : MonoBehaviour
	{
		[SerializeField]
		List<Button> abilityBtnList;
		[SerializeField]
		GameObject abilityPanel;
		[SerializeField]
		List<HeroGUIProgressBar> progressBarList;
		
		public void Load(HeroTypeData data, BaseGUIManager manager)
		{
			foreach (var b in progressBarList)
			{
				b.Load(data.id);
			}

			foreach (var b in abilityBtnList)
			{
				b.gameObject.SetActive(false);
			}

			List<AbilityData> abilityList = data.abilityList;
			abilityPanel.SetActive(false);
			foreach (var ability in abilityList)
			{
				// Buttons follow list positions, so an ability skipped for lacking an icon leaves
				// its button hidden. IndexOf returns the first match, so a repeated ability reuses
				// the same button.
				int index = abilityList.IndexOf(ability);
				// Stops at the first ability that has no button left. With 3 buttons, the fourth
				// ability ends the loop.
				if (abilityBtnList.Count < index + 1)
				{
					break;
				}

				var iconSprite = SpecialIconLoader.GetSprite(ability.modificatorList[0].id);
				if (iconSprite == null)
				{
					continue;
				}
				abilityPanel.SetActive(true);
				Button abilityBtn = abilityBtnList[index];
				abilityBtn.gameObject.SetActive(true);
				abilityBtn.transform.GetChild(0).GetComponent<Image>().sprite = iconSprite;
				abilityBtn.onClick.RemoveAllListeners();
				AbilityData abilityData = ability;
				abilityBtn.onClick.AddListener(() =>
				{
					SoundView.Instance.ButtonClick();
					manager.OpenPopup<PopupManager>("GUI/AbilityPopup",
						false,
						true)
						.Load(
						abilityBtn.transform,
						abilityData,
						21,
						true);
				});
			}
		}
	}
}
