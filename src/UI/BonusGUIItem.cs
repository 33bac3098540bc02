/*
 * Shows one daily bonus day: the day number, a highlight for today, a dimmed look and check mark
 * when claimed, and an icon and count from the first reward or, if present, the first chest view.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class BonusGUIItem : MonoBehaviour
    {
        [SerializeField] private Image background;
        [SerializeField] private Image icon;
        [SerializeField] private Image check;
        [SerializeField] private GameObject select;
        [SerializeField] private Text count;
        [SerializeField] private Text title;
        [SerializeField] private CurrencyIconLoader currencyIconLoader;
        [SerializeField] private Color disableColor;
        [SerializeField] private Sprite disableBg;

        public DailyBonusData Data
        {
            get;
            private set;
        }

        public void Load(BonusGUIManager manager, DailyBonusData data, bool isToday, bool isChecked)
        {
            this.Data = data;
            title.text = data.day.ToString();
            select.SetActive(isToday);

            // Nothing here resets these colors, so calling Load again on a claimed item keeps the
            // dimmed look.
            if (isChecked)
            {
                background.sprite = this.disableBg;
                title.color = this.disableColor;
                icon.color = Color.grey;
            }

            check.enabled = isChecked;
            var resourceData = data.drop;
            // ResourceList needs at least one entry even when a chest view takes its place.
            var resourceItem = resourceData.ResourceList[0];
            if (resourceData.HasChestView)
            {
                resourceItem = resourceData.ChestView.First();
            }
            var sprite = resourceItem.Sprite;
            // A null sprite keeps the prefab's icon.
            if (sprite != null)
            {
                icon.sprite = sprite;
            }
            if (resourceItem.ResourceType != ResourceType.None)
            {
                icon.SetNativeSize();
            }
            if (resourceItem.ResourceType == ResourceType.ChestView)
            {
                var glowPrefab = Main.Instance.Prefabs.GetCommon("ChestGlow");
                // The glow becomes a child of the icon, with unit scale and zero local position so
                // it sits on it.
                var go = Instantiate(glowPrefab, icon.transform);
                go.transform.localScale = Vector3.one;
                go.transform.localPosition = Vector3.zero;
                go.SetActive(true);
            }

            // Hidden for a single item; the text is still set, e.g. 3 shows "x3".
            count.gameObject.SetActive(resourceItem.Quantity > 1);
            count.text = string.Format("x{0}", resourceItem.Quantity);

        }
    }
}
