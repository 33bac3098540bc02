/*
 * Builds one achievement row from a prefab and shows it in one of three states: rewarded, ready to
 * claim, or in progress. Load first follows the Next chain past entries already rewarded. It then
 * fills the text, reward currency, icon and background, and picks the state. Claiming rewards the
 * entry and reloads the row.
 */
using System.Collections.Generic;
using UI;
using UI.Tutorial;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class AchieveGUIItem : MonoBehaviour
    {
        [SerializeField] private Text title;
        [SerializeField] private Text decription;
        [SerializeField] private CurrencyIconLoader currencyIcon;
        [SerializeField] private Text currencyCount;
        [SerializeField] private Button getBtn;
        [SerializeField] private GameObject complete;
        [SerializeField] private GameObject progressBar;
        [SerializeField] private Image progressBarFill;
        [SerializeField] private Text progressBarText;
        [SerializeField] private Image icon;
        [SerializeField] private RectTransform bgRectTransform;
        [SerializeField] private Image iconBg;
        [SerializeField] private List<Sprite> iconBgSpriteList = new List<Sprite>();

        /// <summary>
        /// Instantiates the GUI prefab at path and parents it with worldPositionStays false, so it
        /// takes the parent's layout; the prefab must carry an AchieveGUIItem component.
        /// </summary>
        public static AchieveGUIItem Create(Transform parent, string path)
        {
            var go = Instantiate(Main.Instance.Prefabs.GetGui(path));

            var item = go.GetComponent<AchieveGUIItem>();
            go.transform.SetParent(parent, false);
            return item;
        }

        public void Load(AchievementData data, AchieveGUIManager manager)
        {
            // Walks the chain, e.g. if A and B are rewarded and B.Next is C, it ends on C; the
            // last entry of a chain stays even when rewarded, which gives the completed state.
            while (true)
            {
                var player = Main.Instance.player;
                if (player.Model.IsAchieveRewarded(data) && data.Next != null)
                {
                    data = data.Next;
                    continue;
                }

                title.text = data.title;
                decription.text = data.description;
                currencyIcon.ShowFirst(data.drop, currencyCount);
                icon.sprite = AchievementIconLoader.GetSprite(data.id, AchievementIconLoader.Type.small);
                icon.SetNativeSize();
                iconBg.sprite = iconBgSpriteList[data.level - 1];
                iconBg.SetNativeSize();

                if (player.Model.IsAchieveRewarded(data))
                {
                    complete.SetActive(true);
                    getBtn.gameObject.SetActive(false);
                    progressBar.SetActive(false);
                }
                else if (player.Model.IsAchieveComplete(data))
                {
                    complete.SetActive(false);
                    getBtn.gameObject.SetActive(true);
                    progressBar.SetActive(false);

                    // Clearing first keeps repeated Load calls from stacking claim handlers on the
                    // same button.
                    getBtn.onClick.RemoveAllListeners();
                    getBtn.onClick.AddListener(() =>
                    {
                        SoundView.Instance.ButtonClick();
                        player.ReachAchieve(data);
                        // Reloads with Next, or with the same data at the chain's end; the skip
                        // loop then moves past the claimed entry.
                        Load(data.Next ?? data, manager);
                    });
                }
                else
                {
                    complete.SetActive(false);
                    getBtn.gameObject.SetActive(false);
                    progressBar.SetActive(true);
                    var current = player.Model.GetAchieveCurrentValue(data);
                    var max = data.value;
                    progressBarText.text = string.Format("{0}/{1}", current, max);
                    // The float cast avoids integer division; e.g. 3 of 10 gives a fill of 0.3.
                    progressBarFill.fillAmount = (float)current / max;
                }

                break;
            }
        }
    }
}
